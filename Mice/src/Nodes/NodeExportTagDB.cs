/*
 * Writes one named tag to a database series identified by a reference image's metadata. The node's
 * inputs depend on two settings: TagType chooses the type of the Value input, with no Value input
 * for Void, and IType chooses the image type of the Reference input. Changing either setting
 * rebuilds the ports through UpdateIOs. Evaluate reads the database name and series id from the
 * reference image, looks up the matching connection manager, and stores the tag together with the
 * parent's id, name, description and version.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Mice.Types;
using Mice.Utility.Settings;
using Rennovia.Licensing;

namespace Mice.Nodes
{
    /// <summary>
    /// Adds a tag to the database series of a reference image.
    /// </summary>
    internal class NodeExportTagDB : Node
    {
        #region Properties
        /// <summary>
        /// Chooses the type of the Value input; Void means there is no Value input and a null value
        /// is written.
        /// </summary>
        public enum MiceValueType
        {
            Bit, // boolean
            Number, // double
            Text, // string
            Void,
        }

        [Category("Tag")]
        [DisplayName("Tag Type")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Set the type of tag to export.")]
        public MiceValueType TagType {
            get { return tagType; }
            set {
                tagType = value;
                Invalidate();
                UpdateIOs();
            }
        }
        private MiceValueType tagType = MiceValueType.Number;

        [Category("Tag")]
        [DisplayName("Tag Name")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Set the name of the tag.")]
        public string TagName {
            get { return tagName; }
            set {
                tagName = value;
                // The trimmed name is shown as the node description, and Evaluate trims it again
                // and rejects an empty result.
                Description = tagName.Trim();
                Redraw();
                Invalidate();
            }
        }
        private string tagName = "";

        private bool update;
        /// <summary>
        /// Passed as the final argument to AddSeriesTag in Evaluate.
        /// </summary>
        [Category("Tag")]
        [DisplayName("Update")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("If TRUE, the tag will be updated if it is already present for this series.")]
        public bool Update {
            get { return update; }
            set {
                update = value;
                Invalidate();
            }
        }

        [DisplayName("Series ID")]
        [Category("Database")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("The SeriesID of the object in the database.")]
        public int SeriesID {
            get { return seriesId; }
            set {
                seriesId = value;
                Invalidate();
            }
        }
        private int seriesId = 1;

        /// <summary>
        /// Selects the element type of the Reference input, and setting it rebuilds the ports.
        /// </summary>
        [DisplayName("Image Type")]
        [Category("Reference Image")]
        [Browsable(true)]
        [Description("The type of image to get database information from.")]
        public Image4D.ImageType IType {
            get { return iType; }
            set {
                iType = value;
                Invalidate();
                UpdateIOs();
            }
        }
        private Image4D.ImageType iType = Image4D.ImageType.Image;
        #endregion

        public NodeExportTagDB()
        {
            Name = "TAG";
            NodeVersion = "1.0";
            NodeType = NodeTypes.Export;
            FillColor = Color.FromArgb(53, 75, 94);
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.BASIC);
            UpdateIOs();
            Redraw();
        }

        private void UpdateIOs()
        {
            // Every port is removed and rebuilt from the current settings, so repeated calls do
            // not duplicate Value or Reference. With the defaults of Number and Image, the
            // constructor gets a double Value input and an Image4DFloat Reference input.
            RemoveAllIO();
            switch (tagType) {
                case MiceValueType.Bit:
                    AddInput<Boolean>("Value");
                    break;
                case MiceValueType.Number:
                    AddInput<double>("Value");
                    break;
                case MiceValueType.Text:
                    AddInput<string>("Value");
                    break;
                case MiceValueType.Void:
                    break;
            }
            switch (iType) {
                case Image4D.ImageType.Mask:
                    AddInput<Image4DBool>("Reference");
                    break;
                case Image4D.ImageType.Image:
                    AddInput<Image4DFloat>("Reference");
                    break;
                case Image4D.ImageType.Complex:
                    AddInput<Image4DComplex>("Reference");
                    break;
                case Image4D.ImageType.Vector:
                    AddInput<Image4DVector3>("Reference");
                    break;
            }
            AddFieldInputs();
        }
        public override void Evaluate()
        {
            // Value
            var tag = TagName.Trim();
            if (tag.Length == 0) {
                throw new Exception("Tag Name can't be empty.");
            }

            object value = null;
            if (tagType != MiceValueType.Void) {
                // The value is read as object so that one call serves bool, double and string
                // inputs.
                value = Inputs["Value"].GetValue<object>();
            }
            // Get some info from the reference image
            var refImage = Inputs["Reference"].GetValue<Image4D>();

            var databaseName = refImage.Metadata.GetValue<string>("MICEDatabaseInfo.DatabaseName");
            // The series id is stored in the metadata as a double, and the cast truncates it, so
            // 12.0 becomes 12.
            var seriesID = (int)refImage.Metadata.GetValue<double>("MICEDatabaseInfo.SeriesID");
            Log("Using reference image database '" + databaseName + "', series id: " + seriesID);

            // The lookup uses the name taken from the metadata, and a missing manager stops
            // evaluation before any connection is opened.
            var dm = ConnectionSettings.ConnectionManager.GetManager(databaseName);
            if(dm == null) {
                throw new Exception("Can't find manager for database '" + databaseName + "'.");
            }

            // The connection is opened for this single write and closed again right after it.
            dm.OpenConnection();
            dm.AddSeriesTag(seriesID, tag, Parent.ID.ToString(), Parent.Name, (string)Parent.Description, Parent.Version.ToString(), value, update);
            dm.CloseConnection();
            SetAllOutputsReady();
        }
    }
}
