/*
 * Exports each complex-valued image connected to In as its own MAT file through MATWriter.
 * Evaluate creates OutPath if it is missing, then rejects an empty prefix. For every image it
 * forms a name from the prefix and the cleaned image name, validates it with TestName and writes
 * "<name>.mat". Validation runs just before each write, so a bad name stops the loop with earlier
 * images already written to disk.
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
    internal class NodeExportMATComplex : AbstractNodeExport
    {
        /// <summary>
        /// Defaults to "Image"; the setter trims it and Evaluate trims it again before checking for
        /// empty.
        /// </summary>
        private string imagePrefix;
        [Category("Export")]
        [DisplayName("Image Prefix")]
        [Description("Sets the image prefix, this string will be added to beginning of the image name.")]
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

        public NodeExportMATComplex()
        {
            Name = "MAT";
            ToolTip = "Converts and exports all connected images to Matlab MAT files. Voxel values will be written as they are with no quantization, this might lead to very large files in some cases." +
                      "<br><br><b>Note:</b> <i>No DICOM metadata will be written to the MAT file.</i>";
            AddInputMulti<Image4DComplex>("In");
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
            // Requiring a non-empty prefix means every name has at least two characters, the
            // prefix plus a space, so TestName can safely read fileName[0].
            imagePrefix = imagePrefix.Trim();
            if (imagePrefix == string.Empty)
            {
                throw new Exception("Please enter image prefix.");
            }
            List<Image4DComplex> images = Inputs["In"].GetValues<Image4DComplex>();
            SetMaxProgressSteps(images.Count);
            foreach (Image4DComplex image in images)
            {
                // Example: prefix "Image" with image name "Phase-1+" gives "Image Phase1". Only
                // '-' and '+' are stripped; any other disallowed character is left for TestName to
                // reject.
                string fileName = imagePrefix + " " + image.Name.Trim().Replace("-", "").Replace("+", "");
                TestName(fileName);
                // The same validated name is used as the file name with ".mat" appended; nothing
                // here checks whether that file already exists.
                string outPath = Path.Combine(OutPath, fileName + ".mat");
                MATWriter writer = new MATWriter();
                writer.Write(image, outPath);
                // Advances progress once per image, matching the count passed to
                // SetMaxProgressSteps.
                ProgressStep();
            }
        }

        /// <summary>
        /// Returns normally when the name passes every check and throws on the first one it fails:
        /// a leading digit, a character other than a letter, digit, space or underscore, an exact
        /// match with a listed keyword, or a length above 63.
        /// </summary>
        public void TestName(string fileName)
        {
            if (char.IsDigit(fileName[0]))
            {
                throw new Exception("Image name " + fileName + " not allowed to start with digit in Matlab.");
            }
            foreach (char value in fileName)
            {
                // char.IsLetterOrDigit accepts Unicode letters and digits beyond ASCII; the
                // non-short-circuit '|' evaluates all three tests, which have no side effects.
                if (value == ' ' | value == '_' | char.IsLetterOrDigit(value))
                {
                    continue;
                }
                throw new Exception("Image name " + fileName + " contains character not allowed in Matlab.");
            }
            string[] keywords = { "break", "case", "catch", "classdef", "continue", "else", "elseif", "end", "for", "function", "global", "if", "otherwise", "parfor", "persistent", "return", "spmd", "switch", "try", "while" };
            // The keyword test compares the whole name, case-sensitively.
            if (Array.IndexOf(keywords, fileName) >= 0)
            {
                throw new Exception("Image name " + fileName + " not allowed in Matlab");
            }
            // Example: with prefix "Image" the prefix and its space use 6 characters, leaving at
            // most 57 for the image name after cleanup.
            if (fileName.Length > 63)
            {
                throw new Exception("Image name " + fileName + " too long for Matlab");
            }
        }
    }
}
