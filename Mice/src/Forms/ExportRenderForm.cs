using DevExpress.XtraEditors;
using Mice.Controls;
using Mice.Utility.Painting;
using Mice.Utility.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mice.Forms
{
    /// <summary>
    /// Exports what the selected viewport shows: one image, or every frame (or slice, while slices
    /// play) as numbered images or as an animated GIF.
    /// </summary>
    internal partial class ExportRenderForm : XtraForm
    {
        private readonly VisualizationControl visualizationControl;

        public ExportRenderForm(VisualizationControl visualizationControl)
        {
            InitializeComponent();

            this.visualizationControl = visualizationControl;
            formatComboBox.SelectedIndex = 0;
        }

        private void formatComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            delayEdit.Enabled = repeatCheck.Enabled = formatComboBox.SelectedIndex == 1;
        }

        private void exportButton_Click(object sender, EventArgs e)
        {
            bool gif = formatComboBox.SelectedIndex == 1;
            if (!Dialog.SaveFile(gif ? "gif" : "png", out FileInfo fi)) return;

            List<Bitmap> images = visualizationControl.GetImages();
            if (images.Count == 0)
            {
                Dialog.Message("Export", "There is no viewport to export.");
                return;
            }

            try
            {
                if (gif)
                {
                    GifHelper.Save(images, (ushort)delayEdit.Value, repeatCheck.Checked, fi.FullName);
                }
                else if (images.Count == 1)
                {
                    images[0].Save(fi.FullName, ImageFormat.Png);
                }
                else
                {
                    // Several frames become name_0001.png, name_0002.png and so on beside the chosen name.
                    string stem = Path.Combine(fi.DirectoryName, Path.GetFileNameWithoutExtension(fi.Name));
                    for (int i = 0; i < images.Count; i++)
                    {
                        images[i].Save(stem + "_" + (i + 1).ToString("D4") + ".png", ImageFormat.Png);
                    }
                }
                Close();
            }
            catch (Exception ex)
            {
                Dialog.Message("Export Error", ex.Message);
            }
        }
    }
}
