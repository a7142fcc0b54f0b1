/*
 * Edits a plugin definition through form fields, setting pages and a script editor, and keeps a
 * live preview node in step with them. Each field edit, language change or setting-page change
 * calls UpdateNode, which uses GenerateDefinition to rebuild a PluginDefinition from the current
 * control values. UpdateNode then builds a throw-away NodePlugin from it for the preview and the
 * property panel, and marks the control changed. Save, Export and Delete rebuild the definition
 * the same way before handing it on. Pending changes show as a trailing '*' on the hosting
 * document's caption and as an enabled Save button.
 */
using Mice.Nodes;
using Mice.Utility;
using Mice.Utility.Plugin;
using Mice.Utility.UI;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using static Mice.Utility.Plugin.PluginManager;

namespace Mice.Controls
{
    internal partial class PluginDesginerControl : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Raised after every Save and after a delete that succeeded.
        /// </summary>
        public event EventHandler AfterSave;
        /// <summary>
        /// Hosting document whose caption carries the node name and the '*' change mark; it may be
        /// null, and every caption update checks for that.
        /// </summary>
        DevExpress.XtraBars.Docking2010.Views.BaseDocument doc;

        public DevExpress.XtraBars.Docking2010.Views.BaseDocument Document
        {
            get { return doc; }
            // Rebuilding here gives a newly attached document its "[PLUGIN] name" caption at once.
            set { doc = value; UpdateNode(); }
        }

        /// <summary>
        /// Accepts only digits and dots, and also the empty string; "1.0.2" passes, "1.0a" is
        /// refused.
        /// </summary>
        Regex versionRegex = new Regex(@"^[0-9.]*$");
        /// <summary>
        /// Setup must run before UpdateNode so the pages know their item types. The combo text is
        /// set before UpdateNode because GenerateDefinition parses it. SetUnchanged comes last
        /// because UpdateNode always marks the control changed.
        /// </summary>
        public PluginDesginerControl(PluginDefinition.PluginType pluginType = PluginDefinition.PluginType.Python)
        {
            InitializeComponent();
            Setup();
            documentEditor.Language = pluginType;
            languageComboBox.Text = pluginType.ToString();
            UpdateNode();
            SetUnchanged();
        }

        void Setup()
        {
            // Each page learns which setting type it creates and the prefix for its item names.
            // Only inputs, outputs and settings get variable-name validation; references and
            // authors do not.
            inputsSettingsPage.ItemType = typeof(PluginInputSetting);
            inputsSettingsPage.ItemsPrefix = "Input";
            inputsSettingsPage.Changed += InputsSettingsPage_Changed;
            inputsSettingsPage.OnValidateVariableName += OnValidateVariableName;

            outputsSettingsPage.ItemType = typeof(PluginOutputSetting);
            outputsSettingsPage.ItemsPrefix = "Output";
            outputsSettingsPage.Changed += OutputsSettingsPage_Changed;
            outputsSettingsPage.OnValidateVariableName += OnValidateVariableName;

            settingsSettingsPage.ItemType = typeof(PluginParameterSetting);
            settingsSettingsPage.ItemsPrefix = "Setting";
            settingsSettingsPage.Changed += SettingsSettingsPage_Changed;
            settingsSettingsPage.OnValidateVariableName += OnValidateVariableName;

            referencesSettingsPage.ItemType = typeof(PluginReferenceSetting);
            referencesSettingsPage.ItemsPrefix = "Reference";
            referencesSettingsPage.Changed += ReferencesSettingsPage_Changed;

            authorsSettingsPage.ItemType = typeof(PluginAuthorSetting);
            authorsSettingsPage.ItemsPrefix = "Author";
            authorsSettingsPage.Changed += AuthorsSettingsPage_Changed;

            // A new control starts with a random ID; SetDefiniton replaces it with the loaded
            // plugin's ID.
            guidLabel.Text = System.Guid.NewGuid().ToString();

            documentEditor.Modified += DocumentEditor_Modified;
        }

        public void SetMainEditorText(string text)
        {
            documentEditor.SetCodeEditorText(text);
        }

        /// <summary>
        /// Ctrl+S saves even when a child control has focus; returning true stops the key from
        /// going further.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            if (keyData == (System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S))
            {
                Save();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Null values pass unchecked. Otherwise the trimmed name is written back into the args, so
        /// "  speed " is stored as "speed" and is valid. An empty result is rejected, and so is "my
        /// var".
        /// </summary>
        private void OnValidateVariableName(object sender, SettingEventArgs e)
        {
            if (e.Args.Value == null)
                return;

            var newName = e.Args.Value as string;
            newName = newName.Trim();
            e.Args.Value = newName;
            if (newName.Length == 0)
            {
                e.Args.ErrorText = "A variable name cant be empty.";
                e.Args.Valid = false;
                return;
            }

            if (newName.Contains(" "))
            {
                e.Args.ErrorText = "A variable name cant contain spaces.";
                e.Args.Valid = false;
                return;
            }
        }

        /// <summary>
        /// TrimEnd strips every trailing '*', not just one.
        /// </summary>
        public void SetUnchanged()
        {
            if (Document != null)
            {
                if (Document.Caption.EndsWith("*"))
                    Document.Caption = Document.Caption.TrimEnd('*');
            }
            documentEditor.SetUnchanged();
            savePluginButton.Enabled = false;
        }

        /// <summary>
        /// The check keeps repeated edits from stacking marks, so "[PLUGIN] Blur" becomes "[PLUGIN]
        /// Blur*" only once.
        /// </summary>
        public void SetChanged()
        {
            if (Document != null)
            {
                if (!Document.Caption.EndsWith("*"))
                    Document.Caption = Document.Caption + "*";
            }
            savePluginButton.Enabled = true;
        }

        private void DocumentEditor_Modified(object sender, EventArgs e)
        {
            SetChanged();
        }

        /// <summary>
        /// Copies every part of the definition into the controls, then calls SetUnchanged so the
        /// plugin just loaded starts with no pending-change mark, whatever the field updates marked
        /// on the way.
        /// </summary>
        public void SetDefiniton(PluginDefinition definition)
        {
            languageComboBox.Text = definition.Language.ToString();
            nameTextEdit.Text = definition.Name;
            descriptionTextEdit.Text = definition.Description;
            guidLabel.Text = definition.ID.ToString();
            menuPathTextEdit.Text = definition.MenuPath;
            this.toolTipMemoEdit.Text = definition.ToolTip;
            documentEditor.SetDocuments(definition.Scripts);
            inputsSettingsPage.SetItems(definition.Inputs.Cast<PluginSetting>().ToList());
            outputsSettingsPage.SetItems(definition.Outputs.Cast<PluginSetting>().ToList());
            referencesSettingsPage.SetItems(definition.References.Cast<PluginSetting>().ToList());
            settingsSettingsPage.SetItems(definition.Settings.Cast<PluginSetting>().ToList());
            authorsSettingsPage.SetItems(definition.Authors.Cast<PluginSetting>().ToList());
            colorEdit.Color = definition.BackgroundColor;
            versionEdit.Text = definition.Version;

            SetUnchanged();
        }

        private void InputsSettingsPage_Changed(object sender, EventArgs e)
        {
            UpdateNode();
        }

        private void OutputsSettingsPage_Changed(object sender, EventArgs e)
        {
            UpdateNode();
        }

        private void SettingsSettingsPage_Changed(object sender, EventArgs e)
        {
            UpdateNode();
        }

        private void ReferencesSettingsPage_Changed(object sender, EventArgs e)
        {
            UpdateNode();
        }

        private void AuthorsSettingsPage_Changed(object sender, EventArgs e)
        {
            UpdateNode();
        }

        /// <summary>
        /// The caption is replaced as a whole and SetChanged then appends the mark; with the name
        /// "Blur" the caption ends as "[PLUGIN] Blur*".
        /// </summary>
        void UpdateNode()
        {
            var pluginDefinition = GenerateDefinition();
            documentEditor.Language = pluginDefinition.Language;

            var testNode = new NodePlugin();
            testNode.Setup(pluginDefinition);


            pluginDesignerNodePreviewControl1.SetNode(testNode);
            nodeSettingsControl.SelectedObject = testNode;

            if (Document != null)
                Document.Caption = "[PLUGIN] " + testNode.Name;

            savePluginButton.Enabled = true;
            SetChanged();
        }

        /// <summary>
        /// Returns the ID as shown in the label, trimmed, without parsing it.
        /// </summary>
        public string GetPluginID() { return guidLabel.Text.Trim(); }

        /// <summary>
        /// Guid.Parse makes a malformed ID label throw here, and Enum.Parse requires the combo text
        /// to name a PluginType exactly. Description, version and menu path are trimmed, while name
        /// and tool tip are kept as typed. Every call builds new lists from the pages.
        /// </summary>
        private PluginDefinition GenerateDefinition()
        {
            var pd = new PluginDefinition()
            {
                Name = nameTextEdit.Text,
                Description = descriptionTextEdit.Text.Trim(),
                ID = System.Guid.Parse(guidLabel.Text).ToString(),
                Version = versionEdit.Text.Trim(),
                MenuPath = menuPathTextEdit.Text.Trim(),
                ToolTip = toolTipMemoEdit.Text,
                Scripts = documentEditor.GetDocuments(),
                Inputs = inputsSettingsPage.GetItems().Cast<PluginInputSetting>().ToList(),
                Outputs = outputsSettingsPage.GetItems().Cast<PluginOutputSetting>().ToList(),
                References = referencesSettingsPage.GetItems().Cast<PluginReferenceSetting>().ToList(),
                Settings = settingsSettingsPage.GetItems().Cast<PluginParameterSetting>().ToList(),
                Authors = authorsSettingsPage.GetItems().Cast<PluginAuthorSetting>().ToList(),
                BackgroundColor = colorEdit.Color,
                Language = (PluginDefinition.PluginType)Enum.Parse(typeof(PluginDefinition.PluginType), languageComboBox.Text)
            };
            return pd;
        }

        private void generateGuidButton_Click(object sender, EventArgs e)
        {
            // The ID is replaced only if the user confirms.
            if (Dialog.Ask("Change ID?", "Are you sure you want to generate a new ID for this plugin? If you change ID this plugin will not be associated with the old plugin when opening previously saved processes."))
            {
                guidLabel.Text = System.Guid.NewGuid().ToString();
                SetChanged();
            }
        }

        private void resetColorButton_Click(object sender, EventArgs e)
        {
            // This is the same gray that the designer gives colorEdit at start.
            colorEdit.Color = Color.FromArgb(70, 70, 70);
            SetChanged();
        }

        /// <summary>
        /// Shared by the name, description, tool tip, menu path, version and color editors, so any
        /// edit to them rebuilds the preview.
        /// </summary>
        private void textEdit_EditValueChanged(object sender, EventArgs e)
        {
            UpdateNode();
        }

        private void savePluginButton_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// The definition is saved before AfterSave is raised, so listeners see the written plugin.
        /// The Delete button is disabled and the control is marked unchanged afterwards.
        /// </summary>
        private void Save()
        {
            var pd = GenerateDefinition();
            PluginManager.SavePlugin(pd);
            AfterSave?.Invoke(this, EventArgs.Empty);
            deletePluginButton.Enabled = false;
            SetUnchanged();
        }

        /// <summary>
        /// Cancelling keeps the previous text, so a keystroke that breaks the pattern has no
        /// effect.
        /// </summary>
        private void versionEdit_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
        {
            if (!versionRegex.IsMatch(e.NewValue.ToString()))
                e.Cancel = true;
        }

        /// <summary>
        /// If DeletePlugin returns false, an error naming the ID is shown and nothing else changes.
        /// On success, Delete is disabled, AfterSave is raised, and the control is marked changed,
        /// which enables Save for the definition still open.
        /// </summary>
        private void deletePluginButton_Click(object sender, EventArgs e)
        {
            if (Dialog.Ask("Delete Plugin", "Are you sure you want to delete this plugin permanently? It will be deleted from disk as well."))
            {
                var pd = GenerateDefinition();
                if (!PluginManager.DeletePlugin(pd))
                {
                    Dialog.Message("Error", "Could not delete plugin: " + pd.ID);
                    return;
                }

                Dialog.Message("Delete Plugin", "Plugin '" + pd.ID + "' has been deleted.");
                deletePluginButton.Enabled = false;
                AfterSave?.Invoke(this, EventArgs.Empty);
                SetChanged();
            }
        }

        /// <summary>
        /// Writes the current definition to the chosen folder and file name through the
        /// definition's own Save. Any exception from the dialog, from building the definition or
        /// from writing is shown as a message instead of being thrown.
        /// </summary>
        private void exportButton_Click(object sender, EventArgs e)
        {
            var saveFileDialog = new DevExpress.XtraEditors.XtraSaveFileDialog();
            saveFileDialog.Filter = "MICE Plugin (*.plg)|*.plg";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            try
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var pd = GenerateDefinition();
                    var fi = new FileInfo(saveFileDialog.FileName);
                    pd.Save(fi.DirectoryName, fi.Name);
                }
            }
            catch (Exception ex)
            {
                Dialog.Message("Error", ex.Message);
            }
        }

        /// <summary>
        /// UpdateNode also passes the parsed language to the script editor.
        /// </summary>
        private void languageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateNode();
        }
    }

}
