namespace Mice.Forms
{
    partial class ServiceControlForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.serviceGroup = new DevExpress.XtraEditors.GroupControl();
            this.statusLabel = new DevExpress.XtraEditors.LabelControl();
            this.userLabel = new DevExpress.XtraEditors.LabelControl();
            this.userEdit = new DevExpress.XtraEditors.TextEdit();
            this.passwordLabel = new DevExpress.XtraEditors.LabelControl();
            this.passwordEdit = new System.Windows.Forms.TextBox();
            this.autostartCheck = new DevExpress.XtraEditors.CheckEdit();
            this.installButton = new DevExpress.XtraEditors.SimpleButton();
            this.uninstallButton = new DevExpress.XtraEditors.SimpleButton();
            this.startButton = new DevExpress.XtraEditors.SimpleButton();
            this.stopButton = new DevExpress.XtraEditors.SimpleButton();
            this.refreshButton = new DevExpress.XtraEditors.SimpleButton();
            this.settingsGroup = new DevExpress.XtraEditors.GroupControl();
            this.foldersLabel = new DevExpress.XtraEditors.LabelControl();
            this.foldersListBox = new DevExpress.XtraEditors.ListBoxControl();
            this.addFolderButton = new DevExpress.XtraEditors.SimpleButton();
            this.removeFolderButton = new DevExpress.XtraEditors.SimpleButton();
            this.intervalLabel = new DevExpress.XtraEditors.LabelControl();
            this.intervalEdit = new DevExpress.XtraEditors.SpinEdit();
            this.logLevelLabel = new DevExpress.XtraEditors.LabelControl();
            this.logLevelComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.logEnabledCheck = new DevExpress.XtraEditors.CheckEdit();
            this.saveButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.serviceGroup)).BeginInit();
            this.serviceGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.userEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.autostartCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsGroup)).BeginInit();
            this.settingsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.intervalEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.logLevelComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.logEnabledCheck.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // serviceGroup
            // 
            this.serviceGroup.Controls.Add(this.refreshButton);
            this.serviceGroup.Controls.Add(this.stopButton);
            this.serviceGroup.Controls.Add(this.startButton);
            this.serviceGroup.Controls.Add(this.uninstallButton);
            this.serviceGroup.Controls.Add(this.installButton);
            this.serviceGroup.Controls.Add(this.autostartCheck);
            this.serviceGroup.Controls.Add(this.passwordEdit);
            this.serviceGroup.Controls.Add(this.passwordLabel);
            this.serviceGroup.Controls.Add(this.userEdit);
            this.serviceGroup.Controls.Add(this.userLabel);
            this.serviceGroup.Controls.Add(this.statusLabel);
            this.serviceGroup.Location = new System.Drawing.Point(12, 12);
            this.serviceGroup.Name = "serviceGroup";
            this.serviceGroup.Size = new System.Drawing.Size(456, 170);
            this.serviceGroup.TabIndex = 0;
            this.serviceGroup.Text = "Service";
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(12, 32);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.TabIndex = 1;
            this.statusLabel.Text = "Status:";
            // 
            // userLabel
            // 
            this.userLabel.Location = new System.Drawing.Point(12, 59);
            this.userLabel.Name = "userLabel";
            this.userLabel.TabIndex = 2;
            this.userLabel.Text = "Account";
            // 
            // userEdit
            // 
            this.userEdit.Location = new System.Drawing.Point(110, 56);
            this.userEdit.Name = "userEdit";
            this.userEdit.Size = new System.Drawing.Size(334, 20);
            this.userEdit.TabIndex = 3;
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point(12, 85);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.TabIndex = 4;
            this.passwordLabel.Text = "Password";
            // 
            // passwordEdit
            // 
            this.passwordEdit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(37)))), ((int)(((byte)(38)))));
            this.passwordEdit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.passwordEdit.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
            this.passwordEdit.Location = new System.Drawing.Point(110, 82);
            this.passwordEdit.Name = "passwordEdit";
            this.passwordEdit.Size = new System.Drawing.Size(334, 20);
            this.passwordEdit.TabIndex = 5;
            this.passwordEdit.UseSystemPasswordChar = true;
            // 
            // autostartCheck
            // 
            this.autostartCheck.Location = new System.Drawing.Point(108, 106);
            this.autostartCheck.Name = "autostartCheck";
            this.autostartCheck.Properties.Caption = "Start automatically";
            this.autostartCheck.Size = new System.Drawing.Size(336, 20);
            this.autostartCheck.TabIndex = 6;
            // 
            // installButton
            // 
            this.installButton.Location = new System.Drawing.Point(12, 136);
            this.installButton.Name = "installButton";
            this.installButton.Size = new System.Drawing.Size(80, 24);
            this.installButton.TabIndex = 7;
            this.installButton.Text = "Install";
            this.installButton.Click += new System.EventHandler(this.installButton_Click);
            // 
            // uninstallButton
            // 
            this.uninstallButton.Location = new System.Drawing.Point(98, 136);
            this.uninstallButton.Name = "uninstallButton";
            this.uninstallButton.Size = new System.Drawing.Size(80, 24);
            this.uninstallButton.TabIndex = 8;
            this.uninstallButton.Text = "Uninstall";
            this.uninstallButton.Click += new System.EventHandler(this.uninstallButton_Click);
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(184, 136);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(80, 24);
            this.startButton.TabIndex = 9;
            this.startButton.Text = "Start";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Location = new System.Drawing.Point(270, 136);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(80, 24);
            this.stopButton.TabIndex = 10;
            this.stopButton.Text = "Stop";
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // refreshButton
            // 
            this.refreshButton.Location = new System.Drawing.Point(364, 136);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(80, 24);
            this.refreshButton.TabIndex = 11;
            this.refreshButton.Text = "Refresh";
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // settingsGroup
            // 
            this.settingsGroup.Controls.Add(this.saveButton);
            this.settingsGroup.Controls.Add(this.logEnabledCheck);
            this.settingsGroup.Controls.Add(this.logLevelComboBox);
            this.settingsGroup.Controls.Add(this.logLevelLabel);
            this.settingsGroup.Controls.Add(this.intervalEdit);
            this.settingsGroup.Controls.Add(this.intervalLabel);
            this.settingsGroup.Controls.Add(this.removeFolderButton);
            this.settingsGroup.Controls.Add(this.addFolderButton);
            this.settingsGroup.Controls.Add(this.foldersListBox);
            this.settingsGroup.Controls.Add(this.foldersLabel);
            this.settingsGroup.Location = new System.Drawing.Point(12, 192);
            this.settingsGroup.Name = "settingsGroup";
            this.settingsGroup.Size = new System.Drawing.Size(456, 250);
            this.settingsGroup.TabIndex = 12;
            this.settingsGroup.Text = "Settings";
            // 
            // foldersLabel
            // 
            this.foldersLabel.Location = new System.Drawing.Point(12, 31);
            this.foldersLabel.Name = "foldersLabel";
            this.foldersLabel.TabIndex = 13;
            this.foldersLabel.Text = "Watched folders";
            // 
            // foldersListBox
            // 
            this.foldersListBox.Location = new System.Drawing.Point(12, 50);
            this.foldersListBox.Name = "foldersListBox";
            this.foldersListBox.Size = new System.Drawing.Size(346, 100);
            this.foldersListBox.TabIndex = 14;
            // 
            // addFolderButton
            // 
            this.addFolderButton.Location = new System.Drawing.Point(364, 50);
            this.addFolderButton.Name = "addFolderButton";
            this.addFolderButton.Size = new System.Drawing.Size(80, 24);
            this.addFolderButton.TabIndex = 15;
            this.addFolderButton.Text = "Add...";
            this.addFolderButton.Click += new System.EventHandler(this.addFolderButton_Click);
            // 
            // removeFolderButton
            // 
            this.removeFolderButton.Location = new System.Drawing.Point(364, 80);
            this.removeFolderButton.Name = "removeFolderButton";
            this.removeFolderButton.Size = new System.Drawing.Size(80, 24);
            this.removeFolderButton.TabIndex = 16;
            this.removeFolderButton.Text = "Remove";
            this.removeFolderButton.Click += new System.EventHandler(this.removeFolderButton_Click);
            // 
            // intervalLabel
            // 
            this.intervalLabel.Location = new System.Drawing.Point(12, 163);
            this.intervalLabel.Name = "intervalLabel";
            this.intervalLabel.TabIndex = 17;
            this.intervalLabel.Text = "Update interval (s)";
            // 
            // intervalEdit
            // 
            this.intervalEdit.Location = new System.Drawing.Point(140, 160);
            this.intervalEdit.Name = "intervalEdit";
            this.intervalEdit.Properties.MaxValue = new decimal(new int[] {3600, 0, 0, 0});
            this.intervalEdit.Properties.MinValue = new decimal(new int[] {1, 0, 0, 0});
            this.intervalEdit.Size = new System.Drawing.Size(100, 20);
            this.intervalEdit.TabIndex = 18;
            // 
            // logLevelLabel
            // 
            this.logLevelLabel.Location = new System.Drawing.Point(12, 189);
            this.logLevelLabel.Name = "logLevelLabel";
            this.logLevelLabel.TabIndex = 19;
            this.logLevelLabel.Text = "Log level";
            // 
            // logLevelComboBox
            // 
            this.logLevelComboBox.Location = new System.Drawing.Point(140, 186);
            this.logLevelComboBox.Name = "logLevelComboBox";
            this.logLevelComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.logLevelComboBox.Size = new System.Drawing.Size(100, 20);
            this.logLevelComboBox.TabIndex = 20;
            // 
            // logEnabledCheck
            // 
            this.logEnabledCheck.Location = new System.Drawing.Point(254, 186);
            this.logEnabledCheck.Name = "logEnabledCheck";
            this.logEnabledCheck.Properties.Caption = "Logging enabled";
            this.logEnabledCheck.Size = new System.Drawing.Size(120, 20);
            this.logEnabledCheck.TabIndex = 21;
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(364, 216);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(80, 24);
            this.saveButton.TabIndex = 22;
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // ServiceControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 454);
            this.Controls.Add(this.settingsGroup);
            this.Controls.Add(this.serviceGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ServiceControlForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Service Control";
            ((System.ComponentModel.ISupportInitialize)(this.serviceGroup)).EndInit();
            this.serviceGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.userEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.autostartCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsGroup)).EndInit();
            this.settingsGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.intervalEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.logLevelComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.logEnabledCheck.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraEditors.GroupControl serviceGroup;
        private DevExpress.XtraEditors.LabelControl statusLabel;
        private DevExpress.XtraEditors.LabelControl userLabel;
        private DevExpress.XtraEditors.TextEdit userEdit;
        private DevExpress.XtraEditors.LabelControl passwordLabel;
        private System.Windows.Forms.TextBox passwordEdit;
        private DevExpress.XtraEditors.CheckEdit autostartCheck;
        private DevExpress.XtraEditors.SimpleButton installButton;
        private DevExpress.XtraEditors.SimpleButton uninstallButton;
        private DevExpress.XtraEditors.SimpleButton startButton;
        private DevExpress.XtraEditors.SimpleButton stopButton;
        private DevExpress.XtraEditors.SimpleButton refreshButton;
        private DevExpress.XtraEditors.GroupControl settingsGroup;
        private DevExpress.XtraEditors.LabelControl foldersLabel;
        private DevExpress.XtraEditors.ListBoxControl foldersListBox;
        private DevExpress.XtraEditors.SimpleButton addFolderButton;
        private DevExpress.XtraEditors.SimpleButton removeFolderButton;
        private DevExpress.XtraEditors.LabelControl intervalLabel;
        private DevExpress.XtraEditors.SpinEdit intervalEdit;
        private DevExpress.XtraEditors.LabelControl logLevelLabel;
        private DevExpress.XtraEditors.ComboBoxEdit logLevelComboBox;
        private DevExpress.XtraEditors.CheckEdit logEnabledCheck;
        private DevExpress.XtraEditors.SimpleButton saveButton;
    }
}
