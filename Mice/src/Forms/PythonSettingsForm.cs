using DevExpress.XtraEditors;
using Mice.Utility.Settings;
using Mice.Utility.UI;
using System;
using System.IO;

namespace Mice.Forms
{
    /// <summary>
    /// Edits PythonSettings: the external interpreter and debugger with their arguments, and what
    /// happens when debugging ends. Saved to the user's settings file on OK.
    /// </summary>
    internal partial class PythonSettingsForm : XtraForm
    {
        public PythonSettingsForm()
        {
            InitializeComponent();

            externalCheck.Checked = PythonSettings.UseExternalInterpreter;
            interpreterEdit.Text = PythonSettings.PythonInterpreter;
            argumentsEdit.Text = PythonSettings.Arguments;
            debuggerEdit.Text = PythonSettings.Debugger;
            debuggerArgumentsEdit.Text = PythonSettings.DebuggerArguments;
            saveChangesCheck.Checked = PythonSettings.SaveDebuggerChanges;
            continueCheck.Checked = PythonSettings.ContinueWhenClosed;
        }

        private void interpreterButton_Click(object sender, EventArgs e)
        {
            if (Dialog.OpenFile(out FileInfo fi))
                interpreterEdit.Text = fi.FullName;
        }

        private void debuggerButton_Click(object sender, EventArgs e)
        {
            if (Dialog.OpenFile(out FileInfo fi))
                debuggerEdit.Text = fi.FullName;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            PythonSettings.UseExternalInterpreter = externalCheck.Checked;
            PythonSettings.PythonInterpreter = interpreterEdit.Text.Trim();
            PythonSettings.Arguments = argumentsEdit.Text;
            PythonSettings.Debugger = debuggerEdit.Text.Trim();
            PythonSettings.DebuggerArguments = debuggerArgumentsEdit.Text;
            PythonSettings.SaveDebuggerChanges = saveChangesCheck.Checked;
            PythonSettings.ContinueWhenClosed = continueCheck.Checked;
            try
            {
                PythonSettings.Save();
                Close();
            }
            catch (Exception ex)
            {
                Dialog.Message("Error", ex.Message);
            }
        }
    }
}
