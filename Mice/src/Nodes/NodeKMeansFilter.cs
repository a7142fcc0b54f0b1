/*
 * Labels the intensities of each time point of a 4D float image with the SimpleITK
 * ScalarImageKmeansImageFilter, starting from user-given class means. The MLevels setter parses a
 * comma-separated string into a formatted display string and a list of distinct seed means.
 * ITKFilter reads those seeds when it configures the filter. ITKFilter then splits the image into
 * volumes and runs the filter on each volume in a background thread while the calling thread polls
 * for progress and abort. At the end it rebuilds a 4D image from the results as byte-valued
 * voxels. Setters call Invalidate so that changes cause evaluation to run again.
 */
using Mice.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Mice.Types;
using itk.simple;

namespace Mice.Nodes
{
    class NodeKMeansFilter : Node
    {
        bool cl = false;
        /// <summary>
        /// The seed means handed to the filter; the MLevels setter keeps them in step with the
        /// display string mLevels.
        /// </summary>
        VectorDouble meanLevels = new VectorDouble();
        string mLevels;


        [DisplayName("Use Non Contiguous Labels")]
        [Category("K-Means")]
        [Browsable(true)]
        [Description("When set to FALSE, the labels are numbered contiguously: {0,1,2..N}. When set to TRUE, the labels are selected in order to span the dynamic range of the output image.")]
        public bool CL
        {
            get
            {
                return cl;
            }
            set
            {
                cl = value;
                Invalidate();
            }
        }

        [DisplayName("Classes")]
        [Category("K-Means")]
        [Browsable(true)]
        [Description("Initial mean of each class, specified as a comma separated list of numbers.")]
        public string MLevels
        {
            get
            {
                return mLevels;
            }
            set
            {
                // Entries are split on commas and trimmed, and each one is parsed with the
                // invariant culture, so the decimal separator is a dot.
                string[] valueArray = value.Split(',');
                string formattedValueString = "";
                List<double> doubleList = new List<double>();

                // A single blank entry, meaning empty or whitespace-only input, yields no numbers,
                // so mLevels becomes "" and meanLevels becomes empty.
                if (valueArray.Length != 1 || valueArray[0].Trim().Length != 0)
                {
                    for (int i = 0; i < valueArray.Length; i++)
                    {
                        double val;
                        try
                        {
                            // An empty entry between commas counts as 0; for example, "0, 30,,60"
                            // gives the values 0, 30, 0, 60.
                            if (valueArray[i].Trim().Length == 0)
                            {
                                val = 0;
                            }
                            else
                            {
                                // An entry that cannot be parsed ends the whole assignment through
                                // the catch below, so both fields keep their previous values.
                                val = double.Parse(valueArray[i].Trim(), CultureInfo.InvariantCulture);
                            }
                        }
                        catch
                        {
                            /// Return to keep the value of the control in the previous state to prepare for repainting
                            return;
                        }
                        doubleList.Add(val);
                        formattedValueString += val.ToString(CultureInfo.InvariantCulture) + ", ";
                    }
                }

                // Removes the trailing ", " that was appended after the last value.
                formattedValueString = formattedValueString.TrimEnd(' ');
                formattedValueString = formattedValueString.TrimEnd(',');

                mLevels = formattedValueString;

                // Distinct drops repeated means, so the earlier example seeds 0, 30, 60 while the
                // display string still shows "0, 30, 0, 60".
                meanLevels = new VectorDouble(doubleList.Distinct().ToList());


                Invalidate();
            }
        }


        public NodeKMeansFilter()
        {
            Name = "K-Means";
            ToolTip = "Classifies the intensity values of a scalar image using the K-Means algorithm.<br><br>Given an input image with scalar values, it uses the K-Means statistical classifier in order to define labels for every pixel in the image. The filter is templated over the type of the input image. The output image is predefined as having the same dimension of the input image and pixel type unsigned char, under the assumption that the classifier will generate less than 256 classes.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
            // Assigned through the property so that the parsing runs; by default there are four
            // initial classes.
            MLevels = "0, 30, 60, 1000";
        }

        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            var Filter = new itk.simple.ScalarImageKmeansImageFilter();
            Filter.SetUseNonContiguousLabels(cl);
            // The filter is configured once and then reused for every volume.
            Filter.SetClassWithInitialMean(meanLevels);

            List<itk.simple.Image> image = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            bool isAborting = false;
            int imagesCount;
            double proc;
            int finished = 0;
            string exceptionMessage = null;
            Image4DFloat output;

            for (int vol = 0; vol < inputImage.SizeT; vol++)
            {
                image.Add(inputImage.ToItkImage(vol));
            }

            imagesCount = image.Count;
            // Each volume's share of the 0-100 progress range; finished volumes add a full share
            // and the current volume adds its filter progress times that share.
            proc = 100.0 / imagesCount;

            foreach (itk.simple.Image img in image)
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img));
                    }
                    catch (Exception ex)
                    {
                        // The worker thread stores the message so that the calling thread can
                        // throw it after the thread has ended.
                        exceptionMessage = ex.Message;
                    }
                });
                thread.Start();

                while (thread.IsAlive)
                {
                    Thread.Sleep(20);

                    SetRunProgress(Filter.GetProgress() * proc + (finished * proc));

                    if (Aborting && !isAborting)
                    {
                        isAborting = true;
                        Filter.Abort();
                    }
                }

                // After an abort the remaining volumes are not processed.
                if (isAborting)
                {
                    break;
                }

                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                finished++;
            }

            output = new Image4DFloat();

            // When aborted, an empty Image4DFloat is returned.
            if (!Aborting)
            {
                /// Converting back from float to byte make the viewer window not stretch the image
                output = Image4D.CopyVoxelsAsByte(inputImage, resultImageITK);
            }

            return output;
        }
    }
}
