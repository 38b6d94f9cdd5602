using System;
using System.Windows.Forms;
using ObveNo.Properties;

namespace ObveNo
{
    partial class ParametersForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParametersForm));
            global::ObveNo.Properties.Settings settings = new global::ObveNo.Properties.Settings();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.enableStopPhishing = new System.Windows.Forms.CheckBox();
            this.MoveReportsToJunk = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.FrequencyLabel = new System.Windows.Forms.Label();
            this.ReminderFrequencyTrackBar = new System.Windows.Forms.TrackBar();
            this.OneClickReportCheckBox = new System.Windows.Forms.CheckBox();
            this.ReminderCheckBox = new System.Windows.Forms.CheckBox();
            this.openReminderButton = new System.Windows.Forms.Button();
            this.LabelFor = new System.Windows.Forms.Label();
            this.LabelVersion = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.introLabel = new System.Windows.Forms.Label();
            this.labelInscription = new System.Windows.Forms.Label();
            this.linkToUserRegistration = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.UserNameTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.linkPasswordReset = new System.Windows.Forms.LinkLabel();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.CGUCheckBox = new System.Windows.Forms.CheckBox();
            this.ErrorMessageTitle = new System.Windows.Forms.Label();
            this.ErrorMessageLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ReminderFrequencyTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tableLayoutPanel4.SetColumnSpan(this.groupBox1, 2);
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.enableStopPhishing, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.MoveReportsToJunk, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.FrequencyLabel, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.ReminderFrequencyTrackBar, 2, 6);
            this.tableLayoutPanel1.Controls.Add(this.OneClickReportCheckBox, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.ReminderCheckBox, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.openReminderButton, 4, 5);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // enableStopPhishing
            // 
            resources.ApplyResources(this.enableStopPhishing, "enableStopPhishing");
            this.enableStopPhishing.Checked = true;
            this.enableStopPhishing.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tableLayoutPanel1.SetColumnSpan(this.enableStopPhishing, 4);
            this.enableStopPhishing.Name = "enableStopPhishing";
            this.enableStopPhishing.UseVisualStyleBackColor = true;
            this.enableStopPhishing.CheckedChanged += new System.EventHandler(this.enableStopPhishing_CheckedChanged);
            // 
            // MoveReportsToJunk
            // 
            resources.ApplyResources(this.MoveReportsToJunk, "MoveReportsToJunk");
            settings.AccountSet = false;
            settings.CGU = false;
            settings.feedbackRequested = false;
            settings.FirstTime = true;
            settings.GadgetID = "GADGET_ID_PLACEHOLDER";
            settings.LastReminder = new System.DateTime(2019, 1, 1, 0, 0, 0, 0);
            settings.latestResetTimeStamp = -1D;
            settings.latestTimeStamp = -1D;
            settings.MoveReportsToJunk = true;
            settings.OneClickReport = false;
            settings.Password = "";
            settings.privacy = false;
            settings.Reminder = true;
            settings.ReminderFrequency = 5;
            settings.SettingsKey = "";
            settings.stopPhishing = true;
            settings.UpgradeRequired = false;
            settings.UserName = "";
            this.MoveReportsToJunk.Checked = settings.MoveReportsToJunk;
            this.MoveReportsToJunk.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tableLayoutPanel1.SetColumnSpan(this.MoveReportsToJunk, 4);
            this.MoveReportsToJunk.DataBindings.Add(new System.Windows.Forms.Binding("Checked", settings, "MoveReportsToJunk", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.MoveReportsToJunk.Name = "MoveReportsToJunk";
            this.MoveReportsToJunk.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.tableLayoutPanel1.SetColumnSpan(this.label4, 4);
            this.label4.Name = "label4";
            // 
            // FrequencyLabel
            // 
            resources.ApplyResources(this.FrequencyLabel, "FrequencyLabel");
            this.FrequencyLabel.Name = "FrequencyLabel";
            // 
            // ReminderFrequencyTrackBar
            // 
            this.ReminderFrequencyTrackBar.DataBindings.Add(new System.Windows.Forms.Binding("Value", settings, "ReminderFrequency", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.ReminderFrequencyTrackBar, "ReminderFrequencyTrackBar");
            this.ReminderFrequencyTrackBar.LargeChange = 10;
            this.ReminderFrequencyTrackBar.Maximum = 30;
            this.ReminderFrequencyTrackBar.Name = "ReminderFrequencyTrackBar";
            this.ReminderFrequencyTrackBar.SmallChange = 5;
            this.ReminderFrequencyTrackBar.TickFrequency = 5;
            this.ReminderFrequencyTrackBar.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.ReminderFrequencyTrackBar.Value = settings.ReminderFrequency;
            this.ReminderFrequencyTrackBar.ValueChanged += new System.EventHandler(this.ReminderFrequencyTrackBar_ValueChanged);
            // 
            // OneClickReportCheckBox
            // 
            resources.ApplyResources(this.OneClickReportCheckBox, "OneClickReportCheckBox");
            this.OneClickReportCheckBox.Checked = settings.OneClickReport;
            this.tableLayoutPanel1.SetColumnSpan(this.OneClickReportCheckBox, 4);
            this.OneClickReportCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", settings, "OneClickReport", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.OneClickReportCheckBox.Name = "OneClickReportCheckBox";
            this.OneClickReportCheckBox.UseVisualStyleBackColor = true;
            // 
            // ReminderCheckBox
            // 
            resources.ApplyResources(this.ReminderCheckBox, "ReminderCheckBox");
            this.ReminderCheckBox.Checked = settings.Reminder;
            this.ReminderCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tableLayoutPanel1.SetColumnSpan(this.ReminderCheckBox, 2);
            this.ReminderCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", settings, "Reminder", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.ReminderCheckBox.Name = "ReminderCheckBox";
            this.ReminderCheckBox.UseVisualStyleBackColor = true;
            this.ReminderCheckBox.CheckedChanged += new System.EventHandler(this.Reminder_CheckedChanged);
            // 
            // openReminderButton
            // 
            resources.ApplyResources(this.openReminderButton, "openReminderButton");
            this.openReminderButton.Name = "openReminderButton";
            this.openReminderButton.UseVisualStyleBackColor = true;
            this.openReminderButton.Click += new System.EventHandler(this.openReminder_Click);
            // 
            // LabelFor
            // 
            resources.ApplyResources(this.LabelFor, "LabelFor");
            this.LabelFor.Name = "LabelFor";
            // 
            // LabelVersion
            // 
            resources.ApplyResources(this.LabelVersion, "LabelVersion");
            this.LabelVersion.Name = "LabelVersion";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::ObveNo.Properties.Resources.logo112;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.openSite);
            // 
            // introLabel
            // 
            resources.ApplyResources(this.introLabel, "introLabel");
            this.tableLayoutPanel4.SetColumnSpan(this.introLabel, 3);
            this.introLabel.Name = "introLabel";
            // 
            // labelInscription
            // 
            resources.ApplyResources(this.labelInscription, "labelInscription");
            this.tableLayoutPanel4.SetColumnSpan(this.labelInscription, 3);
            this.labelInscription.Name = "labelInscription";
            // 
            // linkToUserRegistration
            // 
            resources.ApplyResources(this.linkToUserRegistration, "linkToUserRegistration");
            this.tableLayoutPanel4.SetColumnSpan(this.linkToUserRegistration, 2);
            this.linkToUserRegistration.Name = "linkToUserRegistration";
            this.linkToUserRegistration.TabStop = true;
            this.linkToUserRegistration.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OpenRegistrationPage);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // UserNameTextBox
            // 
            this.UserNameTextBox.AcceptsTab = true;
            resources.ApplyResources(this.UserNameTextBox, "UserNameTextBox");
            this.tableLayoutPanel4.SetColumnSpan(this.UserNameTextBox, 2);
            this.UserNameTextBox.Name = "UserNameTextBox";
            this.UserNameTextBox.Leave += new System.EventHandler(this.CheckUserName);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // linkPasswordReset
            // 
            resources.ApplyResources(this.linkPasswordReset, "linkPasswordReset");
            this.tableLayoutPanel4.SetColumnSpan(this.linkPasswordReset, 2);
            this.linkPasswordReset.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkPasswordReset.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.linkPasswordReset.Name = "linkPasswordReset";
            this.linkPasswordReset.TabStop = true;
            this.linkPasswordReset.Click += new System.EventHandler(this.OpenPasswordReset);
            this.linkPasswordReset.DoubleClick += new System.EventHandler(this.OpenPasswordReset);
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.AcceptsTab = true;
            resources.ApplyResources(this.PasswordTextBox, "PasswordTextBox");
            this.tableLayoutPanel4.SetColumnSpan(this.PasswordTextBox, 2);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.UseSystemPasswordChar = true;
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OpenCGU);
            // 
            // CGUCheckBox
            // 
            resources.ApplyResources(this.CGUCheckBox, "CGUCheckBox");
            this.tableLayoutPanel4.SetColumnSpan(this.CGUCheckBox, 2);
            this.CGUCheckBox.Name = "CGUCheckBox";
            this.CGUCheckBox.UseVisualStyleBackColor = true;
            // 
            // ErrorMessageTitle
            // 
            resources.ApplyResources(this.ErrorMessageTitle, "ErrorMessageTitle");
            this.ErrorMessageTitle.ForeColor = System.Drawing.Color.Red;
            this.ErrorMessageTitle.Name = "ErrorMessageTitle";
            // 
            // ErrorMessageLabel
            // 
            resources.ApplyResources(this.ErrorMessageLabel, "ErrorMessageLabel");
            this.tableLayoutPanel4.SetColumnSpan(this.ErrorMessageLabel, 2);
            this.ErrorMessageLabel.ForeColor = System.Drawing.Color.Red;
            this.ErrorMessageLabel.Name = "ErrorMessageLabel";
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel3, 0, 12);
            this.tableLayoutPanel4.Controls.Add(this.ErrorMessageLabel, 1, 8);
            this.tableLayoutPanel4.Controls.Add(this.ErrorMessageTitle, 0, 8);
            this.tableLayoutPanel4.Controls.Add(this.CGUCheckBox, 1, 9);
            this.tableLayoutPanel4.Controls.Add(this.linkLabel1, 0, 9);
            this.tableLayoutPanel4.Controls.Add(this.PasswordTextBox, 1, 5);
            this.tableLayoutPanel4.Controls.Add(this.linkPasswordReset, 1, 6);
            this.tableLayoutPanel4.Controls.Add(this.label3, 0, 5);
            this.tableLayoutPanel4.Controls.Add(this.UserNameTextBox, 1, 4);
            this.tableLayoutPanel4.Controls.Add(this.label1, 0, 4);
            this.tableLayoutPanel4.Controls.Add(this.linkToUserRegistration, 1, 3);
            this.tableLayoutPanel4.Controls.Add(this.labelInscription, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.introLabel, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.LabelVersion, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.LabelFor, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.pictureBox1, 2, 0);
            this.tableLayoutPanel4.Controls.Add(this.groupBox1, 1, 11);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel4.SetColumnSpan(this.tableLayoutPanel3, 3);
            this.tableLayoutPanel3.Controls.Add(this.button2, 3, 0);
            this.tableLayoutPanel3.Controls.Add(this.button1, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.ParametersForm_SaveSettings);
            // 
            // ParametersForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel4);
            this.Name = "ParametersForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ParametersForm_FormClosed);
            this.Load += new System.EventHandler(this.ParametersForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ReminderFrequencyTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Label ErrorMessageLabel;
        private System.Windows.Forms.Label ErrorMessageTitle;
        private System.Windows.Forms.CheckBox CGUCheckBox;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.LinkLabel linkPasswordReset;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox UserNameTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkToUserRegistration;
        private System.Windows.Forms.Label labelInscription;
        public System.Windows.Forms.Label introLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        public System.Windows.Forms.Label LabelVersion;
        public System.Windows.Forms.Label LabelFor;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button openReminderButton;
        private System.Windows.Forms.TrackBar ReminderFrequencyTrackBar;
        private System.Windows.Forms.Label FrequencyLabel;
        private System.Windows.Forms.CheckBox ReminderCheckBox;
        private System.Windows.Forms.CheckBox enableStopPhishing;
        private System.Windows.Forms.CheckBox MoveReportsToJunk;
        private System.Windows.Forms.CheckBox OneClickReportCheckBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label4;
    }
}
