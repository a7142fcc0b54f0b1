using DevExpress.XtraEditors;
using Mice.Visualization;
using System;
using System.Windows.Forms;

namespace Mice.Forms
{
    /// <summary>
    /// Lets the user pick one of the predefined colour maps, with a preview of the selected one.
    /// </summary>
    internal partial class ColorMapForm : XtraForm
    {
        public ColorMapForm()
        {
            InitializeComponent();

            mapListBox.DisplayMember = "Name";
            mapListBox.DataSource = ColorMap.GetAll();
        }

        public ColorMap GetSelectedMap()
        {
            return (ColorMap)mapListBox.SelectedItem;
        }

        private void mapListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            okButton.Enabled = mapListBox.SelectedItem != null;
            if (mapListBox.SelectedItem != null)
            {
                previewEdit.Image = GetSelectedMap().GenerateBitmap(previewEdit.Width, previewEdit.Height);
            }
        }

        private void mapListBox_DoubleClick(object sender, EventArgs e)
        {
            if (mapListBox.SelectedItem != null)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
