/*
 * Attaches one DataCollection to each database series represented by the Images input. For every
 * image it reads the database name and series ID from the image's metadata and fetches a manager
 * for that database. It then imports the data against that series, unless a DATA series is already
 * linked to it; in that case it only logs a warning. A database that cannot import data stops the
 * node with an exception.
 */
using System;
using System.ComponentModel;
using Mice.Types;
using Mice.Utility.Dicom;
using static Mice.Utility.Settings.ConnectionSettings;

namespace Mice.Nodes
{
    /// <summary>
    /// Export data to a database
    /// </summary>
    internal class NodeExportDBData : Node
    {
        /// <summary>
        /// Element type of the Images input. Setting it rebuilds every input.
        /// </summary>
        [DisplayName("Image Type")]
        [Category("Export")]
        [Browsable(true)]
        [Description("The type of image to get databse information from.")]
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

        public NodeExportDBData()
        {
            Name = "Export Data DB";
            NodeVersion = "1.0";
            ToolTip = "Appends data to an image in a database.";
            NodeType = NodeTypes.Export;
            FillColor = System.Drawing.Color.FromArgb(53, 75, 94);
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.EXPORT_SAVING);

            UpdateIOs();
            Redraw();
        }

        /// <summary>
        /// Recreates the required Data input and an Images multi-input that matches RIType. A type
        /// that matches no case leaves no Images input.
        /// </summary>
        private void UpdateIOs()
        {
            RemoveAllIO();

            AddInput<DataCollection>("Data");
            switch (riType)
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

            AddFieldInputs();
        }

        /// <summary>
        /// The same DataCollection is imported for every connected image.
        /// </summary>
        public override void Evaluate()
        {
            DataCollection data = Inputs["Data"].GetValue<DataCollection>();

            foreach (Image4D dbImage in Inputs["Images"].GetValues<Image4D>())
            {
                string key = dbImage.Metadata.GetValue<string>("MICEDatabaseInfo.DatabaseName").Trim();
                // SeriesID is held as a double in metadata and cast to int.
                int id = (int)dbImage.Metadata.GetValue<double>("MICEDatabaseInfo.SeriesID");
                var dbm = ConnectionManager.GetManager(key);
                // This lookup runs before OpenConnection. An image that already has any linked
                // series of kind DATA is skipped, not overwritten.
                if (dbm.GetLinkedSeries(id.ToString(), new string[] { "DATA" }).Count > 0)
                {
                    Log("WARNING: Currently only one data file can be linked to an image. Please delete the existing data first. Image: " + dbImage.Name);
                }
                else if (dbm.CanImportData)
                {
                    dbm.OpenConnection();
                    dbm.ImportData(data, id);
                    dbm.CloseConnection();
                }
                else
                {
                    // Images earlier in this loop have already received the data when this
                    // exception is thrown.
                    throw new Exception("Can't import data to database, only databases that can import data can be used.");
                }
            }

            SetAllOutputsReady();
        }
    }
}
