/*
 * Shows the settings of the selected node, process or note in a property grid, with a title label
 * above it that carries the object's name and a rich tooltip. The SelectedObject setter binds the
 * grid, and then UpdateText sets the title and UpdateRowColors marks input parameters in crimson.
 * Editors are registered per property type in the constructor, and several of them share one "set
 * as input" button. When clicked, it turns the focused row's parameter into a node input through
 * SetInput. Committed edits and input toggles are reported to listeners through AfterValueChange,
 * and the grid's tooltips come from each row's property description.
 */
using DevExpress.Utils;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.XtraVerticalGrid.Rows;
using Mice.Editors;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.UI;
using Mice.Visualization;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Mice.Controls
{
    /// <summary>
    /// User control for holding a PropertyGrid in charge of showing the settings of a node
    /// </summary>
    internal partial class NodeSettingsControl : XtraUserControl
    {
        public delegate void SettingsEvent(object sender, EventArgs e);
        /// <summary>
        /// Raised after a grid cell commits a new value, and after SetInput toggles a parameter
        /// whose node is redrawing; listeners get no details beyond the sender.
        /// </summary>
        public event SettingsEvent AfterValueChange;

        //Variables for handling the different editors
        //--------------------------------------------
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit dateEditor = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();

        /// <summary>
        /// Has a browse button that opens a folder picker, plus the shared set-as-input button.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit pathEditor = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();

        /// <summary>
        /// Like the path editor, but its browse button opens a single-file dialog instead.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit fileEditor = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();

        private RepositoryItemCustomButtonEdit buttonEditor = new RepositoryItemCustomButtonEdit();

        /// <summary>
        /// Shared by double, int, float and string rows; its default button is removed so only the
        /// set-as-input button remains.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit valueEdit = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();

        private RepositoryItemCheckButtonEdit boolEdit = new RepositoryItemCheckButtonEdit();

        /// <summary>
        /// A single instance added to four editors, so enabling or disabling it in UpdateText
        /// affects every one of them at once; handlers recognise it by its "setInput" tag.
        /// </summary>
        private DevExpress.XtraEditors.Controls.EditorButton setAsInputButton = new DevExpress.XtraEditors.Controls.EditorButton();

        private DevExpress.XtraEditors.Controls.EditorButton editElastixButton = new DevExpress.XtraEditors.Controls.EditorButton();

        private DevExpress.XtraEditors.Repository.RepositoryItemColorPickEdit colorEdit = new DevExpress.XtraEditors.Repository.RepositoryItemColorPickEdit();

        private DevExpress.XtraEditors.Repository.RepositoryItemMemoExEdit textEdit = new DevExpress.XtraEditors.Repository.RepositoryItemMemoExEdit();

        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit checkEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();

        private RepositoryItemColorMapEdit colorMapEdit = new RepositoryItemColorMapEdit();

        /// <summary>
        /// Backing field for SelectedObject. It can differ from the grid's own SelectedObject,
        /// which is a node's Settings object when that has entries.
        /// </summary>
        private object selectedObject = null;

        public DockManager DockManager { get; set; }


        /// <summary>
        /// Current selected object in the property grid
        /// </summary>
        public object SelectedObject
        {
            get
            {
                return selectedObject;
            }

            set
            {
                // Assigning the object that is already selected does nothing, so the grid is not
                // rebuilt and its scroll position and focus are kept.
                if (value != selectedObject)
                {
                    if (value != null)
                    {
                        // IsSubclassOf is false for the exact Node type, so only derived node
                        // types take this branch; anything else, including a plain Node, goes to
                        // the generic branch.
                        if (value.GetType().IsSubclassOf(typeof(Mice.Nodes.Node)))
                        {
                            Mice.Nodes.Node tempNode = value as Mice.Nodes.Node;
                            this.nodePropertyGrid.BeginUpdate();
                            this.nodePropertyGrid.Rows.Clear();
                            // The field is set before UpdateText, because UpdateText reads it
                            // rather than the grid's selection.
                            selectedObject = value;
                            UpdateText();
                            // A node with settings entries is shown through its Settings object,
                            // and the grid refreshes whenever those settings report changed
                            // categories; a node without any is shown through its own public
                            // properties.
                            if (tempNode.Settings.Count > 0)
                            {
                                this.nodePropertyGrid.SelectedObject = tempNode.Settings;
                                tempNode.Settings.CategoriesChanged += Settings_CategoriesChanged;
                            }
                            else
                            {
                                this.nodePropertyGrid.SelectedObject = value;
                            }

                            // Colouring runs after binding because UpdateRowColors looks rows up
                            // by caption, and the rows only exist once the grid has an object;
                            // Begin/EndUpdate batches the rebuild into one repaint.
                            UpdateRowColors();
                            this.nodePropertyGrid.EndUpdate();
                        }
                        else
                        {
                            this.nodePropertyGrid.BeginUpdate();
                            this.nodePropertyGrid.Rows.Clear();
                            selectedObject = value;
                            UpdateText();
                            this.nodePropertyGrid.SelectedObject = value;
                            UpdateRowColors();
                            this.nodePropertyGrid.EndUpdate();
                            this.helpButton.Visible = false;
                        }
                    }
                    else
                    {
                        // Setting null unbinds the grid and blanks the title through Clear.
                        if (selectedObject != null)
                        {
                            Clear();
                        }
                    }
                }
            }
        }

        private void Settings_CategoriesChanged(object sender, SettingChangedEventArgs e)
        {
            // Rebuilds the grid display so that rows follow the new category layout of the
            // settings.
            nodePropertyGrid.Refresh();
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public NodeSettingsControl()
        {

            // Must come first, because SetupEditors registers editors on nodePropertyGrid, which
            // InitializeComponent creates.
            InitializeComponent();

            SetupTooltips();

            SetupEditors();
        }

        /// <summary>
        /// Sets the tooltip stuffs
        /// </summary>
        private void SetupTooltips()
        {
            this.setAsInputButton.IsLeft = true;
            this.setAsInputButton.Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis;
            this.setAsInputButton.Visible = true;
            this.setAsInputButton.IsLeft = false;
            // This tag is what the editor click handlers test to tell this button apart from an
            // editor's own browse button.
            this.setAsInputButton.Tag = "setInput";

            var sTip = new SuperToolTip();
            var sTipArgs = new SuperToolTipSetupArgs();
            sTipArgs.Title.Text = "Set As Input";
            // The tooltip text is HTML, which works because the controller in the designer has
            // AllowHtmlText enabled.
            sTipArgs.Contents.Text = "Sets this parameter as an input to the node.<br><br><b>Note:</b> <i>This is currently only possible for standard, export and dynamic input nodes.</i>";
            sTip.Setup(sTipArgs);
            this.setAsInputButton.SuperTip = sTip;
        }

        /// <summary>
        /// Set up the custom parameter editors
        /// </summary>
        private void SetupEditors()
        {
            //Setup editors
            //-------------

            //Path editor
            this.pathEditor.Buttons.Add(this.setAsInputButton);

            //File editor
            this.fileEditor.Buttons.Add(this.setAsInputButton);

            //Value editor
            this.valueEdit.Buttons.Clear();
            // Clearing removes the editor's default button, so clicking the only remaining button
            // always means set-as-input. The path and file editors keep their default button,
            // which is why their handlers fall back to a browse dialog.
            this.valueEdit.Buttons.Add(this.setAsInputButton);

            //bool editor
            this.boolEdit.Buttons.Clear();
            this.boolEdit.Buttons.Add(this.setAsInputButton);
            // With the text box disabled, a boolean row can only be changed through its check
            // control and not by typing.
            this.boolEdit.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.checkEdit.GlyphAlignment = HorzAlignment.Near;
            this.checkEdit.CheckStyle = ~DevExpress.XtraEditors.Controls.CheckStyles.Standard;
            this.checkEdit.Caption = "";


            this.textEdit.ShowIcon = false;

            //Setup editor events
            this.pathEditor.ButtonClick += this.PathEditorButtonClick;
            // The value editor and the bool editor share one handler, since both only carry the
            // set-as-input button.
            this.fileEditor.ButtonClick += this.FileEditorButtonClick;
            this.valueEdit.ButtonClick += this.ValueEditorButtonClick;
            this.boolEdit.ButtonClick += this.ValueEditorButtonClick;

            dateEditor.CalendarTimeEditing = DevExpress.Utils.DefaultBoolean.True;
            // "g" is the .NET general date format with short time; with UseMaskAsDisplayFormat the
            // same format is shown when the cell is not being edited.
            dateEditor.EditMask = "g";
            dateEditor.Mask.UseMaskAsDisplayFormat = true;

            //Setup default editors
            //---------------------

            //Custom default editors
            this.nodePropertyGrid.DefaultEditors.Add(typeof(ColorMap), this.colorMapEdit);
            // Each registration makes the grid use that repository item for every row whose
            // property has exactly that type; one buttonEditor instance serves all five script and
            // table string types.
            this.nodePropertyGrid.DefaultEditors.Add(typeof(PathString), this.pathEditor);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(ElastixString), this.buttonEditor);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(MatlabString), this.buttonEditor);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(PythonString), this.buttonEditor);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(StringMappingTable), this.buttonEditor);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(DataTableString), this.buttonEditor);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(FileString), this.fileEditor);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(LinearAlgebra.Vector3), this.textEdit);

            //Property grid default editors
            this.nodePropertyGrid.DefaultEditors.Add(typeof(double), this.valueEdit);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(int), this.valueEdit);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(float), this.valueEdit);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(string), this.valueEdit);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(bool), this.boolEdit);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(DateTime), dateEditor);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(AdvancedTextString), this.textEdit);
            this.nodePropertyGrid.DefaultEditors.Add(typeof(Color), this.colorEdit);

            //Setup events
            //------------
            this.nodePropertyGrid.CellValueChanged += this.CellValueChanged;
            // CellValueChanging fires on each edit before the editor commits, and CellValueChanged
            // fires on commit.
            this.nodePropertyGrid.CellValueChanging += NodePropertyGrid_CellValueChanging;
        }

        private void NodePropertyGrid_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            var activeEditorType = this.nodePropertyGrid.ActiveEditor.GetType();
            // For combo boxes, except on NodeDicomTagToString, and for check buttons, the value is
            // written to the object as soon as it changes, so a pick or toggle takes effect
            // without the user leaving the cell.
            if (activeEditorType == typeof(DevExpress.XtraVerticalGrid.Native.PGComboBoxEdit) && selectedObject.GetType() != typeof(NodeDicomTagToString))
            {
                this.nodePropertyGrid.SetCellValue(e.Row, e.RecordIndex, e.Value);
            }
            else if (activeEditorType == typeof(CheckButtonEdit))
            {
                this.nodePropertyGrid.SetCellValue(e.Row, e.RecordIndex, e.Value);
            }

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Event for when a cell in the property grid is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CellValueChanged(object sender, DevExpress.XtraVerticalGrid.Events.CellValueChangedEventArgs e)
        {
            // With no subscribers nothing happens, not even the node redraw.
            if (AfterValueChange != null)
            {
                //if all is well just invoke the event
                //no danger of a reducing an input for which
                //a parameter is mapped so this is the most simple
                //approach.
                if (this.SelectedObject.GetType().IsSubclassOf(typeof(Mice.Nodes.Node)))
                {
                    (SelectedObject as Mice.Nodes.Node).Redraw();
                    // A node is redrawn before listeners are told, so they see its updated
                    // appearance.
                    AfterValueChange.Invoke(this, EventArgs.Empty);
                    return;
                }
                AfterValueChange.Invoke(this, EventArgs.Empty);

            }

        }

        /// <summary>
        /// Refresh the value in the grid
        /// </summary>
        public void RefreshValue()
        {
            // Re-reads every row's value from the bound object, for when it was changed outside
            // the grid.
            this.nodePropertyGrid.UpdateData();
        }

        /// <summary>
        /// Clears the selected object and resets the GUI
        /// </summary>
        public void Clear()
        {
            this.nodePropertyGrid.BeginUpdate();
            // Unbinds the grid before clearing rows so that no rows are regenerated from the old
            // object; the help button is hidden as well.
            this.nodePropertyGrid.SelectedObject = null;
            this.nodePropertyGrid.Rows.Clear();
            selectedObject = null;
            UpdateText();
            this.nodePropertyGrid.EndUpdate();
            this.helpButton.Visible = false;
        }

        /// <summary>
        /// Sets the title label, its tooltip and image, and whether the set-as-input button is
        /// usable, from the type of selectedObject.
        /// </summary>
        private void UpdateText()
        {
            if (selectedObject != null)
            {
                //Prettify class names
                if (selectedObject.GetType().IsSubclassOf(typeof(Mice.Nodes.Node)))
                {
                    // The set-as-input button is enabled only if the node allows parameter inputs
                    // and its type is Normal, Import or Export.
                    var tempNode = selectedObject as Mice.Nodes.Node;

                    //GUI
                    setAsInputButton.Enabled = tempNode.AllowParameterInputs && (tempNode.NodeType == Mice.Nodes.Node.NodeTypes.Normal || tempNode.NodeType == Mice.Nodes.Node.NodeTypes.Import || tempNode.NodeType == Mice.Nodes.Node.NodeTypes.Export);

                    this.settingsNodeTitleLabel.Text = tempNode.Name;
                    if (!tempNode.HasCustomTooltip)
                    {
                        // Uses the tooltip registered for the node's runtime type unless the node
                        // supplies its own; the dictionary must hold an entry for each node type
                        // shown here.
                        this.settingsNodeTitleLabel.SuperTip = Mice.Types.TypeDictionary.ToolTipDictionary[tempNode.GetType()];
                    }
                    else
                    {
                        this.settingsNodeTitleLabel.SuperTip = Utility.UI.ToolTipHelper.GenerateCustomNodeToolTip(tempNode);
                    }


                    this.settingsNodeTitleLabel.Appearance.Options.UseImage = true;
                }
                //Set to process settings
                else if (selectedObject.GetType() == typeof(MiceProcess))
                {
                    //GUI
                    setAsInputButton.Enabled = false;
                    this.settingsNodeTitleLabel.SuperTip = null;

                    this.settingsNodeTitleLabel.Text = "Process Settings";
                    this.settingsNodeTitleLabel.Appearance.Options.UseImage = false;

                }
                //Set to note
                else if (selectedObject.GetType() == typeof(Mice.Notes.Note))
                {
                    //GUI
                    setAsInputButton.Enabled = false;
                    this.settingsNodeTitleLabel.SuperTip = null;

                    this.settingsNodeTitleLabel.Text = "Note";
                    this.settingsNodeTitleLabel.Appearance.Options.UseImage = false;

                }
            }
            else
            {
                this.settingsNodeTitleLabel.Text = "";
                this.settingsNodeTitleLabel.SuperTip = null;
                this.settingsNodeTitleLabel.Appearance.Options.UseImage = false;
            }
        }

        private void UpdateRowColors()
        {
            // Only paints rows; it never resets a row to its normal colour, which is why SetInput
            // restores the focused row's colour before calling it. Captions with no matching row
            // are skipped.
            if (selectedObject != null && selectedObject.GetType().IsSubclassOf(typeof(Mice.Nodes.Node)))
            {
                foreach (var s in (selectedObject as Mice.Nodes.Node).InputAttributes)
                {
                    var row = this.nodePropertyGrid.GetRowByCaption(s);
                    if (row != null)
                    {
                        row.Appearance.ForeColor = Color.Crimson;
                    }
                }
            }
        }

        private void GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            // Hit-tests the mouse position so each grid row gets its own tooltip: the property's
            // display name as the title, and its description or a fallback text as the body.
            VGridHitInfo hitInfo = this.nodePropertyGrid.CalcHitInfo(e.ControlMousePosition);
            if (hitInfo.Row != null)
            {
                PropertyDescriptor descriptor = this.nodePropertyGrid.GetPropertyDescriptor(hitInfo.Row);
                if (descriptor != null)
                {
                    // The descriptor also serves as the tooltip's identity object, so the tooltip
                    // is replaced when the mouse moves to another row.
                    object obj = descriptor;
                    string info = String.Empty;
                    if (String.IsNullOrEmpty(descriptor.Description))
                    {
                        info = "No description available";
                    }
                    else
                    {
                        info = descriptor.Description;
                    }
                    e.Info = new ToolTipControlInfo(obj, info, descriptor.DisplayName);
                }
            }
        }

        //Editors and custom editors events

        /// <summary>
        /// Events for the "path" editor to open the Folder Browser Dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PathEditorButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            // Set-as-input runs only if the clicked button carries the tag, is enabled, the
            // grid-bound object is a Node subclass, and the row is writable. Any other click,
            // including a disabled set-as-input button, opens the folder picker.
            if (e.Button.Tag != null && e.Button.Tag.Equals("setInput") && (this.setAsInputButton.Enabled && this.nodePropertyGrid.SelectedObject.GetType().IsSubclassOf(typeof(Mice.Nodes.Node)) && !this.nodePropertyGrid.FocusedRow.Properties.IsSourceReadOnly))
            {
                SetInput();
            }
            else
            {
                var editor = (sender as DevExpress.XtraEditors.ButtonEdit);
                // The editor text changes only if the folder dialog returns true; its result then
                // replaces the text, and the grid commits it like a typed value.
                if (Mice.Utility.UI.Dialog.SelectFolder(out string result))
                {
                    editor.Text = result;
                }
            }

        }

        /// <summary>
        /// Event for the "file" editor to open the File Dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileEditorButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            if (e.Button.Tag != null && e.Button.Tag.Equals("setInput") && (this.setAsInputButton.Enabled && this.nodePropertyGrid.SelectedObject.GetType().IsSubclassOf(typeof(Mice.Nodes.Node)) && !this.nodePropertyGrid.FocusedRow.Properties.IsSourceReadOnly))
            {
                SetInput();
            }
            else
            {
                var editor = (sender as DevExpress.XtraEditors.ButtonEdit);

                using (XtraOpenFileDialog dlg = new XtraOpenFileDialog())
                {
                    dlg.Title = "Select file";
                    dlg.Multiselect = false;
                    //If something changes here, also update the FileEdit.cs file for defining openFileDialog
                    dlg.Filter = "All Files (*.*)|*.*";

                    // Any result other than Cancel counts as a selection and writes the chosen
                    // path into the editor.
                    if (dlg.ShowDialog() != DialogResult.Cancel)
                    {
                        editor.Text = dlg.FileName;
                    }
                }
            }
        }

        private void ValueEditorButtonClick(object sender, ButtonPressedEventArgs e)
        {
            //custom edit function
            if (e.Button.Tag != null && e.Button.Tag.Equals("setInput") && (this.setAsInputButton.Enabled && this.nodePropertyGrid.SelectedObject.GetType().IsSubclassOf(typeof(Mice.Nodes.Node)) && !this.nodePropertyGrid.FocusedRow.Properties.IsSourceReadOnly))
            {
                SetInput();
            }
        }

        /// <summary>
        /// Set the current selected node parameter as an input to the node
        /// </summary>
        private void SetInput()
        {
            var node = this.nodePropertyGrid.SelectedObject as Mice.Nodes.Node;
            // The parameter is identified by the focused row's caption, the same text
            // UpdateRowColors uses to find input rows.
            node.ToggleFieldToInput(this.nodePropertyGrid.FocusedRow.Properties.Caption);
            // Resetting to the grid's colour first un-highlights a row that was just toggled off
            // as an input; UpdateRowColors then repaints those that remain inputs.
            this.nodePropertyGrid.FocusedRow.Appearance.ForeColor = this.nodePropertyGrid.ForeColor;
            UpdateRowColors();
            this.nodePropertyGrid.UpdateData();
            // Listeners are told only while the node is redrawing.
            if (AfterValueChange != null && node.Redrawing)
            {
                AfterValueChange.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Links in the help tip. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TipController_HyperlinkClick(object sender, HyperlinkClickEventArgs e)
        {
            try
            {
                // The link goes through Folders.Shell before being started as a process; any
                // failure is swallowed so a bad link leaves the tooltip and control as they were.
                Process.Start(Utility.IO.Folders.Shell(e.Link));
            }
            catch
            {
            }

        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the first child control of the dock panel that is closing.
        /// </summary>
        private void NewPanel_ClosingPanel(object sender, DockPanelCancelEventArgs e)
        {
            (sender as DockPanel).Controls[0].Dispose();
        }
    }
}
