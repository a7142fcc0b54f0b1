using DevExpress.XtraEditors;
using System;
using System.Diagnostics;
using System.Drawing;

namespace Mice.Forms
{
    /// <summary>
    /// Tells the user that a feature needs a higher licence; the premium button opens the same page
    /// as the main window's GET PREMIUM button.
    /// </summary>
    internal partial class LicenseNoticeForm : XtraForm
    {
        public LicenseNoticeForm(string message) : this("License", message)
        {
        }

        public LicenseNoticeForm(string title, string message)
        {
            InitializeComponent();

            Text = title;
            messageLabel.Text = message;
            ClientSize = new Size(ClientSize.Width, messageLabel.Bottom + 56);
        }

        private void premiumButton_Click(object sender, EventArgs e)
        {
            Process.Start(Utility.IO.Folders.Shell("https://service.vendor.example/?t=premium"));
        }
    }
}
