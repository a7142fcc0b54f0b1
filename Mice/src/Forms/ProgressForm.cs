using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace Mice.Forms
{
    /// <summary>
    /// Small modeless window shown while a long task runs on the UI thread. It shows itself on
    /// construction; SetStatus repaints at once, and Stop closes it.
    /// </summary>
    internal partial class ProgressForm : XtraForm
    {
        public ProgressForm(string title)
        {
            InitializeComponent();

            Text = title;
            Show();
            // The caller keeps the UI thread busy, so messages are pumped here to paint the window.
            Application.DoEvents();
        }

        public void SetStatus(string status)
        {
            statusLabel.Text = status;
            Application.DoEvents();
        }

        public void Stop()
        {
            Close();
        }
    }
}
