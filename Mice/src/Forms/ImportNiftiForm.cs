using DevExpress.XtraEditors;
using Mice.Controls;
using Mice.Utility.DataManagement;
using System.Drawing;
using System.Windows.Forms;

namespace Mice.Forms
{
    /// <summary>
    /// Window around ImportNiftiControl, which does the import of every NIfTI file under the
    /// folder into the given connection.
    /// </summary>
    internal partial class ImportNiftiForm : XtraForm
    {
        private ImportNiftiControl importControl;

        public ImportNiftiForm(DataConnection connection, string folder)
        {
            InitializeComponent();

            // The control sizes itself to its metadata rows, so the window takes its height.
            importControl = new ImportNiftiControl(connection, folder);
            ClientSize = new Size(importControl.Width, importControl.Height);
            importControl.Dock = DockStyle.Fill;
            Controls.Add(importControl);
        }
    }
}
