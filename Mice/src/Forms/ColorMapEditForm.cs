using DevExpress.XtraEditors;
using Mice.Visualization;
using System;
using System.Windows.Forms;

namespace Mice.Forms
{
    /// <summary>
    /// Edits a colour map's points in a ColorEdit. Map keeps the map given to SetMap until OK
    /// replaces it with the edited one under the same name.
    /// </summary>
    internal partial class ColorMapEditForm : XtraForm
    {
        public ColorMap Map { get; private set; }

        public ColorMapEditForm()
        {
            InitializeComponent();
        }

        public void SetMap(ColorMap map)
        {
            Map = map;
            colorEdit.SetTransferFunction(map.Function);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The edited points keep the range of the map they were loaded from.
            Map = new ColorMap(Map.Name, colorEdit.GetTransferFunction());
            DialogResult = DialogResult.OK;
        }
    }
}
