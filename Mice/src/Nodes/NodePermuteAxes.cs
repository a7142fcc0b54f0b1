using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.LinearAlgebra;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Permutes the axes of an image
    /// </summary>
    class NodePermuteAxes : Node
    {
        /// <summary>
        /// The image type
        /// </summary>
        protected internal enum ImageType
        {
            /// <summary>
            /// Permute axes for a mask
            /// </summary>
            Mask,
            /// <summary>
            /// Permute axes for an image
            /// </summary>
            Image,
            /// <summary>
            /// Permute axes for a complex image
            /// </summary>
            Complex
        }

        /// <summary>
        /// The input type
        /// </summary>
        [DisplayName("Image Type")]
        [Category("Data")]
        [Description("The type of input image.")]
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
        /// Sets the new first axis
        /// </summary>
        [DisplayName("New First Axis")]
        [Category("Permute")]
        [Description("Sets the new first axis.")]
        [Browsable(true)]
        public int NFX
        {
            get { return nFX; }
            set
            {
                // Axes are numbered 1 to 3 here; values outside that range are ignored silently
                // and the previous value stays.
                if (value >= 1 && value < 4)
                {
                    nFX = value;
                    Invalidate();
                }
            }
        }
        
        /// <summary>
        /// Sets the new second axis
        /// </summary>
        [DisplayName("New Second Axis")]
        [Category("Permute")]
        [Description("Sets the new second axis.")]
        [Browsable(true)]
        public int NSX
        {
            get { return nSX; }
            set
            {
                if (value >= 1 && value < 4)
                {
                    nSX = value;
                    Invalidate();                         
                }
            }
        }
        
        /// <summary>
        /// Sets the new third axis
        /// </summary>
        [DisplayName("New Third Axis")]
        [Category("Permute")]
        [Description("Sets the new third axis.")]
        [Browsable(true)]
        public int NTX
        {
            get { return nTX; }
            set
            {
                if (value >= 1 && value < 4)
                {
                    nTX = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The input type
        /// </summary>
        private ImageType iType = ImageType.Image;
        /// <summary>
        /// The new order of axes
        /// </summary>
        private int nFX = 1;
        private int nSX = 2;
        private int nTX = 3;
        /// <summary>
        /// Default node constructor
        /// </summary>
        public NodePermuteAxes()
        {
            Name = "Permute Axes";
            NodeVersion = "0.1";
            ToolTip = "Permutes the image axes according to a user specified order.";

            // Create inputs and outputs
            UpdateIO();

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        /// <summary>
        /// Updates the node inputs and outputs according to the image type
        /// </summary>
        private void UpdateIO()
        {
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
                    Outputs["Out"].SetValue(Permute(Inputs["In"].GetValue<Types.Image4DBool>()));
                    break;
                case ImageType.Image:
                    Outputs["Out"].SetValue(Permute(Inputs["In"].GetValue<Types.Image4DFloat>()));
                    break;
                case ImageType.Complex:
                    // Real and imaginary parts go through the same axis order so the recombined
                    // complex image stays consistent.
                    var realImage = Permute(Inputs["In"].GetValue<Mice.Types.Image4DComplex>().CloneReal());
                    var imagImage = Permute(Inputs["In"].GetValue<Mice.Types.Image4DComplex>().CloneImaginary());
                    Outputs["Out"].SetValue(NodeComplexGenerateImages.GenerateImages(realImage, imagImage));
                    break;              
            }

            SetAllOutputsReady();
        }

        /// <summary>
        /// Permutes the axes of the input image according to the user selected order
        /// </summary>
        /// <param name="inputImage">The input float image</param>
        public Types.Image4DFloat Permute(Image4DFloat inputImage)
        {
            var Filter = new itk.simple.PermuteAxesImageFilter();
            // The 1-based axis numbers become ITK's 0-based order, e.g. 2,1,3 becomes {1,0,2},
            // which swaps X and Y; a repeated axis such as 1,1,3 is passed through as given.
            Filter.SetOrder(new itk.simple.VectorUInt32(new uint[] { (uint)(NFX - 1), (uint)(NSX - 1), (uint)(NTX - 1) }));
            var inputImages = new List<itk.simple.Image>();
            var resultImageITK = new List<itk.simple.Image>();

            // Check if the filter has been aborted
            bool AbortCalled = false;
            string exceptionMessage = null; // Check if exception happens
            for (int img = 0; img < inputImage.SizeT; img++)
            {
                inputImages.Add(inputImage.ToItkImage(img));
            }
            int total = inputImages.Count;
            double prc = 100.0 / total;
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
                    // Abort is sent to the filter only once, even though the loop keeps polling
                    // until the worker thread ends.
                    if (Aborting && !AbortCalled)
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
            }
            // Copy into an rennoviaImage
            Image4DFloat resultImage = new Image4DFloat();
            // When aborting, an empty image is returned instead of copying possibly incomplete
            // results.
            if (!Aborting)
            {
                // Permuting can change the image dimensions; CopyVoxels takes them and the geometry
                // from the permuted image, and only name, metadata and time offsets from the input.
                resultImage = Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            return resultImage;
        }

        /// <summary>
        /// Permutes the axes of the input mask according to the user selected order
        /// </summary>
        /// <param name="inputImage">The input mask</param>
        public Types.Image4DBool Permute(Image4DBool inputImage)
        {
            var Filter = new itk.simple.PermuteAxesImageFilter();
            Filter.SetOrder(new itk.simple.VectorUInt32(new uint[] { (uint)(NFX - 1), (uint)(NSX - 1), (uint)(NTX - 1) }));
            // The mask overload sets the ITK thread count to the number of logical processors; the
            // float overload does not.
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);


            var inputImages = new List<itk.simple.Image>();
            var resultImageITK = new List<itk.simple.Image>();

            // Check if the filter has been aborted
            bool AbortCalled = false;
            string exceptionMessage = null; // Check if exception happens
            for (int img = 0; img < inputImage.SizeT; img++)
            {
                inputImages.Add(inputImage.ToItkImage(img));
            }
            int total = inputImages.Count;
            double prc = 100.0 / total;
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
                    if (Aborting && !AbortCalled)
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
            }
            // Copy into an rennoviaImage
            Image4DBool resultImage = new Image4DBool();
            if (!Aborting)
            {
                resultImage = Image4D.CopyVoxels(inputImage, resultImageITK);
            }
            return resultImage;
        }
        #endregion Evaluate_Function
    }
}
