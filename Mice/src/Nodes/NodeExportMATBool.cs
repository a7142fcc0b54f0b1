/*
 * Exports each boolean image connected to In as its own MAT file through MATWriter. Evaluate
 * creates OutPath if it is missing and requires a non-empty prefix. For each image it then builds
 * a name from the prefix and the image name, checks it with TestName and writes "<name>.mat". A
 * name that fails TestName throws at that image, so images earlier in the list are already written
 * and later ones are not.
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
    internal class NodeExportMATBool : AbstractNodeExport
    {
        /// <summary>
        /// Set to "Image" by the constructor and trimmed by the setter; Evaluate trims it once more
        /// before its empty check.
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

        public NodeExportMATBool()
        {
            Name = "MAT";
            ToolTip = "Converts and exports all connected images to Matlab MAT files. Voxel values will be written as they are with no quantization, this might lead to very large files in some cases." +
                      "<br><br><b>Note:</b> <i>No DICOM metadata will be written to the MAT file.</i>";
            AddInputMulti<Image4DBool>("In");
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
            // An empty prefix is refused, so every name starts with at least one character and a
            // space, which keeps fileName[0] in TestName within range.
            imagePrefix = imagePrefix.Trim();
            if (imagePrefix == string.Empty)
            {
                throw new Exception("Please enter image prefix.");
            }
            List<Image4DBool> images = Inputs["In"].GetValues<Image4DBool>();
            SetMaxProgressSteps(images.Count);
            foreach (Image4DBool image in images)
            {
                // Example: prefix "Image" and image name "T1-post+c" give "Image T1postc". Only
                // '-' and '+' are removed, so other punctuation reaches TestName and makes it
                // throw.
                string fileName = imagePrefix + " " + image.Name.Trim().Replace("-", "").Replace("+", "");
                TestName(fileName);
                // The validated name also becomes the file name with ".mat" added; this method
                // makes no existence check before writing.
                string outPath = Path.Combine(OutPath, fileName + ".mat");
                MATWriter writer = new MATWriter();
                writer.Write(image, outPath);
                // One progress step per written image, matching the maximum set from images.Count.
                ProgressStep();
            }
        }

        /// <summary>
        /// Throws on the first rule a name breaks and returns normally otherwise. A name must not
        /// start with a digit, may hold only letters, digits, spaces or underscores, must not equal
        /// a listed keyword and may have at most 63 characters.
        /// </summary>
        public void TestName(string fileName)
        {
            if (char.IsDigit(fileName[0]))
            {
                throw new Exception("Image name " + fileName + " not allowed to start with digit in Matlab.");
            }
            foreach (char value in fileName)
            {
                // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII; the
                // non-short-circuit '|' only evaluates all three side-effect-free tests.
                if (value == ' ' | value == '_' | char.IsLetterOrDigit(value))
                {
                    continue;
                }
                throw new Exception("Image name " + fileName + " contains character not allowed in Matlab.");
            }
            string[] keywords = {"break","case","catch","classdef","continue","else","elseif","end","for","function","global","if","otherwise","parfor","persistent","return","spmd","switch","try","while"};
            // Whole-name, case-sensitive match against the keyword list.
            if (Array.IndexOf(keywords, fileName) >= 0)
            {
                throw new Exception("Image name " + fileName + " not allowed in Matlab");
            }
            // Example: "Image " takes 6 characters, so with that prefix an image name longer than
            // 57 characters after cleanup is rejected.
            if (fileName.Length > 63)
            {
                throw new Exception("Image name " + fileName + " too long for Matlab");
            }
        }
    }
}
