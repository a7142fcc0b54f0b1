/*
 * Exports each Vector3 image connected to In as its own MAT file through MATWriter. Evaluate
 * ensures OutPath exists and stops on an empty prefix. Each image's name is then built from the
 * prefix and the cleaned image name, checked by TestName and written as "<name>.mat". A failed
 * check throws mid-loop, after earlier images are written and before later ones are.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Mice.Types;
using Mice.Utility;
using Mice.Utility.MHD;
using Mice.Utility.MAT;
using Rennovia.Licensing;
using LicenseManager = Rennovia.Licensing.LicenseManager;

namespace Mice.Nodes
{
    internal class NodeExportMATVector3 : AbstractNodeExport
    {
        /// <summary>
        /// Starts as "Image"; trimmed by the setter, then trimmed again in Evaluate before the
        /// empty test.
        /// </summary>
        private string imagePrefix;
        [Category("Export")]
        [DisplayName("Image Prefix")]
        [Description("Set the image prefix. This string will be added to beginning of the image name.")]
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

        public NodeExportMATVector3()
        {
            Name = "MAT";
            ToolTip = "Converts and exports all connected images to Matlab MAT files. Voxel values will be written as they are with no quantization, this might lead to very large files in some cases." +
                      "<br><br><b>Note:</b> <i>No DICOM metadata will be written to the MAT file.</i>";
            AddInputMulti<Image4DVector3>("In");
            imagePrefix = "Image";
            NodeVersion = "0.1";
            AddLicenseFeature(LicenseManager.LicenseFeature.ImageExtras);
        }

        public override void Evaluate()
        {
            if (!Directory.Exists(OutPath))
            {
                Directory.CreateDirectory(OutPath);
            }
            // A non-empty prefix guarantees names of at least two characters, prefix plus space,
            // which keeps the fileName[0] read in TestName valid.
            imagePrefix = imagePrefix.Trim();
            if (imagePrefix == string.Empty)
            {
                throw new Exception("Please enter image prefix.");
            }
            List<Image4DVector3> images = Inputs["In"].GetValues<Image4DVector3>();
            SetMaxProgressSteps(images.Count);
            foreach (Image4DVector3 image in images)
            {
                // Example: prefix "Image" and image name "Flow-XYZ" produce "Image FlowXYZ". Only
                // '-' and '+' are removed, so other punctuation is caught by TestName.
                string fileName = imagePrefix + " " + image.Name.Trim().Replace("-", "").Replace("+", "");
                TestName(fileName);
                // The validated name with ".mat" appended is the output path; existing files are
                // not checked for here.
                string outPath = Path.Combine(OutPath, fileName + ".mat");
                MATWriter writer = new MATWriter();
                writer.Write(image, outPath);
                // Progress moves one step per image, matching the count set before the loop.
                ProgressStep();
            }
        }

        /// <summary>
        /// Returns normally only when every check passes; otherwise throws at the first rule
        /// broken. No leading digit, only letters, digits, spaces and underscores, no exact match
        /// with a listed keyword, and a length of at most 63.
        /// </summary>
        public void TestName(string fileName)
        {
            if (char.IsDigit(fileName[0]))
            {
                throw new Exception("Image name " + fileName + " not allowed to start with digit in Matlab.");
            }
            foreach (char value in fileName)
            {
                // char.IsLetterOrDigit also accepts non-ASCII letters and digits; '|' evaluates
                // every operand, which does no harm because the tests have no side effects.
                if (value == ' ' | value == '_' | char.IsLetterOrDigit(value))
                {
                    continue;
                }
                throw new Exception("Image name " + fileName + " contains character not allowed in Matlab.");
            }
            string[] keywords = { "break", "case", "catch", "classdef", "continue", "else", "elseif", "end", "for", "function", "global", "if", "otherwise", "parfor", "persistent", "return", "spmd", "switch", "try", "while" };
            // The whole name must equal a keyword exactly, case included, to be rejected.
            if (Array.IndexOf(keywords, fileName) >= 0)
            {
                throw new Exception("Image name " + fileName + " not allowed in Matlab");
            }
            // Example: "Image " uses 6 of the 63 characters, so with that prefix an image name
            // longer than 57 characters after cleanup fails.
            if (fileName.Length > 63)
            {
                throw new Exception("Image name " + fileName + " too long for Matlab");
            }
        }
    }
}
