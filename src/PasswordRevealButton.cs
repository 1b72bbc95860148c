/*
 * Button that never draws a focus rectangle, because ShowFocusCues always returns false.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace UserManagementTool
{
    public class PasswordRevealButton : Button
    {
        public PasswordRevealButton() : base()
        {
            this.InitializeComponent();
        }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        #region Component Designer generated code
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only creates the empty container that Dispose releases; no child components are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
