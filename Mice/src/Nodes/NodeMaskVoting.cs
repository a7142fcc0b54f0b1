/*
 * Combines two or more boolean masks by per-voxel label voting with ITK LabelVotingImageFilter.
 * Evaluate passes every "Masks" input to ITKFilter. For each time frame of the first mask,
 * ITKFilter checks each input for size compatibility with the first and gathers that frame from
 * each input into a VectorOfImage. It runs the filter on a worker thread while polling progress
 * and abort, then builds the output from the per-frame results with the first input as template.
 * It returns null when aborting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeMaskVoting : Node
    {
        public NodeMaskVoting()
        {
            Name = "Voting";
            ToolTip = "This filter performs pixelwise voting among an arbitrary number of input images, where each of them represents a segmentation of the same scene (i.e., image). "
                + "Label voting is a simple method of classifier combination applied to image segmentation. Typically, the accuracy of the combined segmentation exceeds "
                + "the accuracy of any of the input segmentations.";
            NodeVersion = "0.1";
            AddOutput<Image4DBool>("Vote");
            AddInputMulti<Image4DBool>("Masks", 2);
            
            References.Add("T. Rohlfing and C. R. Maurer, Jr., \"Multi - classifier framework for atlas - based image segmentation\" Pattern Recognition Letters, 2005.");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            // ITKFilter returns null after an abort, and that null is what goes to the Vote
            // output.
            Outputs["Vote"].SetValue(ITKFilter(Inputs["Masks"].GetValues<Image4DBool>()));
            SetAllOutputsReady();
        }

        private Image4DBool ITKFilter(List<Image4DBool> inputImages)
        {
            itk.simple.LabelVotingImageFilter itkFilter = new itk.simple.LabelVotingImageFilter();

            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();

            bool aborted = false;

            int numInputs = inputImages.Count;
            double increment = (inputImages[0].SizeT * 100.0) / numInputs;
            int iterationNumber = 0;
            string exceptionMessage = null;
                        
            // The number of frames comes from the first input, and every other input is checked
            // against that input on each frame.
            for(int i = 0; i < inputImages[0].SizeT; i++)
            {
                // time slices of all input images put in a vector
                itk.simple.VectorOfImage vImages = new itk.simple.VectorOfImage(inputImages.Count);
                foreach (Image4DBool image in inputImages)
                {
                    if (!inputImages[0].IsSizeCompatible4D(image))
                        throw new Exception("Images not compatible.");
                    vImages.Add(image.ToItkImage(i));                
                }
                // execute on diffrent thread so that we can monitor progress and abort if nessecary
                System.Threading.Thread resamplingThread = new System.Threading.Thread(() => {
                    try
                    {
                        // The worker stores the error message because exceptions on another thread
                        // would not reach this one; the message is rethrown after the join.
                        resultImageITK.Add(itkFilter.Execute(vImages));
                    }
                    catch (Exception e) { exceptionMessage = e.Message;/* for abort */ }
                                });
                resamplingThread.Start();

                while (resamplingThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                    SetRunProgress((itkFilter.GetProgress() * increment) + (iterationNumber * increment));
                    if (Aborting && !aborted)
                    {
                        aborted = true;
                        itkFilter.Abort();
                    }
                }

                // An abort stops before the remaining frames, and the partial result list is
                // discarded by the null return below.
                if (aborted)
                {
                    break;
                }

                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);
                
                
                iterationNumber++;
            }
            // don't bother making the image back into a graph if we aborted and break loop
            if (!Aborting)
                return Image4D.CopyVoxels(inputImages[0], resultImageITK);
            else
                return null;
        }
        
    }
}
