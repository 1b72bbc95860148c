/*
 * Modal dialog that asks for a key. OK copies the text box into key and closes with
 * DialogResult.OK. Cancel closes with DialogResult.Cancel and leaves key unset. The eye button
 * shows the typed text only while it is held down; releasing it, leaving it or pressing a key
 * masks the text again, and its icon changes to match.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace UserManagementTool
{
    public class EnterEncKeyForm : Form
    {
        private IContainer components;
        private TextBox keyTbx;
        private Label label1;
        private Button OkBtn;
        private Button CancelBtn;
        private ImageList EyeIconImageList;
        private PasswordRevealButton passwordRevealBtn;
        private Label label2;

        /// <summary>
        /// Set only by the OK handler, so it stays null after Cancel.
        /// </summary>
        public string key { get; private set; }

        public EnterEncKeyForm()
        {
            this.InitializeComponent();
        }

        private void OkBtn_Click(System.Object sender, System.EventArgs e)
        {
            this.key = this.keyTbx.Text;
            // Setting DialogResult before Close lets the ShowDialog caller tell OK from Cancel.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void CancelBtn_Click(System.Object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void EnterEncKeyForm_Load(object sender, EventArgs e)
        {
        }

        private void EnablePasswordReveal(bool reveal)
        {
            if (reveal == true)
            {
                // 表示
                this.keyTbx.PasswordChar = '\0';
                // Index 1 is the image keyed eye_icon_press.png in InitializeComponent; index 0 is
                // the released image.
                this.passwordRevealBtn.ImageIndex = 1;
            }
            else
            {
                // 非表示
                this.keyTbx.PasswordChar = '*';
                this.passwordRevealBtn.ImageIndex = 0;
            }
        }

        private void passwordRevealBtn_MouseDown(object sender, MouseEventArgs e)
        {
            // 表示する
            EnablePasswordReveal(true);
        }

        private void passwordRevealBtn_MouseUp(object sender, MouseEventArgs e)
        {
            // 非表示にする
            EnablePasswordReveal(false);
        }

        /// <summary>
        /// Masks the text again if focus moves away while the button is still held.
        /// </summary>
        private void passwordRevealBtn_Leave(object sender, EventArgs e)
        {
            // 非表示にする
            EnablePasswordReveal(false);
        }

        private void passwordRevealBtn_KeyDown(object sender, KeyEventArgs e)
        {
            EnablePasswordReveal(false);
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
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnterEncKeyForm));
            this.keyTbx = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.OkBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.EyeIconImageList = new System.Windows.Forms.ImageList(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.passwordRevealBtn = new PasswordRevealButton();
            this.SuspendLayout();
            // 
            // keyTbx
            // 
            resources.ApplyResources(this.keyTbx, "keyTbx");
            this.keyTbx.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.keyTbx.Name = "keyTbx";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // OkBtn
            // 
            resources.ApplyResources(this.OkBtn, "OkBtn");
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // CancelBtn
            // 
            resources.ApplyResources(this.CancelBtn, "CancelBtn");
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // EyeIconImageList
            // 
            this.EyeIconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("EyeIconImageList.ImageStream")));
            this.EyeIconImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.EyeIconImageList.Images.SetKeyName(0, "eye_icon_release.png");
            this.EyeIconImageList.Images.SetKeyName(1, "eye_icon_press.png");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label2.Name = "label2";
            // 
            // passwordRevealBtn
            // 
            resources.ApplyResources(this.passwordRevealBtn, "passwordRevealBtn");
            this.passwordRevealBtn.FlatAppearance.BorderSize = 0;
            this.passwordRevealBtn.ImageList = this.EyeIconImageList;
            this.passwordRevealBtn.Name = "passwordRevealBtn";
            this.passwordRevealBtn.TabStop = false;
            this.passwordRevealBtn.UseVisualStyleBackColor = true;
            this.passwordRevealBtn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.passwordRevealBtn_KeyDown);
            this.passwordRevealBtn.Leave += new System.EventHandler(this.passwordRevealBtn_Leave);
            this.passwordRevealBtn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.passwordRevealBtn_MouseDown);
            this.passwordRevealBtn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.passwordRevealBtn_MouseUp);
            // 
            // EnterEncKeyForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.passwordRevealBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.keyTbx);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EnterEncKeyForm";
            this.Load += new System.EventHandler(this.EnterEncKeyForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
