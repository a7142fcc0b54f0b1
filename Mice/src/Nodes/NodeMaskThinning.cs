/*
 * Reduces each time frame of a 4D boolean mask to a one-voxel-wide skeleton with the SimpleITK
 * binary thinning filter. Evaluate hands the Mask input to ITKFilter. ITKFilter converts every
 * frame to an ITK image and runs the frames one at a time through a single filter on a worker
 * thread, polling it for progress and abort. It then copies the results back into a mask shaped
 * like the input for the Out output.
 */
using itk.simple;
using Mice.Types;
using Mice.Utility.ITK;
using System;
using System.Collections.Generic;
using static Mice.Utility.ITK.ITKEnumHelper;

namespace Mice.Nodes
{
    class NodeMaskThinning : Node 
    {

        public NodeMaskThinning() :  base()
        {
            Name = "Thinning";
            NodeVersion = "0.1";
            ToolTip = "This filter computes one-pixel-wide edges of the input mask.<br><br>This class is parametrized over the type of the input mask and the type of the output mask.<br><br>The filter will produce a skeleton of the object. The output background values are 0, and the foreground values are 1.<br><br>This filter is a sequential thinning algorithm and known to be computational time dependable on the image size.The algorithm corresponds with the 2D implementation described in:<br><br>Rafael C.Gonzales and Richard E.Woods.Digital Image Processing.Addison Wesley, 491-494, (1993).";
            AddOutput<Image4DBool>("Out");
            AddInput<Image4DBool>("Mask");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Out"].SetValue(ITKFilter(Inputs["Mask"].GetValue<Image4DBool>()));
            SetAllOutputsReady();
        }

        private Image4DBool ITKFilter(Image4DBool input)
		{
            // No parameters are set on this filter, and it is reused for every frame.
            BinaryThinningImageFilter filter = new BinaryThinningImageFilter();
            Image4DBool ret = new Image4DBool();
            List<Image> imageList = new List<Image>();
            List<Image> resultImageITK = new List<Image>();

            bool aborted = false;
            int sizeT = input.SizeT;
            // Each frame gets an equal share of the progress bar; for example, 4 frames give 25
            // percent each.
            double TProgress = 100.0 / sizeT;
            int TCount = 0;
            string exceptionMessage = null;

            for (int i = 0; i < input.SizeT; i++)
            {
                imageList.Add(input.ToItkImage(i));
            }
            foreach (Image vol in imageList.ToArray())
            {
                // One worker thread per frame is waited for by the polling loop before the next
                // starts, which keeps resultImageITK in frame order. A failure inside the thread
                // is reduced to its message.
                System.Threading.Thread workerThread = new System.Threading.Thread(
                    delegate ()
                    {
                        try
                        {
                            // Try to execute the ITK processing.
                            resultImageITK.Add(filter.Execute(vol));
                        }
                        catch (Exception exception)
                        {
                            // Store the possible exception message.
                            exceptionMessage = exception.Message;
                        }
                    });

                workerThread.Start();

                while (workerThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    SetRunProgress((filter.GetProgress() * TProgress) + (TCount * TProgress));
                    if (Aborting)
                    {
                        if (!aborted)
                        {
                            // Abort is forwarded only once, and the loop then keeps waiting for
                            // the worker to finish.
                            aborted = true;
                            filter.Abort();
                        }
                    }
                }

                if (aborted)
                {
                    // An abort skips the remaining frames, and the Aborting check below then
                    // returns an empty Image4DBool instead of partial results.
                    break;
                }

                // If an exception happened during the ITK processing, throw the exception.
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                TCount++;
            }
            if (!Aborting)
            {
                ret = Image4D.CopyVoxels(input, resultImageITK);
            }
            return ret;
		}

    }
}
