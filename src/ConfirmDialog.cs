/*
 * A fixed-size yes/no question: the buttons' DialogResult values close the modal form with Yes or
 * No, and as accept and cancel buttons they also answer Enter and Escape. The text constructor
 * centers the message after the resources have set the layout.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UserManagementTool
{
    /// <summary>
    /// Modal question. ShowDialog returns DialogResult.Yes or DialogResult.No.
    /// </summary>
    public class ConfirmDialog : Form
    {
        private IContainer components;
        private Label messageLbl;
        private Button yesBtn;
        private Button noBtn;

        public ConfirmDialog()
        {
            InitializeComponent();
        }

        public ConfirmDialog(String text)
        {
            InitializeComponent();
            // The label's size is read after its text is set; a 400 by 200 form with a 100 by 20
            // label puts the label at (150, 55).
            messageLbl.Text = text;
            // Centered as in MessageDialog.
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
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfirmDialog));
            this.messageLbl = new System.Windows.Forms.Label();
            this.yesBtn = new System.Windows.Forms.Button();
            this.noBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLbl
            // 
            resources.ApplyResources(this.messageLbl, "messageLbl");
            this.messageLbl.Name = "messageLbl";
            // 
            // yesBtn
            // 
            this.yesBtn.DialogResult = System.Windows.Forms.DialogResult.Yes;
            resources.ApplyResources(this.yesBtn, "yesBtn");
            this.yesBtn.Name = "yesBtn";
            this.yesBtn.UseVisualStyleBackColor = true;
            // 
            // noBtn
            // 
            this.noBtn.DialogResult = System.Windows.Forms.DialogResult.No;
            resources.ApplyResources(this.noBtn, "noBtn");
            this.noBtn.Name = "noBtn";
            this.noBtn.UseVisualStyleBackColor = true;
            // 
            // ConfirmDialog
            // 
            this.AcceptButton = this.yesBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.noBtn;
            this.Controls.Add(this.noBtn);
            this.Controls.Add(this.yesBtn);
            this.Controls.Add(this.messageLbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ConfirmDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
