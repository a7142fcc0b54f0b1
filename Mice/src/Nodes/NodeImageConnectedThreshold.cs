/*
 * Marks, in each time frame of a float image, the voxels that are connected to one seed voxel and
 * whose values lie between a lower and an upper bound, using the ITK connected-threshold filter.
 * Evaluate checks the seed and sets connectivity, seed and bounds on one filter. It then runs the
 * filter frame by frame on a worker thread while the caller polls progress and passes on aborts.
 * Frame results are gathered in order and copied into an empty boolean clone of the input, which
 * stays empty if the run was aborted.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Threading;
using DC = System.ComponentModel;
using itk.simple;

namespace Mice.Nodes {
    class NodeImageConnectedThreshold : Node {
        private ConnectEnum fConnect = ConnectEnum.Face;
        /// <summary>
        /// Face links a voxel only to neighbours that share a face (6 in 3D). Full also counts
        /// neighbours sharing an edge or a corner (26 in 3D).
        /// </summary>
        public enum ConnectEnum { Full, Face }
        private int iX;
        private int iY;
        private int iZ;
        /// <summary>
        /// The bound setters accept any float. The defaults give the range 0 to 1000, and both
        /// values are widened to double when handed to the filter.
        /// </summary>
        private float lb;
        private float ub = 1000;

        [DC.DisplayName("Connectivity"), DC.Category("Connected Threshold"), DC.Browsable(true), DC.Description("Sets whether the connected components are defined strictly by face connectivity or by face+edge+vertex connectivity.")]
        public ConnectEnum FConnect {
            get { return fConnect; }
            set { fConnect = value; Invalidate(); }
        }

        [DC.DisplayName("Seed I"), DC.Category("Seed"), DC.Browsable(true), DC.Description("X index of the seed voxel.")]
        public int IX {
            get { return iX; }
            set { if (value >= 0) { iX = value; Invalidate(); } }
        }

        [DC.DisplayName("Seed J"), DC.Category("Seed"), DC.Browsable(true), DC.Description("Y index of the seed voxel.")]
        public int IY {
            get { return iY; }
            set { if (value >= 0) { iY = value; Invalidate(); } }
        }

        [DC.DisplayName("Seed K"), DC.Category("Seed"), DC.Browsable(true), DC.Description("Z index of the seed voxel.")]
        public int IZ {
            get { return iZ; }
            set { if (value >= 0) { iZ = value; Invalidate(); } }
        }

        [DC.DisplayName("Lower Threshold"), DC.Category("Threshold"), DC.Browsable(true), DC.Description("Lower threshold value.")]
        public float LB {
            get { return lb; }
            set { lb = value; Invalidate(); }
        }

        [DC.DisplayName("Upper Threshold"), DC.Category("Threshold"), DC.Browsable(true), DC.Description("Upper threshold value.")]
        public float UB {
            get { return ub; }
            set { ub = value; Invalidate(); }
        }

        public NodeImageConnectedThreshold() {
            Name = "Connected Threshold";
            NodeVersion = "0.1";
            ToolTip = "Finds voxels that are connected to a seed and lie within a range of values.";

            AddOutput<Image4DBool>("Out");
            AddInput<Image4DFloat>("Image");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate() {
            Image4DFloat image = Inputs["Image"].GetValue<Image4DFloat>();

            List<itk.simple.Image> inputImageITK = new System.Collections.Generic.List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new System.Collections.Generic.List<itk.simple.Image>();

            // The setters already keep the seed non-negative, so these checks only enforce the
            // upper limit against this image's size.
            if (IX >= image.SizeX) {
                throw new Exception("X index too large for this image.");
            }
            if (IY >= image.SizeY) {
                throw new Exception("Y index too large for this image.");
            }
            if (IZ >= image.SizeZ) {
                throw new Exception("Z index too large for this image.");
            }

            itk.simple.ConnectedThresholdImageFilter Filter = new itk.simple.ConnectedThresholdImageFilter();
            // Any value other than Face selects full connectivity.
            if (FConnect == ConnectEnum.Face) {
                Filter.SetConnectivity(itk.simple.ConnectedThresholdImageFilter.ConnectivityType.FaceConnectivity);
            } else {
                Filter.SetConnectivity(itk.simple.ConnectedThresholdImageFilter.ConnectivityType.FullConnectivity);
            }
            Filter.AddSeed(new itk.simple.VectorUInt32(new uint[] { (uint)IX, (uint)IY, (uint)IZ }));
            // Voxels whose values fall between LB and UB, inclusive, and that connect to the seed
            // are marked.
            Filter.SetLower((double)LB);
            Filter.SetUpper((double)UB);

            for (int i = 0; i < image.SizeT; i++) {
                inputImageITK.Add(image.ToItkImage(i));
            }

            bool ITKAborted = false;

            int totalTimeCount = inputImageITK.Count;
            // With 5 frames each frame owns 20 percent of the progress range.
            double percentPerTimeStep = (100.0d / totalTimeCount);
            int currentTimeCount = 0;

            string exceptionMessage = null;

            foreach (var imageITK in inputImageITK) {
                // One worker per frame. The polling loop blocks until the worker exits, so workers
                // never overlap and results stay in frame order.
                var threadFilterRun = new Thread(() => {
                    try {
                        resultImageITK.Add(Filter.Execute(imageITK));
                    } catch (Exception e) {
                        // Only the message is kept; it is rethrown on the calling thread once the
                        // worker has ended.
                        exceptionMessage = e.Message;
                    }
                });
                threadFilterRun.Start();
                while (threadFilterRun.IsAlive) {
                    Thread.Sleep(20);
                    // The third of 5 frames at 0.4 done reports 0.4 × 20 + 2 × 20 = 48.
                    SetRunProgress((Filter.GetProgress() * percentPerTimeStep) + (currentTimeCount * percentPerTimeStep));
                    if (Aborting) {
                        // Abort is sent only once, while polling continues until the worker
                        // finishes.
                        if (!ITKAborted) {
                            ITKAborted = true;
                            Filter.Abort();
                        }
                    }
                }

                // After an abort, the remaining frames are skipped without raising an error.
                if (ITKAborted) {
                    break;
                }

                if (exceptionMessage != null) { throw new Exception(exceptionMessage); }

                currentTimeCount++;
            }

            Image4DBool outputImage = Image4DBool.CloneEmpty(image, "Connected Threshold");
            // Aborting is checked again, so any abort, even one after the last frame, leaves the
            // output as the empty clone.
            if (!Aborting)
                outputImage = Image4DBool.CopyVoxels(outputImage, resultImageITK);

            Outputs["Out"].SetValue(outputImage);
            SetAllOutputsReady();
        }
    }
}
