using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.LinearAlgebra;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Flips an image
    /// </summary>
    class NodeImageFlip : Node
    {
        /// <summary>
        /// The image type
        /// </summary>
        protected internal enum ImageType
        {
            /// <summary>
            /// Flip a mask
            /// </summary>
            Mask,
            /// <summary>
            /// Flip an image
            /// </summary>
            Image,
            /// <summary>
            /// Flip a complex image
            /// </summary>
            Complex
        }

        /// <summary>
        /// The input type
        /// </summary>
        [DisplayName("Image Type")]
        [Category("Data")]
        [Description("The type of image to flip.")]
        [Browsable(true)]
        public ImageType IType
        {
            get { return iType; }
            set
            {
                iType = value;
                Invalidate();
                UpdateIO();
            }
        }

        /// <summary>
        /// Controls how the output origin is computed.
        /// </summary>
        [DisplayName("Flip About Origin")]
        [Category("Flip")]
        [Description("Controls how the output origin is computed. If set the flip will occur about the origin of the axis, otherwise, the flip will occur about the center of the axis.")]
        [Browsable(true)]
        public bool FAO
        {
            get { return fAO; }
            set
            {
                fAO = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Whether to flip the X axis or not
        /// </summary>
        [DisplayName("Flip X-Axis")]
        [Category("Flip")]
        [Description("Flips the X-Axis.")]
        [Browsable(true)]
        public bool FX
        {
            get { return fX; }
            set
            {
                fX = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Whether to flip the Y axis or not
        /// </summary>
        [DisplayName("Flip Y-Axis")]
        [Category("Flip")]
        [Description("Flips the Y-Axis.")]
        [Browsable(true)]
        public bool FY
        {
            get { return fY; }
            set
            {
                fY = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Whether to flip the Z axis or not
        /// </summary>
        [DisplayName("Flip Z-Axis")]
        [Category("Flip")]
        [Description("Flips the Z-Axis.")]
        [Browsable(true)]
        public bool FZ
        {
            get { return fZ; }
            set
            {
                fZ = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The input type
        /// </summary>
        private ImageType iType = ImageType.Image;
        /// <summary>
        /// Whether to flip about the origin or about the center
        /// </summary>
        private bool fAO = true;
        /// <summary>
        /// Whether to flip the X axis or not
        /// </summary>
        private bool fX = true;
        /// <summary>
        /// Whether to flip the Y axis or not
        /// </summary>
        private bool fY = false;
        /// <summary>
        /// Whether to flip the Z axis or not
        /// </summary>
        private bool fZ = false;

        /// <summary>
        /// Default node constructor
        /// </summary>
        public NodeImageFlip()
        {
            Name = "Flip";
            NodeVersion = "0.1";
            ToolTip = "Flips an image across user specified axes. In terms of grid coordinates the image is flipped " +
                      "within the LargestPossibleRegion of the input image. As such, the LargestPossibleRegion of the output image is " +
                      "the same as the input. In terms of geometric coordinates, the output origin is such that the image is flipped with respect to the coordinate axes.";

            AddOutput<Types.Image4DFloat>("Out");
            AddInput<Types.Image4DFloat>("In");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        /// <summary>
        /// Updates the node inputs and outputs according to the image type
        /// </summary>
        private void UpdateIO()
        {
            // All ports are removed and rebuilt, so any existing links to "In" or "Out" are
            // dropped whenever the image type changes.
            RemoveAllIO();

            switch (iType)
            {
                case ImageType.Mask:
                    AddOutput<Types.Image4DBool>("Out");
                    AddInput<Types.Image4DBool>("In");
                    break;
                case ImageType.Image:
                    AddOutput<Types.Image4DFloat>("Out");
                    AddInput<Types.Image4DFloat>("In");
                    break;
                case ImageType.Complex:
                    AddOutput<Types.Image4DComplex>("Out");
                    AddInput<Types.Image4DComplex>("In");
                    break;
            }
            AddFieldInputs();
        }
        
        #region Evaluate_Function
        /// <summary>
        /// Evaluation function for the node
        /// </summary>
        public override void Evaluate()
        {
            switch (iType)
            {
                case ImageType.Mask:
                    var mask = Inputs["In"].GetValue<Types.Image4DBool>();
                    Outputs["Out"].SetValue(Flip(mask, fX, fY, fZ, fAO));
                    break;
                case ImageType.Image:               
                    var image = Inputs["In"].GetValue<Types.Image4DFloat>();
                    Outputs["Out"].SetValue(Flip(image, fX, fY, fZ, fAO));                 
                    break;
                case ImageType.Complex:
                    // A complex image is flipped as two float images, real and imaginary, with the
                    // same settings, then recombined so both parts stay aligned.
                    var realImage = Flip(Inputs["In"].GetValue<Types.Image4DComplex>().CloneReal(), fX, fY, fZ, fAO);
                    var imagImage = Flip(Inputs["In"].GetValue<Types.Image4DComplex>().CloneImaginary(), fX, fY, fZ, fAO);
                    Outputs["Out"].SetValue(NodeComplexGenerateImages.GenerateImages(realImage, imagImage));
                    break;                       
            }

            SetAllOutputsReady();
        }

        /// <summary>
        /// Flips the input image across the selected axes
        /// </summary>
        /// <param name="inputImage">The input float image</param>
        /// <param name="flipX">Whether or not to flip the x axis</param>
        /// <param name="flipY">Whether or not to flip the y axis</param>
        /// <param name="flipZ">Whether or not to flip the z axis</param>
        /// <param name="aboutOrigin">Flip the image about origin.</param>
        /// <returns></returns>
        public static Types.Image4DFloat Flip(Image4DFloat inputImage, bool flipX, bool flipY, bool flipZ, bool aboutOrigin)
        {
            // One filter instance is shared by every time point, so the flip axes and origin mode
            // are fixed for the whole call.
            var Filter = new itk.simple.FlipImageFilter();
            Filter.SetFlipAboutOrigin(aboutOrigin);
            // Only three axes are passed; each time point is flipped as its own 3D image, so time
            // order is never reversed.
            Filter.SetFlipAxes(new itk.simple.VectorBool(new[] { flipX, flipY, flipZ }));
            var inputImages = new List<itk.simple.Image>();
            var resultImageITK = new List<itk.simple.Image>();

            int count = 0;
            string exceptionMessage = null; // Check if exception happens
            // Each time point is converted to a separate ITK image first; with SizeT of zero the
            // list stays empty and the loop below never runs.
            for (int img = 0; img < inputImage.SizeT; img++)
            {
                inputImages.Add(inputImage.ToItkImage(img));
            }
            int total = inputImages.Count;
            double prc = 100.0 / total;
            foreach (var img in inputImages)
            {
                // The filter runs on a worker thread while this thread polls every 20 ms; only one
                // worker exists at a time, so results are appended in time-point order.
                var t = new System.Threading.Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(Filter.Execute(img));
                    }
                    catch (Exception e)
                    {
                        // Only the message is kept; the original exception type and stack trace
                        // are lost when it is rethrown below.
                        exceptionMessage = e.Message;
                    }
                });

                // Starting a thread that will run the itk function
                t.Start();
                while (t.IsAlive)
                {
                    System.Threading.Thread.Sleep(20);
                }

                // Wait until execute exists and itk image is added to the list
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }

                count++;
            }

            Image4DFloat resultImage = new Image4DFloat();           
            // CopyVoxels takes its geometry from the input image and its voxels from the flipped
            // list, so the list must hold exactly one image per time point in order.
            resultImage = Image4D.CopyVoxels(inputImage, resultImageITK);

            return resultImage;
        }

        /// <summary>
        /// Flips the input mask across the selected axes
        /// </summary>
        /// <param name="inputImage">The input mask</param>
        /// <param name="flipX">Whether or not to flip the x axis</param>
        /// <param name="flipY">Whether or not to flip the y axis</param>
        /// <param name="flipZ">Whether or not to flip the z axis</param>
        /// <param name="aboutOrigin">Flip the image about origin.</param>
        /// <returns></returns>
        public static Types.Image4DBool Flip(Image4DBool inputImage, bool flipX, bool flipY, bool flipZ, bool aboutOrigin)
        {
            var Filter = new itk.simple.FlipImageFilter();
            Filter.SetFlipAboutOrigin(aboutOrigin);
            Filter.SetFlipAxes(new itk.simple.VectorBool(new[] { flipX, flipY, flipZ }));
            // Unlike the float overload, the mask flip sets the ITK thread count explicitly to the
            // number of logical processors.
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);

            var inputImages = new List<itk.simple.Image>();
            var resultImageITK = new List<itk.simple.Image>();

            int count = 0;
            string exceptionMessage = null; // Check if exception happens
            for (int img = 0; img < inputImage.SizeT; img++)
            {
                inputImages.Add(inputImage.ToItkImage(img));
            }
            int total = inputImages.Count;
            double prc = 100.0 / total;
            // Same sequential worker-thread loop as the float overload; the order of additions to
            // resultImageITK matches the input time order.
            foreach (var img in inputImages)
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
                }

                // Wait until execute exists and itk image is added to the list
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }

                count++;
            }

            Image4DBool resultImage = new Image4DBool();
            // The output keeps the input's size and metadata; only the voxel data comes from the
            // flipped ITK images.
            resultImage = Image4D.CopyVoxels(inputImage, resultImageITK);

            return resultImage;
        }
        #endregion Evaluate_Function
    }
}
