/*
 * Computes four symmetric grey-level co-occurrence matrices (horizontal, vertical and the two
 * diagonals) for an image volume, and also outputs the quantized image they are built from.
 * Evaluate checks the window settings and the mask size, then calls Analyse. Analyse copies the
 * input into arrays ordered so that every plane is indexed (x, y) and the slice is z. It quantizes
 * these values into NumBins levels using a global, per-slice or fixed window. It then counts
 * neighbour pairs inside each plane, adds the counts over all slices, and normalizes each matrix
 * to sum to one. The useMask field is set in Evaluate and read throughout Analyse, and Analyse can
 * switch it on as well.
 */
using Mice.Types;
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using ImagePlane = Mice.Types.Image4D.ImagePlane;

namespace Mice.Nodes
{
    /// <summary>
    /// Texture calculations based on the Grey Level Cooccurence Matrix GLCM
    /// </summary>
    class NodeTextureGLCM : Node
    {
        #region Node properties

        /// <summary>
        /// Chooses which two image axes form each plane. The remaining axis becomes the slice index
        /// n3 in Analyse.
        /// </summary>
        ImagePlane sliceOrient;
        /// <summary>
        /// Number of quantization levels, which is also the side length of every output matrix.
        /// </summary>
        int numBins = 64;
        bool resbyslice = false;
        bool fixedWin = false;
        /// <summary>
        /// Only read when fixedWin is also true. Voxels outside the window then leave the mask
        /// instead of being clamped to the window limits.
        /// </summary>
        bool ignoreVoxWin = false;
        /// <summary>
        /// winMin and winMax are used for quantization only when fixedWin is set, but Evaluate
        /// checks their order on every run.
        /// </summary>
        double winMin = 0.0f;
        double winMax = 1.0f;

        [DisplayName("Orientation")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The orientation of the planes on which the GLCMs are created. X,Y,Z are the first, second and third dimensions of the image matrix volume, and not the physical coordinate directions.")]
        public ImagePlane SliceOrient
        {
            get { return sliceOrient; }
            set
            {
                sliceOrient = value;
                Invalidate();
            }
        }

        [DisplayName("Bins")]
        [Category("Quantization")]
        [Browsable(true)]
        [Description("The number of gray levels in the quantized image, which determines the size of the GLCM.")]
        public int NumBins
        {
            get { return numBins; }
            set
            {
                // Only 4 to 4096 levels are accepted. Any other value is dropped without a
                // message, so the old count stays and Invalidate is not called.
                if (value < 4097 && value > 3)
                {
                    numBins = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Slicewise max-min")]
        [Category("Quantization")]
        [Browsable(true)]
        [Description("Quantize the image slice by slice, using the min and max in each slice.")]
        public bool ResBySlice
        {
            get { return resbyslice; }
            set
            {
                resbyslice = value;
                Invalidate();
            }
        }

        [DisplayName("Use Fixed Window")]
        [Category("Quantization")]
        [Browsable(true)]
        [Description("Use a global min and max value when quantizing the image.")]
        public bool FixedWin
        {
            get { return fixedWin; }
            set
            {
                fixedWin = value;
                Invalidate();
            }
        }

        [DisplayName("Ignore Voxels Outside Window")]
        [Category("Quantization")]
        [Browsable(true)]
        [Description("Ignore Voxels that are smaller or larger than the quantization limits. If this is unchecked, they will be set to the quantization limits.")]
        public bool IgnoreVoxWin
        {
            get { return ignoreVoxWin; }
            set
            {
                ignoreVoxWin = value;
                Invalidate();
            }
        }

        [DisplayName("Fixed Window Min")]
        [Category("Quantization")]
        [Browsable(true)]
        [Description("The lower quantization limit.")]
        public double WinMin
        {
            get { return winMin; }
            set
            {
                winMin = value;
                Invalidate();
            }
        }

        [DisplayName("Fixed Window Max")]
        [Category("Quantization")]
        [Browsable(true)]
        [Description("The upper quantization limit.")]
        public double WinMax
        {
            get { return winMax; }
            set
            {
                winMax = value;
                Invalidate();
            }
        }

        #endregion

        /// <summary>
        /// True when a mask input is connected. Analyse also sets it to true when voxels outside a
        /// fixed window are to be ignored, so later loops test the per-voxel mask array.
        /// </summary>
        bool useMask;

        public NodeTextureGLCM()
        {
            Name = "Texture GLCM";
            Description = "Gray-Level Co-occurrence Matrix";
            ToolTip = "Calculates the Gray Level Co-occurrence Matrix of an image, or a region within an image defined by an input mask. " +
                "Symmetric GLCMs are created using the closes neighbor in the horizontal, vertical and two diagonal directions. " +
                "The resulting GLCM for the input volume in each direction is created by summing the GLCMs of each 2d plane. The direction of the plane can be set in the node settings.";
            NodeVersion = "0.1";
            ToolTip = "Generates a 2D gray-level co-occurrence matrix for each test direction in one slice orientation of the 3D image. ";            
            AddOutput<Image4DFloat>("Horizontal");
            AddOutput<Image4DFloat>("Vertical"); 
            AddOutput<Image4DFloat>("Diagonal Left");
            AddOutput<Image4DFloat>("Diagonal Right");
            AddOutput<Image4DFloat>("Quantized Image");
            AddInput<Image4DFloat>("Input");
            AddInputOptional<Image4DBool>("Mask");
            References.Add("Haralick, R. M., Shanmugam, K. & Dinstein, I. Textural Features for Image Classification. IEEE Trans. Syst. Man. Cybern. 3, 610–621 (1973).");

        }

        /// <summary>
        /// Rejects a reversed or empty window, loads the input and an optional mask, and runs
        /// Analyse. It marks all outputs ready even when Analyse returned early because of an
        /// abort.
        /// </summary>
        public override void Evaluate()
        {
            // This check runs even when FixedWin is off, so the default window of 0 to 1 must stay
            // ordered for the node to evaluate at all.
            if (winMax <= winMin)
            {
                throw new Exception("Maximum window value is smaller or equal to minimum window value.");
            }

            useMask = Inputs["Mask"].HasConnectedNodes();

            Image4DFloat img = Inputs["Input"].GetValue<Image4DFloat>();
            // An empty placeholder when no mask is connected. Analyse reads it only when useMask
            // is true, so the placeholder is never indexed.
            Image4DBool mask = new Image4DBool();
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                // The mask is compared with the image in three dimensions only, because Analyse
                // indexes both with three coordinates.
                if (!mask.IsSizeCompatible3D(img))
                { throw new Exception("Mask size not compatible with image data."); }
            }

            Analyse(img, mask);

            SetAllOutputsReady();          
        }       

        /// <summary>
        /// Runs the whole pipeline in order: copy into plane-ordered arrays, optional window
        /// masking, choice of min and max, quantization, pair counting and normalization. Every
        /// stage checks Aborting and returns before any output is set.
        /// </summary>
        void Analyse(Image4DFloat input,Image4DBool mask)
        {        
            int bs = 64;
            bs = NumBins;

            // Writes every quantization setting, and the mask name, into the names of the four
            // matrices, separated by semicolons, so results made with different settings can be
            // told apart.
            string addinfo = sliceOrient.ToString() + ";" + numBins.ToString() + ";" + resbyslice.ToString() + ";" + fixedWin.ToString() + ";" + winMin.ToString() + ";" + winMax.ToString() + ";" + ignoreVoxWin.ToString() + ";";
            if (useMask)
            { addinfo += mask.Name; }
            else
            { addinfo += " "; }

            // Each matrix is bs by bs. The first index is the bin of the centre voxel and the
            // second is the bin of its neighbour.
            Image4DFloat horizontal = Image4DFloat.CreateEmpty("Horizontal;" + addinfo, (ushort)bs, (ushort)bs);
            Image4DFloat vertical = Image4DFloat.CreateEmpty("Vertical;" + addinfo, (ushort)bs, (ushort)bs);
            Image4DFloat diagonalleft = Image4DFloat.CreateEmpty("Diagonal Left;" + addinfo, (ushort)bs, (ushort)bs);
            Image4DFloat diagonalright = Image4DFloat.CreateEmpty("Diagonal Right;" + addinfo, (ushort)bs, (ushort)bs);
            // Each matrix gets its own clone of the input metadata, so changing one does not
            // affect the others.
            horizontal.Metadata = input.Metadata.Clone();
            vertical.Metadata = input.Metadata.Clone();
            diagonalleft.Metadata = input.Metadata.Clone();
            diagonalright.Metadata = input.Metadata.Clone();

            // allocate 3D volume for image pre-processing
            Image4DFloat resampledImage = input.CloneEmpty3D(input.Name + " resampled");

            int[,,] resampledImageInt;
            // n1 and n2 span a plane and n3 counts the planes. For example, with XZ and an input
            // of 100×80×40, planes are 100×40 and there are 80 of them, read as input[x, z, y].
            int n1 = input.SizeX;
            int n2 = input.SizeY;
            int n3 = input.SizeZ;
            if (sliceOrient == ImagePlane.XZ)
            {
                n1 = input.SizeX;
                n2 = input.SizeZ;
                n3 = input.SizeY;
            }
            if (sliceOrient == ImagePlane.YZ)
            {
                n1 = input.SizeY;
                n2 = input.SizeZ;
                n3 = input.SizeX;
            }
            // All three arrays share the plane-ordered layout. The integer array holds bin
            // indices, the double array holds raw values that may later be clamped, and the bool
            // array holds the working mask.
            resampledImageInt = new int[n1, n2, n3];
            double[,,] resampledImageDouble = new double[n1, n2, n3];
            bool[,,] resampledImageMask = new bool[n1, n2, n3];                                   

            // Each Parallel.For iteration owns one y for the current x, so no two iterations write
            // the same array cell.
            for (int x = 0; x < n1; x++)
            {
                if (Aborting) { break; }
                Parallel.For(0, n2, (y, state) =>
                {
                    for (int z = 0; z < n3; z++)
                        {
                            float impix = 0;
                            float maskpix = 0;
                            switch (sliceOrient)
                            {
                                case ImagePlane.XY:
                                    impix = input[x, y, z];
                                    if (useMask)
                                    {
                                        maskpix = mask[x, y, z] ? 1 : 0;
                                    }
                                    break;
                                case ImagePlane.XZ:
                                    impix = input[x, z, y];
                                    if (useMask)
                                    {
                                        maskpix = mask[x, z, y] ? 1 : 0;
                                    }
                                    break;
                                case ImagePlane.YZ:
                                    // For YZ, the slice index z walks the first image axis, and x
                                    // and y walk the second and third.
                                    impix = input[z, x, y];
                                    if (useMask)
                                    {
                                        maskpix = mask[z, x, y] ? 1 : 0;
                                    }
                                    break;
                            }
                            resampledImageDouble[x, y, z] = impix;
                            // Voxels outside the mask keep the default false. With no mask
                            // connected, the array stays all false until the fixed-window step
                            // possibly fills it.
                            if (useMask && maskpix == 1)
                            {
                                resampledImageMask[x, y, z] = true;
                            }
                            if (Aborting) { state.Break(); }
                        }
                });
            }
            if (Aborting) { return; }

            // determine min and max
            double scanMin = double.MaxValue;
            // Starting min at double.MaxValue and max at double.MinValue lets the first voxel that
            // is counted replace both. newmax is the number of bins per unit of intensity.
            double scanMax = double.MinValue;
            double newmax = 0;
            if (fixedWin == true)
            {
                scanMin = WinMin;
                scanMax = WinMax;
                // For example, with 64 bins and a window of 0 to 1, newmax is 64, so each bin
                // covers an intensity width of 1/64.
                newmax = (double)bs / (scanMax - scanMin);
            }
            if (Aborting) { return; }

            // handle voxels outside quantization limits under the assumption that the mask was created before the limits were chosen
            if (fixedWin == true && ignoreVoxWin == true)
            {
                for (int z = 0; z < n3; z++)
                {
                    if (Aborting) { break; }
                    for (int x = 0; x < n1; x++)
                    {
                        if (Aborting) { break; }
                        for (int y = 0; y < n2; y++)
                        {
                            // With no mask connected, this test passes for every voxel, so the
                            // array ends up true exactly where a value lies inside the window.
                            if (!useMask || resampledImageMask[x, y, z])
                            {
                                if ((resampledImageDouble[x, y, z] < scanMin) || (resampledImageDouble[x, y, z] > scanMax))
                                {
                                    resampledImageMask[x, y, z] = false;
                                }
                                else
                                {
                                    resampledImageMask[x, y, z] = true;
                                }
                            }
                        }
                    }
                }
                // From here on, counting and quantization use only voxels that are inside the
                // window.
                useMask = true;
            }
            if (Aborting) { return; }

            // A fixed window takes precedence over the per-slice option. The global min and max
            // are found only when neither is set.
            if (resbyslice == false && fixedWin == false)
            {
                for (int z = 0; z < n3; z++)
                {
                    if (Aborting) { break; }
                    for (int x = 0; x < n1; x++)
                    {
                        if (Aborting) { break; }
                        for (int y = 0; y < n2; y++)
                        {
                            if (!useMask || resampledImageMask[x, y, z])
                            {
                                if (resampledImageDouble[x, y, z] < scanMin)
                                {
                                    scanMin = resampledImageDouble[x, y, z];
                                }
                                if (resampledImageDouble[x, y, z] > scanMax)
                                {
                                    scanMax = resampledImageDouble[x, y, z];
                                }
                            }
                        }
                    }
                }
                // If every counted voxel has the same value, the difference is zero and newmax
                // becomes infinite. The quantization step then skips every slice.
                newmax = (double)bs / (scanMax - scanMin);
            }
            if (Aborting) { return; }

            // loop through image slices and quantize data
            for (int z = 0; z < n3; z++)
            {
                if (Aborting) { break; }
                // In per-slice mode the limits are found again for each z from that slice's
                // counted voxels alone.
                if (resbyslice == true && fixedWin == false)
                {
                    scanMin = double.MaxValue;
                    scanMax = double.MinValue;
                    for (int x = 0; x < n1; x++)
                    {
                        if (Aborting) { break; }
                        for (int y = 0; y < n2; y++)
                        {
                            if (!useMask || resampledImageMask[x, y, z])
                            {
                                if (resampledImageDouble[x, y, z] < scanMin)
                                {
                                    scanMin = resampledImageDouble[x, y, z];
                                }
                                if (resampledImageDouble[x, y, z] > scanMax)
                                {
                                    scanMax = resampledImageDouble[x, y, z];
                                }
                            }
                        }
                    }
                    // For a slice with no counted voxels, max minus min overflows to negative
                    // infinity, so newmax is -0 and not infinity. The loop below then finds no
                    // voxel to write.
                    newmax = (double)bs / (scanMax - scanMin);
                }

                // An infinite newmax means a flat range. Those voxels keep bin 0 in the integer
                // array and are not written to the quantized image.
                if (!double.IsInfinity(newmax))
                {
                    for (int x = 0; x < n1; x++)
                    {
                        if (Aborting) { break; }
                        for (int y = 0; y < n2; y++)
                        {
                            if (!useMask || resampledImageMask[x, y, z])
                            {
                                // Clamping only changes values with a fixed window. Limits that
                                // were scanned from the same voxels already contain every value.
                                if (resampledImageDouble[x, y, z] > scanMax)
                                {
                                    resampledImageDouble[x, y, z] = scanMax;
                                }
                                if (resampledImageDouble[x, y, z] < scanMin)
                                {
                                    resampledImageDouble[x, y, z] = scanMin;
                                }
                                // This is floor((v − min)·newmax + 1) − 1. With 64 bins, min 0 and
                                // max 1, v = 0.5 gives floor(33) − 1 = 32, and v = 0 gives 0.
                                resampledImageInt[x, y, z] = (int)Math.Floor(resampledImageDouble[x, y, z] * newmax + 1 - scanMin * newmax) - 1;
                                // The top value lands exactly on bs, for example v = 1 gives 65 −
                                // 1 = 64, so it is moved into the last bin, 63.
                                if (resampledImageInt[x, y, z] == bs)
                                {
                                    resampledImageInt[x, y, z]--;
                                }
                                // Rounding in the floating-point formula can produce −1 at the
                                // lower limit, so the result is raised to bin 0.
                                if (resampledImageInt[x, y, z] < 0)
                                {
                                    resampledImageInt[x, y, z] = 0;
                                }

                                // The quantized image is written back in the input's own axis
                                // order, reversing the mapping used when the input was read.
                                switch (sliceOrient)
                                {
                                    case ImagePlane.XY:
                                        resampledImage[x, y, z] = (float)resampledImageInt[x, y, z];
                                        break;
                                    case ImagePlane.XZ:
                                        resampledImage[x, z, y] = (float)resampledImageInt[x, y, z];
                                        break;
                                    case ImagePlane.YZ:
                                        resampledImage[z, x, y] = (float)resampledImageInt[x, y, z];
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            if (Aborting) { return; }

            // One progress step is counted per plane during pair counting.
            SetMaxProgressSteps(n3);

            // Now get GLCMs
            for (int z = 0; z < n3; z++)
            {                
                if (Aborting) { break; }
                for (int y = 0; y < n2; y++)
                {                    
                    for (int x = 0; x < n1; x++)
                    {                       
                        // Each neighbour pair is met once from each of its two voxels, and each
                        // visit adds both [a,b] and [b,a]. So horizontal neighbours with bins 3
                        // and 5 add 2 to [3,5] and 2 to [5,3]. A pair counts only if both voxels
                        // pass the mask.
                        if (!useMask || resampledImageMask[x, y, z])
                        {
                            int currentPixel = resampledImageInt[x, y, z];                            
                                                        
                            // The bounds checks skip neighbours beyond the plane's edge. Pairs are
                            // never formed across slices, only within one z.
                            if (x < n1 - 1)
                            {
                                if (!useMask || resampledImageMask[x + 1, y, z])
                                {
                                    horizontal[currentPixel, resampledImageInt[x + 1, y, z]] += 1;
                                    horizontal[resampledImageInt[x + 1, y, z], currentPixel] += 1;
                                }
                            }
                            if (x > 0)
                            {
                                if (!useMask || resampledImageMask[x - 1, y, z])
                                {
                                    horizontal[currentPixel, resampledImageInt[x - 1, y, z]] += 1;
                                    horizontal[resampledImageInt[x - 1, y, z], currentPixel] += 1;
                                }
                            }
                            // Vertical pairs are the neighbours at y − 1 and y + 1 in the same
                            // column.
                            if (y > 0)
                            {
                                if (!useMask || resampledImageMask[x, y - 1, z])
                                {
                                    vertical[currentPixel, resampledImageInt[x, y - 1, z]] += 1;
                                    vertical[resampledImageInt[x, y - 1, z], currentPixel] += 1;
                                }
                            }
                            if (y < n2 - 1)
                            {
                                if (!useMask || resampledImageMask[x, y + 1, z])
                                {
                                    vertical[currentPixel, resampledImageInt[x, y + 1, z]] += 1;
                                    vertical[resampledImageInt[x, y + 1, z], currentPixel] += 1;
                                }
                            }
                            // Diagonal Left pairs voxels along the direction where x and y change
                            // together, at (x−1, y−1) and (x+1, y+1).
                            if (x > 0 && y > 0)
                            {
                                if (!useMask || resampledImageMask[x - 1, y - 1, z])
                                {
                                    diagonalleft[currentPixel, resampledImageInt[x - 1, y - 1, z]] += 1;
                                    diagonalleft[resampledImageInt[x - 1, y - 1, z], currentPixel] += 1;
                                }
                            }
                            if (x < n1 - 1 && y < n2 - 1)
                            {
                                if (!useMask || resampledImageMask[x + 1, y + 1, z])
                                {
                                    diagonalleft[currentPixel, resampledImageInt[x + 1, y + 1, z]] += 1;
                                    diagonalleft[resampledImageInt[x + 1, y + 1, z], currentPixel] += 1;
                                }
                            }
                            // Diagonal Right pairs voxels where x and y change in opposite
                            // directions, at (x+1, y−1) and (x−1, y+1).
                            if (x < n1 - 1 && y > 0)
                            {
                                if (!useMask || resampledImageMask[x + 1, y - 1, z])
                                {
                                    diagonalright[currentPixel, resampledImageInt[x + 1, y - 1, z]] += 1;
                                    diagonalright[resampledImageInt[x + 1, y - 1, z], currentPixel] += 1;
                                }
                            }
                            if (x > 0 && y < n2 - 1)
                            {
                                if (!useMask || resampledImageMask[x - 1, y + 1, z])
                                {
                                    diagonalright[currentPixel, resampledImageInt[x - 1, y + 1, z]] += 1;
                                    diagonalright[resampledImageInt[x - 1, y + 1, z], currentPixel] += 1;
                                }
                            }                            
                        }
                    }
                }
                // A progress step is reported once per completed plane, matching the count set
                // earlier.
                ProgressStep();
            }
            if (Aborting) { return; }

            // normalize
            double horizsum = horizontal.Sum();
            double vertsum = vertical.Sum();
            double diagsum = diagonalleft.Sum();
            double diagsum2 = diagonalright.Sum();
            // All four matrices are bs×bs, so a single index loop covers each of them. Dividing by
            // the total makes each matrix sum to one. If no pair was counted in a direction, its
            // total is zero and every entry in it becomes NaN.
            for (int i = 0; i < horizontal.Count; i++)
            {
                horizontal[i] = (float)((double)horizontal[i] / horizsum);
                vertical[i] = (float)((double)vertical[i] / vertsum);
                diagonalleft[i] = (float)((double)diagonalleft[i] / diagsum);
                diagonalright[i] = (float)((double)diagonalright[i] / diagsum2);
            }
            if (Aborting) { return; }

            // Outputs are set only when no abort happened. The quantized image holds bin indices
            // only where voxels were quantized.
            Outputs["Horizontal"].SetValue(horizontal);
            Outputs["Vertical"].SetValue(vertical);
            Outputs["Diagonal Left"].SetValue(diagonalleft);
            Outputs["Diagonal Right"].SetValue(diagonalright);            
            Outputs["Quantized Image"].SetValue(resampledImage);
        }
    }
}
