/*
 * Turns one frame of a 4D float image into a structure collection by isosurface extraction.
 * Evaluate checks the 1-based frame against the input's frame count, clones that frame as a 3D
 * image, and pads it by one mirrored slice at each end of the third axis through MirrorPadding.
 * The padded image, iso value, region settings, name and ROI type go to
 * VTKProcessor.ImageIsoToStruct, and the result is resliced against the padded image before it is
 * published. Each property setter calls Invalidate so the node re-evaluates after a change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using Mice.Utility.VTK;
using Mice.Utility.UI;
using System.Windows.Forms;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
    internal class NodeImageIsoToStruct : Node
    {
        /// <summary>
        /// 1-based frame index; Evaluate subtracts one before cloning, so the default picks the
        /// first frame.
        /// </summary>
        int frame = 1;
        double iso = -200;
        /// <summary>
        /// Selects how regions are kept; numRegions and sRegions are both passed to the VTK call
        /// whatever the mode is.
        /// </summary>
        VTKProcessor.ConnectivityFilterExtractionMode klr = VTKProcessor.ConnectivityFilterExtractionMode.LargestRegions;
        int numRegions = 1;
        string sRegions = "1,2,3";
        ROIInterpretedType roiType;
        string sName = "External";
        /// <summary>
        /// Minimum area handed to ReSliceToReference; no property exposes it, so it stays at 0.01.
        /// </summary>
        double minArea = 0.01;

        public NodeImageIsoToStruct()
        {
            Name = "Image to Struct";

            ToolTip = "Transforms an image to a structure using an iso value.";

            AddInput<Image4DFloat>("Image");
            AddOutput<RTStructCollection>("Structure");

            NodeVersion = "1.0";
        }

        [DisplayName("Frame")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Select in which frame from which to generate the isosurface (if input is 4D).")]
        public int Frame
        {
            get { return frame; }
            // No range check here; Evaluate rejects values below 1 or above the input's frame
            // count.
            set { frame = value; Invalidate(); }
        }

        /// <summary>
        /// Iso value parameter.
        /// </summary>
        [DisplayName("ISO Value")]
        [Category("Segmentation")]
        [Browsable(true)]
        [Description("The iso (intensity) value which forms the surface of the structure.")]
        public double ISO
        {
            get { return iso; }
            set { iso = value; Invalidate(); }
        }

        /// <summary>
        /// Region extraction mode parameter.
        /// </summary>
        [DisplayName("Region Extraction Mode")]
        [Category("Segmentation")]
        [Browsable(true)]
        [Description("Specifies the mode that decides which regions to keep in the structure.")]
        public VTKProcessor.ConnectivityFilterExtractionMode KLR
        {
            get { return klr; }
            set { klr = value; Invalidate(); }
        }

        /// <summary>
        /// Number of regions parameter.
        /// </summary>
        [DisplayName("Regions to Keep")]
        [Category("Segmentation")]
        [Browsable(true)]
        [Description("The number of regions to keep if LargestRegions is chosen as mode. 1 keeps the largest region, 2 keeps the two largest, and so on.")]
        public int NumRegions
        {
            get { return numRegions; }
            // Zero and negative values are ignored, keeping the previous count and skipping
            // Invalidate.
            set { if (value > 0) { numRegions = value; Invalidate(); } }
        }

        /// <summary>
        /// Specific regions parameter.
        /// </summary>
        [DisplayName("Specific Regions")]
        [Category("Segmentation")]
        [Browsable(true)]
        [Description("Spefifies the regions to keep if SpecificRegions is chosen as mode.")]
        public string SRegions
        {
            get { return sRegions; }
            set { sRegions = value; Invalidate(); }
        }

        /// <summary>
        /// ROI type parameter.
        /// </summary>
        [DisplayName("ROI Type")]
        [Category("Structure")]
        [Browsable(true)]
        [Description("Set the ROI Type.")]
        public ROIInterpretedType ROIType
        {
            get { return roiType; }
            set { roiType = value; Invalidate(); }
        }

        /// <summary>
        /// Structure Name parameter.
        /// </summary>
        [DisplayName("ROI Name")]
        [Category("Structure")]
        [Browsable(true)]
        [Description("Set the ROI Name.")]
        public string SName
        {
            get { return sName; }
            set { sName = value; Invalidate(); }
        }

        /// <summary>
        /// Evaluate method.
        /// </summary>
        public override void Evaluate()
        {
            // Checked before any work so an out-of-range frame fails with a readable message.
            if (Frame <= 0) { throw new Exception("Frame number starts at 1."); }
            if (Frame > Inputs["Image"].GetValue<Image4DFloat>().SizeT) 
                { throw new Exception("Frame number is larger than the number of frames in the input image."); }

            // Frame is 1-based for the user while Clone3D takes a 0-based index, e.g. Frame 3
            // clones frame index 2.
            Image4DFloat image = Inputs["Image"].GetValue<Image4DFloat>().Clone3D(Frame -1);
            image = MirrorPadding(image);

            RTStructCollection collection = VTKProcessor.ImageIsoToStruct(image, iso, numRegions, sRegions, klr, sName, roiType);

            // The padded image, not the unpadded frame, is the reference, so the structure is
            // resliced on the grid that includes the two added slices.
            collection.ReSliceToReference(image, minArea);
                
            Outputs["Structure"].SetValue(collection);
            SetAllOutputsReady();
        }

        Image4DFloat MirrorPadding(Image4DFloat input)
        {
            // One filter instance serves all frames; frames run one at a time, so its progress and
            // abort state refer to the current frame.
            itk.simple.MirrorPadImageFilter Filter = new itk.simple.MirrorPadImageFilter();

            // Bounds are in x, y, z order, so one slice is mirrored onto each end of z only; x and
            // y keep their size.
            Filter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] {0, 0, 1}));
            Filter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] {0, 0, 1}));
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);

            itk.simple.Image image = new itk.simple.Image();

            bool aborted = false;

            string exception = "";
                     
            int cnt = 0;

            List<itk.simple.Image> imagesToFilter = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();

            for (int f = 0; f < input.SizeT; f++)
            {
                // Converts all frames to ITK images up front so the loop below only filters.
                imagesToFilter.Add(input.ToItkImage(f));
            }

            // Each frame owns an equal share of 100 progress units; with 4 frames inc is 25, and
            // halfway through frame index 1 the report is 0.5*25 + 1*25 = 37.5.
            double inc = 100.0 / imagesToFilter.Count;
            foreach (itk.simple.Image sitkImage in imagesToFilter)
            {
                // The filter runs on a worker thread so this thread can keep polling progress and
                // the abort flag; the worker stores only the exception message, since an exception
                // thrown on that thread would not reach this method's caller.
                System.Threading.Thread Thread = new System.Threading.Thread(delegate ()
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(sitkImage));
                    }
                    catch (Exception e)
                    {
                        exception = e.Message;
                    }

                });

                Thread.Start();

                // Polls every 20 ms until the worker ends; the aborted flag makes Abort be
                // requested at most once.
                while (Thread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * inc + cnt * inc);
                    if (Aborting && !aborted)
                    {
                        aborted = true;
                        Filter.Abort();
                    }
                }

                // On abort the remaining frames are skipped, leaving resultImageITK shorter than
                // the frame count.
                if (aborted)
                {
                    break;
                }

                if (exception.Length > 0)
                {
                    // Rethrown here on the calling thread, after the worker has ended, so the
                    // node's evaluation fails with the filter's message.
                    throw new Exception(exception);
                }

                cnt++;
            }

            Image4DFloat outputImage = new Image4DFloat();
            // On abort an empty image is returned instead of copying the partial result list back
            // into the input's layout.
            if (!Aborting)
            {
                outputImage = Image4D.CopyVoxels(input, resultImageITK);
            }

            return outputImage;
        }        
    }
}
