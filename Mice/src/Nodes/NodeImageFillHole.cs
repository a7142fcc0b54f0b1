/*
 * Grayscale fill-hole node: the input 4D float image is converted to a list of ITK images, and
 * each is filled by the ITK grayscale fillhole filter on a worker thread. The results are copied
 * back into a 4D image on Out. The only setting is FConnect, which selects the connectivity used
 * by the filter. The calling thread polls each worker every 20 ms to report progress and forward
 * aborts, and rethrows any error message the worker stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using Mice.Types;
using Mice.Utility.ITK;

using itk.simple;

namespace Mice.Nodes
{
    internal class NodeImageFillHole : Node
    {
        private Boolean fConnect;

        [DisplayName("Fully Connected")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Sets whether the connected components are defined strictly by face connectivity or by face+edge+vertex connectivity. For objects that are 1 pixel wide, use On.")]
        public Boolean FConnect
        {
            get { return fConnect; }
            set { fConnect = value; Invalidate();}
        }

        public NodeImageFillHole()
        {
            Name = "Fill Hole";
            NodeVersion = "0.1";
            ToolTip = "Fills holes in a grayscale image. Holes are local minima in the grayscale topography that are not connected to boundaries of the image. " +
                "Gray level values adjacent to a hole are extrapolated across the hole.<br><br><b>Note:</b> <i>Geodesic morphology and the Fillhole algorithm is " +
                "described in Chapter 6 of Pierre Soille's book 'Morphological Image Analysis: Principles and Applications', Second Edition, Springer, 2003.</i>";
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");

            // Defaults
            fConnect = false;

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Out"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat input)
        {
            List<Image> LabelImageList = input.ToItkImageList();
            List<Image> resultImageITK = new List<Image>();

            Image4DFloat resultImage = new Image4DFloat();
            // Each image gets an equal slice of 100; with 5 images the slice is 20, and the fourth
            // image (step 3) at filter progress 0.25 reports 0.25*20 + 3*20 = 65.
            double processPercentage = 100 / (double)LabelImageList.Count;
            int currentImageStep = 0;
            GrayscaleFillholeImageFilter filter = new GrayscaleFillholeImageFilter();
            // Connectivity and thread count are set once; the same filter object then runs on
            // every image in turn.
            filter.SetFullyConnected(fConnect);
            filter.SetNumberOfThreads((uint)System.Environment.ProcessorCount);
            bool Aborted = false;
            string errorMessage = null;

            foreach (Image labelImageITK in LabelImageList)
            {
                // The worker thread performs Execute so that this thread can poll. Its catch
                // records the message instead of letting the exception escape the worker.
                Thread t = new Thread(
                delegate ()
                {
                    try
                    {
                        resultImageITK.Add(filter.Execute(labelImageITK));
                    }
                    catch (Exception e)
                    {
                        errorMessage = e.Message;
                        return;
                    }
                });

                t.Start();

                // Only one worker exists at a time, so results are appended in input order with no
                // concurrent access to the list.
                while (t.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress((filter.GetProgress() * processPercentage) + (currentImageStep * processPercentage));

                    // The flag limits filter.Abort to a single call per run.
                    if (Aborting && !Aborted)
                    {
                        Aborted = true;
                        filter.Abort();
                    }
                }

                // Abort is checked before the error, so a cancelled run returns the empty
                // Image4DFloat rather than throwing.
                if (Aborted)
                {
                    break;
                }

                if (errorMessage != null)
                {
                    throw new Exception(errorMessage);
                }

                currentImageStep++;
            }

            if (!Aborted)
                resultImage = Image4D.CopyVoxels(input, resultImageITK);
            return resultImage;
        }
    }
}
