using DevExpress.XtraEditors;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility;
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Mice.Forms
{
    /// <summary>
    /// Table editor for the phantom's tissue parameters, one row per tissue. The table is stored
    /// back in the form DataTableString reads: cells joined by ';', rows by "&lt;@&gt;", Base64.
    /// </summary>
    internal partial class TissueParametersEditorForm : XtraForm
    {
        private readonly BaseEdit editor;
        private readonly NodePhantomBrainwebMR node;
        private readonly DataTable table;

        /// <summary>
        /// The editor, when given, is read and written instead of the node.
        /// </summary>
        public TissueParametersEditorForm(BaseEdit editor, NodePhantomBrainwebMR node)
        {
            InitializeComponent();

            this.editor = editor;
            this.node = node;
            table = (editor != null ? (DataTableString)editor.EditValue : node.Parameters).ToDataTable();
            gridControl.DataSource = table;
        }

        private string ToText()
        {
            // Numbers are written with the invariant culture, the culture the program runs under.
            var lines = new[] { string.Join(";", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) }
                .Concat(table.Rows.Cast<DataRow>().Select(r => string.Join(";", r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
            return StringHelper.Base64Encode(string.Join("<@>", lines));
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            if (editor != null)
            {
                editor.EditValue = new DataTableString(ToText());
            }
            else
            {
                node.Parameters = ToText();
            }
            Close();
        }
    }
}
