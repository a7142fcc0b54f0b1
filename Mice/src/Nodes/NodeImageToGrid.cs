/*
 * Builds a synthetic grid image in the physical space of the input image, using SimpleITK's
 * GridImageSource. Evaluate hands the input to ITKFilter. ITKFilter copies direction, origin,
 * spacing and size from the input, in 3D or, when SizeZ is 1, for the first two axes only. It then
 * applies the offset, grid spacing, sigma and value settings and runs the source on a worker
 * thread while polling for abort. The single generated volume is repeated for each time point of
 * the input to form the 4D output.
 */
using System.Threading;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    // A node part defines the basics of a node. It has an Evaluate() method that gets run when the flowchart is run.
    class NodeImageToGrid : Node
    {
        #region PublicProperties
        // Use [DisplayName()] to display a different name in the property list than the real field name.
        double sigma;

        [DisplayName("Sigma")]
        [Category("Grid")]
        [Browsable(true)]
        [Description("The standard deviation of the low pass filter applied to the grid. Must be larger than 0.")]
        public double Sigma
        {
            get { return this.sigma; }
            // Stored as given and handed to SetSigma when the grid is built.
            set { sigma = value; Invalidate(); }
        }

        // Introduce some properities that are shown on the node. Note that if any property is
        // changed the node will recalculate in the flowchart.
        [DisplayName("Value")]
        [Category("Grid")]
        [Browsable(true)]
        [Description("The voxel value in spaces between grid lines. The value in the grid lines is always 0.")]
        public double Scale
        {
            get { return this.scale; }
            set { scale = value; Invalidate(); }
        }
        /// <summary>
        /// Passed to SetScale as the value filled in between grid lines.
        /// </summary>
        double scale;

        [DisplayName("Offset X (mm)")]
        [Category("Grid")]
        [Browsable(true)]
        [Description("Offset in mm of the first grid line in X-direction. Offset can be negative, but the grid is not generated further than the extent of the original image so this is not recommended.")]
        public double CX
        {
            get { return this.cX; }
            set { cX = value; Invalidate(); }
        }
        /// <summary>
        /// Offsets are in mm and go to SetGridOffset; CZ is used only when the image has more than
        /// one slice.
        /// </summary>
        double cX;

        [DisplayName("Offset Y (mm)")]
        [Category("Grid")]
        [Browsable(true)]
        [Description("Offset in mm of the first grid line in Y-direction. Offset can be negative, but the grid is not generated further than the extent of the original image so this is not recommended.")]
        public double CY
        {
            get { return this.cY; }
            set { cY = value; Invalidate(); }
        }
        double cY;

        [DisplayName("Offset Z (mm)")]
        [Category("Grid")]
        [Browsable(true)]
        [Description("Offset in mm of the first grid line in Y-direction. Offset can be negative, but the grid is not generated further than the extent of the original image so this is not recommended.")]
        public double CZ
        {
            get { return this.cZ; }
            set { cZ = value; Invalidate(); }
        }
        double cZ;

        [DisplayName("Spacing X (mm)")]
        [Category("Grid")]
        [Browsable(true)]
        [Description("Spacing in mm between center of grid lines in X-direction.")]
        public double SPX
        {
            get { return this.spX; }
            // Zero or negative spacings are ignored and the previous value is kept, so grid
            // spacing stays above zero.
            set { if (value > 0) { spX = value; Invalidate(); } }
        }
        double spX;

        [DisplayName("Spacing Y (mm)")]
        [Category("Grid")]
        [Browsable(true)]
        [Description("Spacing in mm between center of grid lines in Y-direction.")]
        public double SPY
        {
            get { return this.spY; }
            set { if (value > 0) { spY = value; Invalidate(); } }
        }
        double spY;

        [DisplayName("Spacing Z (mm)")]
        [Category("Grid")]
        [Browsable(true)]
        [Description("Spacing in mm between center of grid lines in Z-direction.")]
        public double SPZ
        {
            get { return this.spZ; }
            set { if (value > 0) { spZ = value; Invalidate(); } }
        }
        double spZ;

        #endregion

        public NodeImageToGrid() : base()
        {
            // ====================================================================
            // Define node meta-data here
            // ====================================================================
            // Display name of the node
            Name = "Grid";
            ToolTip = "Generates a grid in the attached image space.";

            NodeVersion = "0.1";

            // Pre-define data output plugs
            AddOutput<Image4DFloat>("Grid");

            // Pre-define data input plugs
            AddInput<Image4DFloat>("Image");

            // Citation list for ITK or other libraries used
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

            // Initialize internal values and Set default properties.
            cX = 0; cY = 0; cZ = 0;
            // Defaults: grid lines every 10 mm on each axis with zero offsets, value 1 and sigma
            // 0.1.
            spX = 10; spY = 10; spZ = 10;
            scale = 1;
            sigma = 0.1;
        }

        // Evaluate() runs in a separate thread from the main thread. Use it to calculate and save your outputs.
        public override void Evaluate()
        {
            // The input supplies geometry and the number of time points; the grid does not depend
            // on its voxel values.
            Image4DFloat inputImage = Inputs["Image"].GetValue<Image4DFloat>();
            Outputs["Grid"].SetValue(ITKFilter(inputImage));

            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage)
        {
            // Execute ITK Filter
            itk.simple.GridImageSource Filter = new itk.simple.GridImageSource();
            // A single-slice image is treated as 2D, and every vector passed to the filter then
            // needs two entries instead of three.
            if (inputImage.SizeZ > 1)
            {
                Filter.SetDirection(new itk.simple.VectorDouble( inputImage.Orientation.ToArrayColumnMajor()));
                Filter.SetOrigin(new itk.simple.VectorDouble(inputImage.Position.ToArray()));
                Filter.SetSpacing(new itk.simple.VectorDouble(inputImage.VoxelSize.ToArray()));
                Filter.SetSize(new itk.simple.VectorUInt32( new uint[3] { (uint)inputImage.SizeX, (uint)inputImage.SizeY, (uint)inputImage.SizeZ } ));
                Filter.SetGridOffset(new itk.simple.VectorDouble(new double[3] { cX, cY, cZ }));
                Filter.SetGridSpacing(new itk.simple.VectorDouble(new double[3] { spX, spY, spZ }));
            }
            else
            {
                // The 3x3 orientation is column-major, so index = column*3 + row. Indices 0, 1, 3
                // and 4 are therefore rows 0 and 1 of columns 0 and 1, the upper-left 2x2 block.
                double[] oTemp = inputImage.Orientation.ToArrayColumnMajor();
                
                Filter.SetDirection(new itk.simple.VectorDouble
                {
                    oTemp[0],
                    oTemp[1],
                    oTemp[3],
                    oTemp[4]
                });
                Filter.SetOrigin(new itk.simple.VectorDouble
                {
                    inputImage.Position[0],
                    inputImage.Position[1]
                });
                Filter.SetSpacing(new itk.simple.VectorDouble
                {
                    inputImage.VoxelSize[0],
                    inputImage.VoxelSize[1]
                });
                Filter.SetSize(new itk.simple.VectorUInt32( new uint[2] { (uint)inputImage.SizeX, (uint)inputImage.SizeY }));
                // In 2D the Z offset and Z spacing are not used.
                Filter.SetGridOffset(new itk.simple.VectorDouble( new double[2] { cX, cY }));
                Filter.SetGridSpacing(new itk.simple.VectorDouble( new double[2] { spX, spY })  );
            }
            Filter.SetSigma(sigma);
            Filter.SetScale(scale);

            // Run the filter, use a thread to be able to send updates if supported.
            itk.simple.Image resultImageITK = null;
            var isAborting = false;

            string exceptionMessage = null;
            // Execute runs on a worker so this thread can keep polling Aborting. Exceptions are
            // caught inside the worker, because an unhandled exception on a worker thread would
            // end the process.
            var runThread = new Thread(() =>
            {
                try
                {
                    resultImageITK = Filter.Execute();
                }
                catch (Exception e)
                {
                    // Only the message is carried back; it is rethrown on the calling thread after
                    // the worker has finished.
                    exceptionMessage = e.Message;
                }
            });
            runThread.Start();

            // Monitor for aborting the run.
            while (runThread.IsAlive == true)
            {
                // Polls every 20 ms; isAborting ensures Abort is sent to the filter only once.
                Thread.Sleep(20);
                if (Aborting == true && isAborting == false)
                {
                    isAborting = true;
                    Filter.Abort();
                }
            }

            if (exceptionMessage !=null)
            {
                throw new Exception(exceptionMessage);
            }

            List<itk.simple.Image> resultImages = new List<itk.simple.Image>();
            // The same ITK image object is added once per time point, so every frame gets an
            // identical grid.
            for (int t = 0; t < inputImage.SizeT; t++)
            {
                resultImages.Add(resultImageITK);
            }

            Image4DFloat outputImage = new Image4DFloat();
            // After an abort the method returns a new, empty Image4DFloat instead of copying
            // voxels.
            if (Aborting == false) { outputImage = Image4D.CopyVoxels(inputImage, resultImages); }

            return outputImage;
        }
    }
}
