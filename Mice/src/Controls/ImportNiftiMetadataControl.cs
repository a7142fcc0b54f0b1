/*
 * Builds one row of the NIfTI import form: a tag name, a choice of how that tag's value is
 * produced, the editor that method needs, and the value it yields. SetPath takes a file's relative
 * path, rebuilds the path-level list from its folders and refreshes the value label. Each editor's
 * change event refreshes that label too. GetValue reads the chosen method and the editor state at
 * the moment it is called, so the importer can call it once per file with that file's relative
 * path and get that file's value. Before the first SetPath the stored path is null, and the path
 * methods turn that into an empty value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Razorvine.Pickle;
using System.Windows.Forms;
using Kitware.VTK;
using Mice.Utility.DataManagement;
using Mice.Types;
using Mice.Utility.Dicom;
using Mice.Utility.IO.MetaData;
using Mice.Utility;
using DevExpress.XtraEditors;
using Mice.Utility.IO.Dicom;

namespace Mice.Controls
{
    /// <summary>
    /// One tag row: the tag name, the fill method, the editor for that method and the resulting
    /// value for the previewed file.
    /// </summary>
    class ImportNiftiMetadataControl : DevExpress.XtraEditors.XtraUserControl
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.LabelControl tagTitleLabel;
        /// <summary>
        /// Its Text picks the case in both UpdateMethod and GetValue, so the item strings set in
        /// InitializeComponent must match those case labels exactly.
        /// </summary>
        private DevExpress.XtraEditors.ComboBoxEdit methodComboBox;
        /// <summary>
        /// The four editors sit at the same spot in the row, so only the one for the current method
        /// may be visible at a time.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit textEdit;
        private DevExpress.XtraEditors.ComboBoxEdit pathLevelCombobox;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        /// <summary>
        /// Shows GetValue for the stored path. It is only a preview and is not read back during
        /// import.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl valueLabel;
        private DevExpress.XtraEditors.DateEdit dateEdit;
        private DevExpress.XtraEditors.TimeEdit timeEdit;

        /// <summary>
        /// The label text doubles as the metadata tag key, so it is trimmed.
        /// </summary>
        public string TagName
        {
            get
            {
                return tagTitleLabel.Text;
            }
            set
            {
                tagTitleLabel.Text = value.Trim();
            }
        }

        /// <summary>
        /// The last previewed relative path, used only to refresh the value label.
        /// </summary>
        string path { get; set; }

        /// <summary>
        /// Date and time default to now. The value argument only seeds the editor when the method
        /// is "Text".
        /// </summary>
        public ImportNiftiMetadataControl(string method, object value)
        {
            InitializeComponent();
            // Runs with the designer's default method so an editor shows at once. The stored path
            // is still null here, so the value label starts empty.
            UpdateMethod();
            dateEdit.EditValue = DateTime.Now;
            timeEdit.EditValue = DateTime.Now;
            methodComboBox.EditValue = method;
            if(value != null)
            {
                switch (method)
                {
                    case "From Path":
                        // The level list has no items until SetPath runs, and SetPath picks the
                        // first level when none is selected.
                        if (pathLevelCombobox.SelectedIndex == -1)
                        {
                            pathLevelCombobox.SelectedIndex = 0;
                        }
                        break;
                    case "Text":
                        textEdit.Text = value.ToString();
                        break;
                    default: break;
                }
            }
        }

        private void methodComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateMethod();
        }

        /// <summary>
        /// Splitting "\Patient01\Series02\scan.nii" gives "", "Patient01", "Series02" and
        /// "scan.nii". The loop skips the empty first part and the file name, so level item i maps
        /// to split part i + 1. The previous level index is kept when the new path still has that
        /// many levels. With no earlier selection, the first level is chosen.
        /// </summary>
        public void SetPath(string folder)
        {
            // Read before the items are cleared so the same level can be restored for the next
            // previewed file.
            int index = pathLevelCombobox.SelectedIndex;
            path = folder.Trim();
            pathLevelCombobox.Properties.Items.Clear();
            // Both separators are accepted, so "/p/s/x.nii" lists the same levels as the backslash
            // form.
            string[] levels = path.Split('\\', '/');
            for(int i = 1; i < levels.Length - 1; i++)
            {
                pathLevelCombobox.Properties.Items.Add(levels[i]);
            }
            // For example, level index 1 is kept for "\p\s\x.nii", which lists two folders, but
            // index 2 is not, since 2 is not less than that count.
            if(pathLevelCombobox.Properties.Items.Count>index)
            {
                if(index > -1)
                {

                    pathLevelCombobox.SelectedIndex = index;
                }
                else
                {
                    pathLevelCombobox.SelectedIndex = 0;
                }
            }
            UpdateValue();
        }

        /// <summary>
        /// Only the editor for the chosen method is shown. File name and random methods need none.
        /// </summary>
        private void UpdateMethod()
        {
            // Hiding everything first means switching methods never leaves two overlapping editors
            // shown.
            HideAll();
            switch(methodComboBox.Text)
            {
                case "From Path":
                    pathLevelCombobox.Visible = true;
                    break;
                case "Text":
                    textEdit.Visible = true;
                    break;
                case "Date":
                    dateEdit.Visible = true;
                    break;
                case "Time":
                    timeEdit.Visible = true;
                    break;
                default:break;
            }
            // The value label must follow the new method at once, since the value depends on which
            // case GetValue takes.
            UpdateValue();
        }

        private void HideAll()
        {
            textEdit.Visible = false;
            pathLevelCombobox.Visible = false;
            dateEdit.Visible = false;
            timeEdit.Visible = false;
        }

        /// <summary>
        /// Random methods yield a new value on every call, so the preview differs from what is
        /// imported.
        /// </summary>
        private void UpdateValue()
        {
            valueLabel.Text = GetValue(path);
        }

        /// <summary>
        /// The text is a relative path with a leading backslash, as built by the import control.
        /// </summary>
        public string GetValue(string text)
        {
            // Stays empty unless a path case fills it. The other cases return directly.
            string value = "";
            switch(methodComboBox.Text)
            {
                case "From Path":
                {
                        // Any exception while splitting is swallowed and leaves the value empty.
                        try
                        {
                            if (text != null && text.Trim().Length > 0)
                            {
                                string[] levels = text.Split('\\', '/');
                                // For "\p\s\x.nii" the split has four parts, so index 0 gives "p",
                                // index 1 gives "s", and index 2 fails 3 < 3, which keeps the file
                                // name out.
                                if (pathLevelCombobox.SelectedIndex > -1 && pathLevelCombobox.SelectedIndex + 1 < levels.Length - 1)
                                {
                                    // The + 1 skips the empty part left by the leading backslash.
                                    // A level past the end of this file's path leaves the value
                                    // empty.
                                    value = levels[pathLevelCombobox.SelectedIndex + 1];
                                }
                            }
                        }
                        catch
                        {

                        }
                }
                break;
                case "From Filename":
                    {
                        try
                        {
                            if (text != null && text.Trim().Length > 0)
                            {
                                // ".nii.gz" is removed first. The other order would turn
                                // "scan.nii.gz" into "scan.gz".
                                value = text.Split('\\', '/').Last().Replace(".nii.gz", "").Replace(".nii", "");
                            }
                        }
                        catch
                        {

                        }
                    }
                    break;
                // This case and every case below ignore the text argument, so their result does
                // not depend on the file being imported, apart from the random cases giving a new
                // value on each call.
                case "Text":
                {
                    try
                    {
                        return textEdit.Text;
                    }
                    catch
                    {
                        return value;
                    }
                }
                case "Date":
                    {
                        try
                        {
                            // DICOM date form, eight digits: year, month, day.
                            return dateEdit.DateTime.ToString("yyyyMMdd");
                        }
                        catch
                        {
                            return value;
                        }
                    }
                case "Time":
                    {
                        try
                        {
                            // DICOM time form on a 24-hour clock, e.g. 14:05:09 becomes "140509".
                            return timeEdit.Time.ToString("HHmmss");
                        }
                        catch
                        {
                            return value;
                        }
                    }
                case "Random DICOM UID":
                    {
                        try
                        {
                            return DicomHelper.GetUID();
                        }
                        catch
                        {
                            return value;
                        }
                    }
                case "Random GUID":
                    {
                        try
                        {
                            return Guid.NewGuid().ToString();
                        }
                        catch
                        {
                            return value;
                        }
                    }
                case "Random Name":
                    {
                        try
                        {
                            return NameGenerator.GetRandomName();
                        }
                        catch
                        {
                            return value;
                        }
                    }
                default:break;
            }
            // Unknown methods, and path methods with no usable path, give an empty string.
            return value;
        }

        /// <summary>
        /// Each editor change refreshes the preview. The event is wired for every editor, whether
        /// or not it is the one currently shown.
        /// </summary>
        private void pathLevelCombobox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        private void textEdit_EditValueChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        private void timeEdit_EditValueChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        private void dateEdit_EditValueChanged(object sender, EventArgs e)
        {
            UpdateValue();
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
        /// Designer layout. The order of the method list sets the combo's indices, but the code
        /// keys only on the item text. The constructor replaces the time editor's default here with
        /// the current time.
        /// </summary>
        private void InitializeComponent()
        {
            this.tagTitleLabel = new DevExpress.XtraEditors.LabelControl();
            this.methodComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.textEdit = new DevExpress.XtraEditors.TextEdit();
            this.pathLevelCombobox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.valueLabel = new DevExpress.XtraEditors.LabelControl();
            this.dateEdit = new DevExpress.XtraEditors.DateEdit();
            this.timeEdit = new DevExpress.XtraEditors.TimeEdit();
            ((System.ComponentModel.ISupportInitialize)(this.methodComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pathLevelCombobox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.timeEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tagTitleLabel
            // 
            this.tagTitleLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tagTitleLabel.Appearance.Options.UseFont = true;
            this.tagTitleLabel.Location = new System.Drawing.Point(3, 5);
            this.tagTitleLabel.Name = "tagTitleLabel";
            this.tagTitleLabel.Size = new System.Drawing.Size(50, 15);
            this.tagTitleLabel.TabIndex = 0;
            this.tagTitleLabel.Text = "PatientID";
            // 
            // methodComboBox
            // 
            this.methodComboBox.EditValue = "From Path";
            this.methodComboBox.Location = new System.Drawing.Point(131, 3);
            this.methodComboBox.Name = "methodComboBox";
            this.methodComboBox.Properties.AllowFocused = false;
            this.methodComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.methodComboBox.Properties.Items.AddRange(new object[] {
            "From Filename",
            "From Path",
            "Text",
            "Date",
            "Time",
            "Random DICOM UID",
            "Random GUID",
            "Random Name"});
            this.methodComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.methodComboBox.Size = new System.Drawing.Size(153, 20);
            this.methodComboBox.TabIndex = 1;
            this.methodComboBox.SelectedIndexChanged += new System.EventHandler(this.methodComboBox_SelectedIndexChanged);
            // 
            // textEdit
            // 
            this.textEdit.Location = new System.Drawing.Point(290, 3);
            this.textEdit.Name = "textEdit";
            this.textEdit.Properties.AllowFocused = false;
            this.textEdit.Size = new System.Drawing.Size(227, 20);
            this.textEdit.TabIndex = 3;
            this.textEdit.EditValueChanged += new System.EventHandler(this.textEdit_EditValueChanged);
            // 
            // pathLevelCombobox
            // 
            this.pathLevelCombobox.Location = new System.Drawing.Point(290, 3);
            this.pathLevelCombobox.Name = "pathLevelCombobox";
            this.pathLevelCombobox.Properties.AllowFocused = false;
            this.pathLevelCombobox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.pathLevelCombobox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.pathLevelCombobox.Size = new System.Drawing.Size(227, 20);
            this.pathLevelCombobox.TabIndex = 4;
            this.pathLevelCombobox.SelectedIndexChanged += new System.EventHandler(this.pathLevelCombobox_SelectedIndexChanged);
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Location = new System.Drawing.Point(523, 1);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(11, 21);
            this.labelControl1.TabIndex = 5;
            this.labelControl1.Text = "=";
            // 
            // valueLabel
            // 
            this.valueLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.valueLabel.Appearance.Options.UseFont = true;
            this.valueLabel.Location = new System.Drawing.Point(540, 5);
            this.valueLabel.Name = "valueLabel";
            this.valueLabel.Size = new System.Drawing.Size(0, 15);
            this.valueLabel.TabIndex = 6;
            // 
            // dateEdit
            // 
            this.dateEdit.EditValue = null;
            this.dateEdit.Location = new System.Drawing.Point(290, 3);
            this.dateEdit.Name = "dateEdit";
            this.dateEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateEdit.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateEdit.Size = new System.Drawing.Size(227, 20);
            this.dateEdit.TabIndex = 7;
            this.dateEdit.EditValueChanged += new System.EventHandler(this.dateEdit_EditValueChanged);
            // 
            // timeEdit
            // 
            this.timeEdit.EditValue = new System.DateTime(2020, 11, 12, 0, 0, 0, 0);
            this.timeEdit.Location = new System.Drawing.Point(290, 3);
            this.timeEdit.Name = "timeEdit";
            this.timeEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.timeEdit.Size = new System.Drawing.Size(100, 20);
            this.timeEdit.TabIndex = 8;
            this.timeEdit.EditValueChanged += new System.EventHandler(this.timeEdit_EditValueChanged);
            // 
            // ImportNiftiMetadataControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.valueLabel);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.methodComboBox);
            this.Controls.Add(this.tagTitleLabel);
            this.Controls.Add(this.timeEdit);
            this.Controls.Add(this.dateEdit);
            this.Controls.Add(this.textEdit);
            this.Controls.Add(this.pathLevelCombobox);
            this.Name = "ImportNiftiMetadataControl";
            this.Size = new System.Drawing.Size(1111, 25);
            ((System.ComponentModel.ISupportInitialize)(this.methodComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pathLevelCombobox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.timeEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
