/*
 * Shows a borderless startup window with a version line, a status line, a marquee bar, a license
 * line with badges and one of two logos. Other code drives it while it is open: the Set* methods
 * change a label or logo and then call Application.DoEvents, so the change paints even while the
 * UI thread is busy.
 */
using DevExpress.LookAndFeel;
using DevExpress.UserSkins;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Mice.Utility.Painting;

namespace Mice
{
    internal class SplashScreenForm : DevExpress.XtraEditors.XtraForm
    {
        public bool IsShown;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl statusTextLabel;
        private DevExpress.XtraEditors.MarqueeProgressBarControl marqueeProgressBarControl1;
        private DevExpress.XtraEditors.LabelControl versionLabel;
        private DevExpress.XtraEditors.PictureEdit rennoviaBitmap;
        private DevExpress.XtraEditors.LabelControl licenseLabel;
        private DevExpress.XtraEditors.LabelControl imageLabel;
        private DevExpress.XtraEditors.PictureEdit dviewBitmap;

        public SplashScreenForm()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            InitializeComponent();
            string versionString = "v " + Application.ProductVersion;
            // Example: version "2.1.0" with product name "Mice Beta RC2" gives "v 2.1.0 [BETA]
            // [RC2]". The beta check ignores case, but the RC check does not.
            string productString = FileVersionInfo.GetVersionInfo(assembly.Location).ProductName;
            if (productString.ToLower().Contains("beta"))
                versionString += " [BETA]";

            if (productString.Contains("RC"))
            {
                foreach (string part in productString.Split(' '))
                {
                    if (part.StartsWith("RC"))
                        versionString += " [" + part + "]";
                }
            }
            versionLabel.Text = versionString;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Set only after the base handler has run, so the flag means the form has actually
            // been shown.
            IsShown = true;
        }

        public void ShowDialog(UserLookAndFeel mainLookAndFeel)
        {
            // The caller's look and feel is copied into the default before showing, so the splash
            // matches the main window; ShowDialog blocks until the form closes.
            BonusSkins.Register();
            DevExpress.LookAndFeel.UserLookAndFeel.Default.Assign(mainLookAndFeel);
            base.ShowDialog();
        }


        public void SetLogo(bool dview)
        {
            // Both logos start hidden, and this call only ever makes one of them visible.
            if (dview)
                dviewBitmap.Visible = true;
            else
                rennoviaBitmap.Visible = true;
            Application.DoEvents();
        }

        public void SetStatus(string text)
        {
            statusTextLabel.Text = text;
            Application.DoEvents();
        }

        public void SetLicense(string text)
        {
            licenseLabel.Text = text;
            imageLabel.Text = "";
            // The text is cleared so that this label shows only the generated badge image.
            imageLabel.ImageOptions.Image = BadgeGenerator.GenerateLicenseBadges();
            Application.DoEvents();
        }

        public void SetUnknownLicense(string text)
        {
            licenseLabel.ForeColor = Color.PaleVioletRed;
            licenseLabel.Text = text;
            Application.DoEvents();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both logo pictures sit at (0,0) and start hidden, and the marquee bar opts out of the
        /// default look and feel to use its own dark skin.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreenForm));
            labelControl1 = new DevExpress.XtraEditors.LabelControl();
            statusTextLabel = new DevExpress.XtraEditors.LabelControl();
            marqueeProgressBarControl1 = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            versionLabel = new DevExpress.XtraEditors.LabelControl();
            licenseLabel = new DevExpress.XtraEditors.LabelControl();
            imageLabel = new DevExpress.XtraEditors.LabelControl();
            rennoviaBitmap = new DevExpress.XtraEditors.PictureEdit();
            dviewBitmap = new DevExpress.XtraEditors.PictureEdit();
            ((System.ComponentModel.ISupportInitialize)marqueeProgressBarControl1.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)rennoviaBitmap.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dviewBitmap.Properties).BeginInit();
            SuspendLayout();
            // 
            // labelControl1
            // 
            labelControl1.Appearance.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Regular, GraphicsUnit.Pixel);
            labelControl1.Appearance.Options.UseFont = true;
            labelControl1.Appearance.Options.UseTextOptions = true;
            labelControl1.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            labelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            labelControl1.Dock = DockStyle.Bottom;
            labelControl1.Location = new Point(0, 250);
            labelControl1.Margin = new Padding(2, 4, 2, 4);
            labelControl1.Name = "labelControl1";
            labelControl1.Size = new Size(446, 26);
            labelControl1.TabIndex = 6;
            labelControl1.Text = "Copyright © 2021 Contoso Labs. All Rights Reserved.";
            // 
            // statusTextLabel
            // 
            statusTextLabel.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            statusTextLabel.Appearance.Options.UseFont = true;
            statusTextLabel.Location = new Point(37, 139);
            statusTextLabel.Margin = new Padding(2, 4, 2, 4);
            statusTextLabel.Name = "statusTextLabel";
            statusTextLabel.Size = new Size(49, 13);
            statusTextLabel.TabIndex = 7;
            statusTextLabel.Text = "Starting...";
            // 
            // marqueeProgressBarControl1
            // 
            marqueeProgressBarControl1.EditValue = 0;
            marqueeProgressBarControl1.Location = new Point(37, 160);
            marqueeProgressBarControl1.Margin = new Padding(2, 4, 2, 4);
            marqueeProgressBarControl1.Name = "marqueeProgressBarControl1";
            marqueeProgressBarControl1.Properties.LookAndFeel.SkinName = "Visual Studio 2013 Dark";
            marqueeProgressBarControl1.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
            marqueeProgressBarControl1.Properties.ProgressAnimationMode = DevExpress.Utils.Drawing.ProgressAnimationMode.Cycle;
            marqueeProgressBarControl1.Size = new Size(372, 10);
            marqueeProgressBarControl1.TabIndex = 10;
            // 
            // versionLabel
            // 
            versionLabel.Appearance.Font = new Font("Segoe UI Semibold", 10F, FontStyle.Regular, GraphicsUnit.Pixel);
            versionLabel.Appearance.ForeColor = Color.FromArgb(240, 240, 240);
            versionLabel.Appearance.Options.UseFont = true;
            versionLabel.Appearance.Options.UseForeColor = true;
            versionLabel.Appearance.Options.UseTextOptions = true;
            versionLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            versionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            versionLabel.Dock = DockStyle.Bottom;
            versionLabel.Location = new Point(0, 237);
            versionLabel.Margin = new Padding(2, 4, 2, 4);
            versionLabel.Name = "versionLabel";
            versionLabel.Size = new Size(446, 13);
            versionLabel.TabIndex = 92;
            versionLabel.Text = "1.0.0.0";
            // 
            // licenseLabel
            // 
            licenseLabel.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            licenseLabel.Appearance.ForeColor = Color.LightGreen;
            licenseLabel.Appearance.Options.UseFont = true;
            licenseLabel.Appearance.Options.UseForeColor = true;
            licenseLabel.Appearance.Options.UseTextOptions = true;
            licenseLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            licenseLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            licenseLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            licenseLabel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            licenseLabel.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.TopCenter;
            licenseLabel.Location = new Point(0, 178);
            licenseLabel.Margin = new Padding(2, 4, 2, 4);
            licenseLabel.Name = "licenseLabel";
            licenseLabel.Size = new Size(446, 20);
            licenseLabel.TabIndex = 94;
            // 
            // imageLabel
            // 
            imageLabel.Appearance.Options.UseTextOptions = true;
            imageLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            imageLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            imageLabel.Location = new Point(0, 205);
            imageLabel.Name = "imageLabel";
            imageLabel.Size = new Size(446, 25);
            imageLabel.TabIndex = 95;
            // 
            // rennoviaBitmap
            // 
            rennoviaBitmap.Cursor = Cursors.Default;
            rennoviaBitmap.Dock = DockStyle.Top;
            rennoviaBitmap.EditValue = resources.GetObject("rennoviaBitmap.EditValue");
            rennoviaBitmap.Location = new Point(0, 0);
            rennoviaBitmap.Margin = new Padding(2, 4, 2, 4);
            rennoviaBitmap.Name = "rennoviaBitmap";
            rennoviaBitmap.Properties.AllowFocused = false;
            rennoviaBitmap.Properties.Appearance.BackColor = Color.FromArgb(45, 45, 48);
            rennoviaBitmap.Properties.Appearance.Options.UseBackColor = true;
            rennoviaBitmap.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            rennoviaBitmap.Properties.ReadOnly = true;
            rennoviaBitmap.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Disabled;
            rennoviaBitmap.Properties.ShowMenu = false;
            rennoviaBitmap.Size = new Size(446, 150);
            rennoviaBitmap.TabIndex = 93;
            rennoviaBitmap.Visible = false;
            // 
            // dviewBitmap
            // 
            dviewBitmap.Cursor = Cursors.Default;
            dviewBitmap.EditValue = resources.GetObject("dviewBitmap.EditValue");
            dviewBitmap.Location = new Point(0, 0);
            dviewBitmap.Margin = new Padding(2, 4, 2, 4);
            dviewBitmap.Name = "dviewBitmap";
            dviewBitmap.Properties.AllowFocused = false;
            dviewBitmap.Properties.Appearance.BackColor = Color.FromArgb(45, 45, 48);
            dviewBitmap.Properties.Appearance.Options.UseBackColor = true;
            dviewBitmap.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            dviewBitmap.Properties.ReadOnly = true;
            dviewBitmap.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Disabled;
            dviewBitmap.Properties.ShowMenu = false;
            dviewBitmap.Size = new Size(446, 150);
            dviewBitmap.TabIndex = 96;
            dviewBitmap.Visible = false;
            // 
            // SplashScreenForm
            // 
            Appearance.BackColor = Color.FromArgb(45, 45, 48);
            Appearance.Options.UseBackColor = true;
            Appearance.Options.UseFont = true;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(446, 276);
            Controls.Add(imageLabel);
            Controls.Add(versionLabel);
            Controls.Add(marqueeProgressBarControl1);
            Controls.Add(statusTextLabel);
            Controls.Add(labelControl1);
            Controls.Add(licenseLabel);
            Controls.Add(rennoviaBitmap);
            Controls.Add(dviewBitmap);
            Font = new Font("Segoe UI Semibold", 8.25F);
            FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Shadow;
            FormBorderStyle = FormBorderStyle.None;
            IconOptions.Icon = (Icon)resources.GetObject("SplashScreenForm.IconOptions.Icon");
            IconOptions.ShowIcon = false;
            Margin = new Padding(2, 4, 2, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SplashScreenForm";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Splashscreen";
            ((System.ComponentModel.ISupportInitialize)marqueeProgressBarControl1.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)rennoviaBitmap.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)dviewBitmap.Properties).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
