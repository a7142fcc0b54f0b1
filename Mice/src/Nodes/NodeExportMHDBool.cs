/*
 * Exports each boolean image connected to In through MHDParser.Write, with one call per image.
 * Evaluate creates OutPath if it is missing and builds each output path from the optional prefix
 * and the image name. It passes the compress and metadata flags through unchanged, and each setter
 * stores its value and calls Invalidate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Mice.Types;
using Mice.Utility;
using Mice.Utility.MHD;
using Rennovia.Licensing;
using LicenseManager = Rennovia.Licensing.LicenseManager;

namespace Mice.Nodes
{
    internal class NodeExportMHDBool : AbstractNodeExport
    {
        /// <summary>
        /// Defaults to "Mask" and may be empty; an empty prefix simply drops the separating space.
        /// </summary>
        private string imagePrefix;
        /// <summary>
        /// Passed unchanged to MHDParser.Write; the constructor turns it on.
        /// </summary>
        private bool compress;
        /// <summary>
        /// Passed unchanged to MHDParser.Write; left at false unless set through the property.
        /// </summary>
        private bool metadata;

        [Category("Export")]
        [DisplayName("Image Prefix")]
        [Description("Set the image prefix. This string will be added to beginning of the filename.")]
        [Browsable(true)]
        public string ImagePrefix
        {
            get
            {
                return imagePrefix;
            }
            set
            {
                imagePrefix = value.Trim();
                Invalidate();
            }
        }

        [Category("Export")]
        [DisplayName("Compress Image")]
        [Description("Use lossless gzip compression on the raw data.")]
        [Browsable(true)]
        public bool Compress
        {
            get
            {
                return compress;
            }
            set
            {
                compress = value;
                Invalidate();
            }
        }

        [Category("Export")]
        [DisplayName("Export Metadata")]
        [Description("Export metadata to an XML file.")]
        [Browsable(true)]
        public bool Metadata
        {
            get
            {
                return metadata;
            }
            set
            {
                metadata = value;
                Invalidate();
            }
        }

        public NodeExportMHDBool()
        {
            Name = "MHD";
            ToolTip = "Converts and exports all connected images to MHD files. Voxel values will be written as they are with no quantization, this might lead to very large files in some cases." +
                      "<br><br><b>Note:</b> <i>No DICOM metadata will be written to the MHD file.</i>";
            AddInputMulti<Image4DBool>("In");
            imagePrefix = "Mask";
            NodeVersion = "0.1";
            AddLicenseFeature(LicenseManager.LicenseFeature.ImageExtras);
            compress = true;
        }

        public override void Evaluate()
        {
            if (!Directory.Exists(OutPath))
            {
                Directory.CreateDirectory(OutPath);
            }
            // Example: prefix "Mask" and image "Liver" give the base name "Mask Liver"; an empty
            // or all-space prefix gives "Liver".
            string fpref = imagePrefix.Trim();
            if (fpref != string.Empty)
            {
                fpref += " ";
            }
            List<Image4DBool> images = Inputs["In"].GetValues<Image4DBool>();
            SetMaxProgressSteps(images.Count);
            foreach (Image4DBool image in images)
            {
                // The base path has no extension, and the image name is used as it stands, with no
                // character cleanup or collision check in this method.
                MHDParser.Write(image, Path.Combine(OutPath, fpref + image.Name), compress, metadata);
                // One progress step per exported image, matching the count set before the loop.
                ProgressStep();
            }
        }
    }
}
