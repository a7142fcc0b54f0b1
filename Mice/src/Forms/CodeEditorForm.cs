using DevExpress.XtraEditors;
using Mice.Utility;
using Mice.Utility.UI;
using ScintillaNET;
using System;
using System.Windows.Forms;

namespace Mice.Forms
{
    /// <summary>
    /// Edits the plain text of a Base64-stored script or parameter string in a code editor. The
    /// Python, MATLAB and elastix editor forms derive from it and say where the text is saved.
    /// </summary>
    internal partial class CodeEditorForm : XtraForm
    {
        private readonly Action<string> setValue;
        private bool saved;

        /// <summary>
        /// setValue receives the edited text Base64-encoded; without it the form only shows text.
        /// </summary>
        protected CodeEditorForm(string title, Lexer lexer, string base64Text, Action<string> setValue)
        {
            InitializeComponent();

            this.setValue = setValue;
            Text = title;
            codeEditor.Lexer = lexer;
            codeEditor.SaveRequest += saveButton_Click;
            saveButton.Visible = setValue != null;
            SetText(StringHelper.Base64Decode(base64Text ?? ""));
        }

        public void SetText(string text)
        {
            codeEditor.Text = text;
            // Loading raises the editor's change flag, so it is cleared to mark the text as saved.
            codeEditor.SetUnchanged();
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            if (setValue == null) return;
            setValue(StringHelper.Base64Encode(codeEditor.Text));
            saved = true;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CodeEditorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsaved edits are given up only after the user agrees.
            if (!saved && setValue != null && codeEditor.Changed)
            {
                if (!Dialog.Ask("Discard Changes?", "Are you sure you want to discard all changes?"))
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
