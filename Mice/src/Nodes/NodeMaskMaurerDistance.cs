using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Calculated the Euclidean distance transform of a binary image in linear time.
    /// </summary>
    class NodeMaskMaurerDistance : Node
    {
        /// <summary>
        /// the USD value
        /// </summary>
        private bool usd = false;

        /// <summary>
        /// Output the squared distance.
        /// </summary>
        [DisplayName("Use Squared Distances")]
        [Category("Node")]
        [Description("Output the squared distance.")]
        [Browsable(true)]
        public bool USD
        {
            get { return usd; }
            set
            {
                usd = value;
                Invalidate();
            }
        }

        /// <summary>
        /// the IIP value
        /// </summary>
        private bool iip = false;

        /// <summary>
        /// Whether the inside distance of the mask is positive.
        /// </summary>
        [DisplayName("Inside is Positive")]
        [Category("Node")]
        [Description("If TRUE, the inside distance of the mask is positive, and the outside distance from the mask is negative.")]
        [Browsable(true)]
        public bool IIP
        {
            get { return iip; }
            set
            {
                iip = value;
                Invalidate();
            }
        }

        /// <summary>
        /// the UIS value
        /// </summary>
        private bool uIS = true;

        /// <summary>
        /// Set the image spacing.
        /// </summary>
        [DisplayName("Use Image Spacing")]
        [Category("Node")]
        [Description("If TRUE, the filter will use the spacing of the input image when calculating the distance map.")]
        [Browsable(true)]
        public bool UIS
        {
            get { return uIS; }
            set
            {
                uIS = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Default node constructor
        /// </summary>
        public NodeMaskMaurerDistance()
        {
            Name = "Maurer Distance";
            ToolTip = "This filter calculates the Euclidean distance transform of a binary image in linear time for arbitrary dimensions.";
            NodeVersion = "0.1";
            AllowInMenu = false;

            //Add outputs
            AddOutput<Types.Image4DFloat>("Output");
            AddInput<Types.Image4DBool>("Image");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        #region Evaluate_Function
        /// <summary>
        /// Evaluation function for the node
        /// </summary>
        public override void Evaluate()
        {        
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Types.Image4DBool>()));
            
            SetAllOutputsReady();
        }
        
        /// <summary>
        /// The core ITK filter
        /// </summary>
        /// <param name="input"></param>
        /// <returns>An rennovia Image4DFloat containing the computed distance map</returns>
        private Image4DFloat ITKFilter(Image4DBool input)
        {
            // A single filter is reused for every time point, so the sign, squaring and spacing
            // settings apply to all of them.
            var Filter = new itk.simple.SignedMaurerDistanceMapImageFilter();
            Filter.SetInsideIsPositive(iip);
            Filter.SetSquaredDistance(usd);
            Filter.SetUseImageSpacing(uIS);
            List<itk.simple.Image> itkimages = input.ToItkImageList();
            // Each time point is given an equal share of the progress bar; with four time points,
            // each is 25 percent.
            double done = 100.0 / itkimages.Count;
            var resultImageITK = new List<itk.simple.Image>();
            Image4DFloat resultImage = new Image4DFloat();
            bool AbortCalled = false;

            string exceptionMessage = null; // Check if exception happens
            int count = 0;
            foreach (var img in itkimages)
            {
                var t = new System.Threading.Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img));
                    }
                    catch (Exception e)
                    {
                        exceptionMessage = e.Message;
                    }
                });

                // Starting a thread that will run the itk function
                t.Start();
                while (t.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);

                    // Overall progress is completed time points plus the current filter's
                    // fraction, e.g. the second of four at half done gives 0.5*25 + 1*25 = 37.5.
                    SetRunProgress((Filter.GetProgress() * done) + (count * done));
                    if (Aborting && !AbortCalled)   //stop updating progress
                    {
                        AbortCalled = true;
                        Filter.Abort();
                    }
                }

                if (AbortCalled)
                {
                    break;
                }

                // Wait until execute exists and itk image is added to the list
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                count++;
            }
            // An aborted run returns an empty Image4DFloat in place of a partial map.
            if (!Aborting)
            {
                // The output is a float image shaped like the bool input, filled from the
                // per-time-point distance maps in order.
                resultImage = Image4D.CopyVoxels(Image4DFloat.CloneEmpty(input), resultImageITK);
            }
            return resultImage;
        }
        #endregion Evaluate_Function 
    }
}
