/*
 * Computes a moving-window GLCM texture map over every slice of an image in a chosen plane, with
 * an optional mask. Analyse first builds the window offset tables and then processes slices in
 * parallel. At each interior pixel it quantizes the surrounding window into NumBins levels through
 * GetResampledWindow, using either the window's own range or a fixed range. It then builds four
 * symmetric, normalised co-occurrence matrices along different neighbour directions. Each matrix
 * is reduced to one value by the selected TextureProcessor parameter, and the four values are
 * written into four output images.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeTextureAnalysisMVGLCM : Node
    {
        #region Properties
        /// <summary>
        /// Selects the slicing plane. Analyse remaps the slice dimensions and the slice count to
        /// match it.
        /// </summary>
        Image4D.ImagePlane sliceOrient;
        [DisplayName("Orientation"), Category("Node"), Browsable(true)]
        public Image4D.ImagePlane SliceOrient
        {
            get { return sliceOrient; }
            set
            {
                sliceOrient = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Selects which texture feature TextureProcessor computes from each co-occurrence matrix.
        /// </summary>
        TextureProcessor.Parameter param;
        [DisplayName("Parameter"), Category("Node"), Browsable(true)]
        public TextureProcessor.Parameter Param
        {
            get { return param; }
            set
            {
                param = value;
                Invalidate();
            }
        }

        bool fixedWin;
        [DisplayName("Use Fixed Window Levels"), Category("Quantization"), Browsable(true)]
        public bool FixedWin
        {
            get { return fixedWin; }
            set
            {
                fixedWin = value;
                Invalidate();
            }
        }

        double winMin;
        [DisplayName("Fixed Window Min"), Category("Quantization"), Browsable(true)]
        public double WinMin
        {
            get { return winMin; }
            set
            {
                // A minimum that is not below WinMax is ignored without invalidating. Together
                // with the WinMax setter, this keeps the fixed window from ever being flat.
                if (value < winMax)
                {
                    winMin = value;
                    Invalidate();
                }
            }
        }

        double winMax = 1.0;
        [DisplayName("Fixed Window Max"), Category("Quantization"), Browsable(true)]
        public double WinMax
        {
            get { return winMax; }
            set
            {
                if (value > winMin)
                {
                    winMax = value;
                    Invalidate();
                }
            }
        }

        int numBins = 64;
        [DisplayName("Bins"), Category("Quantization"), Browsable(true)]
        public int NumBins
        {
            get { return numBins; }
            set
            {
                // Accepts 4 to 4096 bins. The quantized levels run from 0 to NumBins - 1 and index
                // the NumBins × NumBins matrices.
                if (value < 4097 && value > 3)
                {
                    numBins = value;
                    Invalidate();
                }
            }
        }

        int msize;
        [DisplayName("Moving Window Size"), Category("Node"), Browsable(true)]
        public int MSize
        {
            get { return msize; }
            set
            {
                // Only odd sizes of 3 or more are accepted, so the window has a single centre
                // pixel.
                if (value % 2 == 1 && value > 2)
                {
                    msize = value;
                    Invalidate();
                }
            }
        }

        #endregion

        #region Constructors
        public NodeTextureAnalysisMVGLCM()
        {
            Name = "Texture";
            Description = "Moving GLCM";
            NodeVersion = "0.1";
            AllowInMenu = false;

            AddOutput<Image4DFloat>("Horizontal");
            AddOutput<Image4DFloat>("Vertical");
            AddOutput<Image4DFloat>("Diagonal Left");
            AddOutput<Image4DFloat>("Diagonal Right");

            AddInput<Image4DFloat>("Input");
            AddInputOptional<Image4DBool>("Mask");
            // The field is assigned directly, giving a default 5×5 window.
            msize = 5;
        }
        #endregion

        #region Methods
        public override void Evaluate()
        {
            // Get input
            Image4DFloat inputImage = Inputs["Input"].GetValue<Image4DFloat>();
            // This placeholder is replaced only when a mask is connected, and the mask must match
            // the input's size.
            Image4DBool maskImage = new Image4DBool();

            bool useMask = Inputs["Mask"].HasConnectedNodes();
            if (useMask)
            {
                maskImage = Inputs["Mask"].GetValue<Image4DBool>();
                if (!maskImage.IsSizeCompatible4D(inputImage))
                {
                    throw new Exception("Mask size not compatible with image data.");
                }
            }

            // Analyse and set outputs. 
            Analyse(inputImage, maskImage, useMask);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Filled by Analyse before the parallel loop starts and only read inside it, by
        /// GetResampledWindow.
        /// </summary>
        int[] indiciesX;
        int[] indiciesY;
        private void Analyse(Image4DFloat inputImage, Image4DBool maskImage, bool useMask)
        {
            Image4DFloat resultHor = inputImage.CloneEmpty();
            Image4DFloat resultVer = inputImage.CloneEmpty();
            Image4DFloat resultDiagL = inputImage.CloneEmpty();
            Image4DFloat resultDiagR = inputImage.CloneEmpty();

            indiciesX = new int[msize * msize];
            indiciesY = new int[msize * msize];
            // Largest index 
            int hs = (int)Math.Floor(msize / 2.0);

            int k = 0;
            // The y offsets run inside the x offsets. GetResampledWindow reads them in the same
            // order, so data[i, j] is the pixel at (x - hs + i, y - hs + j).
            for (int x = -hs; x <= hs; x++)
            {
                for (int y = -hs; y <= hs; y++)
                {
                    indiciesX[k] = x;
                    indiciesY[k] = y;
                    k++;
                }
            }

            // Analyse image
            int SX = inputImage.SizeX;
            int SY = inputImage.SizeY;
            int SZ = inputImage.SizeZ;

            // For the XZ plane, a slice spans SizeX by SizeZ and there are SizeY slices. For the
            // YZ plane, a slice spans SizeY by SizeZ and there are SizeX slices.
            if (sliceOrient == Image4D.ImagePlane.XZ)
            {
                SX = inputImage.SizeX;
                SY = inputImage.SizeZ;
                SZ = inputImage.SizeY;
            }
            if (sliceOrient == Image4D.ImagePlane.YZ)
            {
                SX = inputImage.SizeY;
                SY = inputImage.SizeZ;
                SZ = inputImage.SizeX;
            }

            int hSize = (int)Math.Floor(msize / 2.0);
            // Limits are adjusted to loop excluding the borders since these arent possible to evaluate, tumor structures will never be out here anyway.  
            int minX = hSize;
            int minY = hSize;
            // For SX = 100 and msize 5, x runs from 2 to 97, so the window reads columns 0 to 99
            // and stays in bounds.
            int maxX = SX - hSize;
            int maxY = SY - hSize;

            SetMaxProgressSteps(SZ);

            // Each slice is processed independently. Each iteration creates its own processor and
            // buffers and writes only its own slice of each result.
            Parallel.For(0, SZ, (slice, state) =>
            {
                var tp = new TextureProcessor();
                var slData = inputImage.GetSlice(slice, SliceOrient);
                var dHor = new float[SX, SY];
                var dVer = new float[SX, SY];
                var dDiagL = new float[SX, SY];
                var dDiagR = new float[SX, SY];

                // A 1×1 dummy that is never indexed when no mask is used, because the condition
                // below short-circuits first.
                var maskData = new bool[1, 1];
                if (useMask)
                {
                    maskData = maskImage.GetSlice(slice, SliceOrient);
                }

                for (int x = minX; x < maxX; x++)
                {
                    for (int y = minY; y < maxY; y++)
                    {
                        if (!useMask || maskData[x, y])
                        {
                            int[,] data = GetResampledWindow(slData, x, y);
                            Image4DFloat glcmHor = Image4DFloat.CreateEmpty("", numBins, numBins);
                            Image4DFloat glcmVer = Image4DFloat.CreateEmpty("", numBins, numBins);
                            Image4DFloat glcmDiagLeft = Image4DFloat.CreateEmpty("", numBins, numBins);
                            Image4DFloat glcmDiagRight = Image4DFloat.CreateEmpty("", numBins, numBins);
                            double kk = 0;
                            // The ranges keep i - 1, i + 1 and j + 1 inside the window. For msize
                            // 5 that gives 3 × 4 = 12 centre positions.
                            for (int i = 1; i < msize - 1; i++)
                            {
                                for (int j = 0; j < msize - 1; j++)
                                {
                                    // The upVal neighbour is one step along the first slice axis
                                    // and feeds glcmHor, while rightVal is one step along the
                                    // second axis and feeds glcmVer.
                                    int centerVal = data[i, j];
                                    int upVal = data[i + 1, j];
                                    glcmHor[centerVal, upVal] = glcmHor[centerVal, upVal] + 1;
                                    glcmHor[upVal, centerVal] = glcmHor[upVal, centerVal] + 1;

                                    int rightVal = data[i, j + 1];
                                    glcmVer[centerVal, rightVal] = glcmVer[centerVal, rightVal] + 1;
                                    glcmVer[rightVal, centerVal] = glcmVer[rightVal, centerVal] + 1;

                                    int upRightVal = data[i - 1, j + 1];
                                    glcmDiagLeft[centerVal, upRightVal] = glcmDiagLeft[centerVal, upRightVal] + 1;
                                    glcmDiagLeft[upRightVal, centerVal] = glcmDiagLeft[upRightVal, centerVal] + 1;

                                    int downRightVal = data[i + 1, j + 1];
                                    glcmDiagRight[centerVal, downRightVal] = glcmDiagRight[centerVal, downRightVal] + 1;
                                    glcmDiagRight[downRightVal, centerVal] = glcmDiagRight[downRightVal, centerVal] + 1;

                                    // Each position adds two symmetric counts to every matrix, so
                                    // kk reaches 24 for a 5×5 window.
                                    kk = kk + 2;
                                }
                            }
                            // Dividing by kk makes each matrix sum to 1, turning the counts into
                            // joint probabilities.
                            for (int i = 0; i < glcmHor.Count; i++)
                            {
                                glcmHor[i] = (float)(glcmHor[i] / kk);
                                glcmVer[i] = (float)(glcmVer[i] / kk);
                                glcmDiagLeft[i] = (float)(glcmDiagLeft[i] / kk);
                                glcmDiagRight[i] = (float)(glcmDiagRight[i] / kk);
                            }

                            // Only the first value that Calculate returns is kept for each
                            // direction.
                            dHor[x, y] = (float)tp.Calculate(param, new TextureProcessorParameters(glcmHor))[0];
                            dVer[x, y] = (float)tp.Calculate(param, new TextureProcessorParameters(glcmVer))[0];
                            dDiagL[x, y] = (float)tp.Calculate(param, new TextureProcessorParameters(glcmDiagLeft))[0];
                            dDiagR[x, y] = (float)tp.Calculate(param, new TextureProcessorParameters(glcmDiagRight))[0];
                        }
                    }
                }
                // Writes the whole slice. Border pixels and masked-out pixels keep the array
                // default of 0.
                resultHor.SetSlice(dHor, slice, SliceOrient);
                resultVer.SetSlice(dVer, slice, SliceOrient);
                resultDiagL.SetSlice(dDiagL, slice, SliceOrient);
                resultDiagR.SetSlice(dDiagR, slice, SliceOrient);
                ProgressStep();

                // Break stops scheduling later slices. The outputs are still set afterwards with
                // whatever slices have completed.
                if (Aborting)
                {
                    state.Break();
                }
            });

            Outputs["Horizontal"].SetValue(resultHor);
            Outputs["Vertical"].SetValue(resultVer);
            Outputs["Diagonal Left"].SetValue(resultDiagL);
            Outputs["Diagonal Right"].SetValue(resultDiagR);
        }

        /// <summary>
        /// Copies the msize × msize window centred on (x, y) and quantizes it to integer levels
        /// from 0 to NumBins - 1, so they can index the co-occurrence matrices.
        /// </summary>
        private int[,] GetResampledWindow(float[,] image, int x, int y)
        {
            int[,] resampled = new int[msize, msize];
            float[,] tempData = new float[msize, msize];
            int p = 0;

            // Get window
            for (int i = 0; i < msize; i++)
            {
                for (int j = 0; j < msize; j++)
                {
                    tempData[i, j] = image[x + indiciesX[p], y + indiciesY[p]];
                    p++;
                }
            }

            // Find window min and max if not defined. 
            double minInt = double.MaxValue;
            double maxInt = double.MinValue;

            // The fixed window replaces the per-window range, so every window shares the same
            // grey-level scale.
            if (FixedWin)
            {
                minInt = WinMin;
                maxInt = WinMax;
            }
            else
            {
                for (int i = 0; i < msize; i++)
                {
                    for (int j = 0; j < msize; j++)
                    {
                        if (tempData[i, j] < minInt) { minInt = tempData[i, j]; }
                        if (tempData[i, j] > maxInt) { maxInt = tempData[i, j]; }
                    }
                }
            }

            // A flat window would make the normaliser divide by zero, so every pixel is put in
            // the first bin instead.
            if (minInt == maxInt)
            {
                for (int i = 0; i < msize; i++)
                {
                    for (int j = 0; j < msize; j++)
                    {
                        resampled[i, j] = 0;
                    }
                }
                return resampled;
            }

            // Resample 
            double normalizer = 1 / ((maxInt - minInt) / (numBins - 1.0));
            if (!fixedWin)
            {
                for (int i = 0; i < msize; i++)
                {
                    for (int j = 0; j < msize; j++)
                    {
                        resampled[i, j] = Math.Abs((int)Math.Round((tempData[i, j] - minInt) * normalizer));
                    }
                }
            }
            else
            {
                // Need to clipp values if fixed window. 
                for (int i = 0; i < msize; i++)
                {
                    for (int j = 0; j < msize; j++)
                    {
                        if (tempData[i, j] > maxInt)
                        {
                            tempData[i, j] = (float)maxInt;
                        }
                        if (tempData[i, j] < minInt)
                        {
                            tempData[i, j] = (float)minInt;
                        }
                        resampled[i, j] = Math.Abs((int)Math.Round((tempData[i, j] - minInt) * normalizer));
                    }
                }
            }
            return resampled;
        }
        #endregion
    }
}
