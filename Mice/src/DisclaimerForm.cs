/*
 * Shows license.txt from the program's own folder in a read-only text viewer inside a dark-themed
 * dialog. The constructor first builds the layout, then docks a TextViewerControl in the panel.
 * With showOnly, only a Close button is left. OnShown loads the text, or closes the dialog with
 * Cancel if reading fails. The buttons carry OK and Cancel as their DialogResult, so either one
 * ends a ShowDialog call with that result.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using DevExpress.XtraEditors;
using System.Windows.Forms.VisualStyles;
using System.Reflection;
using Mice.Controls;

namespace Mice
{
	internal class DisclaimerForm : XtraForm
	{
		public TextViewerControl textViewer;
		private System.ComponentModel.IContainer components;
		private SimpleButton acceptButton;
		private SimpleButton declineButton;
		private PanelControl panelControl1;

		public DisclaimerForm(bool showOnly)
		{
			// InitializeComponent must run first, because it creates panelControl1, which the
			// viewer is added to.
			InitializeComponent();
			textViewer = new TextViewerControl();
			textViewer.Dock = DockStyle.Fill;
			panelControl1.Controls.Add(textViewer);

			if (!showOnly)
			{
				FieldInfo scrollHelper = typeof(MemoEdit).GetField("scrollHelper", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			else
			{
				// Only the decline button is left, and its DialogResult stays Cancel, so closing a
				// view-only dialog still returns Cancel.
				acceptButton.Visible = false;
				declineButton.Text = "Close";
			}

		}

		private void VScroll_ValueChanged(object sender, EventArgs e)
		{
			DevExpress.XtraEditors.VScrollBar vs = (DevExpress.XtraEditors.VScrollBar)sender;
			acceptButton.Enabled = vs.Value == vs.Maximum - vs.LargeChange + 1;
		}

		static Encoding GetEncoding(string filename)
		{
			// Read the BOM
			var bom = new byte[4];
			using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				file.Read(bom, 0, 4);
			}

			// Analyze the BOM
			if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;
			if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;
			if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0) return Encoding.UTF32; //UTF-32LE
			if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
			if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
			if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new UTF32Encoding(true, true); //UTF-32BE
			return Encoding.ASCII;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			try
			{
				// The path is built from the folder of the executing assembly, not the working
				// directory, so license.txt is found wherever the program is started from.
				string text = File.ReadAllText(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\license.txt");
				textViewer.Text = text;
				textViewer.ReadOnly = true;
			}
			catch
			{
				// Any failure, such as a missing file, ends the dialog with Cancel, so a caller
				// that checks for OK treats it like a decline.
				DialogResult = DialogResult.Cancel;
				Close();
			}
			BringToFront();
			// Finds this form among the open forms by its Name, set to "DisclaimerForm" in
			// InitializeComponent, and activates it.
			Application.OpenForms[this.Name].Activate();
		}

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisclaimerForm));
			acceptButton = new SimpleButton();
			declineButton = new SimpleButton();
			panelControl1 = new PanelControl();
			((System.ComponentModel.ISupportInitialize)(panelControl1)).BeginInit();
			SuspendLayout();
			// 
			// acceptButton
			// 
			acceptButton.AllowFocus = false;
			acceptButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			acceptButton.Appearance.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			acceptButton.Appearance.ForeColor = Color.FromArgb(240, 240, 240);
			acceptButton.Appearance.Options.UseFont = true;
			acceptButton.Appearance.Options.UseForeColor = true;
			acceptButton.AppearanceDisabled.ForeColor = Color.FromArgb(64, 64, 64);
			acceptButton.AppearanceDisabled.Options.UseForeColor = true;
			acceptButton.DialogResult = DialogResult.OK;
			acceptButton.Location = new Point(12, 536);
			acceptButton.Name = "acceptButton";
			acceptButton.Size = new Size(75, 23);
			acceptButton.TabIndex = 0;
			acceptButton.Text = "I Agree";
			// 
			// declineButton
			// 
			declineButton.AllowFocus = false;
			declineButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			declineButton.Appearance.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
			declineButton.Appearance.ForeColor = Color.FromArgb(240, 240, 240);
			declineButton.Appearance.Options.UseFont = true;
			declineButton.Appearance.Options.UseForeColor = true;
			declineButton.DialogResult = DialogResult.Cancel;
			declineButton.Location = new Point(732, 536);
			declineButton.Name = "declineButton";
			declineButton.Size = new Size(75, 23);
			declineButton.TabIndex = 1;
			declineButton.Text = "Cancel";
			// 
			// panelControl1
			// 
			panelControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			panelControl1.Location = new Point(12, 12);
			panelControl1.Name = "panelControl1";
			panelControl1.Size = new Size(795, 514);
			panelControl1.TabIndex = 2;
			// 
			// DisclaimerForm
			// 
			Appearance.BackColor = Color.FromArgb(45, 45, 48);
			Appearance.Options.UseBackColor = true;
			AutoScaleMode = AutoScaleMode.None;
			ClientSize = new Size(819, 567);
			ControlBox = false;
			Controls.Add(panelControl1);
			Controls.Add(declineButton);
			Controls.Add(acceptButton);
			FormBorderEffect = FormBorderEffect.Shadow;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			IconOptions.Icon = ((Icon)(resources.GetObject("DisclaimerForm.IconOptions.Icon")));
			IconOptions.ShowIcon = false;
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(548, 448);
			Name = "DisclaimerForm";
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterScreen;
			Text = " Software License Agreement";
			TopMost = true;
			((System.ComponentModel.ISupportInitialize)(panelControl1)).EndInit();
			ResumeLayout(false);
		}
	}
}
