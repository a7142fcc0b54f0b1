/*
 * Shows a node's DataCollection outputs in a dock panel: SetNode lists them in the combo box and
 * subscribes to each one's AfterValueChange, and RefreshData puts the selected output's table into
 * the grid. Value changes arrive through UpdateCallback, which moves the refresh onto the
 * control's thread. The Enabled setter and RefreshData call each other, so the grid is cleared or
 * refilled whenever the enabled state changes.
 */
using System;
using Mice.Nodes;
using Mice.Types;
using System.Collections.Generic;

namespace Mice.Controls {
    /// <summary>
    /// Lists a node's DataCollection outputs in the combo box and shows the selected one in a
    /// read-only grid, refreshed whenever an output's value changes.
    /// </summary>
    internal class DataOutputsControl : DevExpress.XtraEditors.XtraUserControl {
        public DevExpress.XtraBars.Docking.DockPanel Panel;

        /// <summary>
        /// The combo box's own item list, which also serves as the record of which outputs this
        /// control has subscribed to.
        /// </summary>
        private DevExpress.XtraEditors.Controls.ComboBoxItemCollection Collection;
        /// <summary>
        /// Created once so each cross-thread refresh reuses the same delegate.
        /// </summary>
        private Action updateAction;
        private bool enabled;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl dataGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraEditors.ComboBoxEdit dataOutputsComboBox;

        /// <summary>
        /// Disabling clears the grid, but RefreshData then sets Enabled back to true if the
        /// selected output holds a value, so the panel stays disabled only while there is nothing
        /// to show.
        /// </summary>
        public bool Enabled {
            get { return enabled; }
            // Re-entry ends after one step: when RefreshData finds a value while disabled, it sets
            // Enabled to true, which runs RefreshData once more, and that call sees Enabled
            // already true and stops.
            set {
                dataGridControl.Enabled = value;
                dataOutputsComboBox.Enabled = value;
                enabled = value;
                if (!enabled) { ClearChart(); }
                RefreshData();
            }
        }

        public DataOutputsControl() {
            InitializeComponent();
            Collection = dataOutputsComboBox.Properties.Items;
            updateAction = new Action(RefreshData);
        }
        
        /// <summary>
        /// The first pass only decides whether the node has any DataCollection output; if it has
        /// none, the current list is left as it is unless an earlier call had filled it.
        /// </summary>
        public void SetNode(Node node) {
            List<NodeIO> list = new List<NodeIO>();
            if (node != null && node.Outputs.Values.Count > 0) {
                foreach (NodeIO io in node.Outputs.Values) {
                    if (io.ValueType == typeof(DataCollection)) {
                        list.Add(io);
                    }
                }
            }
            if (list.Count > 0) {
                bool isNull = false;
                // Must run before Collection.Clear, since ClearCallbacks finds the outputs to
                // detach through the combo box items.
                ClearCallbacks();
                ClearChart();
                // Repopulate items
                Collection.BeginUpdate();
                Collection.Clear();
                if (node != null) {
                    foreach (NodeIO io in node.Outputs.Values) {
                        if (io.ValueType == typeof(DataCollection)) {
                            Collection.Add(io);
                            // Ends up reflecting only the last DataCollection output: true when
                            // that one holds a value.
                            isNull = !io.IsNullValue();
                            io.AfterValueChange += UpdateCallback;
                        }
                    }
                }
                if (Collection.Count > 0) {
                    dataOutputsComboBox.SelectedIndex = 0;
                    // The selection is set first so that the RefreshData run by the Enabled setter
                    // finds an item to show.
                    Enabled = isNull;
                    Panel.ImageIndex = 3;
                } else {
                    dataOutputsComboBox.SelectedIndex = -1;
                    Enabled = isNull;
                    Panel.ImageIndex = -1;
                }
                Collection.EndUpdate();
            } else if (Panel.ImageIndex == 3) {
                ClearCallbacks();
                ClearChart();
                Collection.BeginUpdate();
                Collection.Clear();
                dataOutputsComboBox.SelectedIndex = -1;
                Enabled = false;
                Panel.ImageIndex = -1;
                Collection.EndUpdate();
            }
        }

        private void ClearChart() {
            dataGridControl.DataSource = null;
            gridView1.Columns.Clear();
        }
        /// <summary>
        /// With no selection nothing changes. With a selected output whose value is null, the grid
        /// is cleared and Enabled keeps its current value.
        /// </summary>
        private void RefreshData() {
            if (dataOutputsComboBox.SelectedItem != null) {
                NodeIO selectedNodeIO = (NodeIO)dataOutputsComboBox.SelectedItem;
                
                ClearChart();

                if (selectedNodeIO != null && !selectedNodeIO.IsNullValue()) {
                    DataCollection dc = selectedNodeIO.GetValue<DataCollection>();
                    
                    gridView1.Columns.Clear();
                    dataGridControl.DataSource = dc.GetTable(200);

                    if (Enabled == false) { Enabled = true; }
                }
            }
        }

        /// <summary>
        /// Each listed output keeps calling UpdateCallback until this runs.
        /// </summary>
        public void ClearCallbacks() {
            foreach (object item in Collection) {
                (item as NodeIO).AfterValueChange -= UpdateCallback;
            }
        }
        
        #region Callback Functions

        /// <summary>
        /// Raised by an output's AfterValueChange, which may fire on a thread other than the
        /// control's.
        /// </summary>
        private void UpdateCallback(object sender, EventArgs e) {
            if (InvokeRequired) {
                // Invoke runs RefreshData on the control's thread and waits for it, because the
                // grid must only be touched from that thread.
                this.Invoke(updateAction);
            } else {
                RefreshData();
            }
        }

        /// <summary>
        /// Picking another output in the combo box replaces the grid contents with that output's
        /// table.
        /// </summary>
        private void dataOutputsComboBox_SelectedIndexChanged_1(object sender, EventArgs e) {
            RefreshData();
        }

        #endregion

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both controls start disabled, and the grid has editing turned off and its edit buttons
        /// hidden, so it only allows viewing, multi-row selection and copying until SetNode enables
        /// it.
        /// </summary>
        private void InitializeComponent() {
            this.dataGridControl = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.dataOutputsComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataOutputsComboBox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridControl
            // 
            this.dataGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridControl.EmbeddedNavigator.Buttons.Append.Enabled = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.Append.Visible = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.CancelEdit.Enabled = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.Edit.Enabled = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.Edit.Visible = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.EndEdit.Enabled = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.Remove.Enabled = false;
            this.dataGridControl.EmbeddedNavigator.Buttons.Remove.Visible = false;
            this.dataGridControl.Enabled = false;
            this.dataGridControl.Location = new System.Drawing.Point(3, 29);
            this.dataGridControl.MainView = this.gridView1;
            this.dataGridControl.Name = "dataGridControl";
            this.dataGridControl.Size = new System.Drawing.Size(549, 384);
            this.dataGridControl.TabIndex = 12;
            this.dataGridControl.UseEmbeddedNavigator = true;
            this.dataGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.dataGridControl;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsClipboard.AllowCopy = DevExpress.Utils.DefaultBoolean.True;
            this.gridView1.OptionsSelection.MultiSelect = true;
            this.gridView1.OptionsView.ColumnAutoWidth = false;
            // 
            // dataOutputsComboBox
            // 
            this.dataOutputsComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataOutputsComboBox.Enabled = false;
            this.dataOutputsComboBox.Location = new System.Drawing.Point(3, 3);
            this.dataOutputsComboBox.Name = "dataOutputsComboBox";
            this.dataOutputsComboBox.Properties.AllowFocused = false;
            this.dataOutputsComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dataOutputsComboBox.Properties.HighlightedItemStyle = DevExpress.XtraEditors.HighlightStyle.Skinned;
            this.dataOutputsComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.dataOutputsComboBox.Size = new System.Drawing.Size(549, 20);
            this.dataOutputsComboBox.TabIndex = 11;
            this.dataOutputsComboBox.SelectedIndexChanged += new System.EventHandler(this.dataOutputsComboBox_SelectedIndexChanged_1);
            // 
            // DataOutputsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridControl);
            this.Controls.Add(this.dataOutputsComboBox);
            this.Name = "DataOutputsControl";
            this.Size = new System.Drawing.Size(555, 416);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataOutputsComboBox.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
