using DevExpress.XtraEditors;

namespace Mice.Forms
{
    /// <summary>
    /// Asks for one line of text, pre-filled with the current value; NewName holds the text as
    /// typed.
    /// </summary>
    internal partial class GetStringForm : XtraForm
    {
        public GetStringForm(string title, string value)
        {
            InitializeComponent();

            Text = title;
            textEdit.Text = value;
        }

        public string NewName
        {
            get { return textEdit.Text; }
        }
    }
}
