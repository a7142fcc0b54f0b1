/*
 * Imports DICOM files into the database behind ImportToConnection, either from every file under a
 * folder tree or from every file held by a second database. START builds include and exclude
 * filters from the checked list items, optionally de-identifies each file and names its series,
 * then hands the bytes to the target DataManager. The same button becomes STOP while an import
 * runs. The import loop runs on the UI thread, and it calls Application.DoEvents so that the STOP
 * click and OnClosing can set abort, which the loop checks after each file. The filter editor
 * shares the field and operator dictionaries filled by InitFilter with addFilterButton_Click and
 * SetOperators.
 */
using Dicom;
using DevExpress.XtraEditors.Controls;
using Mice.Utility.DataManagement;
using Mice.Utility.IO.Dicom;
using Mice.Utility.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Mice.Forms
{
    internal partial class ImportDicomForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Per-run counters are reset only when START is pressed, so after a run the labels keep
        /// showing the last run's totals. Processed is raised before each file is tried, so it
        /// always equals imported + duplicates + failed + filtered.
        /// </summary>
        private int processed;
        private int imported;
        private int duplicates;
        private int failed;
        private int filtered;
        /// <summary>
        /// Set by the STOP click or by closing the form, and read after each file in both import
        /// loops. The click handler clears it once the import method returns.
        /// </summary>
        private bool abort = false;
        /// <summary>
        /// Chooses ImportFromDB over ImportFromDisk. Only the two-connection constructor sets it,
        /// and in that case Path stays null.
        /// </summary>
        private bool DBToDBImport;
        /// <summary>
        /// Accumulates one line per failed file and is shown in a TextViewerForm at the end of a
        /// run when it is not blank.
        /// </summary>
        private string errorText = "";
        private DataConnection ImportToConnection;
        private DataConnection ImportFromConnection;
        private string Path;
        /// <summary>
        /// Kept in sync with nameTypeBox by comboBoxEdit1_SelectedIndexChanged. Its default value,
        /// SeriesDescription, matches the combo's initial index 0.
        /// </summary>
        public NamingType nameType;
        /// <summary>
        /// Already trimmed. It is used when the naming type is DefaultName and as the fallback for
        /// a tag that is missing or unreadable in GetString.
        /// </summary>
        public string defaultName;
        private bool started;


        /// <summary>
        /// Both dictionaries are keyed by the display name shown in fieldComboBox. AddField fills
        /// them together, so a name found in one is always in the other.
        /// </summary>
        private Dictionary<string, FieldType> TypeDictionary = new Dictionary<string, FieldType>();
        private Dictionary<string, DicomTag> FieldDictionary = new Dictionary<string, DicomTag>();

        /// <summary>
        /// Each maps operator text shown in conditionComboBox to the operator string stored in
        /// DicomImportFilterItem. For example, choosing "Larger or equal to" on a numeric field
        /// stores "&gt;=".
        /// </summary>
        private Dictionary<string, string> StringOperators = new Dictionary<string, string>();
        private Dictionary<string, string> NumericOperators = new Dictionary<string, string>();
        private Dictionary<string, string> DateTimeOperators = new Dictionary<string, string>();

        /// <summary>
        /// Rebuilt by BuildFilters at the start of every import. They are null until the first
        /// import, and IncludeFileFilter must not run before BuildFilters.
        /// </summary>
        private List<DicomImportFilterItem> includeFilters;
        private List<DicomImportFilterItem> excludeFilters;

        /// <summary>
        /// A single instance is reused for every file of every run.
        /// </summary>
        private DicomAnonymizer anonymizer = new DicomAnonymizer();

        /// <summary>
        /// Selects both the operator set and the value editor shown for a field. Only GetFieldType
        /// returns None, when no field is selected.
        /// </summary>
        public enum FieldType
        {
            None, String, StringArray, Numeric, DateTime
        }

        /// <summary>
        /// The combo items come from Enum.GetNames, so these member names are the visible choices
        /// in declaration order and are parsed back with Enum.Parse. Renaming a member changes the
        /// UI text.
        /// </summary>
        public enum NamingType
        {
            SeriesDescription, StudyDescription, ProtocolName, Modality, ContainingFolder, BodyPartExamined, DefaultName, StructSetLabel, RTImageLabel
        }

        /// <summary>
        /// Used for a folder import, with path as the root searched recursively.
        /// InitializeComponent must run before the combo items and filter fields are added, because
        /// those controls are created there.
        /// </summary>
        public ImportDicomForm(DataConnection importToConnection, string path)
        {
            this.ImportToConnection = importToConnection;
            this.Path = path;

            InitializeComponent();

            nameTypeBox.Properties.Items.AddRange(Enum.GetNames(typeof(NamingType)));
            nameTypeBox.SelectedIndex = 0;

            // Read explicitly because InitializeComponent assigns "No Name" before the
            // EditValueChanged handler is attached, so the handler never sees that initial value.
            defaultName = defaultNameEdit.Text.Trim();

            InitFilter();
        }

        /// <summary>
        /// Used to copy files from importFromConnection into importToConnection.
        /// </summary>
        public ImportDicomForm(DataConnection importToConnection, DataConnection importFromConnection)
        {
            this.ImportToConnection = importToConnection;
            this.ImportFromConnection = importFromConnection;
            this.DBToDBImport = true;

            InitializeComponent();

            nameTypeBox.Properties.Items.AddRange(Enum.GetNames(typeof(NamingType)));
            nameTypeBox.SelectedIndex = 0;

            defaultName = defaultNameEdit.Text.Trim();

            InitFilter();
        }

        /// <summary>
        /// Fills the three operator maps and registers every filterable tag. It runs once per form.
        /// Calling it twice would throw, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        private void InitFilter()
        {
            StringOperators.Add("Equals", "=");
            StringOperators.Add("Not equal to", "!=");
            StringOperators.Add("Contains", "==");
            StringOperators.Add("Does Not Contain", "!==");

            NumericOperators.Add("Equals", "=");
            NumericOperators.Add("Not equal to", "!=");
            NumericOperators.Add("Smaller than", "<");
            NumericOperators.Add("Larger than", ">");
            NumericOperators.Add("Larger or equal to", ">=");
            NumericOperators.Add("Smaller or equal to", "<=");

            DateTimeOperators.Add("Before", "<");
            DateTimeOperators.Add("After", ">");
            DateTimeOperators.Add("Equals", "=");

            // Only String, StringArray, Numeric and DateTime are registered here, which
            // SetOperators and SetMode rely on. fieldComboBox is sorted, so this order does not
            // set the order shown in the list.
            AddField("Patient ID", DicomTag.PatientID, FieldType.String);
            AddField("Patient Name", DicomTag.PatientName, FieldType.String);
            AddField("Patient Age", DicomTag.PatientAge, FieldType.Numeric);
            AddField("Patient Weight", DicomTag.PatientWeight, FieldType.Numeric);
            AddField("Image Type", DicomTag.ImageType, FieldType.StringArray);
            AddField("Manufacturer", DicomTag.Manufacturer, FieldType.String);
            AddField("Manufacturer Model Name", DicomTag.ManufacturerModelName, FieldType.String);
            AddField("Modality", DicomTag.Modality, FieldType.String);
            AddField("Scanning Sequence", DicomTag.ScanningSequence, FieldType.String);
            AddField("Sequence Variant", DicomTag.SequenceVariant, FieldType.String);
            AddField("Scan Options", DicomTag.ScanOptions, FieldType.String);
            AddField("Series Date", DicomTag.SeriesDate, FieldType.DateTime);
            AddField("Series Description", DicomTag.SeriesDescription, FieldType.String);
            AddField("Study Date", DicomTag.StudyDate, FieldType.DateTime);
            AddField("Study Description", DicomTag.StudyDescription, FieldType.String);
            AddField("MR Acquisition Type", DicomTag.MRAcquisitionType, FieldType.String);
            AddField("Sequence Name", DicomTag.SequenceName, FieldType.String);
            AddField("Protocol Name", DicomTag.ProtocolName, FieldType.String);
            AddField("Patient Position", DicomTag.PatientPosition, FieldType.String);
            AddField("Slice Thickness", DicomTag.SliceThickness, FieldType.Numeric);
            AddField("Repetition Time", DicomTag.RepetitionTime, FieldType.Numeric);
            AddField("Echo Time", DicomTag.EchoTime, FieldType.Numeric);
            AddField("Imaging Frequency", DicomTag.ImagingFrequency, FieldType.Numeric);
            AddField("Rows", DicomTag.Rows, FieldType.Numeric);
            AddField("Columns", DicomTag.Columns, FieldType.Numeric);
            AddField("Transmit Coil Name", DicomTag.TransmitCoilName, FieldType.String);
            AddField("In Plane Phase Encoding Direction", DicomTag.InPlanePhaseEncodingDirection, FieldType.String);
            AddField("SAR", DicomTag.SAR, FieldType.Numeric);
            AddField("Units", DicomTag.Units, FieldType.String);
        }

        /// <summary>
        /// Add Filter is enabled only when a field, a condition and an action are chosen and the
        /// visible value editor holds a value. Text and number inputs must be non-blank after
        /// trimming; for example, a number box holding only spaces keeps the button disabled.
        /// </summary>
        private void CheckValid()
        {
            addFilterButton.Enabled = (((numberEdit.Visible && numberEdit.EditValue != null && numberEdit.EditValue.ToString().Trim().Length > 0))
                                    || (dateEdit.Visible && dateEdit.EditValue != null)
                                    || (valueTextEdit.Visible && valueTextEdit.EditValue != null && valueTextEdit.EditValue.ToString().Trim().Length > 0))
                                    && conditionComboBox.EditValue != null
                                    && actionComboBox.EditValue != null
                                    && fieldComboBox.EditValue != null;
        }

        /// <summary>
        /// Replaces the condition list with the operators of the given type. The selection is
        /// cleared first because the old text may not be a key of the new type's map, and
        /// addFilterButton_Click looks it up there. Callers pass a type from TypeDictionary, so
        /// items is set by one of the cases.
        /// </summary>
        private void SetOperators(FieldType type)
        {
            conditionComboBox.Properties.Items.Clear();
            conditionComboBox.EditValue = null;

            string[] items = null;

            switch (type)
            {
                case FieldType.Numeric:
                    items = NumericOperators.Keys.ToArray();
                    break;

                case FieldType.String:
                    items = StringOperators.Keys.ToArray();
                    break;

                case FieldType.StringArray:
                    items = StringOperators.Keys.ToArray();
                    break;

                case FieldType.DateTime:
                    items = DateTimeOperators.Keys.ToArray();
                    break;
            }

            foreach (string s in items)
            {
                conditionComboBox.Properties.Items.Add(s);
            }
        }

        /// <summary>
        /// Runs when the chosen field changes. UpdateFields swaps the editor and operators first,
        /// and CheckValid then re-evaluates against the now-empty condition.
        /// </summary>
        private void FieldComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            UpdateFields();
            CheckValid();
        }

        /// <summary>
        /// Shows the editor for the field's type and reloads its operators. For dates, the picker
        /// is seeded with the current time so a date filter already has a value.
        /// </summary>
        private void UpdateFields()
        {
            string field = fieldComboBox.EditValue.ToString();

            if (field != null && field.Length > 0)
            {
                FieldType ft = TypeDictionary[field];

                SetMode(ft);
                SetOperators(ft);

                if (ft == FieldType.DateTime)
                {
                    dateEdit.DateTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// The three value editors share one location in the designer, so exactly one of them is
        /// made visible. CheckValid looks only at the visible one.
        /// </summary>
        private void SetMode(FieldType type)
        {
            switch (type)
            {
                case FieldType.String:
                    numberEdit.Visible = false;
                    dateEdit.Visible = false;
                    valueTextEdit.Visible = true;
                    break;

                case FieldType.StringArray:
                    numberEdit.Visible = false;
                    dateEdit.Visible = false;
                    valueTextEdit.Visible = true;
                    break;

                case FieldType.Numeric:
                    numberEdit.Visible = true;
                    dateEdit.Visible = false;
                    valueTextEdit.Visible = false;
                    break;

                case FieldType.DateTime:
                    numberEdit.Visible = false;
                    dateEdit.Visible = true;
                    valueTextEdit.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Registers a field under its display name in both dictionaries and in the field combo. A
        /// duplicate name throws from Dictionary.Add.
        /// </summary>
        private void AddField(string name, DicomTag field, FieldType type)
        {
            this.TypeDictionary.Add(name, type);
            this.FieldDictionary.Add(name, field);
            fieldComboBox.Properties.Items.Add(name);
        }

        private FieldType GetFieldType()
        {
            if (fieldComboBox.EditValue != null)
            {
                return TypeDictionary[fieldComboBox.EditValue.ToString()];
            }
            else
            {
                return FieldType.None;
            }
        }

        /// <summary>
        /// Shared handler for the condition, action and value editors. Any change re-checks whether
        /// a filter can be added.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            CheckValid();
        }

        /// <summary>
        /// Splits the checked list items into include and exclude lists, using the
        /// DicomImportFilterItem stored in each item's Tag. Unchecked items are skipped, so
        /// unticking a filter disables it for the next run without deleting it. An action other
        /// than "include", in any letter case, is treated as exclude.
        /// </summary>
        private void BuildFilters()
        {
            includeFilters = new List<DicomImportFilterItem>();
            excludeFilters = new List<DicomImportFilterItem>();

            foreach (CheckedListBoxItem i in filtersListBox.Items)
            {
                if (i.CheckState == CheckState.Checked)
                {
                    DicomImportFilterItem dif = i.Tag as DicomImportFilterItem;

                    if (dif.Action.ToLower() == "include")
                    {
                        includeFilters.Add(dif);
                    }
                    else
                    {
                        excludeFilters.Add(dif);
                    }
                }
            }
        }

        /// <summary>
        /// A file passes when either there are no include filters or at least one matches, and also
        /// no exclude filter matches. For example, with include Modality = MR and exclude Series
        /// Description equals "Loc", an MR file whose description is "Loc" is rejected and a CT
        /// file is rejected. Include filters call Match with false and exclude filters with true.
        /// </summary>
        private bool IncludeFileFilter(DicomFile file)
        {
            if (this.includeFilters.Count > 0)
            {
                bool include = false;

                foreach (DicomImportFilterItem filter in this.includeFilters)
                {
                    if (filter.Match(file, false))
                    {
                        include = true;
                        break;
                    }
                }

                if (include == false)
                {
                    return false;
                }
            }

            if (this.excludeFilters.Count > 0)
            {
                bool exclude = false;

                foreach (DicomImportFilterItem filter in this.excludeFilters)
                {
                    if (filter.Match(file, true))
                    {
                        exclude = true;
                        break;
                    }
                }

                if (exclude == true)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Locks or unlocks the settings while an import runs. When unlocking, the three keep
        /// options follow anonCheckEdit, so they become available only while basic
        /// de-identification is ticked.
        /// </summary>
        private void SetEnable(bool enable)
        {
            anonCheckEdit.Enabled = enable;

            if (!enable)
            {
                keepSDEdit.Enabled = false;
                keepBValEdit.Enabled = false;
                keepPWeightEdit.Enabled = false;
            }
            else
            {
                keepSDEdit.Enabled = anonCheckEdit.Checked;
                keepPWeightEdit.Enabled = anonCheckEdit.Checked;
                keepBValEdit.Enabled = anonCheckEdit.Checked;
            }

            quickImportEdit.Enabled = enable;
            actionComboBox.Enabled = enable;
            conditionComboBox.Enabled = enable;
            fieldComboBox.Enabled = enable;
            defaultNameEdit.Enabled = enable;
            numberEdit.Enabled = enable;
            valueTextEdit.Enabled = enable;
            filtersListBox.Enabled = enable;
            nameTypeBox.Enabled = enable;
        }

        /// <summary>
        /// Copies every file of the source database into the target, applying filters, optional
        /// de-identification and naming. The target's BeginUpdate is paired with EndUpdate in the
        /// finally block, so it runs even when fast import is refused or an error is thrown.
        /// </summary>
        private void ImportFromDB()
        {
            this.SetEnable(false);

            // A database-held file has no folder to take a name from, so this naming type is
            // rejected before any connection is opened.
            if (this.nameType == ImportDicomForm.NamingType.ContainingFolder)
            {
                Dialog.Message("Error", "Can't name series from containing folder when importing files from database, they have no containing folder.");
                this.SetEnable(true);
                return;
            }

            DataManager importTo = ImportToConnection.GetManager();
            DataManager importFrom = ImportFromConnection.GetManager();

            importTo.BeginUpdate();

            try
            {
                importTo.OpenConnection();
                importFrom.OpenConnection();

                // Fast import is only allowed into an empty database. The exception is caught
                // below and shown as a message, which ends the run before any file is read.
                if (quickImportEdit.Checked)
                {
                    if (importTo.IsEmpty() == false)
                    {
                        throw new Exception("Fast import can't be used when importing to this database since its not empty, please create a new database before using this function.");
                    }

                    SetStatus("Prepearing database for fast import..");
                    importTo.BeginFastImport();
                }

                SetStatus("Indexing files..");

                List<string> FileIDs = importFrom.GetFileIDs();

                progressBarControl1.Properties.Maximum = FileIDs.Count;
                filesLabel.Text = "Files: " + FileIDs.Count.ToString();

                SetStatus("Processing..");

                // Re-enabled here so the button, now reading STOP, can be clicked during the loop.
                // A previous STOP click leaves it disabled.
                simpleButton1.Enabled = true;

                BuildFilters();

                Stopwatch sw = new Stopwatch();
                sw.Start();

                int lastProcessed = 0;

                errorText = "";
                byte[] data = null;

                DataManager.ProcessResult result = DataManager.ProcessResult.OK;
                string name = "";

                // Keep options mark tags as TagAction.None in the Basic scheme so the anonymizer
                // leaves them in place.
                DicomAnonymizerScheme scheme = DicomAnonymizerScheme.Basic;

                if (keepPWeightEdit.Checked)
                {
                    scheme.SetTagAction(DicomTag.PatientWeight, DicomAnonymizerScheme.TagAction.None);
                }

                if (keepSDEdit.Checked)
                {
                    scheme.SetTagAction(DicomTag.SeriesDescription, DicomAnonymizerScheme.TagAction.None);
                }

                // The four tags parsed below are the ones kept when Keep B-Values is ticked.
                if (this.keepBValEdit.Checked)
                {
                    scheme.SetTagAction(DicomTag.Parse("0043,107F"), DicomAnonymizerScheme.TagAction.None);
                    scheme.SetTagAction(DicomTag.Parse("0019,100C"), DicomAnonymizerScheme.TagAction.None);
                    scheme.SetTagAction(DicomTag.Parse("0018,9087"), DicomAnonymizerScheme.TagAction.None);
                    scheme.SetTagAction(DicomTag.Parse("0043,1039"), DicomAnonymizerScheme.TagAction.None);
                }

                foreach (string id in FileIDs)
                {
                    processed++;

                    try
                    {
                        // data starts as the stored bytes and is only replaced when the file is
                        // de-identified, so an unmodified file is imported byte for byte.
                        DataFile df = importFrom.GetFile(id);
                        data = df.Data;
                        DicomFile file = df.LoadDicom();

                        if (IncludeFileFilter(file))
                        {
                            if (anonCheckEdit.Checked)
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    // Get patient id
                                    string MrnString = file.Dataset.Get<string>(DicomTag.PatientID, "");

                                    // The patient ID is read before anonymizing and then passed to
                                    // SetPatientData together with the scheme's PatIDLength. Both
                                    // the dataset and the file meta information are anonymized,
                                    // and the file is then saved again so that data holds the
                                    // changed bytes.
                                    anonymizer.Anonymize(file.Dataset, scheme);
                                    anonymizer.Anonymize(file.FileMetaInfo, scheme);

                                    anonymizer.SetPatientData(MrnString, file.Dataset, scheme.PatIDLength);

                                    file.Save(ms);
                                    data = ms.ToArray();
                                }
                            }

                            name = GetName(file);
                            // Trim starting and trailing white space which otherwise 
                            // would make it impossible to edit a series name from the toolkit.
                            name = name.Trim();

                            if (!quickImportEdit.Checked)
                            {
                                result = importTo.ImportDicomFile(file, data, name);
                            }
                            else
                            {
                                result = importTo.ImportFileFast(file, data, name);
                            }

                            // The target reports one of OK, DUPLICATE or FAILED, and each result
                            // feeds its own counter. For FAILED, the manager's ErrorMessage is
                            // logged with the file ID.
                            if (result == DataManager.ProcessResult.FAILED)
                            {
                                failed++;
                                errorText += importTo.ErrorMessage + "[" + id + "]\r\n";
                            }

                            if (result == DataManager.ProcessResult.OK)
                            {
                                imported++;
                            }

                            if (result == DataManager.ProcessResult.DUPLICATE)
                            {
                                duplicates++;
                            }
                        }
                        else
                        {
                            filtered++;
                        }
                    }
                    catch (Exception e)
                    {
                        failed++;
                        errorText += DateTime.Now.ToString() + " " + e.Message + "[" + id + "]\r\n";
                    }

                    // The labels are refreshed at most about twice a second. Speed is the number
                    // of files since the last refresh divided by the elapsed seconds. For example,
                    // 300 files in 0.6 s shows "Speed: 500.0 f/s".
                    if (sw.ElapsedMilliseconds > 500)
                    {
                        sw.Stop();
                        long elapsedProcessed = processed - lastProcessed;

                        processedLabel.Text = "Processed: " + processed.ToString();
                        failedLabel.Text = "Failed: " + failed.ToString();
                        importedLabel.Text = "Imported: " + imported.ToString();
                        duplicatesLabel.Text = "Duplicates: " + duplicates.ToString();
                        filteredLabel.Text = "Filtered: " + filtered.ToString();
                        speedLabel.Text = "Speed: " + (elapsedProcessed / sw.Elapsed.TotalSeconds).ToString("0.0") + " f/s";
                        progressBarControl1.EditValue = processed;

                        // Lets the form repaint and handle the STOP click or a close request,
                        // either of which sets abort before the check below.
                        Application.DoEvents();

                        lastProcessed = processed;
                        sw.Restart();
                    }

                    if (abort)
                    {
                        break;
                    }
                }

                // A final refresh, because the last files may have been processed after the last
                // timed update.
                processedLabel.Text = "Processed: " + processed.ToString();
                failedLabel.Text = "Failed: " + failed.ToString();
                importedLabel.Text = "Imported: " + imported.ToString();
                duplicatesLabel.Text = "Duplicates: " + duplicates.ToString();
                filteredLabel.Text = "Filtered: " + filtered.ToString();
                speedLabel.Text = "Speed: 0 f/s";
                progressBarControl1.EditValue = processed;

                importFrom.CloseConnection();
                importTo.CloseConnection();

                if (errorText.Trim().Length > 0)
                {
                    TextViewerForm f = new TextViewerForm();
                    f.SetText("Import Error Log", errorText);
                    f.ShowDialog();
                }

                // Fast-import finishing runs after the error log is closed and the connections are
                // closed.
                if (quickImportEdit.Checked)
                {
                    SetStatus("Rebuilding database index..");
                    importTo.EndFastImport();
                }
            }
            catch (Exception e)
            {
                Dialog.Message("Error", e.Message);
            }
            finally
            {
                importTo.EndUpdate();
            }

            SetStatus("Idle..");
            SetEnable(true);
            simpleButton1.Enabled = true;
        }

        /// <summary>
        /// Returns the series name taken from the tag chosen by nameType. ContainingFolder is not a
        /// case here. ImportFromDisk handles it before calling, and ImportFromDB rejects it at the
        /// start, so reaching the default means a naming type has no case.
        /// </summary>
        private string GetName(DicomFile file)
        {
            switch (nameType)
            {
                case NamingType.SeriesDescription:
                    return this.GetString(DicomTag.SeriesDescription, file.Dataset);
                case NamingType.StudyDescription:
                    return GetString(DicomTag.StudyDescription, file.Dataset);
                case NamingType.ProtocolName:
                    return GetString(DicomTag.ProtocolName, file.Dataset);
                case NamingType.Modality:
                    return GetString(DicomTag.Modality, file.Dataset);
                case NamingType.BodyPartExamined:
                    return GetString(DicomTag.BodyPartExamined, file.Dataset);
                case NamingType.StructSetLabel:
                    return GetString(DicomTag.StructureSetLabel, file.Dataset);
                case NamingType.RTImageLabel:
                    return GetString(DicomTag.RTImageLabel, file.Dataset);
                case NamingType.DefaultName:
                    return defaultName;
                default:
                    throw new Exception("Unhandled naming type.");
            }
        }

        /// <summary>
        /// Falls back to defaultName when the tag is absent or reading it throws. The result then
        /// has every '%', NUL and apostrophe removed. For example, " T1 'axial'% " becomes "T1
        /// axial".
        /// </summary>
        private string GetString(DicomTag tag, DicomDataset dataset)
        {
            string name = defaultName;

            try
            {
                name = dataset.Get<string>(tag, defaultName).Trim();
            }
            catch
            {
            }

            return name.Replace("%", "").Replace("\0", "").Replace("'", "");
        }

        /// <summary>
        /// Imports every file found under Path and its subfolders. Non-DICOM files are not skipped
        /// up front; they fail in DicomFile.Open and are counted as failed. BeginUpdate and
        /// EndUpdate bracket the run as in ImportFromDB.
        /// </summary>
        private void ImportFromDisk()
        {
            SetEnable(false);

            DataManager data = ImportToConnection.GetManager();

            data.BeginUpdate();

            try
            {
                if (this.quickImportEdit.Checked)
                {
                    if (data.IsEmpty() == false)
                    {
                        throw new Exception("Fast import can't be used when importing to this database since its not empty, please create a new database before using this function.");
                    }

                    SetStatus("Prepearing database for fast import..");
                    data.BeginFastImport();
                }

                SetStatus("Indexing files..");
                // The whole tree is listed before the connection is opened, so the file count and
                // progress maximum are known before processing starts.
                string[] indexedFiles = Directory.GetFiles(Path, "*.*", SearchOption.AllDirectories);
                progressBarControl1.Properties.Maximum = indexedFiles.Length;
                filesLabel.Text = "Files: " + indexedFiles.Length;
                data.OpenConnection();

                SetStatus("Processing..");

                simpleButton1.Enabled = true;

                Stopwatch sw = new Stopwatch();
                sw.Start();

                int lastProcessed = 0;

                errorText = "";

                BuildFilters();

                byte[] fileData = null;

                DataManager.ProcessResult result = DataManager.ProcessResult.OK;
                string name = "";

                DicomAnonymizerScheme scheme = DicomAnonymizerScheme.Basic;

                if (keepPWeightEdit.Checked)
                {
                    scheme.SetTagAction(DicomTag.PatientWeight, DicomAnonymizerScheme.TagAction.None);
                }

                if (keepSDEdit.Checked)
                {
                    scheme.SetTagAction(DicomTag.SeriesDescription, DicomAnonymizerScheme.TagAction.None);
                }

                if (keepBValEdit.Checked)
                {
                    scheme.SetTagAction(DicomTag.Parse("0043,107F"), DicomAnonymizerScheme.TagAction.None);
                    scheme.SetTagAction(DicomTag.Parse("0019,100C"), DicomAnonymizerScheme.TagAction.None);
                    scheme.SetTagAction(DicomTag.Parse("0018,9087"), DicomAnonymizerScheme.TagAction.None);
                    scheme.SetTagAction(DicomTag.Parse("0043,1039"), DicomAnonymizerScheme.TagAction.None);
                }

                foreach (string s in indexedFiles)
                {
                    processed++;

                    try
                    {
                        // The whole file is read into memory. fileData holds the original bytes
                        // unless de-identification re-saves the file.
                        fileData = File.ReadAllBytes(s);

                        using (MemoryStream ms = new MemoryStream(fileData))
                        {
                            DicomFile file = DicomFile.Open(ms);

                            if (IncludeFileFilter(file))
                            {
                                if (anonCheckEdit.Checked)
                                {
                                    using (MemoryStream msa = new MemoryStream())
                                    {
                                        // Get patient id
                                        string MrnString = file.Dataset.Get<string>(DicomTag.PatientID, "");

                                        anonymizer.Anonymize(file.Dataset, scheme);
                                        anonymizer.Anonymize(file.FileMetaInfo, scheme);

                                        anonymizer.SetPatientData(MrnString, file.Dataset, scheme.PatIDLength);

                                        file.Save(msa);
                                        fileData = msa.ToArray();
                                    }
                                }


                                // Uses only the name of the file's immediate parent folder. For
                                // example, a file under a "Scan1" folder names its series "Scan1".
                                if (nameType == NamingType.ContainingFolder)
                                {
                                    FileInfo info = new FileInfo(s);
                                    name = info.Directory.Name;
                                }
                                else
                                {
                                    name = GetName(file);
                                }

                                if (!quickImportEdit.Checked)
                                {
                                    result = data.ImportDicomFile(file, fileData, name);
                                }
                                else
                                {
                                    result = data.ImportFileFast(file, fileData, name);
                                }

                                if (result == DataManager.ProcessResult.FAILED)
                                {
                                    failed++;
                                    errorText += data.ErrorMessage + "[" + s + "]\r\n";
                                }

                                if (result == DataManager.ProcessResult.OK)
                                {
                                    imported++;
                                }

                                if (result == DataManager.ProcessResult.DUPLICATE)
                                {
                                    duplicates++;
                                }
                            }
                            else
                            {
                                filtered++;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        failed++;
                        errorText += DateTime.Now.ToString() + " " + e.Message + "[" + s + "]\r\n";
                    }

                    if (sw.ElapsedMilliseconds > 500)
                    {
                        sw.Stop();
                        long elapsedProcessed = processed - lastProcessed;

                        processedLabel.Text = "Processed: " + processed.ToString();
                        failedLabel.Text = "Failed: " + failed.ToString();
                        importedLabel.Text = "Imported: " + imported.ToString();
                        duplicatesLabel.Text = "Duplicates: " + duplicates.ToString();
                        filteredLabel.Text = "Filtered: " + filtered.ToString();
                        speedLabel.Text = "Speed: " + (elapsedProcessed / sw.Elapsed.TotalSeconds).ToString("0.0") + " f/s";
                        progressBarControl1.EditValue = processed;

                        Application.DoEvents();

                        lastProcessed = processed;
                        sw.Restart();
                    }

                    if (abort)
                    {
                        break;
                    }
                }

                processedLabel.Text = "Processed: " + processed.ToString();
                failedLabel.Text = "Failed: " + failed.ToString();
                importedLabel.Text = "Imported: " + imported.ToString();
                duplicatesLabel.Text = "Duplicates: " + duplicates.ToString();
                filteredLabel.Text = "Filtered: " + filtered.ToString();
                speedLabel.Text = "Speed: 0 f/s";
                progressBarControl1.EditValue = processed;

                data.CloseConnection();

                if (errorText.Trim().Length > 0)
                {
                    TextViewerForm f = new TextViewerForm();
                    f.SetText("Import Error Log", errorText);
                    f.ShowDialog();
                }

                if (quickImportEdit.Checked)
                {
                    SetStatus("Rebuilding database index..");
                    data.EndFastImport();
                }
            }
            catch (Exception e)
            {
                Dialog.Message("Error", e.Message);
            }
            finally
            {
                data.EndUpdate();
            }

            SetStatus("Idle..");
            SetEnable(true);
            simpleButton1.Enabled = true;
        }

        /// <summary>
        /// Setting abort makes a running import stop after its current file, once DoEvents has
        /// delivered the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            abort = true;
        }

        /// <summary>
        /// Forces a repaint so the status text appears even though the import keeps the UI thread
        /// busy.
        /// </summary>
        protected void SetStatus(string text)
        {
            statusLabel.Text = text.Trim();
            Application.DoEvents();
        }

        /// <summary>
        /// The button toggles. The first click runs the whole import synchronously. A click that
        /// arrives during the import through DoEvents takes the else branch, which requests a stop
        /// and disables the button until the import returns.
        /// </summary>
        private void simpleButton1_Click(object sender, EventArgs e)
        {
            if (started == false)
            {
                this.started = true;
                simpleButton1.Text = "STOP";

                processed = 0;
                failed = 0;
                imported = 0;
                duplicates = 0;
                filtered = 0;

                progressBarControl1.EditValue = 0;
                speedLabel.Text = "Speed: 0 f/s";

                if (!DBToDBImport)
                {
                    this.ImportFromDisk();
                }
                else
                {
                    this.ImportFromDB();
                }

                // Reset only after the import method returns, so a stop request cannot carry over
                // into the next run.
                this.started = false;
                this.abort = false;

                simpleButton1.Text = "START";
            }
            else
            {
                abort = true;
                simpleButton1.Enabled = false;
            }
        }

        /// <summary>
        /// The selected text is always an enum member name, because the items are filled from
        /// Enum.GetNames.
        /// </summary>
        private void comboBoxEdit1_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.nameType = (NamingType)Enum.Parse(typeof(NamingType), nameTypeBox.SelectedItem.ToString());
        }

        private void defaultNameEdit_EditValueChanged(object sender, EventArgs e)
        {
            defaultName = defaultNameEdit.Text.Trim();
        }

        /// <summary>
        /// Builds a filter from the current editors and adds it to the list, already checked. sing
        /// keeps the operator's display text, while cond is the mapped operator. The value is typed
        /// by field: trimmed text for strings, a double for numbers, parsed with the current
        /// culture, or the picker's value for dates. Identical filters can be added more than once.
        /// </summary>
        private void addFilterButton_Click(object sender, EventArgs e)
        {
            FieldType type = TypeDictionary[fieldComboBox.EditValue.ToString()];
            DicomTag tag = FieldDictionary[fieldComboBox.EditValue.ToString()];
            object value = null;

            string cond = "";
            string sing = conditionComboBox.EditValue.ToString();

            switch (type)
            {
                case FieldType.String:
                    cond = StringOperators[conditionComboBox.EditValue.ToString()];
                    value = valueTextEdit.EditValue.ToString().Trim();
                    break;

                case FieldType.StringArray:
                    cond = StringOperators[conditionComboBox.EditValue.ToString()];
                    value = valueTextEdit.EditValue.ToString().Trim();
                    break;

                case FieldType.Numeric:
                    cond = NumericOperators[conditionComboBox.EditValue.ToString()];
                    value = double.Parse(numberEdit.EditValue.ToString().Trim());
                    break;

                case FieldType.DateTime:
                    cond = DateTimeOperators[conditionComboBox.EditValue.ToString()];
                    value = dateEdit.EditValue;
                    break;
            }

            DicomImportFilterItem newfilter = new DicomImportFilterItem(tag, cond, sing, value, actionComboBox.EditValue.ToString(), type);

            CheckedListBoxItem i = new CheckedListBoxItem();
            i.CheckState = CheckState.Checked;
            i.Tag = newfilter;
            // The list shows the filter's ToString text, while Tag holds the object that
            // BuildFilters reads back.
            i.Value = newfilter.ToString();

            filtersListBox.Items.Add(i);
        }

    
        /// <summary>
        /// The keep options only apply to de-identification, so they are enabled only while it is
        /// ticked. SetEnable restores the same rule after an import.
        /// </summary>
        private void anonCheckEdit_CheckedChanged(object sender, EventArgs e)
        {

            keepSDEdit.Enabled = anonCheckEdit.Checked;
            keepBValEdit.Enabled = anonCheckEdit.Checked;
            keepPWeightEdit.Enabled = anonCheckEdit.Checked;
        }
    }
}
