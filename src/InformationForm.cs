/*
 * Read-only dialog listing the user groups, the user-name rule and the password rule. The caller
 * passes its connection info and the groups combo column. On Load the form fills the list from
 * that column's DataTable, takes the user-name rule from resources and builds the password-rule
 * text from dbinfo.complexPassword. Load reads both fields, so the form must be built with the
 * two-argument constructor before it is shown. The Close button only closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace UserManagementTool
{
    public class InformationForm : Form
    {
        private MainForm.DbInfo dbinfo;
        private DataGridViewComboBoxColumn groups;

        private IContainer components;
        private Label label1;
        private ListView groupList;
        private ColumnHeader group_name;
        private ColumnHeader security_level;
        private Label label2;
        private Label label3;
        private Button CloseBtn;
        private Panel useNameRulePanel;
        private Panel passwordRulePanel;
        private Label useNameRuleLabel;
        private Label passwordRuleLabel;
        private ColumnHeader access_right;

        /// <summary>
        /// Maps an access_right code to its label; an unknown code such as "3" gives "None", the
        /// same as "0".
        /// </summary>
        private String getAccessRightString(String key)
        {
            if (accessRightString.ContainsKey(key))
            {
                return accessRightString[key];
            }
            return "None";
        }

        Dictionary<String, String> accessRightString = new Dictionary<string, string>() {
            { "0", "None" },
            { "1", "Monitor" },
            { "2", "Monitor / Operation" }
        };

        public InformationForm()
        {
            InitializeComponent();
        }
        public InformationForm(MainForm.DbInfo dbinfo, DataGridViewComboBoxColumn groups)
        {
            this.dbinfo = dbinfo;
            this.groups = groups;
            InitializeComponent();
        }

        private void SetupGroupInfo()
        {
            // Expects the column's DataSource to be a DataTable with display, security_level and
            // access_right columns.
            DataTable groupDt = (DataTable)groups.DataSource;
            // item定義
            String[] item;
            // load
            foreach (DataRow row in groupDt.Rows)
            {
                // item初期化
                item = new String[] {
                    row["display"].ToString(),
                    row["security_level"].ToString(),
                    getAccessRightString(row["access_right"].ToString()) };
                // 追加
                groupList.Items.Add(new ListViewItem(item));
            }
        }
        private void SetupUseNameRule()
        {
            useNameRuleLabel.Text = global::UserManagementTool.Properties.Resources.INF_UserNameRule;
        }
        private void SetupPasswordRule()
        {
            // 複雑パスワード
            passwordRuleLabel.Text = global::UserManagementTool.Properties.Resources.SET_PwdComplexity + " : ";
            // Only the value 1 counts as enabled; any other value shows Disabled and the weak
            // rule. With 1 the text becomes the complexity label, " : ", Enabled, a blank line,
            // then the strong rule.
            if (dbinfo.complexPassword == 1)
            {
                passwordRuleLabel.Text += global::UserManagementTool.Properties.Resources.CMN_Enabled + "\n";
            }
            else
            {
                passwordRuleLabel.Text += global::UserManagementTool.Properties.Resources.CMN_Disabled + "\n";
            }
            // ルール
            if (dbinfo.complexPassword == 1)
            {
                passwordRuleLabel.Text = passwordRuleLabel.Text + "\n" + Properties.Resources.INF_PwdRuleStrong;
            }
            else
            {
                passwordRuleLabel.Text = passwordRuleLabel.Text + "\n" + Properties.Resources.INF_PwdRuleWeak;
            }
        }
        private void InformationForm_Load(object sender, EventArgs e)
        {
            // グループ情報を表示する
            SetupGroupInfo();
            // ユーザー名ルールを表示する
            SetupUseNameRule();
            // パスワードルールを表示する
            SetupPasswordRule();
        }

        private void CloseBtn_Click(object sender, EventArgs e)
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
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InformationForm));
            this.label1 = new System.Windows.Forms.Label();
            this.groupList = new System.Windows.Forms.ListView();
            this.group_name = new System.Windows.Forms.ColumnHeader();
            this.security_level = new System.Windows.Forms.ColumnHeader();
            this.access_right = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.CloseBtn = new System.Windows.Forms.Button();
            this.useNameRulePanel = new System.Windows.Forms.Panel();
            this.useNameRuleLabel = new System.Windows.Forms.Label();
            this.passwordRulePanel = new System.Windows.Forms.Panel();
            this.passwordRuleLabel = new System.Windows.Forms.Label();
            this.useNameRulePanel.SuspendLayout();
            this.passwordRulePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupList
            // 
            this.groupList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.group_name,
            this.security_level,
            this.access_right});
            resources.ApplyResources(this.groupList, "groupList");
            this.groupList.Name = "groupList";
            this.groupList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.groupList.UseCompatibleStateImageBehavior = false;
            this.groupList.View = System.Windows.Forms.View.Details;
            // 
            // group_name
            // 
            resources.ApplyResources(this.group_name, "group_name");
            // 
            // security_level
            // 
            resources.ApplyResources(this.security_level, "security_level");
            // 
            // access_right
            // 
            resources.ApplyResources(this.access_right, "access_right");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // CloseBtn
            // 
            resources.ApplyResources(this.CloseBtn, "CloseBtn");
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.UseVisualStyleBackColor = true;
            this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            // 
            // useNameRulePanel
            // 
            resources.ApplyResources(this.useNameRulePanel, "useNameRulePanel");
            this.useNameRulePanel.BackColor = System.Drawing.SystemColors.Window;
            this.useNameRulePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.useNameRulePanel.Controls.Add(this.useNameRuleLabel);
            this.useNameRulePanel.Name = "useNameRulePanel";
            // 
            // useNameRuleLabel
            // 
            resources.ApplyResources(this.useNameRuleLabel, "useNameRuleLabel");
            this.useNameRuleLabel.Name = "useNameRuleLabel";
            // 
            // passwordRulePanel
            // 
            resources.ApplyResources(this.passwordRulePanel, "passwordRulePanel");
            this.passwordRulePanel.BackColor = System.Drawing.SystemColors.Window;
            this.passwordRulePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.passwordRulePanel.Controls.Add(this.passwordRuleLabel);
            this.passwordRulePanel.Name = "passwordRulePanel";
            // 
            // passwordRuleLabel
            // 
            resources.ApplyResources(this.passwordRuleLabel, "passwordRuleLabel");
            this.passwordRuleLabel.Name = "passwordRuleLabel";
            // 
            // InformationForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.passwordRulePanel);
            this.Controls.Add(this.useNameRulePanel);
            this.Controls.Add(this.CloseBtn);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupList);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InformationForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Load += new System.EventHandler(this.InformationForm_Load);
            this.useNameRulePanel.ResumeLayout(false);
            this.useNameRulePanel.PerformLayout();
            this.passwordRulePanel.ResumeLayout(false);
            this.passwordRulePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
