/*
 * Shows a modal dialog where the user enters a license key next to an embedded browser that loads
 * a signup page. Typing in the key box enables Activate once the key is long enough. Clicking
 * Activate runs LicenseManager calls on the UI thread: it stores the key, checks activation, and
 * falls back to a full activation with the same key. On success the licensee's name is shown and
 * the dialog returns OK; on failure the earlier key is put back. A progress overlay covers the
 * form until the browser reports a finished frame load.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CefSharp.WinForms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraWaitForm;
using Mice.Utility.Internet;
using Rennovia.Licensing;

namespace Mice
{
	/// <summary>
	/// Modal dialog that activates a license key; DialogResult is OK only after a key passes the
	/// activation check.
	/// </summary>
	internal class ActivateLicenseForm : XtraForm
	{
		/// <summary>
		/// Created in the constructor rather than the designer; its FrameLoadEnd event is what
		/// removes the progress overlay.
		/// </summary>
		private ChromiumWebBrowser Browser;
		private System.ComponentModel.IContainer components;
		private SimpleButton activateButton;
		private Label textLabel;
		private SimpleButton cancelbutton;
		private Label statusLabel;
		private TextEdit textEdit1;
		private PanelControl browserPanel;
		private ProgressPanel progressPanel1;
		private LabelControl labelControl2;
		private LabelControl labelControl3;
		private LabelControl titleLabel;

		public string ID { get; set; }

		public ActivateLicenseForm(string title = null, string text = null)
		{
			InitializeComponent();
			statusLabel.Text = "";
			if (title != null) titleLabel.Text = title;
			if (text != null) textLabel.Text = text;

			// Runs after InitializeComponent because browserPanel must already exist to host the
			// browser.
			Browser = BrowserFactory.CreateStandardBrowser("https://service.licensing.example/?t=signup");
			Browser.FrameLoadEnd += Browser_FrameLoadEnd;
			browserPanel.Controls.Add(Browser);
		}

		private void Browser_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
		{
			// FrameLoadEnd can arrive off the UI thread, so the progress panel is hidden through
			// BeginInvoke there.
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() =>
				{
					progressPanel1.Visible = false;
				}));
			}
			else
			{
				progressPanel1.Visible = false;
			}
		}

		public void SetLicKey(string text)
		{
			// Throws if text is null; the trimmed key fires EditValueChanged, which decides
			// whether Activate is enabled.
			textEdit1.Text = text.Trim();
		}

		private void activateButton_Click(object sender, EventArgs e)
		{
			textEdit1.Enabled = false;
			activateButton.Enabled = false;
			cancelbutton.Enabled = false;
			browserPanel.Visible = false;
			statusLabel.ForeColor = Color.White;
			statusLabel.Text = "Activating...";
			// Pumps messages so the disabled controls and status text paint before the blocking
			// license calls run on the UI thread.
			Application.DoEvents();

			string key = textEdit1.Text.Trim();
			// Read before SetLicenseKey overwrites it, so the failure branch can restore it.
			string previous = LicenseManager.GetLicenseKey();

			// First tries the key as stored; only if that fails is a full activation attempted
			// with the same key.
			bool flag = LicenseManager.SetLicenseKey(key) && LicenseManager.CheckCryptlexLicenseActivation();
			if (!flag) flag = LicenseManager.ActivateCryptlexLicense(key) && LicenseManager.CheckCryptlexLicenseActivation();

			if (flag)
			{
				statusLabel.ForeColor = Color.LightGreen;
				statusLabel.Text = "Licensed to " + LicenseManager.GetName() + ".";
				Application.DoEvents();
				// Holds the success message on screen for three seconds; the UI is frozen
				// meanwhile.
				System.Threading.Thread.Sleep(3000);
				// Re-enabling Close with an OK result means dismissing the dialog that way after
				// success still reports OK.
				cancelbutton.Enabled = true;
				cancelbutton.DialogResult = DialogResult.OK;
				// Setting DialogResult on a modal form closes it, so the return ends the handler
				// with the dialog already closing.
				DialogResult = DialogResult.OK;
				return;
			}
			else
			{
				statusLabel.ForeColor = Color.PaleVioletRed;
				statusLabel.Text = "Could not activate license.";
				// On failure the earlier key is restored and rechecked so a bad entry does not
				// replace the previous license state.
				LicenseManager.SetLicenseKey(previous);
				LicenseManager.CheckCryptlexLicenseActivation();
				browserPanel.Visible = true;
				textEdit1.Enabled = true;
				activateButton.Enabled = true;
				cancelbutton.Enabled = true;
			}
		}

		private void textEdit1_EditValueChanged(object sender, EventArgs e)
		{
			// Activate stays disabled below 32 characters; the edit mask limits input to letters,
			// digits and hyphens.
			activateButton.Enabled = textEdit1.Text.Length >= 32;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void LabelControl2_HyperlinkClick(object sender, DevExpress.Utils.HyperlinkClickEventArgs e)
		{
			// Drops TopMost so the opened browser window is not hidden behind this dialog.
			TopMost = false;
			System.Diagnostics.Process.Start(Utility.IO.Folders.Shell(e.Link));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. progressPanel1 is added to Controls first, which puts it on top of the
		/// z-order, so it covers the whole form until Browser_FrameLoadEnd hides it. Both hyperlink
		/// labels share one click handler.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivateLicenseForm));
			activateButton = new SimpleButton();
			textLabel = new Label();
			cancelbutton = new SimpleButton();
			statusLabel = new Label();
			textEdit1 = new TextEdit();
			browserPanel = new PanelControl();
			progressPanel1 = new ProgressPanel();
			labelControl2 = new LabelControl();
			labelControl3 = new LabelControl();
			titleLabel = new LabelControl();
			((System.ComponentModel.ISupportInitialize)(textEdit1.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(browserPanel)).BeginInit();
			SuspendLayout();
			// 
			// activateButton
			// 
			activateButton.AllowFocus = false;
			activateButton.Appearance.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
			activateButton.Appearance.Options.UseFont = true;
			activateButton.Enabled = false;
			activateButton.Location = new Point(68, 193);
			activateButton.Name = "activateButton";
			activateButton.Size = new Size(424, 26);
			activateButton.TabIndex = 1;
			activateButton.Text = "Activate";
			activateButton.Click += new EventHandler(activateButton_Click);
			// 
			// textLabel
			// 
			textLabel.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
			textLabel.Location = new Point(68, 98);
			textLabel.Name = "textLabel";
			textLabel.Size = new Size(424, 64);
			textLabel.TabIndex = 2;
			textLabel.Text = "This copy of mice toolkit has not been activated or has expired, to activate this copy please enter your license key.";
			// 
			// cancelbutton
			// 
			cancelbutton.AllowFocus = false;
			cancelbutton.Appearance.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
			cancelbutton.Appearance.Options.UseFont = true;
			cancelbutton.DialogResult = DialogResult.Cancel;
			cancelbutton.Location = new Point(68, 642);
			cancelbutton.Name = "cancelbutton";
			cancelbutton.Size = new Size(87, 26);
			cancelbutton.TabIndex = 6;
			cancelbutton.Text = "Close";
			// 
			// statusLabel
			// 
			statusLabel.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
			statusLabel.Location = new Point(68, 222);
			statusLabel.Name = "statusLabel";
			statusLabel.Size = new Size(424, 31);
			statusLabel.TabIndex = 8;
			statusLabel.Text = "Idle";
			statusLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// textEdit1
			// 
			textEdit1.Location = new Point(68, 163);
			textEdit1.Name = "textEdit1";
			textEdit1.Properties.Appearance.Font = new Font("Consolas", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
			textEdit1.Properties.Appearance.Options.UseFont = true;
			textEdit1.Properties.Mask.EditMask = "[a-zA-Z0-9-]*";
			textEdit1.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
			textEdit1.Properties.MaxLength = 512;
			textEdit1.Size = new Size(424, 24);
			textEdit1.TabIndex = 9;
			textEdit1.EditValueChanged += new EventHandler(textEdit1_EditValueChanged);
			// 
			// browserPanel
			// 
			browserPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			browserPanel.Dock = DockStyle.Right;
			browserPanel.Location = new Point(459, 0);
			browserPanel.Name = "browserPanel";
			browserPanel.Size = new Size(681, 724);
			browserPanel.TabIndex = 20;
			// 
			// progressPanel1
			// 
			progressPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			progressPanel1.Appearance.BackColor = Color.Transparent;
			progressPanel1.Appearance.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			progressPanel1.Appearance.Options.UseBackColor = true;
			progressPanel1.Appearance.Options.UseFont = true;
			progressPanel1.BarAnimationElementThickness = 2;
			progressPanel1.ContentAlignment = ContentAlignment.MiddleCenter;
			progressPanel1.LineAnimationElementHeight = 15;
			progressPanel1.Location = new Point(12, 2);
			progressPanel1.Name = "progressPanel1";
			progressPanel1.RingAnimationDiameter = 90;
			progressPanel1.Size = new Size(1116, 700);
			progressPanel1.TabIndex = 0;
			progressPanel1.Text = "progressPanel";
			// 
			// labelControl2
			// 
			labelControl2.AllowHtmlString = true;
			labelControl2.Appearance.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
			labelControl2.Appearance.Options.UseFont = true;
			labelControl2.AutoSizeMode = LabelAutoSizeMode.Vertical;
			labelControl2.Location = new Point(67, 266);
			labelControl2.Name = "labelControl2";
			labelControl2.Size = new Size(425, 38);
			labelControl2.TabIndex = 0;
			labelControl2.Text = "If you already have a license account and want to view your license keys you can do so <href=\"https://license.licensing.example\">HERE</href>. ";
			labelControl2.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(LabelControl2_HyperlinkClick);
			// 
			// labelControl3
			// 
			labelControl3.AllowHtmlString = true;
			labelControl3.Appearance.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
			labelControl3.Appearance.Options.UseFont = true;
			labelControl3.AutoSizeMode = LabelAutoSizeMode.Vertical;
			labelControl3.Location = new Point(67, 329);
			labelControl3.Name = "labelControl3";
			labelControl3.Size = new Size(425, 171);
			labelControl3.TabIndex = 21;
			labelControl3.Text = resources.GetString("labelControl3.Text");
			labelControl3.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(LabelControl2_HyperlinkClick);
			// 
			// titleLabel
			// 
			titleLabel.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
			titleLabel.Appearance.Font = new Font("Segoe UI", 27.75F, FontStyle.Bold);
			titleLabel.Appearance.Options.UseFont = true;
			titleLabel.ImageAlignToText = ImageAlignToText.LeftCenter;
			titleLabel.ImageOptions.Alignment = ContentAlignment.MiddleLeft;
			titleLabel.ImageOptions.Image = ((Image)(resources.GetObject("titleLabel.ImageOptions.Image")));
			titleLabel.Location = new Point(68, 45);
			titleLabel.Name = "titleLabel";
			titleLabel.Size = new Size(216, 50);
			titleLabel.TabIndex = 22;
			titleLabel.Text = "Activation";
			// 
			// ActivateLicenseForm
			// 
			Appearance.Options.UseFont = true;
			AutoScaleDimensions = new SizeF(7F, 15F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1140, 724);
			Controls.Add(progressPanel1);
			Controls.Add(titleLabel);
			Controls.Add(labelControl3);
			Controls.Add(labelControl2);
			Controls.Add(textEdit1);
			Controls.Add(statusLabel);
			Controls.Add(cancelbutton);
			Controls.Add(textLabel);
			Controls.Add(activateButton);
			Controls.Add(browserPanel);
			Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
			FormBorderEffect = FormBorderEffect.Shadow;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			MinimumSize = new Size(1150, 727);
			Name = "ActivateLicenseForm";
			StartPosition = FormStartPosition.CenterScreen;
			TopMost = true;
			((System.ComponentModel.ISupportInitialize)(textEdit1.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(browserPanel)).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
