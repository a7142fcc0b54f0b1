using DevExpress.XtraEditors;
using System.Drawing;
using System.Windows.Forms;

namespace Mice.Forms
{
    /// <summary>
    /// Message box with one, two or three buttons. One caption gives OK; two give OK and Cancel;
    /// three give Yes, No and Cancel.
    /// </summary>
    internal partial class DialogForm : XtraForm
    {
        public DialogForm(string title, string message, string okText = "OK", string noText = null, string cancelText = null)
        {
            InitializeComponent();

            Text = title;
            messageLabel.Text = message;
            okButton.Text = okText;

            if (noText != null)
            {
                noButton.Text = noText;
                noButton.Visible = true;
                noButton.DialogResult = cancelText == null ? DialogResult.Cancel : DialogResult.No;
                CancelButton = noButton;
            }

            if (cancelText != null)
            {
                okButton.DialogResult = DialogResult.Yes;
                cancelButton.Text = cancelText;
                cancelButton.Visible = true;
                CancelButton = cancelButton;
            }

            // The label wraps at its fixed width and grows downwards; the form follows it.
            ClientSize = new Size(ClientSize.Width, messageLabel.Bottom + buttonPanel.Height + 16);
        }
    }
}
