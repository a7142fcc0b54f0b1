/*
 * Pads a 4D boolean mask by adding voxels before and after each X, Y and Z edge and filling the
 * new voxels with 0 or 1. Evaluate hands the "In" mask to ITKFilter. ITKFilter splits the mask
 * into per-frame ITK images and runs a SimpleITK ConstantPadImageFilter on each frame in a worker
 * thread, while the calling thread polls progress and abort. It then rebuilds a mask from the
 * padded frames with Image4D.CopyVoxels. The six bound fields and pVal are set through the
 * properties, and each property calls Invalidate only when it accepts a value.
 */
using System;
using System.Collections.Generic;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeMaskPad : Node
    {
        /// <summary>
        /// Fill value for the added voxels; the PVal setter keeps it at 0 or 1.
        /// </summary>
        private int pVal;
        /// <summary>
        /// The l* fields count the voxels added before index 0 on each axis, and the u* fields
        /// count those added after the last index; the setters reject negatives, so the (uint)
        /// casts in ITKFilter never wrap.
        /// </summary>
        private int lXBound;
        private int lYBound;
        private int lZBound;
        private int uXBound;
        private int uYBound;
        private int uZBound;

        [System.ComponentModel.DisplayName("Pad Value")]
        [System.ComponentModel.Category("Pad")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set value of new voxels.")]
        public int PVal
        {
            get { return pVal; }
            set
            {
                // Any value other than 0 or 1 is silently dropped, and the old value and the node
                // state stay unchanged.
                if (value == 1 || value == 0)
                {
                    pVal = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("X Lower")]
        [System.ComponentModel.Category("Pad")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of voxels to expand the matrix with in the lower X direction.")]
        public int LXBound
        {
            get { return lXBound; }
            set
            {
                // A negative value is ignored without calling Invalidate.
                if (value >= 0)
                {
                    lXBound = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Y Lower")]
        [System.ComponentModel.Category("Pad")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of voxels to expand the matrix with in the lower Y direction.")]
        public int LYBound
        {
            get { return lYBound; }
            set
            {
                if (value >= 0)
                {
                    lYBound = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Z Lower")]
        [System.ComponentModel.Category("Pad")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of voxels to expand the matrix with in the lower Z direction.")]
        public int LZBound
        {
            get { return lZBound; }
            set
            {
                if (value >= 0)
                {
                    lZBound = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("X Upper")]
        [System.ComponentModel.Category("Pad")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of voxels to expand the matrix with in the upper X direction.")]
        public int UXBound
        {
            get { return uXBound; }
            set
            {
                if (value >= 0)
                {
                    uXBound = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Y Upper")]
        [System.ComponentModel.Category("Pad")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of voxels to expand the matrix with in the upper Y direction.")]
        public int UYBound
        {
            get { return uYBound; }
            set
            {
                if (value >= 0)
                {
                    uYBound = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Z Upper")]
        [System.ComponentModel.Category("Pad")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the number of voxels to expand the matrix with in the upper Z direction.")]
        public int UZBound
        {
            get { return uZBound; }
            set
            {
                if (value >= 0)
                {
                    uZBound = value;
                    Invalidate();
                }
            }
        }

        public NodeMaskPad()
        {
            Name = "Pad";
            NodeVersion = "0.1";
            ToolTip = "Increase the size of the mask matrix by padding.";

            AddOutput<Image4DBool>("Out");
            AddInput<Image4DBool>("In");

            // By default every side gets one voxel, so a 10x10x5 frame becomes 12x12x7.
            lXBound = 1;
            lYBound = 1;
            lZBound = 1;

            uXBound = 1;
            uYBound = 1;
            uZBound = 1;

            pVal = 0;
            
            References.Add($"\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            // If the run was aborted, ITKFilter returns an empty Image4DBool rather than a padded
            // one.
            Outputs["Out"].SetValue(ITKFilter(Inputs["In"].GetValue<Image4DBool>()));
            SetAllOutputsReady();
        }

        private Image4DBool ITKFilter(Image4DBool input)
        {
            itk.simple.ConstantPadImageFilter itkFilter = new itk.simple.ConstantPadImageFilter();
            // The bounds are given in ITK index order X, Y, Z, matching the per-frame 3D images
            // from ToItkImageList.
            itkFilter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] { (uint)lXBound, (uint)lYBound, (uint)lZBound }));
            itkFilter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] { (uint)uXBound, (uint)uYBound, (uint)uZBound }));
            itkFilter.SetConstant(pVal);

            bool aborted = false;
            string exception = "";

            List<itk.simple.Image> images = input.ToItkImageList();
            // Each frame gets an equal share of the 0 to 100 progress range, and GetProgress (0 to
            // 1) moves within that share; with 4 frames, frame index 2 at half done reports 0.5*25
            // + 2*25 = 62.5.
            double increment = 100.0 / images.Count;
            List<itk.simple.Image> resultImageITKList = new List<itk.simple.Image>();
            Image4DBool computedMask = new Image4DBool();

            // filter each time frame of the image
            int iter = 0;
            // Frames run strictly one after another, so resultImageITKList keeps frame order for
            // CopyVoxels.
            foreach (itk.simple.Image image in images)
            {
                // run the method in its own thread so that we can monitor progress and send a signal to quit
                System.Threading.Thread computeThread = new System.Threading.Thread(() => {
                    try
                    {
                        // An exception on the worker thread would not reach this thread, so only
                        // its message is stored in the captured string and rethrown after the
                        // join.
                        resultImageITKList.Add(itkFilter.Execute(image));
                    }
                    catch (Exception e){ exception = e.Message; }
                });
                computeThread.Start();
                // Poll every 20 ms until the worker ends, forwarding progress and an abort
                // request.
                while (computeThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    SetRunProgress(itkFilter.GetProgress() * increment + iter * increment);
                    // The aborted flag makes sure Abort is sent to the filter only once.
                    if (Aborting && !aborted)
                    {
                        aborted = true;
                        itkFilter.Abort();
                    }
                }

                // After an abort the remaining frames are skipped, which leaves resultImageITKList
                // partial.
                if (aborted)
                {
                    break;
                }

                // The failure is rethrown on the calling thread with its message only; the
                // original exception type and stack are lost.
                if (exception.Length > 0)
                    throw new Exception(exception);

                iter++;
            }

           // don't bother making the image back into a mask if we aborted and break loop
            if (!Aborting)
                computedMask = Image4D.CopyVoxels(input, resultImageITKList);
            
            // computedMask is still the empty mask created above when Aborting was set.
            return computedMask;
        }
    }
}
