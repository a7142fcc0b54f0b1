/*
 * Writes each image from the Images input into a database, either whole or cut into blocks of
 * frames, and can link each written series to existing series named by the optional Links input.
 * Evaluate builds a name-to-image map for each input image, can stamp study metadata on every
 * entry, and passes each entry to ProcessImage. ProcessImage assigns new series and instance UIDs
 * and imports the image through a manager obtained from ConnectionManager. With no links the
 * import goes to the database named by Connection; with links it goes once to each database the
 * linked images come from. Changing either image type property rebuilds the node's inputs through
 * UpdateIOs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using Mice.Utility.Dicom;
using static Mice.Utility.Settings.ConnectionSettings;

namespace Mice.Nodes
{
	/// <summary>
	/// Export an image to a database
	/// </summary>
	internal class NodeExportDB : Node
	{
	    /// <summary>
	    /// Target database name. The setter keeps only the text before the first semicolon, so
	    /// "Main;extra" is stored as "Main", and a value with no semicolon is kept whole. This name
	    /// is used only when Links has no connected nodes.
	    /// </summary>
	    [DisplayName("Database")]
        [Category("Export")]
		[Browsable(true)]
        [Description("The name of the target database. Make sure that you have write permission to the selected database.")]
        public string Connection
	    {
	        get => connection;
	        set
	        {
                connection = value.Split(';')[0];
	            Invalidate();
	        }
	    }

	    private string connection = "";

        /// <summary>
        /// Element type accepted on the Images input. Setting it drops and recreates every input
        /// connector through UpdateIOs.
        /// </summary>
        [DisplayName("Image Type")]
	    [Category("Export")]
	    [Browsable(true)]
	    [Description("The input image type.")]
	    public Image4D.ImageType IType
	    {
	        get => iType;
	        set
	        {
	            iType = value;
	            Invalidate();
	            UpdateIOs();
	        }
	    }

	    private Image4D.ImageType iType = Image4D.ImageType.Image;

        /// <summary>
        /// Element type accepted on the optional Links input. Setting it rebuilds the inputs in the
        /// same way as IType.
        /// </summary>
        [DisplayName("Linked Image Type")]
        [Category("Export")]
        [Browsable(true)]
        [Description("The linked image type.")]
        public Image4D.ImageType RIType
        {
            get => riType;
            set
            {
                riType = value;
                Invalidate();
                UpdateIOs();
            }
        }

        private Image4D.ImageType riType = Image4D.ImageType.Image;

        /// <summary>
        /// When true, every exported image or block has its StudyInstanceUID, StudyID and
        /// StudyDescription metadata replaced with SUID, SID and SD before import.
        /// </summary>
        [DisplayName("Override Study")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("If TRUE the metadata for the exported files will be set to the fields in this category. The patient metadata from the input images will not be used if this is TRUE.")]
        public bool ORS
        {
            get => ors;
            set
            {
                ors = value;
                Invalidate();
            }
        }

        private bool ors = false;

        [DisplayName("Study Description")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("Set new Study description.")]
        public string SD
        {
            get => sd;
            set
            {
                sd = value;
                Invalidate();
            }
        }

        private string sd = "No Description";

        [DisplayName("Study ID")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("Set new Study ID.")]
        public string SID
        {
            get => sid;
            set
            {
                sid = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Defaults to a new GUID string for each node instance, so two nodes left at their
        /// defaults write different study IDs.
        /// </summary>
        private string sid = Guid.NewGuid().ToString();

        [DisplayName("Study Instance UID")]
        [Category("Metadata")]
        [Browsable(true)]
        [Description("Set new Study Instance UID.")]
        public string SUID
        {
            get => suid;
            set
            {
                suid = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Defaults to a fresh UID from DicomHelper for each node instance.
        /// </summary>
        private string suid = DicomHelper.GetUID();

        [DisplayName("Split Image by Frames")]
        [Category("Split Image")]
        [Browsable(true)]
        [Description("Split one 4D image into multiple 4D images with a specific number of frames per image. This option can be used to save datasets larger than 4GB in the database.")]
        public bool Split
        {
            get => split;
            set
            {
                split = value;
                Invalidate();
            }
        }

        private bool split = false;

        /// <summary>
        /// Values of zero or less are ignored and the previous size is kept, but the node is still
        /// invalidated.
        /// </summary>
        [DisplayName("Block Size (frames)")]
        [Category("Split Image")]
        [Browsable(true)]
        [Description("Number of frames per 4D image")]
        public int BlockSize
        {
            get => blockSize;
            set
            {
                if (value > 0)
                {
                    blockSize = value;
                }
                Invalidate();
            }
        }

        private int blockSize = 1;

        [DisplayName("Block Naming")]
        [Category("Split Image")]
        [Browsable(true)]
        [Description("How to name the images in the database. Four variable placeholder can be used:")]
        public string BName
        {
            get => bName;
            set
            {
                bName = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Placeholders replaced in Evaluate: $n is the image name, $c is the block counter plus
        /// BOffset, $sf is the first frame plus FOffset, and $ef is the last frame plus FOffset.
        /// </summary>
        private string bName = "$n Block $c Frames $sf-$ef";

        [DisplayName("Block Count Offset")]
        [Category("Split Image")]
        [Browsable(true)]
        [Description("Set offset for the block counter ($c). By default, the offset is 0 and the counter starts at 1.")]
        public int BOffset
        {
            get => bOffset;
            set
            {
                bOffset = value;
                Invalidate();
            }
        }

        private int bOffset = 0;

        [DisplayName("Frame Count Offset")]
        [Category("Split Image")]
        [Browsable(true)]
        [Description("Set offset for the frame counter. By default, the offset is 0 and the counter starts at 1.")]
        public int FOffset
        {
            get => fOffset;
            set
            {
                fOffset = value;
                Invalidate();
            }
        }

        private int fOffset = 0;

        /// <summary>
        /// Both type fields start as Image, so a new node begins with float Images and Links
        /// inputs.
        /// </summary>
        public NodeExportDB()
		{
		    Name = "Export DB";
            NodeVersion = "1.0";
            ToolTip = "Appends data to a database.";
            NodeType = NodeTypes.Export;
            FillColor = System.Drawing.Color.FromArgb(53,75,94);
		    AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.EXPORT_SAVING);

            UpdateIOs();
		    Redraw();
		}

	    /// <summary>
	    /// Removes every input and output and re-adds them: a required multi-input Images typed by
	    /// IType and an optional multi-input Links typed by RIType. A type that matches no case
	    /// adds no input for that role.
	    /// </summary>
	    private void UpdateIOs()
	    {
	        RemoveAllIO();

	        switch (iType)
	        {
	            case Image4D.ImageType.Mask:
	                AddInputMulti<Image4DBool>("Images");
	                break;
	            case Image4D.ImageType.Image:
	                AddInputMulti<Image4DFloat>("Images");
	                break;
	            case Image4D.ImageType.Complex:
	                AddInputMulti<Image4DComplex>("Images");
	                break;
	            case Image4D.ImageType.Vector:
	                AddInputMulti<Image4DVector3>("Images");
	                break;
	        }
	        switch (riType)
	        {
	            case Image4D.ImageType.Mask:
	                AddInputOptionalMulti<Image4DBool>("Links");
	                break;
	            case Image4D.ImageType.Image:
	                AddInputOptionalMulti<Image4DFloat>("Links");
	                break;
	            case Image4D.ImageType.Complex:
	                AddInputOptionalMulti<Image4DComplex>("Links");
	                break;
	            case Image4D.ImageType.Vector:
                    AddInputOptionalMulti<Image4DVector3>("Links");
	                break;
	        }

	        AddFieldInputs();
	    }

        /// <summary>
        /// Aborting is checked only between input images, so an image that is already being split
        /// or imported is finished.
        /// </summary>
        public override void Evaluate()
        {
            foreach (Image4D inputImage in Inputs["Images"].GetValues<Image4D>())
            {
                if (Aborting)
                {
                    break;
                }
                // Keyed by output name. In the unsplit case it holds the input image object
                // itself, so the metadata written later changes that object.
                Dictionary<string, Image4D> outList = new Dictionary<string, Image4D>();
                if (!split)
                {
                    outList.Add(inputImage.Name,inputImage);
                }
                else
                {
                    int counter = 1;
                    // Frames are counted from 1 here. With SizeT 10 and BlockSize 4, i takes the
                    // values 1, 5 and 9, giving blocks 1-4, 5-8 and 9-10; Math.Min clips the last
                    // block.
                    for (int i = 1; i <= inputImage.SizeT; i+=blockSize)
                    {
                        int start = i;
                        int end = Math.Min(i + blockSize - 1, inputImage.SizeT);
                        Image4D outImage = NodeExtractFrames.ExtractFrames(inputImage, start, end);
                        // With the default pattern, input "Scan", first block 1-4 and both offsets
                        // 0, this gives "Scan Block 1 Frames 1-4". The replacements run in the
                        // order shown.
                        string newImageName = BName.Replace("$n", inputImage.Name)
                                                   .Replace("$c", (counter + bOffset).ToString())
                                                   .Replace("$sf", (start + fOffset).ToString())
                                                   .Replace("$ef", (end + fOffset).ToString());
                        // If the pattern yields a name already in the map, " (2)", then " (3)" and
                        // so on are appended until the name is unique. For example, a pattern with
                        // no placeholders gives "X", "X (2)", "X (3)".
                        string finalName = newImageName;
                        int dupCounter = 2;
                        while (outList.ContainsKey(finalName))
                        {
                            finalName = newImageName + " (" + dupCounter + ")";
                            dupCounter++;
                        }
                        outImage.Name = finalName;
                        outList.Add(finalName, outImage);
                        counter++;
                    }
                }

                // Each entry is imported separately, so every block becomes its own series.
                foreach (Image4D outImage in outList.Values)
                {
                    if (ORS)
                    {
                        outImage.Metadata.AddReplaceAll(new MetaNode("StudyInstanceUID", suid));
                        outImage.Metadata.AddReplaceAll(new MetaNode("StudyID", sid));
                        outImage.Metadata.AddReplaceAll(new MetaNode("StudyDescription", SD));
                    }
                    ProcessImage(outImage);
                }
            }

            // Also reached after an abort, so the outputs are marked ready even when some images
            // were not exported.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Groups the linked images by database name and collects their series IDs. It then imports
        /// the image once per group and adds a link from each collected ID to the new series ID.
        /// </summary>
        private void ProcessImage(Image4D image)
        {

            bool dLinks = Inputs["Links"].HasConnectedNodes();
            var dDict = new Dictionary<string, List<string>>();

            if (dLinks)
            {
                foreach (Image4D dbImage in Inputs["Links"].GetValues<Image4D>())
                {
                    // Keys are trimmed, so names that differ only by surrounding spaces share one
                    // group. The list is not deduplicated, so the same series connected twice is
                    // linked twice.
                    string key = dbImage.Metadata.GetValue<string>("MICEDatabaseInfo.DatabaseName").Trim();

                    if (!dDict.ContainsKey(key))
                    {
                        dDict.Add(key, new List<string>());
                    }

                    // The series ID is stored as a double in metadata; it is cast to int and then
                    // turned into text for AddLink.
                    dDict[key].Add(((int)dbImage.Metadata.GetValue<double>("MICEDatabaseInfo.SeriesID")).ToString());
                }
            }
            
            // New UIDs are generated on every call, so each exported image or block gets its own
            // series and instance UIDs, whatever the input held.
            image.Metadata.AddOrUpdateValue("SeriesInstanceUID", DicomHelper.GetUID());
            image.Metadata.AddOrUpdateValue("SOPInstanceUID", DicomHelper.GetUID());
            image.Metadata.AddOrUpdateValue("ImageType", @"DERIVED\SECONDARY");

            if (!dLinks)
            {
                // Connection is trimmed here, because the setter does not trim it.
                var dbm = ConnectionManager.GetManager(Connection.Trim());
                dbm.OpenConnection();
                AddImage(dbm, image);
                dbm.CloseConnection();
            }
            else
            {
                // When links exist, Connection is not used; the image goes to each database the
                // linked series came from.
                foreach (KeyValuePair<string, List<string>> kvp in dDict)
                {
                    var dbm = ConnectionManager.GetManager(kvp.Key);
                    if (dbm.CanLinkSeries)
                    {
                        dbm.OpenConnection();
                        int id = AddImage(dbm, image);
                        foreach (string link in kvp.Value)
                        {
                            dbm.AddLink(link, id.ToString());
                        }
                        dbm.CloseConnection();
                    }
                    else
                    {
                        // Databases are handled in dictionary order, so any database processed
                        // earlier in this loop already holds the imported image and its links when
                        // this exception is thrown.
                        throw new Exception("Can't create link in databse, only databases that can create links can be used.");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the database ID that ImportImage4D reports through its out parameter;
        /// ProcessImage needs it as the target of AddLink.
        /// </summary>
        private int AddImage(Utility.DataManagement.DataManager dbm, Image4D image)
        {
            dbm.ImportImage4D(image, out int id);
            return id;
        }

        /// <summary>
        /// Assigns through the Connection setter, so the selected connection is also cut at its
        /// first semicolon.
        /// </summary>
        public override void InitialSetup()
        {
            base.InitialSetup();
            Connection = (string)ConnectionManager.SelectedConnection;
        }
    }
}
