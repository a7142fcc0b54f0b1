/*
 * Edits an ordered list of plugin settings, with a list box of display names beside a property
 * grid for the selected item. Two parallel lists stay index-aligned: StringItems feeds the list
 * box and Items holds the objects. Every add, remove or move changes both lists at the same index,
 * refreshes the list box and raises Changed. SetItems loads clones of the caller's settings, and
 * GetItems hands back the edited list. Grid edits are validated against duplicate names and
 * variable names before handlers of OnValidateVariableName get a further say.
 */
using Mice.Utility.Plugin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Mice.Editors;
using DevExpress.XtraEditors.Controls;

namespace Mice.Controls
{
    internal class PluginDesignerSettingsPage : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Raised through Update after each load, add, remove, move or cell edit.
        /// </summary>
        public event EventHandler Changed;
        /// <summary>
        /// Raised only for edits to the variable-name row of an object whose direct base type is
        /// PluginSetting, and only after the built-in duplicate check has passed. The handler can
        /// set Valid and ErrorText on the passed grid arguments.
        /// </summary>
        public event EventHandler<SettingEventArgs> OnValidateVariableName;

        /// <summary>
        /// Entry i must match StringItems[i]. Changing this list without changing StringItems
        /// misaligns the list box and the grid.
        /// </summary>
        public List<PluginSetting> Items;

        public string ItemsPrefix { get; set; }
        /// <summary>
        /// addButton creates an instance of this type with Activator, so it must be set before Add
        /// is clicked and needs a parameterless constructor.
        /// </summary>
        public Type ItemType { get; set; }
        /// <summary>
        /// This is a plain List, so the list box is refreshed by hand after every change to it.
        /// </summary>
        private List<string> StringItems;

        private IContainer components = null;
        private DevExpress.XtraEditors.ListBoxControl itemsList;
        private DevExpress.XtraEditors.SimpleButton addButton;
        private DevExpress.XtraEditors.SimpleButton removeButton;
        private DevExpress.XtraEditors.SimpleButton upButton;
        private DevExpress.XtraEditors.SimpleButton downButton;
        private DevExpress.XtraVerticalGrid.PropertyGridControl propertyGridControl1;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;

        public PluginDesignerSettingsPage()
        {
            InitializeComponent();

            Items = new List<PluginSetting>();
            StringItems = new List<string>();

            itemsList.DataSource = StringItems;
            itemsList.SelectedIndexChanged += ItemsList_SelectedIndexChanged;

            // Bool properties are edited with a check button whose text box is hidden.
            RepositoryItemCheckButtonEdit editor = new RepositoryItemCheckButtonEdit();
            propertyGridControl1.DefaultEditors.Add(typeof(bool), editor);

            propertyGridControl1.ValidatingEditor += PropertyGridControl1_ValidatingEditor;
            editor.TextEditStyle = TextEditStyles.HideTextEditor;
        }

        /// <summary>
        /// Raises Changed.
        /// </summary>
        private void Update()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void PropertyGridControl1_ValidatingEditor(object sender, DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs e)
        {
            // The type word is used only in error messages, and any other setting type leaves it
            // empty.
            string type = "";
            if (propertyGridControl1.SelectedObject.GetType() == typeof(PluginInputSetting))
            {
                type = "input";
            }
            else if (propertyGridControl1.SelectedObject.GetType() == typeof(PluginOutputSetting))
            {
                type = "output";
            }
            else if (propertyGridControl1.SelectedObject.GetType() == typeof(PluginParameterSetting))
            {
                type = "setting";
            }

            string name = propertyGridControl1.FocusedRow.Name;

            // The selected object itself is skipped, so keeping its current value is not a
            // conflict. The first clash rejects the edit; for example, renaming a second input to
            // an existing "Input 1" gives "There is already a input named 'Input 1'".
            foreach (PluginSetting i in Items)
            {
                if (propertyGridControl1.SelectedObject != i)
                {
                    if (name.Equals("rowName") && i.GetName().Equals(e.Value))
                    {
                        e.ErrorText = "There is already a " + type + " named '" + i.GetName() + "'";
                        e.Valid = false;
                        return;
                    }
                    else if (name.Equals("rowVariableName") && i.GetVariableName().Equals(e.Value))
                    {
                        e.ErrorText = "There is already a " + type + " variable named '" + i.GetVariableName() + "'";
                        e.Valid = false;
                        return;
                    }
                }
            }
            if (OnValidateVariableName != null)
            {
                if (name.Equals("rowVariableName") && propertyGridControl1.SelectedObject.GetType().BaseType == typeof(PluginSetting))
                {
                    SettingEventArgs se = new SettingEventArgs();
                    se.Setting = propertyGridControl1.SelectedObject as PluginSetting;
                    se.Args = e;
                    OnValidateVariableName.Invoke(this, se);
                }
            }
        }

        /// <summary>
        /// Returns the live list, so changes the caller makes to it bypass StringItems.
        /// </summary>
        public List<PluginSetting> GetItems()
        {
            return Items;
        }

        /// <summary>
        /// Clones are stored so that edits do not touch the caller's objects. IndexChanged then
        /// resyncs the grid with whatever the list box selects.
        /// </summary>
        public void SetItems(List<PluginSetting> items)
        {
            StringItems.Clear();
            Items.Clear();
            foreach (PluginSetting input in items)
            {
                StringItems.Add(input.GetListName());
                Items.Add(input.Clone() as PluginSetting);
            }
            itemsList.Refresh();
            IndexChanged();
            Update();
        }

        /// <summary>
        /// The bounds checks cover an empty list and a selection of -1, and in those cases the grid
        /// is cleared.
        /// </summary>
        private void IndexChanged()
        {
            if (StringItems.Count > 0 && itemsList.SelectedIndex >= 0 && itemsList.SelectedIndex < StringItems.Count)
                propertyGridControl1.SelectedObject = Items[itemsList.SelectedIndex];
            else
                propertyGridControl1.SelectedObject = null;
        }

        private void ItemsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            IndexChanged();
        }

        /// <summary>
        /// The default Name and VariableName of a fresh instance are used as bases with numeric
        /// suffixes. Each foreach casts every entry to ItemType, so all entries must be of that
        /// type or an InvalidCastException follows.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            PluginSetting item = (PluginSetting)Activator.CreateInstance(ItemType);
            string name = item.GetListName();
            string variableName = "";
            if (ItemType == typeof(PluginInputSetting))
            {
                PluginInputSetting input = item as PluginInputSetting;
                bool unique = false;
                int nameId = 1;
                int variableNameId = 1;
                // Each pass rebuilds both candidates and scans all items, and any clash bumps only
                // its own counter before the loop repeats. With base "X", existing names "X 1" and
                // "X 2" and an existing variable "x_1", pass one bumps both counters, pass two
                // bumps only the name, and pass three ends with "X 3" and "x_2".
                while (!unique)
                {
                    unique = true;
                    name = input.Name + " " + nameId;
                    variableName = input.VariableName + "_" + variableNameId;
                    foreach (PluginInputSetting p in Items)
                    {
                        if (p.Name.Equals(name))
                        {
                            unique = false;
                            nameId++;
                        }
                        if (p.VariableName.Equals(variableName))
                        {
                            unique = false;
                            variableNameId++;
                        }
                    }
                }
                input.Name = name;
                input.VariableName = variableName;
            }
            else if (ItemType == typeof(PluginOutputSetting))
            {
                PluginOutputSetting output = item as PluginOutputSetting;
                bool unique = false;
                int nameId = 1;
                int variableNameId = 1;
                while (!unique)
                {
                    unique = true;
                    name = output.Name + " " + nameId;
                    variableName = output.VariableName + "_" + variableNameId;
                    foreach (PluginOutputSetting p in Items)
                    {
                        if (p.Name.Equals(name))
                        {
                            unique = false;
                            nameId++;
                        }
                        if (p.VariableName.Equals(variableName))
                        {
                            unique = false;
                            variableNameId++;
                        }
                    }
                }
                output.Name = name;
                output.VariableName = variableName;
            }
            else if (ItemType == typeof(PluginParameterSetting))
            {
                PluginParameterSetting output = item as PluginParameterSetting;
                bool unique = false;
                int nameId = 1;
                int variableNameId = 1;
                while (!unique)
                {
                    unique = true;
                    name = output.Name + " " + nameId;
                    variableName = output.VariableName + "_" + variableNameId;
                    foreach (PluginParameterSetting p in Items)
                    {
                        if (p.Name.Equals(name))
                        {
                            unique = false;
                            nameId++;
                        }
                        if (p.VariableName.Equals(variableName))
                        {
                            unique = false;
                            variableNameId++;
                        }
                    }
                }
                output.Name = name;
                output.VariableName = variableName;
            }
            // The list name is read after renaming so the list shows the final name, and the new
            // item is appended at the end.
            StringItems.Add(item.GetListName());
            Items.Add(item);
            itemsList.Refresh();
            IndexChanged();
            Update();
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            if (StringItems.Count > 0 && itemsList.SelectedIndex >= 0 && itemsList.SelectedIndex < Items.Count)
            {
                // The grid is cleared before removal so that it no longer points at the object
                // being dropped.
                propertyGridControl1.SelectedObject = null;
                Items.RemoveAt(itemsList.SelectedIndex);
                StringItems.RemoveAt(itemsList.SelectedIndex);
                itemsList.Refresh();
                IndexChanged();
                Update();
            }
        }

        private void upButton_Click(object sender, EventArgs e)
        {
            // The top row cannot move up. The item is moved with a remove and an insert in both
            // lists, and the decrement keeps the moved item selected; for example, index 2 goes to
            // 1 and the selection follows to 1.
            if (itemsList.SelectedIndex > 0)
            {
                int index = itemsList.SelectedIndex;
                PluginSetting some = Items[index];
                Items.RemoveAt(index);
                Items.Insert(index - 1, some);

                string someString = StringItems[index];
                StringItems.RemoveAt(index);
                StringItems.Insert(index - 1, someString);

                itemsList.Refresh();
                itemsList.SelectedIndex--;
                Update();
            }
        }

        private void downButton_Click(object sender, EventArgs e)
        {
            // This needs a selection that is not on the last row. Index 1 of 3 moves to 2, and the
            // selection follows it.
            if (itemsList.ItemCount > 1 && itemsList.SelectedIndex >= 0 && itemsList.SelectedIndex < itemsList.ItemCount - 1)
            {
                int index = itemsList.SelectedIndex;
                PluginSetting some = Items[index];
                Items.RemoveAt(index);
                Items.Insert(index + 1, some);

                string someString = StringItems[index];
                StringItems.RemoveAt(index);
                StringItems.Insert(index + 1, someString);

                itemsList.Refresh();
                itemsList.SelectedIndex++;
                Update();
            }
        }

        /// <summary>
        /// A name edit changes the list text, so the display string of the edited item is rebuilt.
        /// Changed is raised even when nothing is selected.
        /// </summary>
        private void propertyGridControl1_CellValueChanged(object sender, DevExpress.XtraVerticalGrid.Events.CellValueChangedEventArgs e)
        {
            if (itemsList.SelectedIndex >= 0 && itemsList.SelectedIndex < itemsList.ItemCount)
            {
                StringItems[itemsList.SelectedIndex] = Items[itemsList.SelectedIndex].GetListName();
                itemsList.Refresh();
            }
            Update();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The split container holds the list on the left and the grid on the right, with the
        /// buttons anchored bottom-left. NoSort keeps grid rows in the order the object supplies
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            itemsList = new DevExpress.XtraEditors.ListBoxControl();
            addButton = new DevExpress.XtraEditors.SimpleButton();
            removeButton = new DevExpress.XtraEditors.SimpleButton();
            upButton = new DevExpress.XtraEditors.SimpleButton();
            downButton = new DevExpress.XtraEditors.SimpleButton();
            propertyGridControl1 = new DevExpress.XtraVerticalGrid.PropertyGridControl();
            splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            ((ISupportInitialize)itemsList).BeginInit();
            ((ISupportInitialize)propertyGridControl1).BeginInit();
            ((ISupportInitialize)splitContainerControl1).BeginInit();
            splitContainerControl1.SuspendLayout();
            SuspendLayout();
            // 
            // itemsList
            // 
            itemsList.Cursor = Cursors.Default;
            itemsList.Dock = DockStyle.Fill;
            itemsList.Location = new Point(0, 0);
            itemsList.Name = "itemsList";
            itemsList.Size = new Size(195, 198);
            itemsList.TabIndex = 0;
            // 
            // addButton
            // 
            addButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            addButton.Location = new Point(3, 207);
            addButton.Name = "addButton";
            addButton.Size = new Size(55, 23);
            addButton.TabIndex = 1;
            addButton.Text = "Add";
            addButton.Click += addButton_Click;
            // 
            // removeButton
            // 
            removeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            removeButton.Location = new Point(64, 207);
            removeButton.Name = "removeButton";
            removeButton.Size = new Size(55, 23);
            removeButton.TabIndex = 1;
            removeButton.Text = "Remove";
            removeButton.Click += removeButton_Click;
            // 
            // upButton
            // 
            upButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            upButton.Appearance.Font = new Font("Arial", 16F, FontStyle.Regular, GraphicsUnit.Pixel);
            upButton.Appearance.Options.UseFont = true;
            upButton.Appearance.Options.UseTextOptions = true;
            upButton.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            upButton.Location = new Point(123, 207);
            upButton.Name = "upButton";
            upButton.Size = new Size(27, 23);
            upButton.TabIndex = 2;
            upButton.Text = "▲";
            upButton.Click += upButton_Click;
            // 
            // downButton
            // 
            downButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            downButton.Appearance.Font = new Font("Arial", 16F, FontStyle.Regular, GraphicsUnit.Pixel);
            downButton.Appearance.Options.UseFont = true;
            downButton.Appearance.Options.UseTextOptions = true;
            downButton.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            downButton.Location = new Point(156, 207);
            downButton.Name = "downButton";
            downButton.Size = new Size(27, 23);
            downButton.TabIndex = 3;
            downButton.Text = "▼";
            downButton.Click += downButton_Click;
            // 
            // propertyGridControl1
            // 
            propertyGridControl1.Dock = DockStyle.Fill;
            propertyGridControl1.Location = new Point(0, 0);
            propertyGridControl1.Name = "propertyGridControl1";
            propertyGridControl1.OptionsBehavior.PropertySort = DevExpress.XtraVerticalGrid.PropertySort.NoSort;
            propertyGridControl1.Size = new Size(283, 198);
            propertyGridControl1.TabIndex = 6;
            propertyGridControl1.CellValueChanged += propertyGridControl1_CellValueChanged;
            // 
            // splitContainerControl1
            // 
            splitContainerControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            splitContainerControl1.Location = new Point(3, 3);
            splitContainerControl1.Name = "splitContainerControl1";
            splitContainerControl1.Panel1.Controls.Add(itemsList);
            splitContainerControl1.Panel1.Text = "Panel1";
            splitContainerControl1.Panel2.Controls.Add(propertyGridControl1);
            splitContainerControl1.Panel2.Text = "Panel2";
            splitContainerControl1.Size = new Size(490, 198);
            splitContainerControl1.SplitterPosition = 195;
            splitContainerControl1.TabIndex = 7;
            splitContainerControl1.Text = "splitContainerControl1";
            // 
            // PluginDesignerSettingsPage
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(splitContainerControl1);
            Controls.Add(downButton);
            Controls.Add(upButton);
            Controls.Add(removeButton);
            Controls.Add(addButton);
            Name = "PluginDesignerSettingsPage";
            Size = new Size(496, 234);
            ((ISupportInitialize)itemsList).EndInit();
            ((ISupportInitialize)propertyGridControl1).EndInit();
            ((ISupportInitialize)splitContainerControl1).EndInit();
            splitContainerControl1.ResumeLayout(false);
            ResumeLayout(false);

        }
    }
}
