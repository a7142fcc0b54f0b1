/*
 * Writes the voxels of every image connected to In as CSV text, either one file per image or, when
 * SF is set, one shared file whose rows hold every image's value at the same voxel. Evaluate reads
 * the inputs and checks the optional Mask against all images. It then creates OutPath if needed,
 * picks an unused file name and streams one row per voxel that is kept. Each row joins optional
 * columns with sep, in a fixed order: WPI patient fields, WVI voxel indices, WVC voxel center,
 * then the value or values. Every property setter stores its value and calls Invalidate, and
 * Evaluate reads the backing fields directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mice.Types;
using Mice.Utility;
using Rennovia.Licensing;
using Mice.LinearAlgebra;

namespace Mice.Nodes
{
    internal class NodeExportImageCSV : AbstractNodeExport
    {
        /// <summary>
        /// Joined to the rest of each output file name with one space; the setter keeps it trimmed.
        /// </summary>
        private string imagePrefix;
        /// <summary>
        /// Column separator. Its characters are also the set that TrimEnd strips from line ends, so
        /// with a separator such as ", " any trailing ',' or ' ' is removed, not only the whole
        /// string.
        /// </summary>
        private string sep;
        /// <summary>
        /// Backing fields for WCH, SF, WPI, WVI and WVC; Evaluate tests the properties, which
        /// return these unchanged.
        /// </summary>
        private bool wCH;
        private bool sf;
        private bool wPI;
        private bool wVI;
        private bool wVC;

        [Category("Export")]
        [DisplayName("Image Prefix")]
        [Description("Set the file name prefix. This string will be added to beginning of the file name(s).")]
        [Browsable(true)]
        public string ImagePrefix
        {
            get
            {
                return imagePrefix;
            }
            set
            {
                // Trimmed on store, so "  Scan " becomes "Scan" and the joining space stays
                // single.
                imagePrefix = value.Trim();
                Invalidate();
            }
        }

        [Category("Export")]
        [DisplayName("Separator")]
        [Description("Set the separator between columns.")]
        [Browsable(true)]
        public string SEP
        {
            get
            {
                return sep;
            }
            set
            {
                // Stored untrimmed, unlike the prefix, so a whitespace separator such as a tab is
                // kept.
                sep = value;
                Invalidate();
            }
        }

        [Category("Export")]
        [DisplayName("Write Column Headers")]
        [Description("If TRUE, column headers will be written to the file.")]
        [Browsable(true)]
        public bool WCH
        {
            get
            {
                return wCH;
            }
            set
            {
                wCH = value;
                Invalidate();
            }
        }

        [Category("Export")]
        [DisplayName("Single File")]
        [Description("Write all connected image values in the same file, in order for this to work all dimensions, positions and orientations needs to be exactly the same for all connected images." +
                     "<br><br><b>Note:</b> <i>If you don't need voxel center information only the matrix sizes need to be the same.</i>")]
        [Browsable(true)]
        public bool SF
        {
            get
            {
                return sf;
            }
            set
            {
                sf = value;
                Invalidate();
            }
        }

        /// <summary>
        /// In the single-file branch the patient columns are read from the first image's metadata
        /// on every row; per-file output reads each image's own metadata.
        /// </summary>
        [Category("Image Information")]
        [DisplayName("Patient Information")]
        [Description("if TRUE, the two first columns describe patient information. Patient ID and Patient Name will be written to each row.")]
        [Browsable(true)]
        public bool WPI
        {
            get
            {
                return wPI;
            }
            set
            {
                wPI = value;
                Invalidate();
            }
        }

        [Category("Image Information")]
        [DisplayName("Voxel Index")]
        [Description("If TRUE, voxel indices will be written to each row.")]
        [Browsable(true)]
        public bool WVI
        {
            get
            {
                return wVI;
            }
            set
            {
                wVI = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Centers come from GetCenterOfVoxel(x, y, z), which takes no time index, so for one voxel
        /// every time point repeats the same three center values.
        /// </summary>
        [Category("Image Information")]
        [DisplayName("Voxel Center")]
        [Description("If TRUE, voxel positions will be written to each row.")]
        [Browsable(true)]
        public bool WVC
        {
            get
            {
                return wVC;
            }
            set
            {
                wVC = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Defaults give one ';'-separated file per image with a header row and voxel index
        /// columns, prefix "Image", and no patient or center columns. WVI and ImagePrefix go
        /// through their setters, so Invalidate already runs here.
        /// </summary>
        public NodeExportImageCSV()
        {
            Name = "Image CSV";
            NodeVersion = "0.1";
            ToolTip = "Converts and exports all connected images to csv files.";
            // In takes any number of float images; Mask is optional and, when connected, limits
            // the rows to voxels where it is true.
            AddInputMulti<Image4DFloat>("In");
            AddInputOptional<Image4DBool>("Mask");
            wCH = true;
            sep = ";";
            WVI = true;
            ImagePrefix = "Image";
        }

        public override void Evaluate()
        {
            // The single-file branch reads images[0] for loop bounds, geometry, voxel centers and
            // patient metadata.
            List<Image4DFloat> images = Inputs["In"].GetValues<Image4DFloat>();
            // Placeholder only: when Mask is unconnected useMask stays false, and the
            // short-circuit in the row tests keeps this object from being indexed.
            Image4DBool mask = new Image4DBool();
            bool useMask = Inputs["Mask"].HasConnectedNodes();
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                // The mask is checked against every image, so even in per-file mode each image
                // must be size-compatible with it before any file is written.
                if (!mask.IsSizeCompatible4D(images))
                {
                    throw new Exception("Mask is not size compatible with one or more images.");
                }
            }
            // One progress step per connected image.
            SetMaxProgressSteps(images.Count);
            
            // Single-file rows line up the values of all images at one index, so the images must
            // share a grid; which check applies depends on WVC.
            if (SF)
            {
                //If voxel positions are different exporting to single file would be impossible
                if (WVC && !images[0].IsGeometricallyEqual(images))
                {
                    throw new Exception("Can't export to single file if not all connected images are geometrically the same.");
                }
                //If sizes are not equal exporting to single file would be impossible although voxel coordinates are not written to the file.
                else if (!WVC && !images[0].IsSizeCompatible4D(images))
                {
                    throw new Exception("Can't export to single file if not all connected images are geometrically the same.");
                }
                else
                {
                    // Reused for the header, then reset to empty for each data row.
                    string line = "";
                    Vector3 LPS = Vector3.Zero;
                    if (!Directory.Exists(OutPath))
                    {
                        Directory.CreateDirectory(OutPath);
                    }
                    // With prefix "Image" the first name tried is "Image Image Collection.csv"; an
                    // empty prefix still leaves the joining space at the start of the name.
                    string outputfile = Path.Combine(OutPath, imagePrefix + " " + "Image Collection" + ".csv");
                    // While that name exists, retry with the first five hex digits of a new Guid
                    // with its dashes removed, e.g. "Image Image Collection 1a2b3.csv", so an
                    // existing file is not reused.
                    while (File.Exists(outputfile))
                    {
                        outputfile = Path.Combine(OutPath, imagePrefix + " " + "Image Collection" + " " + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 5) + ".csv");
                    }
                    using (StreamWriter outfile = new StreamWriter(outputfile))
                    {
                        // With two images named A and B and only WVI set, the header reads "Voxel
                        // Index X;Voxel Index Y;Voxel Index Z;Voxel Index T;A Value;B Value".
                        if (WCH)
                        {
                            if (WPI)
                            {
                                line += "Patient ID" + sep;
                                line += "Patient Name" + sep;
                            }
                            if (WVI)
                            {
                                line += "Voxel Index X" + sep;
                                line += "Voxel Index Y" + sep;
                                line += "Voxel Index Z" + sep;
                                line += "Voxel Index T" + sep;
                            }
                            if (WVC)
                            {
                                line += "Voxel Center X" + sep;
                                line += "Voxel Center Y" + sep;
                                line += "Voxel Center Z" + sep;
                            }
                            // One value column per image, in input order, titled with the image
                            // name.
                            foreach (Image4DFloat image in images)
                            {
                                line += image.Name + " Value" + sep;
                            }
                            // Removes the separator left after the last column, e.g. "B Value;"
                            // becomes "B Value".
                            line = line.TrimEnd(sep.ToCharArray());
                            outfile.WriteLine(line);
                        }

                        // Bounds come from images[0]; the size checks above let the same indices
                        // address every other image and the mask. t is outermost and x innermost,
                        // so x changes fastest from row to row.
                        for (int t = 0; t < images[0].SizeT; t++)
                        {
                            for (int z = 0; z < images[0].SizeZ; z++)
                            {
                                for (int y = 0; y < images[0].SizeY; y++)
                                {
                                    for (int x = 0; x < images[0].SizeX; x++)
                                    {
                                        // Masked-out voxels produce no row, so the row count
                                        // equals the number of true mask voxels, or every voxel
                                        // when no mask is connected.
                                        if (!useMask || mask[x, y, z, t])
                                        {
                                            line = "";
                                            if (WPI)
                                            {
                                                line += images[0].Metadata.PatientID + sep;
                                                line += images[0].Metadata.PatientName + sep;
                                            }
                                            if (WVI)
                                            {
                                                // Indices are the zero-based loop counters, not
                                                // physical positions.
                                                line += x.ToString() + sep;
                                                line += y.ToString() + sep;
                                                line += z.ToString() + sep;
                                                line += t.ToString() + sep;
                                            }
                                            if (WVC)
                                            {
                                                // The center is computed from images[0] only; the
                                                // WVC branch above already required all images to be
                                                // geometrically equal to it.
                                                LPS = images[0].GetCenterOfVoxel(x, y, z);
                                                // ToString() without arguments formats with the
                                                // current culture, which decides the decimal mark
                                                // written to the file.
                                                line += LPS[0].ToString() + sep;
                                                line += LPS[1].ToString() + sep;
                                                line += LPS[2].ToString() + sep;
                                            }
                                            foreach (Image4DFloat image in images)
                                            {
                                                // Example: at voxel (2, 0, 1, 0) with only WVI set
                                                // and values 1.5 and 3, the row becomes
                                                // "2;0;1;0;1.5;3" once the trailing ';' is trimmed.
                                                line += image[x, y, z, t].ToString() + sep;
                                            }
                                            line = line.TrimEnd(sep.ToCharArray());
                                            outfile.WriteLine(line);
                                        }
                                    }
                                }
                            }
                        }
                        outfile.Close();
                    }
                }
            }
            else
            {
                // Per-file mode imposes no size or geometry agreement between images; each one is
                // exported on its own.
                foreach (Image4DFloat image in images)
                {
                    string line = "";
                    Vector3 LPS = Vector3.Zero;
                    if (!Directory.Exists(OutPath))
                    {
                        Directory.CreateDirectory(OutPath);
                    }
                    // Named "<prefix> <image name>.csv", with the same Guid-suffix retry, so
                    // images that share a name still end up in separate files.
                    string outputfile = Path.Combine(OutPath, imagePrefix + " " + image.Name + ".csv");
                    while (File.Exists(outputfile))
                    {
                        outputfile = Path.Combine(OutPath, imagePrefix + " " + image.Name + " " + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 5) + ".csv");
                    }
                    using (StreamWriter outfile = new StreamWriter(outputfile))
                    {
                        if (WCH)
                        {
                            if (WPI)
                            {
                                line += "Patient ID" + sep;
                                line += "Patient Name" + sep;
                            }
                            if (WVI)
                            {
                                line += "Voxel Index X" + sep;
                                line += "Voxel Index Y" + sep;
                                line += "Voxel Index Z" + sep;
                                line += "Voxel Index T" + sep;
                            }
                            if (WVC)
                            {
                                line += "Voxel Center X" + sep;
                                line += "Voxel Center Y" + sep;
                                line += "Voxel Center Z" + sep;
                            }
                            // The single value column is always titled "Voxel Value", whatever the
                            // image is called.
                            line += "Voxel Value";
                            line = line.TrimEnd(sep.ToCharArray());
                            outfile.WriteLine(line);
                        }
                        // Bounds come from this image alone, so images may differ in size here;
                        // only the mask, when connected, was checked against them.
                        for (int t = 0; t < image.SizeT; t++)
                        {
                            for (int z = 0; z < image.SizeZ; z++)
                            {
                                for (int y = 0; y < image.SizeY; y++)
                                {
                                    for (int x = 0; x < image.SizeX; x++)
                                    {
                                        if (!useMask || mask[x, y, z, t])
                                        {
                                            line = "";
                                            if (WPI)
                                            {
                                                line += image.Metadata.PatientID + sep;
                                                line += image.Metadata.PatientName + sep;
                                            }
                                            if (WVI)
                                            {
                                                line += x.ToString() + sep;
                                                line += y.ToString() + sep;
                                                line += z.ToString() + sep;
                                                line += t.ToString() + sep;
                                            }
                                            if (WVC)
                                            {
                                                LPS = image.GetCenterOfVoxel(x, y, z);
                                                line += LPS[0].ToString() + sep;
                                                line += LPS[1].ToString() + sep;
                                                line += LPS[2].ToString() + sep;
                                            }
                                            // The value is appended last without a separator, so
                                            // data rows need no trimming.
                                            line += image[x, y, z, t].ToString();
                                            outfile.WriteLine(line);
                                        }
                                    }
                                }
                            }
                        }
                        outfile.Close();
                    }
                    // Advances progress once per written file; the single-file branch has no
                    // matching call.
                    ProgressStep();
                }
            }
        }
    }
}
