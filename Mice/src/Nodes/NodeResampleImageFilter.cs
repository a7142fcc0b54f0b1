/*
 * Resamples every time frame of the Input image onto the grid of a Reference image frame using the
 * SimpleITK ResampleImageFilter. Frames are processed one after another, each in a worker thread,
 * while the calling thread polls the filter's progress and forwards abort requests. Results are
 * collected in frame order and copied back into a MICE image shaped like the input, and the
 * reference frame-of-reference UID can optionally be written into the output metadata.
 */
using System;
using System.Collections.Generic;
using itk.simple;
using Mice.Utility;
using System.Threading;

using Mice.Utility.ITK;

namespace Mice.Nodes {
    class NodeResampleImageFilter : Node {
        /// <summary>
        /// Interpolation mode, translated to the SimpleITK enum for every frame's filter.
        /// </summary>
        ITKEnumHelper.ResampleInterpolatorType interpolator;
        [System.ComponentModel.DisplayName("Interpolator")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies which interpolation method should be used for the resampling. The default interpolator is the Linear interpolation.")]
        public ITKEnumHelper.ResampleInterpolatorType Interpolator {
            get { return interpolator; }
            set { interpolator = value; Invalidate(); }
        }

        /// <summary>
        /// When true, the output metadata takes the reference image's FrameOfReferenceUID.
        /// </summary>
        bool setNewFOR;
        [System.ComponentModel.DisplayName("Set new frame of reference")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Changes the MICE specific Frame of reference tag of the input image to that of the reference image. This is the default setting and is recommended in most applications.")]
        public bool SetNewFOR {
            get { return setNewFOR; }
            set { setNewFOR = value; Invalidate(); }
        }

        /// <summary>
        /// Fill value for output voxels that fall outside the input image; defaults to 0.
        /// </summary>
        float dVal;
        [System.ComponentModel.DisplayName("Default Voxel Value")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Value assigned to extrapolated voxels, i.e. voxels not present in the input image.")]
        public float DVal {
            get { return dVal; }
            set { dVal = value; Invalidate(); }
        }

        public NodeResampleImageFilter() {
            Name = "Resample";
            NodeVersion = "0.1";
            ToolTip = "Resample to reference will resample the image data from an input image to the coordinates of a reference image. It will affect the pixel data of the input image.";
            AddOutput<Types.Image4DFloat>("Output");
            AddInput<Types.Image4DFloat>("Reference");
            AddInput<Types.Image4DFloat>("Input");
            Interpolator = ITKEnumHelper.ResampleInterpolatorType.Linear;
            // Assigned through the field, so unlike Interpolator this default does not call
            // Invalidate.
            setNewFOR = true;
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate() {
            //Get inputs
            Types.Image4DFloat referenceImage = Inputs["Reference"].GetValue<Types.Image4DFloat>();
            Types.Image4DFloat inputImage = Inputs["Input"].GetValue<Types.Image4DFloat>();

            //Convert input to ITK simple image
            List<Image> inputImagesITK = new List<Image>();
            List<Image> resultImageITK = new List<Image>();
            List<Image> refImagesITK = new List<Image>();

            bool aborting = false;
            int imageCount = inputImage.SizeT;
            // Each frame gets an equal share of the 100% progress range, e.g. 4 frames give 25
            // each.
            double addPerImage = 100.0 / imageCount;
            int imageIndex = 0;
            string exceptionMessage = null;

            //Convert all frames to ITK images to get the full 4d representation
            for (int t = 0; t < inputImage.SizeT; t++) {
                inputImagesITK.Add(inputImage.ToItkImage(t));
            }

            //Convert all frames to ITK images to get the full 4d representation
            for (int t = 0; t < referenceImage.SizeT; t++) {
                refImagesITK.Add(referenceImage.ToItkImage(t));
            }

            // The frame counts must match only when both series have several frames; a
            // single-frame reference serves every input frame through the fallback below, and a
            // single-frame input uses only the first reference frame.
            if (inputImage.SizeT > 1 & referenceImage.SizeT > 1)
                if (referenceImage.SizeT != inputImage.SizeT)
                    throw new Exception("The two time series do not have the same number of time frames.");
            foreach (Image im in inputImagesITK) {

                //The ITK filter class
                ResampleImageFilter Filter = new ResampleImageFilter();
                // A fresh filter is configured per frame so each thread owns its own filter
                // instance.
                Filter.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));
                Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);
                Filter.SetDefaultPixelValue((double)dVal);

                //Set the reference image for this filter;
                //if we reach beyond the size of the reference
                //filter, always use the first reference image
                if (imageIndex > (refImagesITK.Count - 1)) {
                    Filter.SetReferenceImage(refImagesITK[0]);
                } else {
                    Filter.SetReferenceImage(refImagesITK[imageIndex]);
                }
                //Process the image in its own thread
                Thread t = new Thread(() => {
                    try {
                        resultImageITK.Add(Filter.Execute(im));
                    } catch (Exception e) {
                        exceptionMessage = e.Message;
                    }
                });
                t.Start();

                while (t.IsAlive) {
                    Thread.Sleep(20);
                    // Example: with 4 frames, frame index 2 at half progress reports 0.5*25 + 2*25
                    // = 62.5.
                    SetRunProgress(Filter.GetProgress() * addPerImage + imageIndex * addPerImage);

                    //Abort the process if we are in the process of aborting the node

                    if (Aborting & !aborting) {
                        aborting = true;
                        Filter.Abort();
                    }
                }

                // After an abort the remaining frames are skipped.
                if (aborting) {
                    break;
                }

                if (exceptionMessage != null) {
                    // Only the message is carried over; the original exception type and stack
                    // trace are lost.
                    throw new Exception(exceptionMessage);
                }
                imageIndex++;
            }

            //In case the processing got aborted we want to avoid copying flawed data
            //not that the user will ever see the output anyway
            Types.Image4DFloat resultImage = new Types.Image4DFloat();
            // When aborting, the output stays an empty image instead of being filled from an
            // incomplete frame list.
            if (!Aborting) {
                //Convert result ITK image back ot a MICE image
                resultImage = Types.Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            if (setNewFOR) {
                resultImage.Metadata.SetAll("FrameOfReferenceUID", referenceImage.Metadata.FrameOfReferenceUID);
            }
            // The output value is set before the outputs are flagged ready.
            Outputs["Output"].SetValue(resultImage);
            SetAllOutputsReady();
        }
    }
}
