/*
 * Edits an ordered list of structure-renaming rules (pattern, new name, condition, case flag) in a
 * grid bound to a DataTable, then writes them back on save. The constructor loads the rules from a
 * BaseEdit's value or a NodeStructRenamer and keeps the bound table in gridTable. It also loads
 * naming-convention lists from text files, so a new name can be picked from a list instead of
 * typed. Add, move, delete, import and export all change gridTable directly, and the grid shows
 * the result through its binding. SetValue turns the table back into a StringMappingTable and sets
 * valueSet, which FormClosing reads to decide whether to ask about discarding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using Mice.Properties;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using Mice.Utility.StringUtils;
using Mice.Utility.UI;
using Mice.Nodes;
using Mice.Types;

namespace Mice.Forms {

  internal class StructNameMapperEditorForm : XtraForm {

    /// <summary>
    /// When set, it is read at construction and takes priority over StructMapperNode when saving.
    /// </summary>
    public BaseEdit Editor;
    public NodeStructRenamer StructMapperNode;

    /// <summary>
    /// Each key is a file name without ".txt", and each table has Name and Description columns;
    /// dictComboBox picks which table feeds the lookup.
    /// </summary>
    private readonly Dictionary<string, DataTable> Dictionaries = new Dictionary<string, DataTable>();
    private DataTable gridTable;
    /// <summary>
    /// Matches delimiterEdit's initial text and is replaced, trimmed, on every edit; it is shared
    /// by the add warning, import and export.
    /// </summary>
    string delimiter = ";";
    /// <summary>
    /// Starts false and is set only by SetValue.
    /// </summary>
    bool valueSet;

    private IContainer components;
    private GridControl gridControl;
    private GridView gridView1;
    private DevExpress.XtraGrid.Columns.GridColumn patternColumn;
    private DevExpress.XtraGrid.Columns.GridColumn conditionColumn;
    private DevExpress.XtraGrid.Columns.GridColumn newNameCondition;
    private DevExpress.XtraGrid.Columns.GridColumn caseSensitiveColumn;
    private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
    private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
    private ComboBoxEdit comboBoxEdit1;
    private LabelControl labelControl1;
    private GroupControl groupControl2;
    private GroupControl groupControl1;
    private SimpleButton addButton;
    private CheckEdit casesCheckEdit;
    private LabelControl labelControl2;
    private TextEdit patternTextEdit;
    private ComboBoxEdit dictComboBox;
    private CheckEdit useDictCheckEdit;
    private SearchLookUpEdit dictSearchLookUpEdit;
    private GridView searchLookUpEdit1View;
    private TextEdit freeTextDialog;
    private SimpleButton importButton;
    private SimpleButton exportButton;
    private SimpleButton saveAndExitButton;
    private SimpleButton cancelButton;
    private SimpleButton deleteAllButton;
    private SimpleButton moveDownButton;
    private SimpleButton moveUpButton;
    private SimpleButton deleteButton;
    private LabelControl labelControl3;
    private TextEdit delimiterEdit;
    private LabelControl labelControl5;
    private LabelControl labelControl4;

    /// <summary>
    /// Either source may be given. With both, the node's rules are the ones loaded, but SetValue
    /// writes to the editor, so the node is left unchanged.
    /// </summary>
    public StructNameMapperEditorForm(BaseEdit editor = null, NodeStructRenamer node = null) {
      InitializeComponent();

      Editor = editor;
      StructMapperNode = node;

      if (Editor != null) {

        // The editor's current value is converted to text and parsed into rules. EditValue must
        // not be null here.
        StringMappingTable map = new StringMappingTable(Editor.EditValue.ToString());
        gridControl.DataSource = map.ToDataTable();
      }

      // When both an editor and a node are passed, the node's rules replace the table loaded from
      // the editor.
      if (node != null) {
        gridControl.DataSource = node.Rules.ToDataTable();
      }
      
      // This gives a reference to the live table
      gridTable = (DataTable)gridControl.DataSource;

      // Runs after the grid is bound; filling dictComboBox here fires its selection handler, which
      // needs Dictionaries already filled.
      BuildDictionaries();
    }

    private void BuildDictionaries() {
      try {
      // The folder is found next to the executing assembly, not the current working directory.
      string folder = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\External\\Structure Naming Conventions\\";
      // Without the folder there are no lists, and the form offers only the free-text name.
      foreach (var file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.txt") : new string[0]) {
        FileInfo info = new FileInfo(file);

        //create new Table with 2 columns
        DataTable dt = new DataTable();
        dt.Columns.Add("Name");
        dt.Columns.Add("Description");

        foreach (var line in File.ReadLines(file)) {
          // Each line of a naming-convention file is split on its first ';' regardless of the
          // chosen delimiter; any further ';' stays in the Description.
          string[] parts = line.Split(new[] { ';' }, 2);
          // A line with no ';' gives one part, so Description stays empty (DBNull), and an empty
          // line adds a row with an empty Name.
          dt.Rows.Add(parts);
        }

        // The file name without ".txt" becomes the list's key. Any error ends loading, and the
        // lists already read are kept.
        Dictionaries.Add(info.Name.Replace(".txt", ""), dt);
      }

      dictComboBox.Properties.Items.AddRange(Dictionaries.Keys);

      // With no lists the checkbox is disabled, so AddButton can only take the free-text branch.
      if (dictComboBox.Properties.Items.Count == 0) {
        dictComboBox.Enabled = false;
        useDictCheckEdit.Checked = false;
        useDictCheckEdit.Enabled = false;
        freeTextDialog.Visible = true;
        dictSearchLookUpEdit.Visible = false;
      }
      else {
        // Selecting the first list fires SelectedIndexChanged, which binds that list to the
        // lookup.
        dictComboBox.SelectedItem = Dictionaries.First().Key;
        dictComboBox.Enabled = true;
        // Both branches start in free-text mode; the lookup is shown only after the user ticks the
        // checkbox.
        useDictCheckEdit.Checked = false;
        useDictCheckEdit.Enabled = true;
        freeTextDialog.Visible = true;
        dictSearchLookUpEdit.Visible = false;
      }
      } catch {
        // The catch covers the combo setup as well as file reading, so a failure there also leaves
        // the lists partly set up.
        Dialog.Message("Error", "Error while loading dictionaries");
      }
    }

    /// <summary>
    /// Builds a new StringMappingTable from the grid's current data source and hands it to
    /// whichever target is set.
    /// </summary>
    private void SetValue() {
      
      if (Editor != null) {
        // The editor takes priority over the node. When neither is set, nothing is written back,
        // but the form still counts as saved.
        Editor.EditValue = new StringMappingTable((DataTable) gridControl.DataSource);
      }
      else if(StructMapperNode != null) {
        StructMapperNode.Rules = new StringMappingTable((DataTable)gridControl.DataSource);
      }

      valueSet = true;
    }

    /// <summary>
    /// freeTextDialog and dictSearchLookUpEdit sit at the same location, so exactly one is visible;
    /// AddButton reads the one that matches the checkbox.
    /// </summary>
    private void useDictCheckEdit_CheckedChanged(object sender, EventArgs e) {
      freeTextDialog.Visible = !useDictCheckEdit.Checked;
      dictSearchLookUpEdit.Visible = useDictCheckEdit.Checked;
    }

    private void DictComboBox_SelectedIndexChanged(object sender, EventArgs e) {
      
      // The lookup's selection is cleared before its data source is swapped, so a row from the
      // previous list is never kept as the value.
      dictSearchLookUpEdit.EditValue = null;
      // SelectedItem always matches a key here, because the combo items come only from
      // Dictionaries.Keys.
      dictSearchLookUpEdit.Properties.DataSource = Dictionaries[dictComboBox.SelectedItem.ToString()];
    }

    /// <summary>
    /// Without this handler the lookup would show the DataRowView's own text rather than the name.
    /// </summary>
    private void DictSearchLookUpEdit_CustomDisplayText(object sender, DevExpress.XtraEditors.Controls.CustomDisplayTextEventArgs e) {
      // The lookup's value is a DataRowView, and only its Name column is shown, not the
      // Description.
      if (e.Value != null && e.Value.GetType() == typeof(DataRowView)) {
        var value = (DataRowView)e.Value;
        e.DisplayText = value.Row["Name"].ToString();
      }
    }

    /// <summary>
    /// Builds a rule from the input controls and appends it to the end of gridTable, so it is
    /// evaluated after every existing rule. The inputs are not cleared afterwards.
    /// </summary>
    private void AddButton_Click(object sender, EventArgs e) {
      // Add a new row to the older table and insert values
      DataRow newRow = gridTable.NewRow();
      // The combo shows phrases such as "contains", and StringComparator.Parse turns that text
      // into the condition value.
      newRow["condition"] = StringComparator.Parse(comboBoxEdit1.EditValue.ToString());
      // An empty pattern is accepted and stored as is.
      newRow["pattern"] = patternTextEdit.Text;

      if (useDictCheckEdit.Checked) {
        // Any value that is not a picked DataRowView is refused, including the initial placeholder
        // text.
        if (dictSearchLookUpEdit.EditValue != null && dictSearchLookUpEdit.EditValue.GetType() == typeof(DataRowView)) {
          var value = (DataRowView)dictSearchLookUpEdit.EditValue;
          newRow["newname"] = value.Row["Name"].ToString();
        }
        else {
          Dialog.Message("Error", "No valid new name for the structure has been selected.");
          // Returning before Rows.Add drops the unattached row, so the table is unchanged.
          return;
        }
      }
      else {
        // Free text may be empty and is stored as is.
        newRow["newname"] = freeTextDialog.Text;
      }

      newRow["casesensitive"] = casesCheckEdit.Checked;

      // A delimiter clash only warns here and the rule is still added. Export refuses to write
      // such rows.
      if(!CheckDelimiter(newRow)) {
        Dialog.Message("Warning", "The new rule contains one or more occurrences of your chosen delimiter, this will cause an error if you try to export the rules.");
      }
      
      gridTable.Rows.Add(newRow);
    }

    /// <summary>
    /// Compares the ToString text of all four fields with the current delimiter. For example, with
    /// ';' a pattern "a;b" fails. With an empty delimiter every row fails, since any string
    /// contains the empty string.
    /// </summary>
    private bool CheckDelimiter(DataRow newRow) {
      if (newRow["pattern"].ToString().Contains(delimiter))
        return false;
      if (newRow["newname"].ToString().Contains(delimiter))
        return false;
      if (newRow["condition"].ToString().Contains(delimiter))
        return false;
      if (newRow["casesensitive"].ToString().Contains(delimiter))
        return false;

      return true;
    }

    /// <summary>
    /// SetValue must run before Close so that valueSet is already true when FormClosing checks it.
    /// </summary>
    private void SaveAndExitButton_Click(object sender, EventArgs e) {
      SetValue();
      Close();
    }
    private void CancelButton_Click(object sender, EventArgs e) {
      Close();
    }

    private void StructNameMapperEditorForm_FormClosing(object sender, FormClosingEventArgs e) {
      // Only Save and Exit sets valueSet, so Cancel or closing the window always asks whether to
      // discard changes. Saving then closing never asks.
      if (!valueSet) {
        if(!Dialog.Ask("Discard Changes?", "Are you sure you want to discard all changes?")) {
          e.Cancel = true;
          return;
        }
      }
    }

    /// <summary>
    /// Converts the grid handle to a data-source index and moves the row by removing it and
    /// inserting a copy one place earlier. For example, at index 3 the row is removed, the copy
    /// goes in at 2, and the row that was at 2 shifts to 3.
    /// </summary>
    public int MoveRowUp(int rowHandle) {

      int currentRow = gridView1.GetDataSourceRowIndex(rowHandle);
      var currentValues = gridTable.Rows[gridView1.GetDataSourceRowIndex(rowHandle)];
      var newRowValues = gridTable.NewRow();
      // The values are copied into a fresh row because a DataRow that has been removed from a
      // table cannot be inserted again. The old row object is discarded after the move.
      newRowValues.ItemArray = currentValues.ItemArray;
      int newPosition = currentRow - 1;

      // At the top row nothing is moved and the handle passed in is returned unchanged.
      if (currentRow > 0) {
        // Wrapping the remove and insert in Begin/EndDataUpdate makes the view refresh once, after
        // the table is consistent again.
        gridView1.BeginDataUpdate();
        gridTable.Rows.Remove(currentValues);
        gridTable.Rows.InsertAt(newRowValues, newPosition);
        gridView1.EndDataUpdate();

        // A handle is returned for the row's new data-source index, so the caller can keep the
        // same rule focused after the move.
        return gridView1.GetRowHandle(newPosition);
      }

      return rowHandle;
    }

    /// <summary>
    /// Mirrors MoveRowUp. After Remove the table is one row shorter, so InsertAt(currentRow + 1)
    /// puts the copy after its old successor. For example, with 4 rows and index 1, the row at 2
    /// moves to 1 and the copy goes in at 2.
    /// </summary>
    public int MoveRowDown(int rowHandle) {

      int currentRow = gridView1.GetDataSourceRowIndex(rowHandle);
      var currentValues = gridTable.Rows[currentRow];
      var newRowValues = gridTable.NewRow();
      newRowValues.ItemArray = currentValues.ItemArray;
      int newPosition = currentRow + 1;

      // At the last row nothing is moved, which keeps InsertAt within the table's bounds.
      if (currentRow < gridTable.Rows.Count - 1) {
        gridView1.BeginDataUpdate();
        gridTable.Rows.Remove(currentValues);
        gridTable.Rows.InsertAt(newRowValues, newPosition);
        gridView1.EndDataUpdate();

        return gridView1.GetRowHandle(newPosition);
      }

      return rowHandle;
    }

    private void MoveUpButton_Click(object sender, EventArgs e) {
      // A negative handle, such as when no data row is focused, skips the move.
      if (gridView1.FocusedRowHandle >= 0) {
        var newHandle = MoveRowUp(gridView1.FocusedRowHandle);
        gridView1.SelectRow(newHandle);
        // Focus follows the returned handle, so repeated clicks keep moving the same rule.
        gridView1.FocusedRowHandle = newHandle;
      }
    }

    private void MoveDownButton_Click(object sender, EventArgs e) {
      if (gridView1.FocusedRowHandle >= 0) {
        var newHandle = MoveRowDown(gridView1.FocusedRowHandle);
        gridView1.SelectRow(newHandle);
        gridView1.FocusedRowHandle = newHandle;
      }
    }

    private void DeleteButton_Click(object sender, EventArgs e) {
      // Removes every selected row, since MultiSelect is on, not only the focused one.
      gridView1.DeleteSelectedRows();
    }

    private void DeleteAllButton_Click(object sender, EventArgs e) {
      // Clear empties the same table in place, so the grid stays bound to gridTable.
      gridTable.Clear();
    }

    /// <summary>
    /// Appends rules from one or more files after the existing rules. It never replaces them.
    /// </summary>
    private void ImportButton_Click(object sender, EventArgs e) {
      if(delimiter.Length == 0) {
        Dialog.Message("Error", "You need to set a valid delimiter to import values");
        return;
      }

      List<FileInfo> files;
      if (Dialog.OpenFiles("*.dsv", out files)) {
        gridView1.BeginDataUpdate();
        try {
          foreach (var file in files) {
            int lineCounter = 1;
            foreach (string line in File.ReadAllLines(file.FullName)) {
              // Empty fields are kept, so "a;;Contains;True" gives four parts with an empty new
              // name.
              var parts = line.Split(new[] { delimiter }, StringSplitOptions.None);
              // Only lines that split into exactly four parts become rules. The first malformed
              // line stops reading the rest of that file, but the rows already added stay and the
              // next selected file is still read.
              if(parts.Length == 4) {
                var newRow = gridTable.NewRow();
                newRow["pattern"] = parts[0];
                newRow["newname"] = parts[1];
                newRow["condition"] = StringComparator.Parse(parts[2]);
                // bool.Parse accepts only "True" or "False" in any case, with surrounding spaces
                // allowed. Anything else throws, and the catch ends the whole import, so later
                // files are skipped while rows already added stay.
                newRow["casesensitive"] = bool.Parse(parts[3]);
                gridTable.Rows.Add(newRow);
              }
              else {
                Dialog.Message("Error", $"Could not parse line {lineCounter} inf file '{file.FullName}'. Each line should contain four values separated by your chosen delimiter: {delimiter}");
                break;
              }

              lineCounter += 1;
            }
          }
        }
        catch (Exception ex) {
          Dialog.Message("Error", ex.Message);
        }
        // Sits after the catch, so the view resumes updating even when parsing throws.
        gridView1.EndDataUpdate();
      }
    }

    /// <summary>
    /// Writes every row in table order, one line each, so the file keeps the rule order that import
    /// restores.
    /// </summary>
    private void ExportButton_Click(object sender, EventArgs e) {
      if (delimiter.Length == 0) {
        Dialog.Message("Error", "You need to set a valid delimiter to export values");
        return;
      }

      FileInfo savePath;
      if (Dialog.SaveFile("*.dsv", out savePath)) {
        try {
          List<string> rows = new List<string>();
          foreach(DataRow row in gridTable.Rows) {
            // The check runs row by row before anything is written. A bad row aborts the whole
            // export, so no partial file is written, but the message does not say which row
            // failed.
            if(!CheckDelimiter(row)) {
              Dialog.Message("Error", "One or more rows contains your chosen delimiter for the exported data, please chnage delimiter or correct the row(s).");
              return;
            }
            // Fields are written in the order pattern, new name, condition, case flag. This
            // differs from the grid's column order, and import reads them back in this same order.
            string line = $"{row["pattern"]?.ToString()}{delimiter}{row["newname"]?.ToString()}{delimiter}{row["condition"].ToString()}{delimiter}{row["casesensitive"].ToString()}";
            rows.Add(line);
          }
          // WriteAllLines replaces any existing file at the chosen path.
          File.WriteAllLines(savePath.FullName, rows.ToArray());
        }
        catch(Exception ex) {
          Dialog.Message("Error", ex.Message);
        }
      }
    }

    private void DelimiterEdit_EditValueChanged(object sender, EventArgs e) {
      // The delimiter is trimmed, so typing only spaces leaves it empty. Import and export then
      // refuse to run.
      delimiter = delimiterEdit.Text.Trim();
    }

    /// <summary>
    /// Runs before the value changes; cancelling keeps the previous text, and with it the previous
    /// delimiter.
    /// </summary>
    private void DelimiterEdit_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e) {
      // These two values can never become the delimiter. Every other text, including an empty one,
      // is accepted, and import and export check for empty themselves.
      if(e.NewValue.ToString() == "<&>" || e.NewValue.ToString() == "<@>") {
        e.Cancel = true;
      }
    }

    /// <summary>
    /// Releases the designer container; the form's controls are disposed by the base class.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Sets up the layout and attaches every event handler. Grid columns bind to the table fields
    /// pattern, newname, condition and casesensitive. Sorting, grouping and column moving are off,
    /// so the grid order is always the rule order. The lookup and the free-text box share one
    /// position, and the condition combo's texts are the phrases that AddButton passes to
    /// StringComparator.Parse.
    /// </summary>
    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(StructNameMapperEditorForm));
      this.gridControl = new GridControl();
      this.gridView1 = new GridView();
      this.conditionColumn = new DevExpress.XtraGrid.Columns.GridColumn();
      this.repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
      this.patternColumn = new DevExpress.XtraGrid.Columns.GridColumn();
      this.newNameCondition = new DevExpress.XtraGrid.Columns.GridColumn();
      this.caseSensitiveColumn = new DevExpress.XtraGrid.Columns.GridColumn();
      this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
      this.labelControl1 = new LabelControl();
      this.comboBoxEdit1 = new ComboBoxEdit();
      this.groupControl1 = new GroupControl();
      this.labelControl5 = new LabelControl();
      this.dictComboBox = new ComboBoxEdit();
      this.useDictCheckEdit = new CheckEdit();
      this.addButton = new SimpleButton();
      this.casesCheckEdit = new CheckEdit();
      this.labelControl2 = new LabelControl();
      this.patternTextEdit = new TextEdit();
      this.freeTextDialog = new TextEdit();
      this.dictSearchLookUpEdit = new SearchLookUpEdit();
      this.searchLookUpEdit1View = new GridView();
      this.groupControl2 = new GroupControl();
      this.labelControl3 = new LabelControl();
      this.delimiterEdit = new TextEdit();
      this.deleteAllButton = new SimpleButton();
      this.moveDownButton = new SimpleButton();
      this.exportButton = new SimpleButton();
      this.moveUpButton = new SimpleButton();
      this.importButton = new SimpleButton();
      this.deleteButton = new SimpleButton();
      this.saveAndExitButton = new SimpleButton();
      this.cancelButton = new SimpleButton();
      this.labelControl4 = new LabelControl();
      ((ISupportInitialize)(this.gridControl)).BeginInit();
      ((ISupportInitialize)(this.gridView1)).BeginInit();
      ((ISupportInitialize)(this.repositoryItemComboBox1)).BeginInit();
      ((ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
      ((ISupportInitialize)(this.comboBoxEdit1.Properties)).BeginInit();
      ((ISupportInitialize)(this.groupControl1)).BeginInit();
      this.groupControl1.SuspendLayout();
      ((ISupportInitialize)(this.dictComboBox.Properties)).BeginInit();
      ((ISupportInitialize)(this.useDictCheckEdit.Properties)).BeginInit();
      ((ISupportInitialize)(this.casesCheckEdit.Properties)).BeginInit();
      ((ISupportInitialize)(this.patternTextEdit.Properties)).BeginInit();
      ((ISupportInitialize)(this.freeTextDialog.Properties)).BeginInit();
      ((ISupportInitialize)(this.dictSearchLookUpEdit.Properties)).BeginInit();
      ((ISupportInitialize)(this.searchLookUpEdit1View)).BeginInit();
      ((ISupportInitialize)(this.groupControl2)).BeginInit();
      this.groupControl2.SuspendLayout();
      ((ISupportInitialize)(this.delimiterEdit.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // gridControl
      // 
      this.gridControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
      this.gridControl.Font = new Font("Segoe UI Semibold", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.gridControl.Location = new Point(125, 20);
      this.gridControl.MainView = this.gridView1;
      this.gridControl.Name = "gridControl";
      this.gridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1,
            this.repositoryItemComboBox1});
      this.gridControl.Size = new Size(618, 356);
      this.gridControl.TabIndex = 25;
      this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
      // 
      // gridView1
      // 
      this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.conditionColumn,
            this.patternColumn,
            this.newNameCondition,
            this.caseSensitiveColumn});
      this.gridView1.GridControl = this.gridControl;
      this.gridView1.Name = "gridView1";
      this.gridView1.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
      this.gridView1.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
      this.gridView1.OptionsClipboard.AllowCopy = DevExpress.Utils.DefaultBoolean.True;
      this.gridView1.OptionsCustomization.AllowColumnMoving = false;
      this.gridView1.OptionsCustomization.AllowGroup = false;
      this.gridView1.OptionsCustomization.AllowQuickHideColumns = false;
      this.gridView1.OptionsCustomization.AllowSort = false;
      this.gridView1.OptionsLayout.Columns.AddNewColumns = false;
      this.gridView1.OptionsLayout.Columns.RemoveOldColumns = false;
      this.gridView1.OptionsSelection.MultiSelect = true;
      this.gridView1.OptionsView.ShowDetailButtons = false;
      this.gridView1.OptionsView.ShowGroupExpandCollapseButtons = false;
      this.gridView1.OptionsView.ShowGroupPanel = false;
      // 
      // conditionColumn
      // 
      this.conditionColumn.AppearanceCell.Font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.conditionColumn.AppearanceCell.Options.UseFont = true;
      this.conditionColumn.AppearanceHeader.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.conditionColumn.AppearanceHeader.Options.UseFont = true;
      this.conditionColumn.Caption = "Condition";
      this.conditionColumn.ColumnEdit = this.repositoryItemComboBox1;
      this.conditionColumn.FieldName = "condition";
      this.conditionColumn.Name = "conditionColumn";
      this.conditionColumn.Visible = true;
      this.conditionColumn.VisibleIndex = 2;
      // 
      // repositoryItemComboBox1
      // 
      this.repositoryItemComboBox1.AutoHeight = false;
      this.repositoryItemComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.repositoryItemComboBox1.Items.AddRange(new object[] {
            "Equals",
            "Contains",
            "NotEqual",
            "DoesNotContain",
            "Regex"});
      this.repositoryItemComboBox1.Name = "repositoryItemComboBox1";
      this.repositoryItemComboBox1.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
      // 
      // patternColumn
      // 
      this.patternColumn.AppearanceCell.Font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.patternColumn.AppearanceCell.Options.UseFont = true;
      this.patternColumn.AppearanceHeader.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.patternColumn.AppearanceHeader.Options.UseFont = true;
      this.patternColumn.Caption = "Pattern";
      this.patternColumn.FieldName = "pattern";
      this.patternColumn.Name = "patternColumn";
      this.patternColumn.Visible = true;
      this.patternColumn.VisibleIndex = 0;
      // 
      // newNameCondition
      // 
      this.newNameCondition.AppearanceCell.Font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.newNameCondition.AppearanceCell.Options.UseFont = true;
      this.newNameCondition.AppearanceHeader.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.newNameCondition.AppearanceHeader.Options.UseFont = true;
      this.newNameCondition.Caption = "New Name";
      this.newNameCondition.FieldName = "newname";
      this.newNameCondition.Name = "newNameCondition";
      this.newNameCondition.Visible = true;
      this.newNameCondition.VisibleIndex = 1;
      // 
      // caseSensitiveColumn
      // 
      this.caseSensitiveColumn.AppearanceCell.Font = new Font("Segoe UI", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.caseSensitiveColumn.AppearanceCell.Options.UseFont = true;
      this.caseSensitiveColumn.AppearanceHeader.Font = new Font("Segoe UI Semibold", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.caseSensitiveColumn.AppearanceHeader.Options.UseFont = true;
      this.caseSensitiveColumn.Caption = "Case Sensitive";
      this.caseSensitiveColumn.ColumnEdit = this.repositoryItemCheckEdit1;
      this.caseSensitiveColumn.FieldName = "casesensitive";
      this.caseSensitiveColumn.Name = "caseSensitiveColumn";
      this.caseSensitiveColumn.UnboundType = DevExpress.Data.UnboundColumnType.Boolean;
      this.caseSensitiveColumn.Visible = true;
      this.caseSensitiveColumn.VisibleIndex = 3;
      // 
      // repositoryItemCheckEdit1
      // 
      this.repositoryItemCheckEdit1.AutoHeight = false;
      this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
      // 
      // labelControl1
      // 
      this.labelControl1.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.labelControl1.Appearance.Options.UseFont = true;
      this.labelControl1.Location = new Point(8, 27);
      this.labelControl1.Name = "labelControl1";
      this.labelControl1.Size = new Size(85, 13);
      this.labelControl1.TabIndex = 30;
      this.labelControl1.Text = "If structure name";
      // 
      // comboBoxEdit1
      // 
      this.comboBoxEdit1.EditValue = "contains";
      this.comboBoxEdit1.Location = new Point(99, 24);
      this.comboBoxEdit1.Name = "comboBoxEdit1";
      this.comboBoxEdit1.Properties.AllowFocused = false;
      this.comboBoxEdit1.Properties.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.comboBoxEdit1.Properties.Appearance.Options.UseFont = true;
      this.comboBoxEdit1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.comboBoxEdit1.Properties.Items.AddRange(new object[] {
            "is equal to",
            "contains",
            "is not equal to",
            "does not contain",
            "matches regex"});
      this.comboBoxEdit1.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
      this.comboBoxEdit1.Size = new Size(115, 20);
      this.comboBoxEdit1.TabIndex = 31;
      // 
      // groupControl1
      // 
      this.groupControl1.AppearanceCaption.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.groupControl1.AppearanceCaption.Options.UseFont = true;
      this.groupControl1.Controls.Add(this.labelControl5);
      this.groupControl1.Controls.Add(this.dictComboBox);
      this.groupControl1.Controls.Add(this.useDictCheckEdit);
      this.groupControl1.Controls.Add(this.addButton);
      this.groupControl1.Controls.Add(this.casesCheckEdit);
      this.groupControl1.Controls.Add(this.labelControl2);
      this.groupControl1.Controls.Add(this.patternTextEdit);
      this.groupControl1.Controls.Add(this.labelControl1);
      this.groupControl1.Controls.Add(this.comboBoxEdit1);
      this.groupControl1.Controls.Add(this.freeTextDialog);
      this.groupControl1.Controls.Add(this.dictSearchLookUpEdit);
      this.groupControl1.Location = new Point(12, 12);
      this.groupControl1.Name = "groupControl1";
      this.groupControl1.Size = new Size(750, 124);
      this.groupControl1.TabIndex = 32;
      this.groupControl1.Text = "Add New Rule";
      // 
      // labelControl5
      // 
      this.labelControl5.AllowHtmlString = true;
      this.labelControl5.Appearance.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.labelControl5.Appearance.Options.UseFont = true;
      this.labelControl5.Appearance.Options.UseTextOptions = true;
      this.labelControl5.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
      this.labelControl5.AutoSizeMode = LabelAutoSizeMode.None;
      this.labelControl5.ImageAlignToText = ImageAlignToText.LeftTop;
      this.labelControl5.ImageOptions.Alignment = ContentAlignment.MiddleLeft;
      this.labelControl5.ImageOptions.Image = Resources.info;
      this.labelControl5.Location = new Point(26, 77);
      this.labelControl5.Name = "labelControl5";
      this.labelControl5.Size = new Size(693, 44);
      this.labelControl5.TabIndex = 40;
      this.labelControl5.Text = "When enering the new name use <b>$n</b> to insert the old structure name , <b>$c</b> to insert a counter for duplicate names and  <b>$i</b> to add a simple counter.";
      // 
      // dictComboBox
      // 
      this.dictComboBox.EditValue = "";
      this.dictComboBox.Location = new Point(485, 50);
      this.dictComboBox.Name = "dictComboBox";
      this.dictComboBox.Properties.AllowFocused = false;
      this.dictComboBox.Properties.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.dictComboBox.Properties.Appearance.Options.UseFont = true;
      this.dictComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.dictComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
      this.dictComboBox.Size = new Size(170, 20);
      this.dictComboBox.TabIndex = 38;
      this.dictComboBox.SelectedIndexChanged += new EventHandler(this.DictComboBox_SelectedIndexChanged);
      // 
      // useDictCheckEdit
      // 
      this.useDictCheckEdit.Location = new Point(335, 50);
      this.useDictCheckEdit.Name = "useDictCheckEdit";
      this.useDictCheckEdit.Properties.AllowFocused = false;
      this.useDictCheckEdit.Properties.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.useDictCheckEdit.Properties.Appearance.Options.UseFont = true;
      this.useDictCheckEdit.Properties.Caption = "Use Naming Convention:";
      this.useDictCheckEdit.Size = new Size(151, 19);
      this.useDictCheckEdit.TabIndex = 37;
      this.useDictCheckEdit.CheckedChanged += new EventHandler(this.useDictCheckEdit_CheckedChanged);
      // 
      // addButton
      // 
      this.addButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.addButton.Appearance.Options.UseFont = true;
      this.addButton.Location = new Point(661, 24);
      this.addButton.Name = "addButton";
      this.addButton.Size = new Size(77, 46);
      this.addButton.TabIndex = 36;
      this.addButton.Text = "ADD";
      this.addButton.Click += new EventHandler(this.AddButton_Click);
      // 
      // casesCheckEdit
      // 
      this.casesCheckEdit.Location = new Point(220, 50);
      this.casesCheckEdit.Name = "casesCheckEdit";
      this.casesCheckEdit.Properties.AllowFocused = false;
      this.casesCheckEdit.Properties.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.casesCheckEdit.Properties.Appearance.Options.UseFont = true;
      this.casesCheckEdit.Properties.Caption = "Case Sensitive";
      this.casesCheckEdit.Size = new Size(122, 19);
      this.casesCheckEdit.TabIndex = 35;
      // 
      // labelControl2
      // 
      this.labelControl2.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.labelControl2.Appearance.Options.UseFont = true;
      this.labelControl2.Location = new Point(396, 27);
      this.labelControl2.Name = "labelControl2";
      this.labelControl2.Size = new Size(83, 13);
      this.labelControl2.TabIndex = 33;
      this.labelControl2.Text = "set new name to";
      // 
      // patternTextEdit
      // 
      this.patternTextEdit.Location = new Point(220, 24);
      this.patternTextEdit.Name = "patternTextEdit";
      this.patternTextEdit.Properties.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.patternTextEdit.Properties.Appearance.Options.UseFont = true;
      this.patternTextEdit.Properties.NullValuePrompt = "Enter text pattern";
      this.patternTextEdit.Size = new Size(170, 20);
      this.patternTextEdit.TabIndex = 32;
      // 
      // freeTextDialog
      // 
      this.freeTextDialog.Location = new Point(485, 24);
      this.freeTextDialog.Name = "freeTextDialog";
      this.freeTextDialog.Properties.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.freeTextDialog.Properties.Appearance.Options.UseFont = true;
      this.freeTextDialog.Properties.NullValuePrompt = "Enter new name";
      this.freeTextDialog.Size = new Size(170, 20);
      this.freeTextDialog.TabIndex = 39;
      this.freeTextDialog.Visible = false;
      // 
      // dictSearchLookUpEdit
      // 
      this.dictSearchLookUpEdit.EditValue = "Select Name";
      this.dictSearchLookUpEdit.Location = new Point(485, 24);
      this.dictSearchLookUpEdit.Name = "dictSearchLookUpEdit";
      this.dictSearchLookUpEdit.Properties.AllowFocused = false;
      this.dictSearchLookUpEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.dictSearchLookUpEdit.Properties.NullText = "Select Name...";
      this.dictSearchLookUpEdit.Properties.NullValuePrompt = "Select Name...";
      this.dictSearchLookUpEdit.Properties.PopupView = this.searchLookUpEdit1View;
      this.dictSearchLookUpEdit.Size = new Size(170, 20);
      this.dictSearchLookUpEdit.TabIndex = 38;
      this.dictSearchLookUpEdit.CustomDisplayText += new DevExpress.XtraEditors.Controls.CustomDisplayTextEventHandler(this.DictSearchLookUpEdit_CustomDisplayText);
      // 
      // searchLookUpEdit1View
      // 
      this.searchLookUpEdit1View.FocusRectStyle = DrawFocusRectStyle.RowFocus;
      this.searchLookUpEdit1View.Name = "searchLookUpEdit1View";
      this.searchLookUpEdit1View.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.searchLookUpEdit1View.OptionsView.ShowGroupPanel = false;
      // 
      // groupControl2
      // 
      this.groupControl2.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
      this.groupControl2.AppearanceCaption.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.groupControl2.AppearanceCaption.Options.UseFont = true;
      this.groupControl2.Controls.Add(this.labelControl3);
      this.groupControl2.Controls.Add(this.delimiterEdit);
      this.groupControl2.Controls.Add(this.deleteAllButton);
      this.groupControl2.Controls.Add(this.moveDownButton);
      this.groupControl2.Controls.Add(this.exportButton);
      this.groupControl2.Controls.Add(this.moveUpButton);
      this.groupControl2.Controls.Add(this.importButton);
      this.groupControl2.Controls.Add(this.deleteButton);
      this.groupControl2.Controls.Add(this.gridControl);
      this.groupControl2.Location = new Point(12, 139);
      this.groupControl2.Name = "groupControl2";
      this.groupControl2.Size = new Size(750, 383);
      this.groupControl2.TabIndex = 33;
      this.groupControl2.Text = "Rules";
      // 
      // labelControl3
      // 
      this.labelControl3.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.labelControl3.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.labelControl3.Appearance.Options.UseFont = true;
      this.labelControl3.Location = new Point(8, 301);
      this.labelControl3.Name = "labelControl3";
      this.labelControl3.Size = new Size(50, 13);
      this.labelControl3.TabIndex = 40;
      this.labelControl3.Text = "Delimiter:";
      // 
      // delimiterEdit
      // 
      this.delimiterEdit.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.delimiterEdit.EditValue = ";";
      this.delimiterEdit.Location = new Point(64, 298);
      this.delimiterEdit.Name = "delimiterEdit";
      this.delimiterEdit.Size = new Size(55, 20);
      this.delimiterEdit.TabIndex = 42;
      this.delimiterEdit.EditValueChanged += new EventHandler(this.DelimiterEdit_EditValueChanged);
      this.delimiterEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.DelimiterEdit_EditValueChanging);
      // 
      // deleteAllButton
      // 
      this.deleteAllButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.deleteAllButton.Appearance.Options.UseFont = true;
      this.deleteAllButton.Location = new Point(8, 156);
      this.deleteAllButton.Name = "deleteAllButton";
      this.deleteAllButton.Size = new Size(111, 23);
      this.deleteAllButton.TabIndex = 41;
      this.deleteAllButton.Text = "Delete All";
      this.deleteAllButton.Click += new EventHandler(this.DeleteAllButton_Click);
      // 
      // moveDownButton
      // 
      this.moveDownButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.moveDownButton.Appearance.Options.UseFont = true;
      this.moveDownButton.Location = new Point(8, 71);
      this.moveDownButton.Name = "moveDownButton";
      this.moveDownButton.Size = new Size(111, 23);
      this.moveDownButton.TabIndex = 40;
      this.moveDownButton.Text = "Move Down";
      this.moveDownButton.Click += new EventHandler(this.MoveDownButton_Click);
      // 
      // exportButton
      // 
      this.exportButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.exportButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.exportButton.Appearance.Options.UseFont = true;
      this.exportButton.Location = new Point(8, 353);
      this.exportButton.Name = "exportButton";
      this.exportButton.Size = new Size(111, 23);
      this.exportButton.TabIndex = 35;
      this.exportButton.Text = "Export...";
      this.exportButton.Click += new EventHandler(this.ExportButton_Click);
      // 
      // moveUpButton
      // 
      this.moveUpButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.moveUpButton.Appearance.Options.UseFont = true;
      this.moveUpButton.Location = new Point(8, 42);
      this.moveUpButton.Name = "moveUpButton";
      this.moveUpButton.Size = new Size(111, 23);
      this.moveUpButton.TabIndex = 39;
      this.moveUpButton.Text = "Move Up";
      this.moveUpButton.Click += new EventHandler(this.MoveUpButton_Click);
      // 
      // importButton
      // 
      this.importButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.importButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.importButton.Appearance.Options.UseFont = true;
      this.importButton.Location = new Point(8, 324);
      this.importButton.Name = "importButton";
      this.importButton.Size = new Size(111, 23);
      this.importButton.TabIndex = 34;
      this.importButton.Text = "Import...";
      this.importButton.Click += new EventHandler(this.ImportButton_Click);
      // 
      // deleteButton
      // 
      this.deleteButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.deleteButton.Appearance.Options.UseFont = true;
      this.deleteButton.Location = new Point(8, 127);
      this.deleteButton.Name = "deleteButton";
      this.deleteButton.Size = new Size(111, 23);
      this.deleteButton.TabIndex = 38;
      this.deleteButton.Text = "Delete";
      this.deleteButton.Click += new EventHandler(this.DeleteButton_Click);
      // 
      // saveAndExitButton
      // 
      this.saveAndExitButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.saveAndExitButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.saveAndExitButton.Appearance.Options.UseFont = true;
      this.saveAndExitButton.Location = new Point(570, 531);
      this.saveAndExitButton.Name = "saveAndExitButton";
      this.saveAndExitButton.Size = new Size(93, 23);
      this.saveAndExitButton.TabIndex = 36;
      this.saveAndExitButton.Text = "Save and Exit";
      this.saveAndExitButton.Click += new EventHandler(this.SaveAndExitButton_Click);
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.cancelButton.Appearance.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold, GraphicsUnit.Pixel);
      this.cancelButton.Appearance.Options.UseFont = true;
      this.cancelButton.Location = new Point(669, 531);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new Size(93, 23);
      this.cancelButton.TabIndex = 37;
      this.cancelButton.Text = "Cancel";
      this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
      // 
      // labelControl4
      // 
      this.labelControl4.AllowHtmlString = true;
      this.labelControl4.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.labelControl4.Appearance.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
      this.labelControl4.Appearance.Options.UseFont = true;
      this.labelControl4.ImageAlignToText = ImageAlignToText.LeftTop;
      this.labelControl4.ImageOptions.Alignment = ContentAlignment.MiddleLeft;
      this.labelControl4.ImageOptions.Image = Resources.info;
      this.labelControl4.Location = new Point(27, 534);
      this.labelControl4.Name = "labelControl4";
      this.labelControl4.Size = new Size(428, 20);
      this.labelControl4.TabIndex = 40;
      this.labelControl4.Text = "Rules are evaluated from top to bottom and the first matching rule is applied.";
      // 
      // StructNameMapperEditorForm
      // 
      this.Appearance.Options.UseFont = true;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(772, 563);
      this.Controls.Add(this.labelControl4);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.saveAndExitButton);
      this.Controls.Add(this.groupControl2);
      this.Controls.Add(this.groupControl1);
      this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
      this.IconOptions.Icon = ((Icon)(resources.GetObject("StructNameMapperEditorForm.IconOptions.Icon")));
      this.MinimumSize = new Size(788, 585);
      this.Name = "StructNameMapperEditorForm";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Structure Renaming Rules";
      this.FormClosing += new FormClosingEventHandler(this.StructNameMapperEditorForm_FormClosing);
      ((ISupportInitialize)(this.gridControl)).EndInit();
      ((ISupportInitialize)(this.gridView1)).EndInit();
      ((ISupportInitialize)(this.repositoryItemComboBox1)).EndInit();
      ((ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
      ((ISupportInitialize)(this.comboBoxEdit1.Properties)).EndInit();
      ((ISupportInitialize)(this.groupControl1)).EndInit();
      this.groupControl1.ResumeLayout(false);
      this.groupControl1.PerformLayout();
      ((ISupportInitialize)(this.dictComboBox.Properties)).EndInit();
      ((ISupportInitialize)(this.useDictCheckEdit.Properties)).EndInit();
      ((ISupportInitialize)(this.casesCheckEdit.Properties)).EndInit();
      ((ISupportInitialize)(this.patternTextEdit.Properties)).EndInit();
      ((ISupportInitialize)(this.freeTextDialog.Properties)).EndInit();
      ((ISupportInitialize)(this.dictSearchLookUpEdit.Properties)).EndInit();
      ((ISupportInitialize)(this.searchLookUpEdit1View)).EndInit();
      ((ISupportInitialize)(this.groupControl2)).EndInit();
      this.groupControl2.ResumeLayout(false);
      this.groupControl2.PerformLayout();
      ((ISupportInitialize)(this.delimiterEdit.Properties)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
