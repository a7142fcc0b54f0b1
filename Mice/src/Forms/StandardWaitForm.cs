using DevExpress.XtraWaitForm;

namespace Mice.Forms
{
    /// <summary>
    /// The "please wait" form that SplashScreenManager shows on its own thread during database
    /// updates and test generation; its description is set through SetWaitFormDescription.
    /// </summary>
    internal partial class StandardWaitForm : WaitForm
    {
        public StandardWaitForm()
        {
            InitializeComponent();
        }
    }
}
