using CefSharp.WinForms;
using DevExpress.XtraEditors;
using Mice.Utility.Internet;

namespace Mice.Forms
{
    /// <summary>
    /// Shows the licence vendor's sign-up page, where a licence account is created; keys are then
    /// entered in ActivateLicenseForm.
    /// </summary>
    internal partial class RegisterForm : XtraForm
    {
        public RegisterForm()
        {
            InitializeComponent();

            ChromiumWebBrowser browser = BrowserFactory.CreateStandardBrowser("https://service.licensing.example/?t=signup");
            browserPanel.Controls.Add(browser);
        }
    }
}
