namespace Mice.Forms
{
    partial class PythonSettingsForm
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
            this.externalCheck = new DevExpress.XtraEditors.CheckEdit();
            this.interpreterLabel = new DevExpress.XtraEditors.LabelControl();
            this.interpreterEdit = new DevExpress.XtraEditors.TextEdit();
            this.interpreterButton = new DevExpress.XtraEditors.SimpleButton();
            this.argumentsLabel = new DevExpress.XtraEditors.LabelControl();
            this.argumentsEdit = new DevExpress.XtraEditors.TextEdit();
            this.debuggerLabel = new DevExpress.XtraEditors.LabelControl();
            this.debuggerEdit = new DevExpress.XtraEditors.TextEdit();
            this.debuggerButton = new DevExpress.XtraEditors.SimpleButton();
            this.debuggerArgumentsLabel = new DevExpress.XtraEditors.LabelControl();
            this.debuggerArgumentsEdit = new DevExpress.XtraEditors.TextEdit();
            this.saveChangesCheck = new DevExpress.XtraEditors.CheckEdit();
            this.continueCheck = new DevExpress.XtraEditors.CheckEdit();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.externalCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.interpreterEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.argumentsEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.debuggerEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.debuggerArgumentsEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.saveChangesCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.continueCheck.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // externalCheck
            // 
            this.externalCheck.Location = new System.Drawing.Point(10, 12);
            this.externalCheck.Name = "externalCheck";
            this.externalCheck.Properties.Caption = "Use external interpreter";
            this.externalCheck.Size = new System.Drawing.Size(400, 20);
            this.externalCheck.TabIndex = 0;
            // 
            // interpreterLabel
            // 
            this.interpreterLabel.Location = new System.Drawing.Point(12, 43);
            this.interpreterLabel.Name = "interpreterLabel";
            this.interpreterLabel.TabIndex = 1;
            this.interpreterLabel.Text = "Interpreter";
            // 
            // interpreterEdit
            // 
            this.interpreterEdit.Location = new System.Drawing.Point(130, 40);
            this.interpreterEdit.Name = "interpreterEdit";
            this.interpreterEdit.Size = new System.Drawing.Size(302, 20);
            this.interpreterEdit.TabIndex = 2;
            // 
            // interpreterButton
            // 
            this.interpreterButton.Location = new System.Drawing.Point(438, 38);
            this.interpreterButton.Name = "interpreterButton";
            this.interpreterButton.Size = new System.Drawing.Size(30, 24);
            this.interpreterButton.TabIndex = 3;
            this.interpreterButton.Text = "...";
            this.interpreterButton.Click += new System.EventHandler(this.interpreterButton_Click);
            // 
            // argumentsLabel
            // 
            this.argumentsLabel.Location = new System.Drawing.Point(12, 71);
            this.argumentsLabel.Name = "argumentsLabel";
            this.argumentsLabel.TabIndex = 4;
            this.argumentsLabel.Text = "Arguments";
            // 
            // argumentsEdit
            // 
            this.argumentsEdit.Location = new System.Drawing.Point(130, 68);
            this.argumentsEdit.Name = "argumentsEdit";
            this.argumentsEdit.Size = new System.Drawing.Size(338, 20);
            this.argumentsEdit.TabIndex = 5;
            // 
            // debuggerLabel
            // 
            this.debuggerLabel.Location = new System.Drawing.Point(12, 99);
            this.debuggerLabel.Name = "debuggerLabel";
            this.debuggerLabel.TabIndex = 6;
            this.debuggerLabel.Text = "Debugger";
            // 
            // debuggerEdit
            // 
            this.debuggerEdit.Location = new System.Drawing.Point(130, 96);
            this.debuggerEdit.Name = "debuggerEdit";
            this.debuggerEdit.Size = new System.Drawing.Size(302, 20);
            this.debuggerEdit.TabIndex = 7;
            // 
            // debuggerButton
            // 
            this.debuggerButton.Location = new System.Drawing.Point(438, 94);
            this.debuggerButton.Name = "debuggerButton";
            this.debuggerButton.Size = new System.Drawing.Size(30, 24);
            this.debuggerButton.TabIndex = 8;
            this.debuggerButton.Text = "...";
            this.debuggerButton.Click += new System.EventHandler(this.debuggerButton_Click);
            // 
            // debuggerArgumentsLabel
            // 
            this.debuggerArgumentsLabel.Location = new System.Drawing.Point(12, 127);
            this.debuggerArgumentsLabel.Name = "debuggerArgumentsLabel";
            this.debuggerArgumentsLabel.TabIndex = 9;
            this.debuggerArgumentsLabel.Text = "Debugger arguments";
            // 
            // debuggerArgumentsEdit
            // 
            this.debuggerArgumentsEdit.Location = new System.Drawing.Point(130, 124);
            this.debuggerArgumentsEdit.Name = "debuggerArgumentsEdit";
            this.debuggerArgumentsEdit.Size = new System.Drawing.Size(338, 20);
            this.debuggerArgumentsEdit.TabIndex = 10;
            // 
            // saveChangesCheck
            // 
            this.saveChangesCheck.Location = new System.Drawing.Point(10, 152);
            this.saveChangesCheck.Name = "saveChangesCheck";
            this.saveChangesCheck.Properties.Caption = "Keep script changes made in the debugger";
            this.saveChangesCheck.Size = new System.Drawing.Size(400, 20);
            this.saveChangesCheck.TabIndex = 11;
            // 
            // continueCheck
            // 
            this.continueCheck.Location = new System.Drawing.Point(10, 180);
            this.continueCheck.Name = "continueCheck";
            this.continueCheck.Properties.Caption = "Continue the process when the debugger closes";
            this.continueCheck.Size = new System.Drawing.Size(400, 20);
            this.continueCheck.TabIndex = 12;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(282, 214);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(90, 24);
            this.okButton.TabIndex = 13;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(378, 214);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(90, 24);
            this.cancelButton.TabIndex = 14;
            this.cancelButton.Text = "Cancel";
            // 
            // PythonSettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(480, 250);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.continueCheck);
            this.Controls.Add(this.saveChangesCheck);
            this.Controls.Add(this.debuggerArgumentsEdit);
            this.Controls.Add(this.debuggerArgumentsLabel);
            this.Controls.Add(this.debuggerButton);
            this.Controls.Add(this.debuggerEdit);
            this.Controls.Add(this.debuggerLabel);
            this.Controls.Add(this.argumentsEdit);
            this.Controls.Add(this.argumentsLabel);
            this.Controls.Add(this.interpreterButton);
            this.Controls.Add(this.interpreterEdit);
            this.Controls.Add(this.interpreterLabel);
            this.Controls.Add(this.externalCheck);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PythonSettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Python Settings";
            ((System.ComponentModel.ISupportInitialize)(this.externalCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.interpreterEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.argumentsEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.debuggerEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.debuggerArgumentsEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.saveChangesCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.continueCheck.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraEditors.CheckEdit externalCheck;
        private DevExpress.XtraEditors.LabelControl interpreterLabel;
        private DevExpress.XtraEditors.TextEdit interpreterEdit;
        private DevExpress.XtraEditors.SimpleButton interpreterButton;
        private DevExpress.XtraEditors.LabelControl argumentsLabel;
        private DevExpress.XtraEditors.TextEdit argumentsEdit;
        private DevExpress.XtraEditors.LabelControl debuggerLabel;
        private DevExpress.XtraEditors.TextEdit debuggerEdit;
        private DevExpress.XtraEditors.SimpleButton debuggerButton;
        private DevExpress.XtraEditors.LabelControl debuggerArgumentsLabel;
        private DevExpress.XtraEditors.TextEdit debuggerArgumentsEdit;
        private DevExpress.XtraEditors.CheckEdit saveChangesCheck;
        private DevExpress.XtraEditors.CheckEdit continueCheck;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
    }
}
