using DevExpress.XtraEditors;
using Mice.Utility.DataManagement;
using Mice.Utility.UI;
using System;
using System.Windows.Forms;

namespace Mice.Forms
{
    /// <summary>
    /// Enters or edits a connection's name, host and database. The result is a new DataConnection;
    /// the edited one is left for the caller to update.
    /// </summary>
    internal partial class AddConnectionForm : XtraForm
    {
        public DataConnection Connection { get; private set; }

        public AddConnectionForm(string title)
        {
            InitializeComponent();
            Text = title;
        }

        public AddConnectionForm(string title, DataConnection connection) : this(title)
        {
            nameEdit.Text = connection.Name;
            hostEdit.Text = connection.Host;
            databaseEdit.Text = connection.Database;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The name is the connection's key, so an empty one is refused and the form stays open.
            if (nameEdit.Text.Trim().Length == 0)
            {
                Dialog.Message("Error", "Please enter a name for the connection.");
                return;
            }

            // An empty host makes a local SQLite (MICE) connection, whose database is the file path.
            Connection = new DataConnection(nameEdit.Text, hostEdit.Text.Trim(), databaseEdit.Text.Trim());
            DialogResult = DialogResult.OK;
        }
    }
}
