using DevExpress.XtraEditors;
using Mice.Nodes;
using Mice.Types;
using ScintillaNET;
using System;

namespace Mice.Forms
{
    /// <summary>
    /// Python script editor for a node's Script or a PythonString setting; without either it only
    /// shows code, such as the generated machine-learning model.
    /// </summary>
    internal class PythonEditorForm : CodeEditorForm
    {
        public PythonEditorForm() : base("Python Code", Lexer.Python, null, null)
        {
        }

        /// <summary>
        /// The editor, when given, is read and written instead of the node.
        /// </summary>
        public PythonEditorForm(BaseEdit editor, NodePythonProcessor node)
            : base("Python Script", Lexer.Python,
                  editor != null ? editor.EditValue?.ToString() : (string)node.Script,
                  editor != null ? (Action<string>)(s => editor.EditValue = new PythonString(s)) : s => node.Script = s)
        {
        }
    }
}
