using DevExpress.XtraEditors;
using Mice.Nodes;
using Mice.Types;
using ScintillaNET;
using System;

namespace Mice.Forms
{
    /// <summary>
    /// Editor for elastix parameter text, "(Name value ...)" lines with "//" comments, held by a
    /// node's Parameters or an ElastixString setting.
    /// </summary>
    internal class ElastixEditorForm : CodeEditorForm
    {
        /// <summary>
        /// The editor, when given, is read and written instead of the node.
        /// </summary>
        public ElastixEditorForm(BaseEdit editor, NodeElastixProcessor node)
            : base("Elastix Parameters", Lexer.Cpp,
                  editor != null ? editor.EditValue?.ToString() : (string)node.Parameters,
                  editor != null ? (Action<string>)(s => editor.EditValue = new ElastixString(s)) : s => node.Parameters = s)
        {
        }
    }
}
