using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dicom;
using Dicom.Serialization;
using Mice.Types;
using Mice.Utility;
using Mice.Utility.DataManagement;
using Mice.Utility.Dicom;
using Mice.Utility.IO;
using Mice.Utility.IO.MetaData;
using Mice.Utility.IO.Nifti;
using Mice.Utility.MHD;
using Mice.Utility.Settings;
using System.IO;
using Drawing = System.Drawing;

namespace Mice.Nodes
{
    /// <summary>
    /// Node used to load image volumes and structures from the sqlite database to use as
    /// inputs for other modules.
    /// </summary>
    class NodeReadDicomDB : Node
    {
        /// <summary>
        ///  Series number of fiule to read from database.
        /// </summary>
        int seriesId;

        /// <summary>
        /// The series id of the file to read from database.
        /// </summary>
        [System.ComponentModel.Category("DICOM Reader")]
        [System.ComponentModel.Browsable(true)]        
        [System.ComponentModel.ReadOnly(false)]
        public int SeriesID
        {
            get { return seriesId; }
            set
            {
                seriesId = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The connection to the database used to get the data from.
        /// </summary>
        string connection;

        /// <summary>
        /// The connection to the database used to get the data from.
        /// </summary>
        [System.ComponentModel.DisplayName("Database")]
        [System.ComponentModel.Category("DICOM Reader")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The name of the database to read the data from.")]                
        public string Connection
        {
            get { return connection; }
            set
            {
                // Only the text before the first ';' is kept, so a full connection string is
                // reduced to its first segment, which is then used as the manager name in
                // Evaluate. A null value throws here; the constructor passes an empty string,
                // which keeps an empty name.
                connection = value.Split(';')[0];
                Invalidate();
            }
        }

        string matchString = "None";

        /// <summary>
        /// Batch date offset.
        /// </summary>
        int dateOffset;

        /// <summary>
        /// Offset series date by this amount.
        /// </summary>
        [System.ComponentModel.DisplayName("Date Offset")]
        [System.ComponentModel.Category("Batching")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.ReadOnly(false)]
        public int DateOffset
        {
            get { return dateOffset; }
            set 
            {
                dateOffset = value;
                SetDescription();
            }
        }

        /// <summary>
        /// Get or sets the matching string to compare with batch item names.
        /// </summary>
        [System.ComponentModel.DisplayName("Matching String")]
        [System.ComponentModel.Category("Batching")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.ReadOnly(false)]
        public string MatchString
        {
            get { return matchString; }
            set
            {
                matchString = value;
                SetDescription();
            }
        }

        /// <summary>
        /// Should the node stay static during batching.
        /// </summary>
        bool ignoreBatch;

        /// <summary>
        /// Should the node stay static during batching.
        /// </summary>
        [System.ComponentModel.DisplayName("Static During Batch")]
        [System.ComponentModel.Category("Batching")]
        [System.ComponentModel.Browsable(true)]
        public bool IgnoreBatch
        {
            get { return ignoreBatch; }
            set
            {
                ignoreBatch = value;
                // Two fill colours set apart nodes that follow the batch from those that stay
                // static. The green (53, 94, 78) matches the colour set in the constructor.
                if(!ignoreBatch)
                {
                    FillColor = Drawing.Color.FromArgb(53, 94, 78);
                }
                else
                {
                    FillColor = Drawing.Color.FromArgb(78, 94, 53);
                }
                Redraw();
            }
        }
        
        /// <summary>
        /// The content of this series used to create dicom metadata.
        /// </summary>
        DicomTagsSet.DicomTagsSetEnum tagsSet;

        /// <summary>
        /// The content of this series used to create dicom metadata.
        /// </summary>
        [System.ComponentModel.DisplayName("Tags")]
        [System.ComponentModel.Category("Metadata")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.ReadOnly(false)]        
        public DicomTagsSet.DicomTagsSetEnum TagsSet
        {
            get { return tagsSet; }
            set { 
                tagsSet = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Should private tags be kept in the metadata.
        /// </summary>
        bool privateTags;

        /// <summary>
        /// Should private tags be kept in the metadata.
        /// </summary>
        [System.ComponentModel.DisplayName("Include Private Tags")]
        [System.ComponentModel.Category("Metadata")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Should private tags be included in the metadata.")]
        public bool PrivateTags
        {
            get { return privateTags; }
            set { 
                privateTags = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Should a new name be applied to the image.
        /// </summary>
        bool setNewName;

        /// <summary>
        /// Should a new name be applied to the image.
        /// </summary>
        [System.ComponentModel.DisplayName("Set New Image Name")]
        [System.ComponentModel.Category("Change Image Name")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Should the image get a new name.")]
        public bool SetNewName
        {
            get { return setNewName; }
            set { 
                setNewName = value;
                Invalidate();
            }
        }

        /// <summary>
        /// New name to appl yto the image.
        /// </summary>
        string newName;

        /// <summary>
        /// New name to appl yto the image.
        /// </summary>
        [System.ComponentModel.DisplayName("New Name")]
        [System.ComponentModel.Category("Change Image Name")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("New name of the image.")]
        public string NewName
        {
            get { return newName; }
            set { 
                newName = value;
                Invalidate();                
            }
        }

        /// <summary>
        /// Comma separated list of names of the structure to match.
        /// </summary>
        string structName = "";

        /// <summary>
        /// Condition used when matching structure names.
        /// </summary>
        Mice.Utility.StringUtils.ComparatorCondition cond = Mice.Utility.StringUtils.ComparatorCondition.Contains;

        /// <summary>
        /// Action taken when a structure matches the filter.
        /// </summary>
        Mice.Utility.StringUtils.StringFilter.StringFilterAction action = Mice.Utility.StringUtils.StringFilter.StringFilterAction.Keep;

        /// <summary>
        /// Should a the structure name be used when loading structures from the database.
        /// </summary>
        bool useStructFilter;

        /// <summary>
        /// Should a the structure name be used when loading structures from the database.
        /// </summary>
        [System.ComponentModel.DisplayName("Use Structure Filter")]
        [System.ComponentModel.Category("Structure Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("When enabled structure name filtering will be used when loading structures.")]
        public bool UseStructFilter
        {
            get { return useStructFilter; }
            set
            {
                useStructFilter = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Comma separated list of names of the structure to match.
        /// </summary>
        [System.ComponentModel.DisplayName("Structure Name(s)")]
        [System.ComponentModel.Category("Structure Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("A comma separated list of names to match.")]
        public string StructName
        {
            get { return structName; }
            set
            {
                structName = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Condition used when matching structure names.
        /// </summary>
        [System.ComponentModel.DisplayName("Condition")]
        [System.ComponentModel.Category("Structure Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Condition to use when matching strings to find the structure(s).")]
        public Mice.Utility.StringUtils.ComparatorCondition Cond
        {
            get { return cond; }
            set
            {
                cond = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Should structure name matching be case sensitive.
        /// </summary>
        [System.ComponentModel.DisplayName("Case Sensitive")]
        [System.ComponentModel.Category("Structure Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("When enabled a case sensitive string match will be used.")]
        public bool CaseSensitive
        {
            get { return caseSensitive; }
            set
            {
                caseSensitive = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Action taken when a structure matches the filter.
        /// </summary>
        [System.ComponentModel.DisplayName("Action")]
        [System.ComponentModel.Category("Structure Filter")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("What action should be taken when a structure matches the filter condition.")]
        public Mice.Utility.StringUtils.StringFilter.StringFilterAction Action
        {
            get { return action; }
            set
            {
                action = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Type of file to load from the database.
        /// </summary>
        string miceType = "Image4DFloat";

        /// <summary>
        /// Should structure name matching be case sensitive.
        /// </summary>
        bool caseSensitive;

        /// <summary>
        /// Type of file to load from the database.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.ReadOnly(false)]
        public string MiceType
        {
            get { return miceType; }
            set { 
                miceType = value;
                // The outputs depend on the type, so they are rebuilt before Invalidate. Without
                // this the "Image", "Structures", "Registrations" or "Data" keys used in
                // ProcessDicom may be missing.
                UpdateIOs();
                Invalidate();
            }
        }

        /// <summary>
        /// paired structure series number.
        /// </summary>
        string structSeriesIDs = "";

        /// <summary>
        /// Paired structure series numbers.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.ReadOnly(false)]
        public string StructSeriesIDs
        {
            get { return structSeriesIDs; }
            set { 
                structSeriesIDs = value;
                UpdateIOs();
                Invalidate();
            }
        }

        /// <summary>
        /// paired registration series number.
        /// </summary>
        string regSeriesIDs = "";

        /// <summary>
        /// Paired registration series numbers.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.ReadOnly(false)]
        public string RegSeriesIDs
        {
            get { return regSeriesIDs; }
            set { 
                regSeriesIDs = value;
                UpdateIOs();
                Invalidate();
            }
        }

        /// <summary>
        /// paired data series numbers.
        /// </summary>
        string dataSeriesIDs = "";

        /// <summary>
        /// Paired data series numbers.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.ReadOnly(false)]
        public string DataSeriesIDs
        {
            get { return dataSeriesIDs; }
            set { 
                dataSeriesIDs = value;
                UpdateIOs();
                Invalidate();
            }
        }

        /// <summary>
        /// Initialisesthe node.
        /// </summary>
        public NodeReadDicomDB()
        {
            Name = "DICOM";
            AllowInMenu = false;
            NodeVersion = "0.1";
            // These setters call UpdateIOs and Invalidate, and they need the string fields to be
            // non-null. UpdateIOs calls Trim on them, which would throw on null.
            StructSeriesIDs = "";
            RegSeriesIDs = "";
            NodeType = NodeTypes.Import;
            FillColor = Drawing.Color.FromArgb(53, 94, 78);
            newName = "";
            UpdateIOs();            
            Redraw();
            // Set last, through the property, so the Split in its setter runs on an empty string
            // rather than on null.
            Connection = "";
        }

        /// <summary>
        /// Updates the output types.
        /// </summary>
        void UpdateIOs()
        {
            // All inputs and outputs are dropped and added again, so a change to any series list
            // replaces the whole set of outputs.
            this.RemoveAllIO();
            switch (MiceType)
            {
                case "Image4DFloat":
                    this.AddOutput<Image4DFloat>("Image");
                    break;

                case "Image4DComplex":
                    this.AddOutput<Image4DComplex>("Image");
                    break;

                case "Image4DBool":
                    this.AddOutput<Image4DBool>("Image");
                    break;

                case "Image4DVector3":
                    this.AddOutput<Image4DVector3>("Image");
                    break;

                case "RTStructCollection":
                    this.AddOutput<RTStructCollection>("Structures");
                    break;

                case "RegistrationCollection":
                    this.AddOutput<RegistrationCollection>("Registrations");
                    break;

                case "DataCollection":
                    this.AddOutput<DataCollection>("Data");
                    break;

                // An unknown type string falls back to a float image output, so ProcessDicom still
                // finds an "Image" output.
                default:
                    this.AddOutput<Image4DFloat>("Image");
                    break;
            }

            // Adding a paired series adds a second output. If MiceType is already
            // "RTStructCollection", "Registrations" or "DataCollection", a second output with the
            // same name is requested here.
            if (StructSeriesIDs.Trim().Length > 0)
            {
                this.AddOutput<RTStructCollection>("Structures");
            }

            if (RegSeriesIDs.Trim().Length > 0)
            {
                this.AddOutput<RegistrationCollection>("Registrations");
            }

            if (DataSeriesIDs.Trim().Length > 0)
            {
                this.AddOutput<DataCollection>("Data");
            }

            // Field inputs are added after the outputs because RemoveAllIO above also cleared
            // them.
            AddFieldInputs();
        }

        /// <summary>
        /// Sets the node description.
        /// </summary>
        void SetDescription()
        {
            if (dateOffset == 0 || ignoreBatch)
            {
                Description = matchString;
            }
            else
            {                
                // A positive offset gets an explicit '+', so 3 shows as "Name (+3)" and -2 as
                // "Name (-2)". A zero offset, or a node that stays static, shows only the match
                // string.
                Description = matchString + " (" + (dateOffset < 0 ? dateOffset.ToString() : "+" + dateOffset.ToString()) + ")";
            }
            Redraw();
        }

        /// <summary>
        /// Adds an structure series to the node.
        /// </summary>
        /// <param name="seriesID"></param>
        public void AddStruct(int seriesID)
        {
            // IDs are stored as a ';'-terminated list, for example "12;15;". Repeats are kept here
            // and are only removed for structures in AddLinkedSeries.
            StructSeriesIDs += seriesID.ToString() + ";";
        }

        /// <summary>
        /// Adds an registration series to the node.
        /// </summary>
        /// <param name="seriesID"></param>
        public void AddReg(int seriesID)
        {
            RegSeriesIDs += seriesID.ToString() + ";";
        }

        /// <summary>
        /// Adds an data series to the node.
        /// </summary>
        /// <param name="seriesID"></param>
        public void AddData(int seriesID)
        {
            DataSeriesIDs += seriesID.ToString() + ";";
        }
        
        /// <summary>
        /// Node evaluation.
        /// </summary>
        public override void Evaluate()
        {                        
            // Get series files from database.
            DataManager dbm = Mice.Utility.Settings.ConnectionSettings.ConnectionManager.GetManager(Connection.Trim());
            
            // Get files from database as DICOM.
            List<DataFile> dcmFiles = dbm.GetSeriesFiles(SeriesID.ToString());
            // The manager name comes from the trimmed Connection property. Whether GetManager
            // returns null for an unknown name depends on the connection settings.
            Log("Read " + dcmFiles.Count.ToString() + " files from '" + dbm.Connection.Name + "'.");
            
            // ProcessDicom sets the outputs itself. For NIFTI and MHD it also calls
            // SetAllOutputsReady, so that call can run twice.
            ProcessDicom(dcmFiles, dbm);

            // Just incase node has been killed while loading.
            if (Aborting) { return; }
            
            SetAllOutputsReady();
        }

        /// <summary>
        /// Decides how to process DICOM data.
        /// </summary>
        /// <param name="dcmFiles">Files of the series.</param>
        /// <param name="dbm">Database manager.</param>
        void ProcessDicom(List<DataFile> dcmFiles, DataManager dbm)
        {
            // Get tags set.
            DicomTagsSet dcmTags = DicomTagsSet.GetSet(tagsSet);
            // The private-tag choice is copied onto the tag set before any image is processed, so
            // every series type uses the same setting.
            dcmTags.AllowPrivate = privateTags;
                                    
            MetaNode dbInfoNode = new MetaNode("MICEDatabaseInfo");
            dbInfoNode.Add("DatabaseName", dbm.Connection.Name);
            dbInfoNode.Add("Database", dbm.Connection.Database);
            // The series ID is stored as a double, like the linked-series IDs below, so all ID
            // metadata has one numeric type.
            dbInfoNode.Add("SeriesID", (double)seriesId);            
                        
            // If seires type is DICOM.
            if (dcmFiles[0].SeriesType == DataManager.SeriesType.DICOM)
            {                
                dbInfoNode.Add("Type", "DICOM");

                // Image types are matched by substring, so all four "Image4D..." types take this
                // path. The result is always read as a float image.
                if (MiceType.Contains("Image4D"))
                {
                    // Load image.
                    Image4DFloat img = DicomProcessor.ProcessImage(ToDicom(dcmFiles), this, dcmTags);

                    // Load tags from database.
                    System.Data.DataTable dcmTagsTable = dbm.GetSeriesTags(seriesId);

                    // Set series name.
                    if (setNewName)
                    {
                        img.Name = NewName;
                    }
                    else
                    {
                        string sname = dbm.GetSeriesName(seriesId);
                        if (sname != null)
                        {
                            img.Name = sname;
                        }
                    }
                    
                    // If not empty add tags to metadata.
                    if (dcmTagsTable.Rows.Count > 0)
                    {                        
                        MetaNode tagsNode = new MetaNode("MICEDatabaseTags");
                        foreach (DataRow row in dcmTagsTable.Rows)
                        {
                            // Row values are stored as strings and parsed by type. Parsing uses
                            // the current culture, and a TagType that is not listed is skipped
                            // without notice.
                            switch (row["TagType"].ToString())
                            {
                                case "Numeric":
                                    tagsNode.Add(row["TagName"].ToString(), double.Parse(row["NumericValue"].ToString()));
                                    break;

                                case "Text":
                                    tagsNode.Add(row["TagName"].ToString(), (string)row["TextValue"]);
                                    break;

                                case "Boolean":
                                    // A boolean is stored as an integer, and only 1 counts as
                                    // true. For example, 1 gives true while 2 or 0 give false.
                                    tagsNode.Add(row["TagName"].ToString(), int.Parse(row["BoolValue"].ToString()) == 1 ? true : false);
                                    break;

                                case "Void":
                                    tagsNode.Add(row["TagName"].ToString(), null);
                                    break;
                            }
                        }
                        // Here the tags are added with AddAll, not AddReplaceAll, so how existing
                        // keys are handled is left to AddAll.
                        img.Metadata.AddAll(tagsNode);
                    }
                    
                    // See if node has been killed.
                    if (Aborting) { return; }
                    
                    // Adds liiked series information.
                    AddLinkedSeries(dbInfoNode, dbm, img.Metadata.FrameOfReferenceUID);

                    // Add/replace database information.
                    img.Metadata.AddAll(dbInfoNode);

                    // Set image output.
                    Outputs["Image"].SetValue(img);
                    
                    // Exits function.
                    return;
                }

                // Load structures, will not be paired with image. Should be on own.                
                if (MiceType.Contains("RTStructCollection"))
                {                    
                    // An empty frame-of-reference UID is passed because a standalone structure
                    // series has no image to match against.
                    RTStructCollection dcmStructsCollection = DicomProcessor.ProcessStructs("", ToDicom(dcmFiles), this, GetFilter());
                    Log("Added " + dcmStructsCollection.RTStructs.Count + " structures.");
                    Outputs["Structures"].SetValue(dcmStructsCollection);
                    
                    // Exits function.
                    return;
                }

                // Load registrations, will not be paired with image. Should be on own.
                if (MiceType.Contains("RegistrationCollection"))
                {
                    RegistrationCollection regs = DicomProcessor.ProcessRegistrations(ToDicom(dcmFiles));
                    Log("Added " + regs.Registrations.Count + " registrations.");
                    Outputs["Registrations"].SetValue(regs);
                    
                    // Exits function.
                    return;
                }

                // For a DICOM series whose type matches none of the branches above, no output is
                // set and no error is raised.
                return;
            }

            // If seires type is Nifti file.
            if (dcmFiles[0].SeriesType == DataManager.SeriesType.NIFTI)
            {
                dbInfoNode.Add("Type", "NIFTI");
                
                Image4DFloat img = null;
                MetaData metadata = null;

                // Write data to temp file.
                Folders.CreateIfMissing(Folders.TempWorkFolder);
                foreach (DataFile file in dcmFiles)
                {
                    if (file.Type == DataManager.FileType.NIFTI)
                    {
                        // Each NIfTI file gets a unique temporary name with a ".nii.gz" extension.
                        // If there are several NIfTI files, only the last one read becomes the
                        // image. The temporary files are not deleted here.
                        string tempfname = Path.Combine(Folders.TempWorkFolder, Guid.NewGuid().ToString() + ".nii.gz");
                        File.WriteAllBytes(tempfname, file.Data);
                        img = (Image4DFloat)NiftiIO.Read(tempfname);
                    }

                    if(file.Type == DataManager.FileType.METADATA)
                    {
                        metadata = MetaDataXML.Read(file.Data);
                    }
                }

                // Loads image.
                if (img != null)
                {
                    // Assign meta data, if any.
                    if(metadata != null)
                    {
                        // Stored metadata replaces whatever the NIfTI reader set, so the
                        // frame-of-reference UID used next comes from the stored XML when it
                        // exists.
                        img.Metadata = metadata;
                    }

                    // Adds liiked series information.
                    AddLinkedSeries(dbInfoNode, dbm, img.Metadata.FrameOfReferenceUID);

                    // Add/replace database information.
                    img.Metadata.AddReplaceAll(dbInfoNode);

                    // Set series name.
                    if (setNewName)
                    {
                        img.Name = NewName;
                    }
                    else
                    {
                        string sname = dbm.GetSeriesName(seriesId);
                        if (sname != null)
                        {
                            img.Name = sname;
                        }
                    }

                    // Sets output.
                    Outputs["Image"].SetValue(img);

                    // Ouputs must end be ended manually here.
                    SetAllOutputsReady();
                    return;
                }

                // The exception is raised both when no NIfTI file is present and when reading
                // fails to give an image.
                throw new Exception("Could not read image.");
            }

            // if series is MHD.
            if (dcmFiles[0].SeriesType == DataManager.SeriesType.MHD)
            {
                dbInfoNode.Add("Type", "MHD");

                Image4D img = null;
                MetaData metaData = null;
                DataFile header = null;
                DataFile data = null;
                foreach (DataFile file in dcmFiles)
                {
                    if(file.Type == DataManager.FileType.MHDHEADER)
                    {
                        header = file;
                    }

                    if (file.Type == DataManager.FileType.MHDDATA)
                    {
                        data = file;
                    }

                    if (file.Type == DataManager.FileType.METADATA)
                    {
                        metaData = MetaDataXML.Read(file.Data);
                    }
                }

                // Loads image.
                if (header != null && data != null)
                {
                    // The metadata is passed to the parser and is also assigned again below when
                    // it is not null.
                    img = MHDParser.Read("Unknown", header.Data, data.Data, metaData);

                    // Assign meta data, if any.
                    if (metaData != null)
                    {
                        img.Metadata = metaData;
                    }

                    // Adds liiked series information.
                    AddLinkedSeries(dbInfoNode, dbm, img.Metadata.FrameOfReferenceUID);

                    // Add/replace database information.
                    img.Metadata.AddReplaceAll(dbInfoNode);

                    // Set series name.
                    if (setNewName)
                    {
                        img.Name = NewName;
                    }
                    else
                    {
                        string sname = dbm.GetSeriesName(seriesId);
                        if (sname != null)
                        {
                            img.Name = sname;
                        }
                    }

                    // Sets output.
                    Outputs["Image"].SetValue(img);

                    // Ouputs must end be ended manually here.
                    SetAllOutputsReady();
                    return;
                }

                // The exception is raised when the header or the data file is missing. If a series
                // has several of either, the last one wins.
                throw new Exception("Could not read image.");
            }

            // If series is DATA
            if (dcmFiles[0].Type == DataManager.FileType.DATA)
            {
                // The series files are fetched a second time, and only the first file is read.
                // "<&rennovia&>" is the separator handed to ReadBytes.
                List<DataFile> files = dbm.GetSeriesFiles(seriesId.ToString());
                Outputs["Data"].SetValue(DataCollection.ReadBytes(files[0].Data, "<&rennovia&>"));
            }
        }
        
        /// <summary>
        /// Process structures.
        /// </summary>
        void AddLinkedSeries(MetaNode dbInfoNode, DataManager dbm, string frameOfReferenceUID)
        {
            // Remove duplicate IDs.
            List<string> structIDs = StructSeriesIDs.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();

            // Load structures.
            RTStructCollection structCollection = new RTStructCollection();
            MetaNode structIDsNode = new MetaNode("StructureSeriesID");
            structIDsNode.ValueType = typeof(double);
            int cnt = 1;
            foreach (string structSeriesID in structIDs)
            {                
                // IDs are keyed "1", "2" and so on in list order. A part that is not numeric
                // throws here.
                structIDsNode.Add(cnt.ToString(), double.Parse(structSeriesID));
                cnt++;
                
                List<DataFile> structfiles = dbm.GetSeriesFiles(structSeriesID);

                // Just incase node has been killed while loading.
                if (Aborting) { return; }

                // Passing the frame of reference lets ProcessStructs relate the structures to the
                // image. The filter is null when filtering is off.
                RTStructCollection dcmStructsCollection = DicomProcessor.ProcessStructs(frameOfReferenceUID, ToDicom(structfiles), this, GetFilter());
                
                foreach (RTStruct str in dcmStructsCollection.RTStructs)
                {
                    structCollection.RTStructs.Add(str);
                }
            }

            // If node has a structureoutput, pass struct to output.
            if(Outputs.ContainsKey("Structures"))
            {
                // Add series ids to node.
                dbInfoNode.Add(structIDsNode);

                Outputs["Structures"].SetValue(structCollection);
                Log("Added " + structCollection.RTStructs.Count + " structures.");
            }

            // Just incase node has been killed while loading.
            if (Aborting) { return; }

            // Stores liked registration data that matches the image.
            RegistrationCollection regCollection = new RegistrationCollection();
            
            // Load registrations.
            string[] regIDs = RegSeriesIDs.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            // The registration counter starts again at 1, so its keys follow the same numbering as
            // the structure keys.
            MetaNode regIDsNode = new MetaNode("RegistrationSeriesID");
            regIDsNode.ValueType = typeof(double);
            cnt = 1;
            foreach (string regSeriesID in regIDs)
            {
                regIDsNode.Add(cnt.ToString(), double.Parse(regSeriesID));
                cnt++;
                
                List<DataFile> regfiles = dbm.GetSeriesFiles(regSeriesID);

                // Just incase node has been killed while loading.
                if (Aborting) { return; }

                RegistrationCollection regs = DicomProcessor.ProcessRegistrations(ToDicom(regfiles));
                foreach (Registration reg in regs.Registrations)
                {
                    regCollection.Registrations.Add(reg);
                }                
            }

            // If node has a registrations output, pass struct to output.
            if (Outputs.ContainsKey("Registrations"))
            {
                // Add series ids to node.
                dbInfoNode.Add(regIDsNode);

                Log("Added " + regCollection.Registrations.Count + " registrations.");
                Outputs["Registrations"].SetValue(regCollection);
            }

            // Loads data files.
            string[] dataIDs = DataSeriesIDs.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (dataIDs.Length > 0)
            {
                // Only the first data ID is used. Its key reuses cnt left by the registration
                // loop, so with two registrations the key is "3", not "1".
                MetaNode dataIDsNode = new MetaNode("DataSeriesID");
                dataIDsNode.ValueType = typeof(double);

                dataIDsNode.Add(cnt.ToString(), double.Parse(dataIDs[0]));
                List<DataFile> datafiles = dbm.GetSeriesFiles(dataIDs[0]);
                if (Outputs.ContainsKey("Data"))
                {
                    // Add series ids to node.
                    dbInfoNode.Add(dataIDsNode);

                    Log("Added 1 data file.");
                    // The data output gets only the first file of that series.
                    Outputs["Data"].SetValue(DataCollection.ReadBytes(datafiles[0].Data, "<&rennovia&>"));
                }
            }
        }
        
        /// <summary>
        /// Convert to DICOM
        /// </summary>
        /// <param name="list">List.</param>
        /// <returns>DICOM data.</returns>
        List<DicomFile> ToDicom(List<DataFile> list)
        {
            List<DicomFile> dicomFiles = new List<DicomFile>();
            foreach (DataFile item in list)
            {
                // Files that are not DICOM (metadata, NIfTI, MHD parts) are skipped, so the list
                // can be shorter than the input, or empty.
                if (item.Type == DataManager.FileType.DICOM)
                {
                    dicomFiles.Add(item.LoadDicom());
                }
            }
            return dicomFiles;
        }

        /// <summary>
        /// Returns filter based on set options.
        /// </summary>
        /// <returns></returns>
        Mice.Utility.StringUtils.StringFilter GetFilter()
        {
            if (!useStructFilter)
            {
                // Null means no filtering. ProcessStructs is given null in that case.
                return null;
            }
                        
            Mice.Utility.StringUtils.StringFilter filter = new Mice.Utility.StringUtils.StringFilter()
            {
                CaseSensitive = caseSensitive,
                Condition = cond
            };

            // The default action is the opposite of the match action. With Keep, only structures
            // that match are kept; with Remove, only matches are dropped.
            filter.DefaultAction = action == Mice.Utility.StringUtils.StringFilter.StringFilterAction.Keep ? Mice.Utility.StringUtils.StringFilter.StringFilterAction.Discard : Mice.Utility.StringUtils.StringFilter.StringFilterAction.Keep;
            filter.MatchAction = action;

            // Names are split on commas and trimmed, so "GTV, PTV" gives two entries, "GTV" and
            // "PTV".
            filter.AddSplitTrim(",", structName);            

            return filter;
        }
    }
}
