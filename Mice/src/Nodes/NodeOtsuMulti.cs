/*
 * Splits each time frame of a float image into intensity classes with ITK's multiple-threshold
 * Otsu filter and reports the thresholds found for each frame. ITKFilter sets up one filter and
 * runs it on a worker thread per frame, polling progress and passing on aborts. After each frame
 * it appends that frame's thresholds to a table. Evaluate sends the label image to "Output", while
 * ITKFilter itself sets the table on "Thresholds", so the table is published even on an aborted
 * run.
 */
using Mice.Types;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using DC = System.ComponentModel;
using itk.simple;

namespace Mice.Nodes {
    class NodeOtsuMulti : Node {

        #region Parameters

        /// <summary>
        /// With n thresholds the filter produces n + 1 classes labelled upward from the label
        /// offset. The default of 2 with offset 0 gives labels 0, 1 and 2.
        /// </summary>
        private int numOfTh = 2;
        private int numBins = 128;
        private int lO;

        [DC.DisplayName("Number of Thresholds"), DC.Category("Node"), DC.Browsable(true), DC.Description("Set the number of thresholds.")]
        public int NumOfTh {
            get { return numOfTh; }
            // Unlike the value checks in other nodes, Invalidate runs here even when a value below
            // 1 is rejected.
            set { if (value >= 1) { numOfTh = value; } Invalidate(); }
        }

        [DC.DisplayName("Number of Bins"), DC.Category("Node"), DC.Browsable(true), DC.Description("Set the number of histogram bins.")]
        public int NumBins {
            get { return numBins; }
            // Values below 1 are rejected; others are stored as given.
            set { if (value >= 1) { numBins = value; } Invalidate(); }
        }

        [DC.DisplayName("Label Offset"), DC.Category("Node"), DC.Browsable(true), DC.Description("Set the offset which labels start from.")]
        public int LO {
            get { return lO; }
            // Cast to byte before storing, so the value wraps into 0–255: 300 becomes 44 and -1
            // becomes 255.
            set { lO = (byte)value; Invalidate(); }
        }
        #endregion

        #region Constructor

        public NodeOtsuMulti() {
            Name = "Otsu Multi";
            ToolTip = "Segments multiple regions using the Otsu method";
            NodeVersion = "0.1";
            AddOutput<Image4DFloat>("Output");
            AddOutput<DataCollection>("Thresholds");
            AddInput<Image4DFloat>("Image");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        #endregion

        #region Functions

        public override void Evaluate() {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage) {
            var Filter = new OtsuMultipleThresholdsImageFilter();
            Filter.SetNumberOfHistogramBins((uint)numBins);
            // The threshold count is also cast to byte, so counts above 255 wrap.
            Filter.SetNumberOfThresholds((byte)numOfTh);
            Filter.SetLabelOffset((byte)lO);


            List<Image> inputImageITK = new System.Collections.Generic.List<Image>();
            List<Image> resultImageITK = new System.Collections.Generic.List<Image>();

            bool ITKAborted = false;

            int totalTimeCount = inputImage.SizeT;
            // Each frame owns an equal share of the 0–100 progress range; 4 frames give 25 each.
            double percentPerTimeStep = 100.0 / totalTimeCount;
            int currentTimeCount = 0;

            string exceptionMessage = null;

            for (int i = 0; i < inputImage.SizeT; i++) {
                inputImageITK.Add(inputImage.ToItkImage(i));
            }

            DataCollection thTable = new DataCollection();
            thTable.AddColumn("Frame");
            // The table has a "Frame" column followed by one column per threshold.
            for (int i = 1; i <= NumOfTh; i++) {
                thTable.AddColumn("Threshold " + i.ToString());
            }

            foreach (var imageITK in inputImageITK) {
                // One worker per frame. The polling loop waits for it to finish, so the filter and
                // the result list are never used by two threads at once.
                var threadFilterRun = new Thread(() => {
                    try {
                        resultImageITK.Add(Filter.Execute(imageITK));
                    } catch (Exception e) {
                        exceptionMessage = e.Message;
                    }
                });
                threadFilterRun.Start();
                while (threadFilterRun.IsAlive) {
                    Thread.Sleep(20);
                    SetRunProgress((Filter.GetProgress() * percentPerTimeStep) + (currentTimeCount * percentPerTimeStep));
                    if (Aborting) {
                        if (!ITKAborted) {
                            ITKAborted = true;
                            Filter.Abort();
                        }
                    }
                }

                if (ITKAborted) {
                    break;
                }

                if (exceptionMessage != null) { throw new Exception(exceptionMessage); }

                currentTimeCount++;

                List<string> row = new List<string>();
                // Read from the same filter right after this frame's run, so these thresholds
                // belong to this frame.
                var thresholds = Filter.GetThresholds();
                // currentTimeCount was already incremented, so frame numbers in the table start at
                // 1.
                row.Add(currentTimeCount.ToString());
                foreach (var th in thresholds) {
                    row.Add(th.ToString());
                }
                thTable.AddRow(row);
            }

            // On an abort this default-constructed image is returned, while the table keeps rows
            // for the frames that finished.
            Image4DFloat outputImage = new Image4DFloat();

            if (!Aborting) {
                // Label volumes are copied back as byte values, with the input image passed as the
                // reference.
                outputImage = Image4D.CopyVoxelsAsByte(inputImage, resultImageITK);
            }

            Outputs["Thresholds"].SetValue(thTable);
            return outputImage;
        }

        #endregion

    }
}
