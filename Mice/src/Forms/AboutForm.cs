/*
 * Runs the About splash screen, showing license text and badges, choosing one of two logo pictures
 * from a license feature check, and writing the version label. The parameterless constructor sets
 * only the version, so both pictures stay hidden as designed. The two link labels open modal
 * viewers. One shows every text file in the PackageLicenses folder joined into one document, and
 * the other shows a disclaimer form.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraSplashScreen;

namespace Mice.Forms
{
    internal partial class AboutForm : SplashScreen
    {
        private IContainer components = null;

        public AboutForm(string licenseText)
        {
            InitializeComponent();

            this.licenseLabel.Text = licenseText;
            this.imageLabel.Text = "";
            this.imageLabel.ImageOptions.Image = Utility.Painting.BadgeGenerator.GenerateLicenseBadges();

            // When the DVIEW feature is present, the DVIEW picture is made visible; otherwise the
            // other logo is. Each call shows one picture and hides neither.
            SetLogo(Rennovia.Licensing.LicenseManager.HasFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.DVIEW));

            SetVersion();
        }

        public void SetLogo(bool dview)
        {
            if (dview)
            {
                this.dviewBitmap.Visible = true;
            }
            else
            {
                this.rennoviaBitmap.Visible = true;
            }
        }

        public AboutForm()
        {
            InitializeComponent();
            SetVersion();
        }

        private void SetVersion()
        {
            Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
            // The suffix is added when the assembly file's ProductName contains "beta" in any
            // case. For example, ProductVersion 2.1.0 with such a name gives "v 2.1.0 [BETA]".
            this.versionLabel.Text = "v " + Application.ProductVersion + (FileVersionInfo.GetVersionInfo(a.Location).ProductName.ToLower().Contains("beta") ? " [BETA]" : "");
        }

        public void SetUnknownLicense()
        {
            this.licenseLabel.ForeColor = Color.PaleVioletRed;
            this.licenseLabel.Text = "License Validation Error";
            // Pumps pending messages so the changed label can repaint before the caller continues.
            Application.DoEvents();
        }

        private void ShowText(string title, string filename)
        {
            TextViewerForm t = new TextViewerForm();
            t.SetText(title,File.ReadAllLines(filename,System.Text.Encoding.Default));
            t.ShowDialog();
        }

        private string BuildLicenseDocument()
        {
            string[] files = Directory.GetFiles("PackageLicenses","*.txt");
            StringBuilder sb = new StringBuilder();
            
            foreach(string s in files)
            {
                FileInfo fi = new FileInfo(s);
                // Each file gets a three-line banner. Its name without ".txt" is framed by hash
                // marks, with a spacer line of hashes built to the title's exact length above and
                // below.
                string title = "############################### " + fi.Name.Replace(".txt","").Trim() + " ###############################";
                string spacer = "";

                for(int i=0;i<title.Length;i++)
                {
                    spacer += "#";
                }

                sb.AppendLine(spacer);
                sb.AppendLine(title);
                sb.AppendLine(spacer);
                sb.AppendLine("");

                string[] header = File.ReadAllLines(s);
                foreach(string sx in header)
                {
                    // Strips the literal two-character sequences backslash-n and backslash-r from
                    // each line; the real line breaks were already split off by ReadAllLines.
                    sb.AppendLine(sx.Replace("\\n","").Replace("\\r",""));
                }

                sb.AppendLine("");
            }

            return sb.ToString();
        }

        private void labelControl1_Click(object sender, EventArgs e)
        {
            TextViewerForm t = new TextViewerForm();
            t.SetText("Third-party licenses", BuildLicenseDocument());
            t.ShowDialog();
        }

        private void labelControl5_Click(object sender, EventArgs e)
        {
            DisclaimerForm df = new DisclaimerForm(true);
            df.ShowDialog();
        }
    }
}
