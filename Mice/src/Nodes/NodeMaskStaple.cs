/*
 * Combines several binary masks into one probability image with the ITK STAPLE filter, frame by
 * frame, and reports how each mask scored against the estimate. ITKFilter runs the filter once per
 * time frame of the first mask on a worker thread, polling for progress and abort requests. It
 * collects each frame's ITK result in a list and adds one specificity and sensitivity row per mask
 * and frame to a table. ITKFilter sets the table on the Fraction output itself, while Evaluate
 * sets the returned image on the Probability output.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Mice.Nodes
{
    class NodeMaskStaple : Node
    {
        private double cWeight = 1.0;
        int it;
        [DisplayName("Confidence Weight")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The Confidence Weight parameter is a modifier for the prior probability that any pixel would be classified as inside the target object.")]
        public double CWeight { get => cWeight; set { if (value >= 0) { cWeight = value; Invalidate(); } } }

        /// <summary>
        /// Only values above zero are accepted; zero or negative input leaves the iteration limit
        /// unchanged.
        /// </summary>
        [DisplayName("Maximum Iterations")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the maximum number of iterations. The STAPLE algorithm is an iterative E-M algorithm and will converge on a solution after some number of iterations that cannot be known a priori. If the maximum number of iterations is reached, the algorithm will stop iterating regardless of whether or not it has converged. This implementation of the STAPLE algorithm will find the solution to within seven digits of precision unless it is stopped early.")]
        public int It { get => it; set { if (value > 0) { it = value; Invalidate(); } } }


        public NodeMaskStaple()
        {
            this.Name = "STAPLE";
            this.ToolTip = "The STAPLE filter implements the Simultaneous Truth and Performance Level Estimation algorithm for generating ground truth volumes from a set of binary expert segmentations. The STAPLE algorithm treats segmentation as a pixelwise classification, which leads to an averaging scheme that accounts for systematic biases in the behavior of experts in order to generate a fuzzy ground truth volume and simultaneous accuracy assessment of each expert.The ground truth volumes produced by this filter are floating point volumes of values between zero and one that indicate probability of each pixel being in the object targeted by the segmentation.";
            this.NodeVersion = "0.1";

            this.AddOutput<Image4DFloat>("Probability");
            this.AddOutput<DataCollection>("Fraction");
            this.AddInputMulti<Image4DBool>("Masks", 2);

            It = 1000;

            References.Add("S. Warfield, K. Zou, W. Wells, \"Validation of image segmentation and expert quality with an expectation - maximization algorithm\" in MICCAI 2002: Fifth International Conference on Medical Image Computing and Computer-Assisted Intervention, Springer-Verlag, Heidelberg, Germany, 2002, pp. 298-306");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            Outputs["Probability"].SetValue(ITKFilter(Inputs["Masks"].GetValues<Image4DBool>()));
            this.SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(List<Image4DBool> inputImages)
        {
            itk.simple.STAPLEImageFilter Filter = new itk.simple.STAPLEImageFilter();
            // Mask voxels with value 1.0 count as foreground in every expert segmentation.
            Filter.SetForegroundValue(1.0);
            Filter.SetConfidenceWeight(CWeight);
            Filter.SetMaximumIterations((uint)It);
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            bool abort = false;
            int num = inputImages.Count;

            // Progress scale per frame; for 2 frames and 4 masks it is 2*100/4 = 50, so during the
            // second frame the value reported is 50 plus 50 times the filter's own progress.
            double progressStep = inputImages[0].SizeT*100.0 / num;
            int step = 0;
            string exceptionMessage = null;

            var dataSet = new DataCollection();
            dataSet.Name = "STAPLE";
            List<string> columns = new List<string>();
            columns.Add("Patient ID");
            columns.Add("Patient Name");
            columns.Add("Series Date");
            columns.Add("Mask Name");
            columns.Add("Time Frame");
            columns.Add("Specificity");
            columns.Add("Sensitivity");
            string tableName = "STAPLE Statistics";
            dataSet.NewDataTable(tableName, columns);

            for (int t = 0; t < inputImages[0].SizeT; t++)
            {
                var vImages = new itk.simple.VectorOfImage(inputImages.Count);
                foreach (Image4DBool im in inputImages)
                {
                    // Every mask must match the first in all four dimensions, so the first mask's
                    // frame count drives the loop for all of them.
                    if (!inputImages[0].IsSizeCompatible4D(im))
                    {
                        throw new Exception("Images not compatible.");
                    }

                    vImages.Add(im.ToItkImage(t));
                }

                // The filter runs on a worker thread so this thread can report progress and
                // forward an abort; each frame's result is appended to the list in frame order.
                Thread exc = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(vImages));
                    }
                    catch (Exception e)
                    {
                        exceptionMessage = e.Message;
                    }
                } );
                exc.Start();
                while (exc.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * progressStep + step * progressStep);
                    if (Aborting && !abort)
                    {
                        abort = true;
                        Filter.Abort();
                    }
                }

                // On abort the loop stops; rows for frames already completed stay in the table,
                // which is still set on the Fraction output below.
                if (abort)
                {
                    break;
                }

                // An exception caught in the worker thread is rethrown here so it reaches the
                // node's caller.
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                step++;
                var stapleSpecificity = Filter.GetSpecificity();
                var stapleSensitivity = Filter.GetSensitivity();
                // Specificity and sensitivity are read in the same order as the input masks, so
                // index i picks the matching mask's metadata and name.
                for (int i=0;i<stapleSpecificity.Count;i++)
                {
                    var im = inputImages[i];
                    string[] rows = new string[] {im.Metadata.PatientID, im.Metadata.PatientName, im.Metadata.SeriesDate, im.Name, t.ToString(), stapleSpecificity[i].ToString(CultureInfo.InvariantCulture), stapleSensitivity[i].ToString(CultureInfo.InvariantCulture)};
                    dataSet.AddRow(rows);
                }
            }
            Outputs["Fraction"].SetValue(dataSet);

            if (!Aborting)
            {
                // The per-frame ITK results are copied as doubles into an empty float image shaped
                // like the first mask; if an abort was requested, null is returned instead.
                return Image4D.CopyVoxelsAsDouble(Image4DFloat.CloneEmpty(inputImages[0]), resultImageITK);
            }
            return null;
        }
    }
}
