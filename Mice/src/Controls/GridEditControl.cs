/*
 * Shows one table from a data collection in a read-only grid, with buttons that export the grid's
 * main view to XLSX, PDF or CSV files or copy it to the clipboard. The grid stays disabled until
 * SetDataSource binds a table. Each export first asks for a save path and writes nothing if that
 * dialog returns false.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.Utils;
using Mice.Types;
using System.IO;
using Mice.Utility.UI;
using Mice.Utility;

namespace Mice.Controls {
    internal class GridEditControl : DevExpress.XtraEditors.XtraUserControl {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl dataGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraEditors.SimpleButton exportXLSbutton;
        private DevExpress.XtraEditors.SimpleButton exportPDFbutton;
        private DevExpress.XtraEditors.SimpleButton copyToClipboardButton;
        private DevExpress.XtraEditors.SimpleButton exportCSVbutton;

        public GridEditControl() {
            InitializeComponent();
        }

        public void SetDataSource(DataCollection collection) {
            dataGridControl.DataSource = collection.GetTable(999);
            // The grid starts disabled in InitializeComponent, so it becomes usable only here. A
            // later call replaces the previously bound table.
            dataGridControl.Enabled = true;
        }

        private void exportXLSbutton_Click(object sender, EventArgs e) {
            if (Dialog.SaveFile(new string[] { "xlsx" }, out FileInfo file)) {
                dataGridControl.MainView.ExportToXlsx(file.FullName);
            }
        }
        private void exportPDFbutton_Click(object sender, EventArgs e) {
            if (Dialog.SaveFile(new string[] { "pdf" }, out FileInfo file)) {
                dataGridControl.MainView.ExportToPdf(file.FullName);
            }
        }
        private void copyToClipboardButton_Click(object sender, EventArgs e) {
            // Copying works because InitializeComponent sets AllowCopy and enables multi-row
            // selection on the view.
            dataGridControl.MainView.CopyToClipboard();
        }
        private void exportCSVbutton_Click(object sender, EventArgs e) {
            if (Dialog.SaveFile(new string[] { "csv" }, out FileInfo file)) {
                dataGridControl.MainView.ExportToCsv(file.FullName);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The view is made non-editable and the navigator's edit buttons are hidden, so users can
        /// browse the table but cannot change it.
        /// </summary>
        private void InitializeComponent() {
            this.dataGridControl = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.exportXLSbutton = new DevExpress.XtraEditors.SimpleButton();
            this.exportPDFbutton = new DevExpress.XtraEditors.SimpleButton();
            this.copyToClipboardButton = new DevExpress.XtraEditors.SimpleButton();
            this.exportCSVbutton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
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
            this.dataGridControl.Location = new System.Drawing.Point(0, 0);
            this.dataGridControl.MainView = this.gridView1;
            this.dataGridControl.Name = "dataGridControl";
            this.dataGridControl.Size = new System.Drawing.Size(553, 369);
            this.dataGridControl.TabIndex = 13;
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
            // 
            // exportXLSbutton
            // 
            this.exportXLSbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.exportXLSbutton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.exportXLSbutton.ImageOptions.Image = global::Mice.Properties.Resources.exporttoxls_16x16;
            this.exportXLSbutton.Location = new System.Drawing.Point(466, 375);
            this.exportXLSbutton.Name = "exportXLSbutton";
            this.exportXLSbutton.Size = new System.Drawing.Size(24, 23);
            this.exportXLSbutton.TabIndex = 14;
            this.exportXLSbutton.Click += new System.EventHandler(this.exportXLSbutton_Click);
            // 
            // exportPDFbutton
            // 
            this.exportPDFbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.exportPDFbutton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.exportPDFbutton.ImageOptions.Image = global::Mice.Properties.Resources.exporttopdf_16x16;
            this.exportPDFbutton.Location = new System.Drawing.Point(526, 375);
            this.exportPDFbutton.Name = "exportPDFbutton";
            this.exportPDFbutton.Size = new System.Drawing.Size(24, 23);
            this.exportPDFbutton.TabIndex = 15;
            this.exportPDFbutton.Click += new System.EventHandler(this.exportPDFbutton_Click);
            // 
            // copyToClipboardButton
            // 
            this.copyToClipboardButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.copyToClipboardButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.copyToClipboardButton.ImageOptions.Image = global::Mice.Properties.Resources.paste_16x161;
            this.copyToClipboardButton.Location = new System.Drawing.Point(436, 375);
            this.copyToClipboardButton.Name = "copyToClipboardButton";
            this.copyToClipboardButton.Size = new System.Drawing.Size(24, 23);
            this.copyToClipboardButton.TabIndex = 16;
            this.copyToClipboardButton.Click += new System.EventHandler(this.copyToClipboardButton_Click);
            // 
            // exportCSVbutton
            // 
            this.exportCSVbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.exportCSVbutton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.exportCSVbutton.ImageOptions.Image = global::Mice.Properties.Resources.exporttocsv_16x16;
            this.exportCSVbutton.Location = new System.Drawing.Point(496, 375);
            this.exportCSVbutton.Name = "exportCSVbutton";
            this.exportCSVbutton.Size = new System.Drawing.Size(24, 23);
            this.exportCSVbutton.TabIndex = 17;
            this.exportCSVbutton.Click += new System.EventHandler(this.exportCSVbutton_Click);
            // 
            // GridEditControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.exportCSVbutton);
            this.Controls.Add(this.copyToClipboardButton);
            this.Controls.Add(this.exportPDFbutton);
            this.Controls.Add(this.exportXLSbutton);
            this.Controls.Add(this.dataGridControl);
            this.Name = "GridEditControl";
            this.Size = new System.Drawing.Size(553, 401);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
