// Stand-in for DevExpress WinForms controls: splash screens, wait forms and the progress panel.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraWaitForm;

namespace DevExpress.XtraWaitForm
{
    /// <summary>A caption, a description and a marquee bar.</summary>
    public class ProgressPanel : Control
    {
        readonly Label caption = new Label { Dock = DockStyle.Top, TextAlign = ContentAlignment.BottomCenter, Height = 24 };
        readonly Label description = new Label { Dock = DockStyle.Top, TextAlign = ContentAlignment.TopCenter, Height = 20 };
        readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top, Style = ProgressBarStyle.Marquee, Height = 8 };

        public ProgressPanel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = SkinPalette.Back;
            ForeColor = SkinPalette.Fore;
            var box = new Panel { Width = 260, Height = 56, Anchor = AnchorStyles.None };
            box.Controls.Add(bar); box.Controls.Add(description); box.Controls.Add(caption);
            Controls.Add(box);
            caption.Text = "Please Wait";
            description.Text = "Loading ...";
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
            Resize += (s, e) => box.Location = new Point((Width - box.Width) / 2, (Height - box.Height) / 2);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public int BarAnimationElementThickness { get; set; }
        public ContentAlignment ContentAlignment { get; set; }
        public int LineAnimationElementHeight { get; set; }
        public int RingAnimationDiameter { get; set; }

        public string Description { get => description.Text; set => description.Text = value; }
    }

    /// <summary>A small borderless "please wait" form.</summary>
    public class WaitForm : XtraForm
    {
        readonly ProgressPanel panel = new ProgressPanel { Dock = DockStyle.Fill };

        public WaitForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(300, 90);
            Controls.Add(panel);
        }

        public virtual void SetDescription(string description) { panel.Description = description; }
    }
}

namespace DevExpress.XtraSplashScreen
{
    /// <summary>A borderless form shown at the centre of the screen.</summary>
    public class SplashScreen : XtraForm
    {
        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }
    }

    /// <summary>Shows a wait or splash form on a thread of its own and closes it again.</summary>
    public class SplashScreenManager : Component
    {
        static Form form;

        public static SplashScreenManager Default { get; private set; }

        public static void RegisterUserSkins(Assembly assembly) { SkinManager.Default.RegisterAssembly(assembly); }

        public static void ShowForm(Type formType)
        {
            CloseForm();
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                Form f = (Form)Activator.CreateInstance(formType);
                f.Shown += (s, e) => ready.Set();
                form = f;
                Application.Run(f);
                ready.Set();
            }) { IsBackground = true, Name = "SplashScreen" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne(5000);
            Default = new SplashScreenManager();
        }

        public static void CloseForm()
        {
            Form f = form;
            form = null;
            Default = null;
            if (f != null && !f.IsDisposed && f.IsHandleCreated) f.BeginInvoke((Action)f.Close);
        }

        /// <summary>Closing when no form is shown is never an error here, so the flag changes nothing.</summary>
        public static void CloseForm(bool throwExceptionIfAlreadyClosed) { CloseForm(); }

        public void SetWaitFormDescription(string description)
        {
            if (form is WaitForm w && w.IsHandleCreated) w.BeginInvoke((Action)(() => w.SetDescription(description)));
        }
    }
}

namespace DevExpress.XtraEditors.Popup { public static class NamespaceMarker { } }
namespace DevExpress.XtraEditors.DXErrorProvider { public static class NamespaceMarker { } }
namespace DevExpress.XtraEditors.ButtonPanel { public static class NamespaceMarker { } }
namespace DevExpress.XtraExport { public static class NamespaceMarker { } }
namespace DevExpress.XtraSearchLookUpGrid { public static class NamespaceMarker { } }
