/*
 * Segments each time frame of a 4D float image with SimpleITK's morphological watershed filter and
 * returns the labels as a 4D image. The fields for connectivity, level and watershed-line marking
 * are read directly when the filter is built. Each frame is run on its own worker thread, and the
 * calling thread polls progress and abort every 20 ms. Results are copied back with
 * CopyVoxelsAsUInt, the label-oriented copy, rather than the float copy used by the other filter
 * nodes. Worker exceptions are rethrown with their message only, and an abort returns an empty
 * image.
 */
using itk.simple;
using Kitware.VTK;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Mice.Nodes
{
    class NodeImageWatershedSegmentation : Node
    {
        #region Private fields
        private bool fConnect;
        /// <summary>
        /// Default starting level passed to SetLevel when no other value is set.
        /// </summary>
        private double level = 100d;
        /// <summary>
        /// Watershed lines are marked by default, matching the property's description.
        /// </summary>
        private bool linesEnabled = true;
        #endregion

        #region Public properties
        [DisplayName("Fully Connected"), Category("Watershed"), Browsable(true), Description("Sets whether the connected components are defined strictly by face connectivity or by face+edge+vertex connectivity. For objects that are 1 pixel wide, use FullyConnectedOn.")]

        public bool FConnect
        {
            get
            {
                return fConnect;
            }

            set
            {
                fConnect = value;
                Invalidate();
            }
        }

        [DisplayName("Level"), Category("Watershed"), Browsable(true), Description("Set the starting level of the segmentation.")]

        public double Level { get => level; set { level = value; Invalidate(); } }
        [DisplayName("Lines Enabled"), Category("Watershed"), Browsable(true), Description("Sets whether the watershed pixel must be marked or not. Default is true. Set it to false do not only avoid writing watershed pixels, it also decrease algorithm complexity.")]
        public bool LinesEnabled { get => linesEnabled; set { linesEnabled = value; Invalidate(); } }
        #endregion

        #region Constructor and initialization
        public NodeImageWatershedSegmentation() : base()
        {
            Name = "Watershed";
            ToolTip = "Watershed segmentation implementation with morphogical operators. Watershed pixel are labeled 0. Labels of output image are in no particular order.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
            References.Add("Chapter 9.2 in \"Morphological Image Analysis: Principles and Applications\", Second Edition, Springer, 2003, Pierre Soille");
            References.Add("\"The watershed transform in ITK - discussion and new developments\" Insight Journal, Beare R., Lehmann G.");
        }
        #endregion

        #region ITK
        public override void Evaluate()
        {

            //Set outputs
            Outputs["Out"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            // The filter is configured from the fields rather than the properties; both hold the
            // same values because the setters only store and invalidate.
            itk.simple.MorphologicalWatershedImageFilter Filter = new itk.simple.MorphologicalWatershedImageFilter();
            Filter.SetFullyConnected(fConnect);
            Filter.SetLevel(level);
            Filter.SetMarkWatershedLine(linesEnabled);

            List<Image> itkimageList = new List<Image>();
            List<Image> resultImageITK = new List<Image>();
            bool aborting = false;
            int images = inputImage.SizeT;
            // Each frame takes 100 / SizeT percent of the progress bar. For 2 frames, frame index
            // 1 at progress 0.4 reports 0.4*50 + 1*50 = 70.
            double stepSizePrecent = 100d / images;
            var count = 0;
            string exceptionMessage = null;

            for (int i = 0; i < inputImage.SizeT; i++)
                itkimageList.Add(inputImage.ToItkImage(i));

            foreach (itk.simple.Image img in itkimageList)
            {
                // The worker's Add runs while this thread only sleeps and polls, and the next
                // worker starts only after IsAlive turns false, so results stay in frame order.
                Thread runThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img));
                    }
                    catch (Exception ex)
                    {
                        // Stored so the exception can be raised on the calling thread after the
                        // worker exits.
                        exceptionMessage = ex.Message;
                    }
                }
                );
                runThread.Start();
                while (runThread.IsAlive)
                {
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * stepSizePrecent + count * stepSizePrecent);
                    // The local flag prevents repeated Abort calls while the node-level Aborting
                    // flag remains true.
                    if (Aborting & !aborting)
                    {
                        aborting = true;
                        Filter.Abort();
                    }
                }

                if (aborting)
                {
                    // Leaving the loop early discards the frames already segmented, because the
                    // check below skips the copy.
                    break;
                }

                if (exceptionMessage != null)
                    throw new Exception(exceptionMessage);
                count++;
            }

            Image4DFloat result = new Image4DFloat();
            if (!Aborting)
            {
                // The per-frame label images are written into an image laid out like the input,
                // using the unsigned-integer copy suited to label values.
                result = Image4D.CopyVoxelsAsUInt(inputImage, resultImageITK);
            }
            return result;
        }
        #endregion
    }
}
