/*
 * Message box with a single button. The button carries DialogResult.Cancel and is both the Accept
 * and the Cancel button, so Enter, Esc or a click all close the dialog with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UserManagementTool
{
    public class MessageDialog : Form
    {
        private IContainer components;
        private Label messageLbl;
        private Button okBtn;

        public MessageDialog()
        {
            InitializeComponent();
        }

        public MessageDialog(String text)
        {
            InitializeComponent();
            messageLbl.Text = text;
            // Centers the label horizontally and vertically within the height above the bottom 70
            // pixels. With a form 300×170 and a label 100×20, x = 150-50 = 100 and y = 100/2-10 =
            // 40.
            messageLbl.Location = new Point(this.Width / 2 - messageLbl.Width / 2, (this.Height - 70) / 2 - messageLbl.Height / 2);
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
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageDialog));
            this.messageLbl = new System.Windows.Forms.Label();
            this.okBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLbl
            // 
            resources.ApplyResources(this.messageLbl, "messageLbl");
            this.messageLbl.Name = "messageLbl";
            // 
            // okBtn
            // 
            this.okBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.okBtn, "okBtn");
            this.okBtn.Name = "okBtn";
            this.okBtn.UseVisualStyleBackColor = true;
            // 
            // MessageDialog
            // 
            this.AcceptButton = this.okBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.okBtn;
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.messageLbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MessageDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
