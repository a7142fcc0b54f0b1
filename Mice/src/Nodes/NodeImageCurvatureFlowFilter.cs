/*
 * Smooths a 4D float image with ITK curvature flow, one time frame at a time, using a time step
 * and an iteration count set on the node. Each frame runs on a worker thread while the calling
 * thread polls ITK progress, forwards an abort request and rethrows any error message from the
 * worker. The results are copied back through CopyVoxelsAsDouble, or an empty image is returned
 * when aborting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using itk.simple;
using System.Threading;

namespace Mice.Nodes
{
    class NodeImageCurvatureFlowFilter : Node
    {
        /// <summary>
        /// Both properties accept only strictly positive values. A zero or negative value leaves
        /// the field unchanged without invalidating the node.
        /// </summary>
        private double ts;
        private int it;

        [DisplayName("Time Step")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the timestep parameter.")]
        public double TS
        {
            get { return ts; }
            set
            {
                if (value  > 0)
                {
                    ts = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Iterations")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the number of iterations.")]
        public int It
        {
            get { return it; }
            set
            {
                if (value > 0)
                {
                    it = value;
                    Invalidate();
                }
            }
        }

        public NodeImageCurvatureFlowFilter()
        {
            Name = "Curvature Flow";
            ToolTip = "Curvature driven image denoising algorithm. Iso-brightness contours in the grayscale input image are viewed as a level set." +
                " The level set is then evolved using a curvature-based speed function.<br><br>" +
                "The advantage of this approach is that sharp boundaries are preserved with smoothing occurring only within a region. However, it should be" +
                " noted that continuous application of this scheme will result in the eventual removal of all information as each contour shrinks to zero and disappear.<br><br>" +
                "This filter has two parameters: the number of update iterations to be performed and the timestep between each update. The timestep should be" +
                " \"small enough\" to ensure numerical stability. Stability is guarantee when the timestep meets the CFL (Courant-Friedrichs-Levy) condition." +
                " Broadly speaking, this condition ensures that each contour does not move more than one grid position at each timestep." +
                " In the literature, the timestep is typically user specified and have to manually tuned to the application.";
            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");
            // TS is set through its property, which also invalidates the node. The iteration count
            // is written straight to the field.
            TS = 0.05;
            it = 5;

            References.Add("\"Level Set Methods and Fast Marching Methods\", J.A.Sethian, Cambridge Press, Chapter 16, Second edition, 1999.");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            //Filter for ITK
            CurvatureFlowImageFilter Filter = new CurvatureFlowImageFilter();
            Filter.SetTimeStep(TS);
            // The cast to uint is well-defined because the It setter only stores positive values.
            Filter.SetNumberOfIterations((uint)it);

            //Define lists to communicate to and from ITK
            List<Image> listToProcess = new List<Image>();
            List<Image> resultImageITK = new List<Image>();

            //Convert to ITK images
            for (int i = 0; i < inputImage.SizeT; i++)
            {
                listToProcess.Add(inputImage.ToItkImage(i));
            }


            bool processAbortedITK = false;

            int count = listToProcess.Count;
            // Progress is split evenly across frames. With 2 frames, frame 1 at filter progress
            // 0.4 reports 0.4*50 + 1*50 = 70.
            double num1 = 100d / count;
            int j = 0;

            string exceptionMessage = null;


            Image4DFloat outputImage = new Image4DFloat();

            foreach (var image in listToProcess)
            {
                Thread proc = new Thread(() =>
                {
                    try { resultImageITK.Add(Filter.Execute(image)); }
                    catch (Exception ex) { exceptionMessage = ex.Message; }

                });

                proc.Start();

                // A single frame may take many iterations, so progress and abort are checked every
                // 20 ms while the worker runs.
                while (proc.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * num1 + j * num1);
                    
                    if (Aborting && !processAbortedITK)
                    {
                        processAbortedITK = true;
                        Filter.Abort();
                    }

                }

                // An aborted frame ends the loop before the error check, so an error raised by the
                // abort itself is not rethrown.
                if (processAbortedITK)
                {
                    break;
                }

                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);

                j++;
            }

            // This node copies results with CopyVoxelsAsDouble, while the other filter nodes use
            // CopyVoxels.
            if (!Aborting)
                outputImage = Image4D.CopyVoxelsAsDouble(inputImage, resultImageITK);

            return outputImage;

        }
    }
}
