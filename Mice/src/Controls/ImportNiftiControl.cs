/*
 * Lets a user pick a folder of NIfTI volumes, preview how each metadata field would be filled for
 * one chosen file, and import every .nii or .nii.gz file under that folder into a data store. The
 * constructor stacks the metadata rows, sizes the control to fit them, then calls SetPath, which
 * fills the preview list and passes the selected relative path to every row. Clicking import opens
 * one connection for the whole batch. For each file it reads the header with VTK, loads a sidecar
 * JSON if one exists, applies the row values, and hands the raw bytes plus metadata to the data
 * manager. A second click during the import stops the batch after the current file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Kitware.VTK;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.Dicom;
using Mice.Utility.IO;
using Mice.Utility.IO.MetaData;
using Mice.Utility.IO.Dicom;
using DevExpress.XtraCharts;
using Mice.Utility;
using Extreme.Mathematics.Curves;

namespace Mice.Controls
{
    class ImportNiftiControl : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Paths relative to the chosen folder, used only to fill the preview list.
        /// </summary>
        private List<string> files;
        private DataConnection dbm;
        string path = string.Empty;
        /// <summary>
        /// Also serves as the stop signal: a click while true clears it, and the import loop checks
        /// it after each file.
        /// </summary>
        bool importing = false;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.ComboBoxEdit filePreviewComboBox;
        private DevExpress.XtraEditors.SimpleButton importButton;
        private DevExpress.XtraEditors.LabelControl statusLabel;

        /// <summary>
        /// Rows in the order they were added; both the layout and the order values are applied
        /// depend on it.
        /// </summary>
        List<ImportNiftiMetadataControl> metadataControls = new List<ImportNiftiMetadataControl>();

        public ImportNiftiControl()
        {
            InitializeComponent();
        }

        public ImportNiftiControl(DataConnection connection, string folder)
        {
            InitializeComponent();
            dbm = connection;
            

            AddMetaDataControl("SeriesName", "From Path");
            AddMetaDataControl("SeriesDescription", "From Path");
            AddMetaDataControl("SeriesDate", "Date");
            AddMetaDataControl("SeriesTime", "Time");

            AddMetaDataControl("PatientID", "From Path");
            AddMetaDataControl("PatientName", "Text", NameGenerator.GetRandomName());
            AddMetaDataControl("FrameOfReferenceUID", "Text", DicomHelper.GetUID());
            AddMetaDataControl("Modality", "Text", "MR");
            AddMetaDataControl("StudyDate", "Date");
            AddMetaDataControl("StudyTime", "Time");
            AddMetaDataControl("StudyDescription", "Text", "No Description");
            AddMetaDataControl("StudyInstanceUID", "Text", DicomHelper.GetUID());

            // Height becomes the lowest row's bottom plus 50px. With no rows it would be 50 + 50 =
            // 100.
            int max = 50;
            foreach(ImportNiftiMetadataControl control in metadataControls)
            {
                if(control.Bottom > max)
                {
                    max = control.Bottom;
                }
            }
            SetBounds(Location.X, Location.Y, Width, max + 50);

            SetPath(folder);
        }

        private void AddMetaDataControl(string tagName,string method, object value = null)
        {
            ImportNiftiMetadataControl control = new ImportNiftiMetadataControl(method, value);
            control.TagName = tagName;
            Controls.Add(control);
            // Starting at 50 places the first row below the preview combo. Each later row goes
            // under the lowest so far: the first at y=50, the second at y=75.
            int max = 50;
            foreach (ImportNiftiMetadataControl newcontrol in metadataControls)
            {
                if (newcontrol.Bottom > max)
                {
                    max = newcontrol.Bottom;
                }
            }

            // The new control joins the list only after it is positioned, so it never measures
            // against itself.
            control.SetBounds(23, max, Width - 40, 25);
            control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            metadataControls.Add(control);
        }

        public void SetPath(string folder)
        {
            path = folder;
            // Matching is recursive and ignores case on the extension only.
            files = Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories).Where(file => file.ToLower().EndsWith(".nii") || file.ToLower().EndsWith(".nii.gz")).ToList();
            for (int i = 0; i < files.Count; i++)
            {
                // Replace removes every occurrence of the folder string, not only the leading one,
                // giving rows a relative path such as "\sub1\scan.nii".
                files[i] = files[i].Replace(path, "");
            }
            // AddRange appends, so calling SetPath again keeps the entries from the earlier
            // folder.
            filePreviewComboBox.Properties.Items.AddRange(files);
            filePreviewComboBox.EditValue = files.FirstOrDefault();

            // Pushes the initial selection to all rows directly rather than relying on the combo's
            // change event.
            UpdatePath();
        }

        private void filePreviewComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePath();
        }

        private void UpdatePath()
        {
            foreach (ImportNiftiMetadataControl control in metadataControls)
            {
                control.SetPath(filePreviewComboBox.Text);
            }
        }

        private void importButton_Click(object sender, EventArgs e)
        {
            if (!importing)
            {
                importing = true;
                // Everything but the button is locked, so the button stays clickable as STOP.
                foreach (Control control in Controls)
                {
                    control.Enabled = control == importButton;
                }
                DataManager dm = dbm.GetManager();
                // Enumerated again as full paths because Import must read each file from disk.
                List<string> files = Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories).Where(file => file.ToLower().EndsWith(".nii") || file.ToLower().EndsWith(".nii.gz")).ToList();
                dm.OpenConnection();
                try
                {
                    importButton.Text = "STOP";
                    importButton.Enabled = true;
                    int count = 1;
                    foreach (string filename in files)
                    {
                        SetStatus("Importing file " + count.ToString() + " of " + files.Count.ToString());
                        // Pumping messages repaints the status label and lets a STOP click run
                        // this handler again, which clears importing.
                        Application.DoEvents();
                        Import(filename, dm);
                        count++;
                        // The check comes after Import, so the file in progress always finishes
                        // before stopping.
                        if (!importing)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // Runs even if Import throws, so the connection is closed and every control is
                    // re-enabled.
                    dm.CloseConnection();
                    importButton.Text = "IMPORT";
                    SetStatus("Idle...");
                    importing = false;

                    foreach (Control control in Controls)
                    {
                        control.Enabled = true;
                    }
                }
            }
            else
            {
                importing = false;
            }
        }

        private void SetStatus(string text)
        {
            statusLabel.Text = "Status: " + text;
        }

        private void Import(string filename, DataManager dm)
        {
            vtkNIFTIImageReader reader = vtkNIFTIImageReader.New();
            reader.TimeAsVectorOn();
            reader.SetFileName(filename);
            reader.Update();

            vtkNIFTIImageHeader header = reader.GetNIFTIHeader();
            // Per the NIfTI standard, dim[0] holds the number of dimensions; a header reporting 0
            // is skipped without importing.
            long dimensions = header.GetDim(0);
            if (dimensions > 0)
            {
                int timepoints = 1;
                if (dimensions == 4)
                {
                    // Only 4-D files take a time count from dim[4]. For example, 64x64x30x10 gives
                    // 10; any other dimensionality counts as one time point.
                    timepoints = (int)header.GetDim(4);
                }
                MetaData metadata = new MetaData(timepoints);

                // For example, "scan.nii.gz" becomes "scan.json". Every ".nii" and ".gz" anywhere
                // in the path is removed.
                string json = filename.Replace(".nii", "").Replace(".gz", "") + ".json";
                if (File.Exists(json))
                {
                    // JSON metadata replaces the default object; the row values applied next then
                    // override its tags.
                    metadata = MetaDataJSON.Read(json, timepoints);
                }

                string seriesName = "";

                foreach (ImportNiftiMetadataControl control in metadataControls)
                {
                    if (control.TagName != "SeriesName")
                    {
                        // Each row computes its value from the relative path, the same form the
                        // preview uses.
                        metadata.AddOrUpdateAll(control.TagName, control.GetValue(filename.Replace(path, "")));
                    }
                    else
                    {
                        seriesName = control.GetValue(filename.Replace(path, ""));
                    }
                }
                // A new UID for every file, so each import forms its own series even with
                // identical input.
                metadata.AddReplaceAll(new MetaNode("SeriesInstanceUID", DicomHelper.GetUID()));

                dm.ImportNiftiFile(seriesName, File.ReadAllBytes(filename), metadata, out int seriesUid);
            }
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
        /// The import button and status label are anchored to the bottom, so they stay below the
        /// rows when the constructor resizes the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.filePreviewComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.importButton = new DevExpress.XtraEditors.SimpleButton();
            this.statusLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.filePreviewComboBox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // filePreviewComboBox
            // 
            this.filePreviewComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.filePreviewComboBox.Location = new System.Drawing.Point(90, 10);
            this.filePreviewComboBox.Name = "filePreviewComboBox";
            this.filePreviewComboBox.Properties.AllowFocused = false;
            this.filePreviewComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.filePreviewComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.filePreviewComboBox.Size = new System.Drawing.Size(698, 20);
            this.filePreviewComboBox.TabIndex = 2;
            this.filePreviewComboBox.SelectedIndexChanged += new System.EventHandler(this.filePreviewComboBox_SelectedIndexChanged);
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Location = new System.Drawing.Point(10, 10);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(74, 17);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "File Preview:";
            // 
            // importButton
            // 
            this.importButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.importButton.Location = new System.Drawing.Point(3, 575);
            this.importButton.Name = "importButton";
            this.importButton.Size = new System.Drawing.Size(785, 23);
            this.importButton.TabIndex = 0;
            this.importButton.Text = "IMPORT";
            this.importButton.Click += new System.EventHandler(this.importButton_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.statusLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusLabel.Appearance.Options.UseFont = true;
            this.statusLabel.Location = new System.Drawing.Point(6, 556);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(68, 15);
            this.statusLabel.TabIndex = 3;
            this.statusLabel.Text = "Status: Idle...";
            // 
            // ImportNiftiControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.filePreviewComboBox);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.importButton);
            this.Name = "ImportNiftiControl";
            this.Size = new System.Drawing.Size(791, 601);
            ((System.ComponentModel.ISupportInitialize)(this.filePreviewComboBox.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
