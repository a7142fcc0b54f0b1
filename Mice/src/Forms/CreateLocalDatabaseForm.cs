using DevExpress.XtraEditors;
using Mice.Utility.DataManagement;
using Mice.Utility.UI;
using System;
using System.IO;

namespace Mice.Forms
{
    /// <summary>
    /// Creates a new, empty SQLite database file and offers it as a connection. Connection stays
    /// null unless the file was created.
    /// </summary>
    internal partial class CreateLocalDatabaseForm : XtraForm
    {
        public DataConnection Connection { get; private set; }

        public CreateLocalDatabaseForm()
        {
            InitializeComponent();
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            if (Dialog.SaveFile("sqlite", out FileInfo fi))
            {
                pathEdit.Text = fi.FullName;
                // The file name is offered as the connection name until the user types one.
                if (nameEdit.Text.Trim().Length == 0)
                    nameEdit.Text = Path.GetFileNameWithoutExtension(fi.Name);
            }
        }

        private void createButton_Click(object sender, EventArgs e)
        {
            if (nameEdit.Text.Trim().Length == 0 || pathEdit.Text.Trim().Length == 0)
            {
                Dialog.Message("Error", "Please enter a name and a file for the database.");
                return;
            }

            // An empty host makes a local (MICE) connection. The manager is built directly, since
            // GetManager would open the missing file and so create it empty before CreateDB.
            DataConnection connection = new DataConnection(nameEdit.Text, "", pathEdit.Text.Trim());
            if (new DataManagerMice(connection).CreateDB())
            {
                Connection = connection;
                Close();
            }
            else
            {
                // CreateDB refuses a file that already exists.
                Dialog.Message("Error", "Could not create the database file; it may already exist.");
            }
        }
    }
}
