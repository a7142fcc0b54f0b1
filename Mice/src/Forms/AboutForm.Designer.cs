using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraEditors;
using System;

namespace Mice.Forms
{
    internal partial class AboutForm
    {
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private PictureEdit rennoviaBitmap;
        private DevExpress.XtraEditors.LabelControl imageLabel;
        private DevExpress.XtraEditors.LabelControl versionLabel;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl licenseLabel;
        private PictureEdit dviewBitmap;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutForm));
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.rennoviaBitmap = new DevExpress.XtraEditors.PictureEdit();
            this.imageLabel = new DevExpress.XtraEditors.LabelControl();
            this.versionLabel = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.licenseLabel = new DevExpress.XtraEditors.LabelControl();
            this.dviewBitmap = new DevExpress.XtraEditors.PictureEdit();
            ((System.ComponentModel.ISupportInitialize)(this.rennoviaBitmap.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dviewBitmap.Properties)).BeginInit();
            this.SuspendLayout();

            // 
            // simpleButton1
            // 
            
            this.simpleButton1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.simpleButton1.Location = new System.Drawing.Point(12, 241);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(75, 23);
            this.simpleButton1.TabIndex = 43;
            this.simpleButton1.Text = "Close";
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl1.Appearance.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Appearance.Options.UseForeColor = true;
            this.labelControl1.Location = new System.Drawing.Point(318, 213);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(114, 12);
            this.labelControl1.TabIndex = 42;
            this.labelControl1.Text = "View third-party licenses";
            this.labelControl1.Click += new System.EventHandler(this.labelControl1_Click);
            // 
            // labelControl5
            // 
            this.labelControl5.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl5.Appearance.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelControl5.Appearance.Options.UseFont = true;
            this.labelControl5.Appearance.Options.UseForeColor = true;
            this.labelControl5.Location = new System.Drawing.Point(318, 231);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(108, 12);
            this.labelControl5.TabIndex = 111;
            this.labelControl5.Text = "View license agreement";
            this.labelControl5.Click += new System.EventHandler(this.labelControl5_Click);
            // 
            // rennoviaBitmap
            // 
            this.rennoviaBitmap.Cursor = System.Windows.Forms.Cursors.Default;
            this.rennoviaBitmap.Dock = System.Windows.Forms.DockStyle.Top;
            this.rennoviaBitmap.EditValue = ((object)(resources.GetObject("rennoviaBitmap.EditValue")));
            this.rennoviaBitmap.Location = new System.Drawing.Point(1, 1);
            this.rennoviaBitmap.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.rennoviaBitmap.Name = "rennoviaBitmap";
            this.rennoviaBitmap.Properties.AllowFocused = false;
            this.rennoviaBitmap.Properties.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(48)))));
            this.rennoviaBitmap.Properties.Appearance.Options.UseBackColor = true;
            this.rennoviaBitmap.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.rennoviaBitmap.Properties.ReadOnly = true;
            this.rennoviaBitmap.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
            this.rennoviaBitmap.Properties.ShowMenu = false;
            this.rennoviaBitmap.Size = new System.Drawing.Size(446, 150);
            this.rennoviaBitmap.TabIndex = 112;
            this.rennoviaBitmap.Visible = false;
            // 
            // imageLabel
            // 
            this.imageLabel.Appearance.Options.UseTextOptions = true;
            this.imageLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.imageLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.imageLabel.Location = new System.Drawing.Point(0, 167);
            this.imageLabel.Name = "imageLabel";
            this.imageLabel.Size = new System.Drawing.Size(446, 25);
            this.imageLabel.TabIndex = 116;
            // 
            // versionLabel
            // 
            this.versionLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.versionLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.versionLabel.Appearance.Options.UseFont = true;
            this.versionLabel.Appearance.Options.UseForeColor = true;
            this.versionLabel.Appearance.Options.UseTextOptions = true;
            this.versionLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.versionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.versionLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.versionLabel.Location = new System.Drawing.Point(1, 237);
            this.versionLabel.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(446, 12);
            this.versionLabel.TabIndex = 114;
            this.versionLabel.Text = "1.0.0.0";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.Appearance.Options.UseTextOptions = true;
            this.labelControl2.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelControl2.Location = new System.Drawing.Point(1, 249);
            this.labelControl2.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(446, 26);
            this.labelControl2.TabIndex = 113;
            this.labelControl2.Text = "Copyright © 2021 ALSALIO Medical AB. All Rights Reserved.";
            // 
            // licenseLabel
            // 
            this.licenseLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.licenseLabel.Appearance.ForeColor = System.Drawing.Color.LightGreen;
            this.licenseLabel.Appearance.Options.UseFont = true;
            this.licenseLabel.Appearance.Options.UseForeColor = true;
            this.licenseLabel.Appearance.Options.UseTextOptions = true;
            this.licenseLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.licenseLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.licenseLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.licenseLabel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.licenseLabel.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.BottomCenter;
            this.licenseLabel.Location = new System.Drawing.Point(0, 140);
            this.licenseLabel.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.licenseLabel.Name = "licenseLabel";
            this.licenseLabel.Size = new System.Drawing.Size(446, 20);
            this.licenseLabel.TabIndex = 115;
            // 
            // dviewBitmap
            // 
            this.dviewBitmap.Cursor = System.Windows.Forms.Cursors.Default;
            this.dviewBitmap.EditValue = ((object)(resources.GetObject("dviewBitmap.EditValue")));
            this.dviewBitmap.Location = new System.Drawing.Point(1, 1);
            this.dviewBitmap.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.dviewBitmap.Name = "dviewBitmap";
            this.dviewBitmap.Properties.AllowFocused = false;
            this.dviewBitmap.Properties.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(48)))));
            this.dviewBitmap.Properties.Appearance.Options.UseBackColor = true;
            this.dviewBitmap.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.dviewBitmap.Properties.ReadOnly = true;
            this.dviewBitmap.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
            this.dviewBitmap.Properties.ShowMenu = false;
            this.dviewBitmap.Size = new System.Drawing.Size(446, 150);
            this.dviewBitmap.TabIndex = 117;
            this.dviewBitmap.Visible = false;
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(448, 276);
            this.Controls.Add(this.labelControl5);
            this.Controls.Add(this.simpleButton1);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.imageLabel);
            this.Controls.Add(this.licenseLabel);
            this.Controls.Add(this.dviewBitmap);
            this.Controls.Add(this.rennoviaBitmap);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AboutForm";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "About";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.rennoviaBitmap.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dviewBitmap.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
