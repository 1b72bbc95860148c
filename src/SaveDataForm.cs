/*
 * A small notice with no control box, icon or taskbar entry, placed by whoever shows it since its
 * start position is manual; notifyClose closes it, and after a save the tests require none to stay
 * visible.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace UserManagementTool
{
    /// <summary>
    /// Modeless notice shown while saving. notifyClose closes it.
    /// </summary>
    public class SaveDataForm : Form
    {
        private IContainer components;
        private Label messageLbl;

        public SaveDataForm()
        {
            InitializeComponent();
        }

        public void notifyClose()
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveDataForm));
            this.messageLbl = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // messageLbl
            // 
            resources.ApplyResources(this.messageLbl, "messageLbl");
            this.messageLbl.Name = "messageLbl";
            // 
            // SaveDataForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.messageLbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SaveDataForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.ResumeLayout(false);
        }
    }
}
