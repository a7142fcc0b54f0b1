/*
 * Concatenates several image stacks of one kind (masks, float images or complex images) into a
 * single time series, one stack per numbered "Frame" input, taken in input order. Setting the
 * image type or frame count rebuilds the inputs through UpdateIO, and Evaluate reads the frames
 * back by position. The static CreateTimeSeries overloads chain each stack's time offsets after
 * the previous stack's last frame plus one SecondsPerFrame step. They renumber the copied
 * per-frame metadata from 1 and copy voxel data in list order. Complex frames are split into real
 * and imaginary parts, joined separately and then recombined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mice.Types;
using Mice.Utility.DataManagement;

namespace Mice.Nodes
{
    internal class NodeImageCreateTimeSeries : Node
    {
        /// <summary>
        /// Selects the voxel class used by every frame input and by the output.
        /// </summary>
        protected internal enum ImageType
        {
            Mask,
            Image,
            Complex
        }

        /// <summary>
        /// Defaults to Image, so the constructor's UpdateIO builds float inputs.
        /// </summary>
        private ImageType iType = ImageType.Image;

        [System.ComponentModel.DisplayName("Image Type")]
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The type of input image.")]
        public ImageType IType
        {
            get
            {
                return iType;
            }
            set
            {
                // The field is stored before UpdateIO runs, because UpdateIO switches on it to
                // build the inputs and output for the new type.
                iType = value;
                Invalidate();
                UpdateIO();
            }
        }

        private int numFrames = 1;
        [System.ComponentModel.DisplayName("Number of Frames")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of input stacks to construct time series from.")]
        public int NumFrames
        {
            get { return numFrames; }
            set
            {
                // Zero or negative counts are ignored, so at least one frame input always exists.
                if (value > 0)
                {
                    numFrames = value;
                    UpdateIO();
                    Invalidate();
                }

            }
        }

        /// <summary>
        /// The field starts at zero, but the constructor sets it to one second through the
        /// property.
        /// </summary>
        private double secondsPerFrame;

        [System.ComponentModel.DisplayName("Timestep Between Frames(s)")]
        [System.ComponentModel.Category("Time Series")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the timestep between each frame in output timeseries.")]
        public double SecondsPerFrame
        {
            get { return secondsPerFrame; }
            set
            {
                // Negative steps are ignored. With zero, a stack whose first offset is zero starts
                // at the same time as the previous stack's last frame.
                if(value>=0)
                {
                    secondsPerFrame = value;
                    Invalidate();
                }
                
            }
        }

        public NodeImageCreateTimeSeries()
        {
            Name = "Create Time Series";
            ToolTip = "Creates a time series from multiple image stacks.";
            Redraw();
            NodeVersion = "0.1";
            // Set through the property so the range check runs.
            SecondsPerFrame = 1;
            UpdateIO();
        }
        
        private void UpdateIO()
        {
            // Frame inputs are added before AddFieldInputs, so they fill the first NumFrames input
            // slots. Evaluate depends on that order when it reads them with ElementAt.
            RemoveAllIO();
            switch (iType)
            {
                case ImageType.Mask:
                    // Numbering starts at 1. For example, NumFrames = 3 gives Frame inputs
                    // numbered 1, 2 and 3.
                    for (int i = 1; i <= NumFrames; i++)
                    {
                        AddNumberedInput<Image4DBool>("Frame", i);
                    }
                    AddOutput<Image4DBool>("Time Series");
                    break;
                case ImageType.Image:
                    for (int i = 1; i <= NumFrames; i++)
                    {
                        AddNumberedInput<Image4DFloat>("Frame", i);
                    }
                    AddOutput<Image4DFloat>("Time Series");
                    break;
                case ImageType.Complex:
                    for (int i = 1; i <= NumFrames; i++)
                    {
                        AddNumberedInput<Image4DComplex>("Frame", i);
                    }
                    AddOutput<Image4DComplex>("Time Series");
                    break;
            }
            AddFieldInputs();
        }

        public override void Evaluate()
        {
            switch (iType)
            {
                case ImageType.Mask:
                    List<Image4DBool> maskInput = new List<Image4DBool>();
                    for (int i = 0; i < NumFrames; i++)
                    {
                        // The input at position i is Frame i+1, because of the order UpdateIO adds
                        // inputs in.
                        var input = Inputs.ElementAt(i).Value.GetValue<Image4DBool>();
                        maskInput.Add(input);
                    }

                    Outputs["Time Series"].SetValue(CreateTimeSeries(maskInput, secondsPerFrame));
                    break;

                case ImageType.Image:

                    List<Image4DFloat> imageInput = new List<Image4DFloat>();
                    for (int i = 0; i < NumFrames; i++)
                    {
                        var input = Inputs.ElementAt(i).Value.GetValue<Image4DFloat>();
                        imageInput.Add(input);
                    }

                    Outputs["Time Series"].SetValue(CreateTimeSeries(imageInput, secondsPerFrame));
                    break;

                case ImageType.Complex:

                    // Real and imaginary parts are concatenated separately with the same step,
                    // then joined back into one complex series.
                    List<Image4DFloat> complexRealInput = new List<Image4DFloat>();
                    List<Image4DFloat> complexImaginaryInput = new List<Image4DFloat>();
                    for (int i = 0; i < NumFrames; i++)
                    {
                        complexRealInput.Add(Inputs.ElementAt(i).Value.GetValue<Image4DComplex>().CloneReal());
                        complexImaginaryInput.Add(Inputs.ElementAt(i).Value.GetValue<Image4DComplex>().CloneImaginary());
                    }

                    Outputs["Time Series"].SetValue(
                        NodeComplexGenerateImages.GenerateImages(CreateTimeSeries(complexRealInput, secondsPerFrame),
                        CreateTimeSeries(complexImaginaryInput, secondsPerFrame)));
                    break;
            }

            // Runs only after the output value has been set, in every branch.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Joins float stacks along time in list order. The list must be non-empty, and every stack
        /// must match the first in 3D size, otherwise an exception is thrown after the offsets have
        /// been built.
        /// </summary>
        public static Image4DFloat CreateTimeSeries(List<Image4DFloat> inputImages, double secondsPerFrame)
        {
            int totalT = 0;
            for (int i = 0; i < inputImages.Count; i++)
            {
                totalT += inputImages[i].SizeT;
            }

            // Both arrays hold one entry per output time point, the sum of all SizeT values.
            TimeSpan[] timeOffset = new TimeSpan[totalT];
            MetaData metadata = new MetaData(totalT);
            int count = 0;
            TimeSpan totalTimeSpan = TimeSpan.Zero;
            // A TimeSpan tick is 100 ns, so one second is 1e7 ticks. For example, 0.5 s gives
            // 5,000,000 ticks, and the cast drops anything below one tick.
            TimeSpan frameTimeSpan = new TimeSpan((long)(secondsPerFrame * 1e7));
            foreach (Image4DFloat t in inputImages)
            {
                for (int time = 0; time < t.SizeT; time++)
                {
                    // Example with a 1 s step: stack A with offsets 0 s and 2 s gives 0 s and 2 s,
                    // and the next stack starts at 2 + 1 = 3 s. Stack B with offsets 0 s and 1 s
                    // then gives 3 s and 4 s.
                    timeOffset[count] = totalTimeSpan + t.TimeOffset[time];
                    MetaNode meta = t.Metadata[time].Clone();
                    // Names are 1-based and run across the whole series, not per stack.
                    meta.Name = (count + 1).ToString();

                    metadata[count] = meta;
                    count++;
                }

                // The next stack starts one frame step after this stack's last offset.
                totalTimeSpan = timeOffset[count - 1] + frameTimeSpan;
            }

            foreach (Image4DFloat t in inputImages)
            {
                if (!t.IsSizeCompatible3D(inputImages[0]))
                {
                    throw new Exception("Matrix sizes does not match.");
                }
            }

            // Geometry comes from the first stack, and the time axis from the combined offsets and
            // metadata.
            Image4DFloat result = Image4DFloat.CreateEmpty(inputImages[0], timeOffset, metadata);

            count = 0;
            foreach (Image4DFloat stack in inputImages)
            {
                // The flat index carries on from stack to stack, so each stack's elements follow
                // the previous stack's elements in the result.
                for (int i = 0; i < stack.Count; i++)
                {
                    result[count] = stack[i];
                    count++;
                }
            }

            return result;
        }

        /// <summary>
        /// Mask version of the float overload, with the same offset chaining, renumbering, size
        /// check and copy order.
        /// </summary>
        public static Image4DBool CreateTimeSeries(List<Image4DBool> inputImages, double secondsPerFrame)
        {
            int totalT = 0;
            for (int i = 0; i < inputImages.Count; i++)
            {
                totalT += inputImages[i].SizeT;
            }

            TimeSpan[] timeOffset = new TimeSpan[totalT];
            MetaData metadata = new MetaData(totalT);
            int count = 0;
            TimeSpan totalTimeSpan = TimeSpan.Zero;
            TimeSpan frameTimeSpan = new TimeSpan((long)(secondsPerFrame * 1e7));
            foreach (Image4DBool t in inputImages)
            {
                for (int time = 0; time < t.SizeT; time++)
                {
                    timeOffset[count] = totalTimeSpan + t.TimeOffset[time];
                    MetaNode meta = t.Metadata[time].Clone();
                    meta.Name = (count + 1).ToString();

                    metadata[count] = meta;
                    count++;
                }

                totalTimeSpan = timeOffset[count - 1] + frameTimeSpan;
            }

            foreach (Image4DBool t in inputImages)
            {
                if (!t.IsSizeCompatible3D(inputImages[0]))
                {
                    throw new Exception("Matrix sizes does not match.");
                }
            }

            Image4DBool result = Image4DBool.CreateEmpty(inputImages[0], timeOffset, metadata);

            count = 0;
            foreach (Image4DBool stack in inputImages)
            {
                for (int i = 0; i < stack.Count; i++)
                {
                    result[count] = stack[i];
                    count++;
                }
            }

            return result;
        }
    }
}
