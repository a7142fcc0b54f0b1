using DevExpress.XtraEditors;
using Mice.Utility.Service;
using Mice.Utility.Settings;
using Mice.Utility.UI;
using Serilog.Events;
using System;

namespace Mice.Forms
{
    /// <summary>
    /// Installs, removes, starts and stops the folder-monitor service through ServiceManager, and
    /// edits the ServiceSettings it runs with.
    /// </summary>
    internal partial class ServiceControlForm : XtraForm
    {
        public ServiceControlForm()
        {
            InitializeComponent();

            logLevelComboBox.Properties.Items.AddRange(Enum.GetNames(typeof(LogEventLevel)));
            logLevelComboBox.SelectedItem = ServiceSettings.LogLevel.ToString();
            logEnabledCheck.Checked = ServiceSettings.LogEnabled;
            intervalEdit.Value = ServiceSettings.UpdateInterval;
            UpdateFolders();
            UpdateStatus();
        }

        private void UpdateFolders()
        {
            foldersListBox.Items.Clear();
            foldersListBox.Items.AddRange(ServiceSettings.Folders.ToArray());
        }

        private void UpdateStatus()
        {
            // The service control manager may be unreachable, e.g. without Windows services.
            try
            {
                statusLabel.Text = "Status: " + (ServiceManager.IsInstalled ? ServiceManager.GetServiceStatus().ToString() : "Not installed");
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Status: unknown (" + ex.Message + ")";
            }
        }

        /// <summary>
        /// Runs a service command; the sc commands need elevation and may fail to start.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Dialog.Message("Service Error", ex.Message);
            }
            UpdateStatus();
        }

        private void installButton_Click(object sender, EventArgs e)
        {
            Run(() => ServiceManager.InstallService(userEdit.Text.Trim(), passwordEdit.Text, autostartCheck.Checked));
        }

        private void uninstallButton_Click(object sender, EventArgs e)
        {
            Run(ServiceManager.UninstallService);
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            Run(ServiceManager.Start);
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            Run(ServiceManager.Stop);
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        private void addFolderButton_Click(object sender, EventArgs e)
        {
            if (Dialog.SelectFolder(out string folder))
            {
                if (!ServiceSettings.AddFolder(folder))
                    Dialog.Message("Folders", "The folder is already watched or does not exist.");
                UpdateFolders();
            }
        }

        private void removeFolderButton_Click(object sender, EventArgs e)
        {
            if (foldersListBox.SelectedItem != null)
            {
                ServiceSettings.RemoveFolder(foldersListBox.SelectedItem.ToString());
                UpdateFolders();
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            ServiceSettings.UpdateInterval = (int)intervalEdit.Value;
            ServiceSettings.LogLevel = (LogEventLevel)Enum.Parse(typeof(LogEventLevel), logLevelComboBox.SelectedItem.ToString());
            ServiceSettings.LogEnabled = logEnabledCheck.Checked;
            // The folder list is saved too; the running service reads the file when it starts.
            Run(ServiceSettings.Save);
        }
    }
}
