using DevExpress.XtraEditors;
using Mice.Nodes;
using Mice.Types;
using ScintillaNET;
using System;

namespace Mice.Forms
{
    /// <summary>
    /// MATLAB script editor for a node's Script or a MatlabString setting.
    /// </summary>
    internal class MatlabEditorForm : CodeEditorForm
    {
        /// <summary>
        /// The editor, when given, is read and written instead of the node.
        /// </summary>
        public MatlabEditorForm(BaseEdit editor, NodeMatlabProcessor node)
            : base("MATLAB Script", Lexer.Matlab,
                  editor != null ? editor.EditValue?.ToString() : (string)node.Script,
                  editor != null ? (Action<string>)(s => editor.EditValue = new MatlabString(s)) : s => node.Script = s)
        {
        }
    }
}
