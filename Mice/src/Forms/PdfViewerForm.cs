using DevExpress.XtraEditors;
using Mice.Utility.IO;
using Mice.Utility.UI;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Mice.Forms
{
    /// <summary>
    /// Lists the PDF documents shipped beside the program, such as the user manual, and opens the
    /// chosen one in the system's PDF viewer.
    /// </summary>
    internal partial class PdfViewerForm : XtraForm
    {
        public PdfViewerForm()
        {
            InitializeComponent();

            documentListBox.Items.AddRange(Directory.GetFiles(Folders.ApplicationFolder, "*.pdf").Select(Path.GetFileName).ToArray());
            if (documentListBox.ItemCount > 0)
            {
                documentListBox.SelectedIndex = 0;
            }
            else
            {
                infoLabel.Text = "No manual was found in " + Folders.ApplicationFolder + ".";
                openButton.Enabled = false;
            }
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            if (documentListBox.SelectedItem == null) return;
            try
            {
                Process.Start(Folders.Shell(Path.Combine(Folders.ApplicationFolder, documentListBox.SelectedItem.ToString())));
                Close();
            }
            catch (Exception ex)
            {
                Dialog.Message("Error", ex.Message);
            }
        }
    }
}
