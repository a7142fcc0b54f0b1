using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Mice.Controls;
using Mice.Forms;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.Settings;
using Xunit;
using static Mice.Tests.Kit;

namespace Mice.Tests.Database
{
	public class ConnectionTests
	{
		// DATABASE › Create New Database… makes the file, selects it, and keeps it in the user's encrypted list.
		[Fact]
		public void NewDatabaseIsSelectedAndKeptInTheEncryptedConnectionList()
		{
			using (DbScope scope = new DbScope())
			{
				string file = Path.Combine(TempFolder(), "Study A.sqlite");
				ConnectionSettings.ConnectionManager = new DataConnectionManager();
				DatabaseControl panel = DbKit.Panel();

				Modal.Next<CreateLocalDatabaseForm>(f =>
				{
					Field<TextEdit>(f, "nameEdit").Text = "Study A";
					Field<TextEdit>(f, "pathEdit").Text = file;
					Call(f, "createButton_Click", null, System.EventArgs.Empty);
				});
				panel.CreateNewDatabase();

				Assert.Equal(file, panel.Manager.Connection.Database);
				Assert.True(panel.Manager.TestConnection(out string version));
				Assert.Equal("1.5", version);
				Assert.Equal("Study A", Field<ComboBoxEdit>(panel, "activeConnectionDropDown").SelectedItem);

				byte[] stored = File.ReadAllBytes(scope.File);
				Assert.DoesNotContain("Study A", Encoding.Unicode.GetString(stored));
				Assert.DoesNotContain("Study A", Encoding.UTF8.GetString(stored));
				ConnectionSettings.ConnectionManager = new DataConnectionManager();
				Assert.True(ConnectionSettings.Load());
				Assert.Equal(file, ConnectionSettings.ConnectionManager.SelectedConnection.Database);
				Assert.Equal(new[] { "MICE Demo Examples", "Study A" }, ConnectionSettings.ConnectionManager.Connections.Keys.ToArray());

				// The built-in demo database can't be removed.
				ComboBoxEdit drop = Field<ComboBoxEdit>(panel, "activeConnectionDropDown");
				drop.SelectedItem = "MICE Demo Examples";
				Assert.True(panel.Manager.TestConnection(out _));
				List<string> message = Modal.Answer(DialogResult.OK);
				panel.RemoveCurrentConnection();
				Assert.Contains("can't be deleted", message.Single());
				Assert.True(ConnectionSettings.ConnectionManager.HasConnection("MICE Demo Examples"));
			}
		}

		[Fact]
		public void ConnectionsAreRefusedRenamedAndRemoved()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DataConnection local = DbKit.Database(Path.Combine(dir, "local.sqlite"), null);
				// As installed without the demo database file.
				DbKit.UseConnections(local);
				ConnectionSettings.ConnectionManager.Connections.Remove("MICE Demo Examples");
				DatabaseControl panel = DbKit.Panel();
				ComboBoxEdit drop = Field<ComboBoxEdit>(panel, "activeConnectionDropDown");

				// A second connection of the same name is refused.
				Modal.Next<AddConnectionForm>(f =>
				{
					Field<TextEdit>(f, "nameEdit").Text = "local";
					Field<TextEdit>(f, "hostEdit").Text = "127.0.0.1";
					Call(f, "okButton_Click", null, System.EventArgs.Empty);
				});
				List<string> message = Modal.Answer(DialogResult.OK);
				panel.AddNewMiqaConnection();
				Assert.Contains("already a connection called 'local'", message.Single());
				Assert.Single(ConnectionSettings.ConnectionManager.Connections);

				// Renaming keeps the connection working under its new name.
				Modal.Next<AddConnectionForm>(f =>
				{
					Field<TextEdit>(f, "nameEdit").Text = "Renamed";
					Call(f, "okButton_Click", null, System.EventArgs.Empty);
				});
				panel.EditCurrentConnection();
				Assert.Equal("Renamed", drop.SelectedItem);
				Assert.Equal("Renamed", panel.Manager.Connection.Name);
				Assert.Same(local, ConnectionSettings.ConnectionManager.GetConnection("Renamed"));
				Assert.NotNull(Field<SearchLookUpEdit>(panel, "patientSearchLookUpEdit").Properties.DataSource);

				// Removing forgets the connection and keeps its file.
				drop.SelectedItem = "Renamed";
				Modal.Answer(DialogResult.OK);
				panel.RemoveCurrentConnection();
				Assert.False(ConnectionSettings.ConnectionManager.HasConnection("Renamed"));
				Assert.Null(panel.Manager);
				Assert.True(File.Exists(local.Database));

				// A MIQA connection is made to a SQL Server; with none listening it can't connect.
				Modal.Next<AddConnectionForm>(f =>
				{
					Field<TextEdit>(f, "nameEdit").Text = "MIQA";
					Field<TextEdit>(f, "hostEdit").Text = "127.0.0.1";
					Field<TextEdit>(f, "databaseEdit").Text = "MIQA";
					Call(f, "okButton_Click", null, System.EventArgs.Empty);
				});
				panel.AddNewMiqaConnection();
				Assert.IsType<DataManagerMiqa>(panel.Manager);
				Assert.Null(Field<SearchLookUpEdit>(panel, "patientSearchLookUpEdit").Properties.DataSource);
			}
		}

		// Choosing an older database offers the schema upgrade; accepting it brings the file to 1.5.
		[Fact]
		public void OldDatabaseIsUpgradedWhenChosen()
		{
			using (new DbScope())
			{
				string dir = TempFolder();
				DbKit.WriteSeries(Path.Combine(dir, "in", "mr"), "P1", "T1 axial");
				DbKit.WriteStructureSet(Path.Combine(dir, "in", "rs"), "P1");
				DataConnection old = DbKit.Database(Path.Combine(dir, "old.sqlite"), Path.Combine(dir, "in"));
				DataManagerMice m = new DataManagerMice(old);
				m.OpenConnection();
				Assert.True(m.NonQuery("DROP TABLE SeriesLinks"));
				Assert.True(m.NonQuery("ALTER TABLE Series DROP COLUMN MiceType"));
				m.SetVersion("1.3");
				m.CloseConnection();

				DbKit.UseConnections(old);
				List<string> question = Modal.Answer(DialogResult.OK);
				DatabaseControl panel = DbKit.Panel();

				Assert.Contains("needs to be updated", question.Single());
				Assert.True(panel.Manager.TestConnection(out string version));
				Assert.Equal("1.5", version);
				DataTable series = panel.Manager.GetSeries();
				Assert.Equal(new[] { "Image4DFloat", "RTStructCollection" }, series.Rows.Cast<DataRow>().OrderBy(r => r["Modality"]).Select(r => r["MiceType"].ToString()));
				string mr = series.Rows.Cast<DataRow>().Single(r => r["Modality"].ToString() == "MR")["SeriesID"].ToString();
				string rs = series.Rows.Cast<DataRow>().Single(r => r["Modality"].ToString() == "RTSTRUCT")["SeriesID"].ToString();
				Assert.Equal(new[] { int.Parse(rs) }, panel.Manager.GetLinkedSeries(mr, "RTSTRUCT"));
			}
		}
	}
}
