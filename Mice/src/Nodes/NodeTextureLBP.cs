/*
 * Computes an 8-neighbour local binary pattern for each voxel, working inside planes of a chosen
 * orientation, and writes the codes into a volume laid out like the input. Evaluate loads the
 * input and an optional mask and calls Analyse. Analyse first copies the data into plane-ordered
 * arrays. It then compares each voxel with its eight in-plane neighbours to build an 8-bit code,
 * and can reduce that code to its smallest rotation. Voxels on a plane border, or with any
 * neighbour outside the mask, are left unwritten.
 */
using Mice.Types;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ImagePlane = Mice.Types.Image4D.ImagePlane;

namespace Mice.Nodes
{
    /// <summary>
    /// Calculates the local binary patterns of an image
    /// </summary>
    class NodeTextureLBP : Node
    {
        #region Node properties

        /// <summary>
        /// Chooses which two image axes form each plane. The remaining axis becomes the slice index
        /// n3 in Analyse.
        /// </summary>
        ImagePlane sliceOrient;

        bool rotInvar = true;
        /// <summary>
        /// The default is LessIsMore, the first enum member.
        /// </summary>
        LBPMethod method;

        [DisplayName("Orientation")]
        [Category("LBP")]
        [Browsable(true)]
        [Description("The orientation of the planes on which the LBP are created. X,Y,Z are the first, second and third dimensions of the image matrix volume, and not the physical coordinate directions.")]
        public ImagePlane SliceOrient
        {
            get { return sliceOrient; }
            set
            {
                sliceOrient = value;
                Invalidate();
            }
        }

        [DisplayName("Rotation Invariant")]
        [Category("LBP")]
        [Browsable(true)]
        [Description("Makes the LBP rotation invariant, by shifting each pattern in steps of one, a full rotation around the ceter voxel. This reduces the number of unique patterns from 256 to 36.")]
        public bool RotInvar
        {
            get { return rotInvar; }
            set
            {
                rotInvar = value;
                Invalidate();
            }
        }

        [DisplayName("Method")]
        [Category("LBP")]
        [Browsable(true)]
        [Description("'Less is more' sets a bit in the resulting number to 1 if the value of the current neighbour is larger than the voxel value. 'More is more' sets a bit in the resulting number to 1 if the value of the current neighbour is smaller than the voxel value.")]
        public LBPMethod Method
        {
            get { return method; }
            set
            {
                method = value;
                Invalidate();
            }
        }

        #endregion

        /// <summary>
        /// Set in Evaluate from whether a mask is connected, and read by both parallel passes in
        /// Analyse.
        /// </summary>
        bool useMask;

        public NodeTextureLBP()
        {
            Name = "Texture";
            Description = "Local Binary Pattern";
            ToolTip = "Calculates the 8 bit local binary patterns (LBP) texture measure using the closest 8 neighbors to each pixel.";
            NodeVersion = "0.1";


            AddOutput<Image4DFloat>("LBP Image");
            AddInput<Image4DFloat>("Input");
            AddInputOptional<Image4DBool>("Mask");
            References.Add("Ojala, T., Pietikainen, M. & Harwood, D. Performance evaluation of texture measures with classification based on Kullback discrimination of distributions. Pattern Recognition, 1994. Vol. 1 - Conf. A Comput. Vis. amp; Image Process. Proc. 12th IAPR Int. Conf. 1, 582–585 vol.1 (1994).");
        }



        public override void Evaluate()
        {
            useMask = Inputs["Mask"].HasConnectedNodes();

            Image4DFloat img = Inputs["Input"].GetValue<Image4DFloat>();
            // An empty placeholder when no mask is connected. Analyse indexes it only when useMask
            // is true.
            Image4DBool mask = new Image4DBool();
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!mask.IsSizeCompatible3D(img))
                { throw new Exception("Mask size not compatible with image data."); }
            }

            Analyse(img, mask);
            SetAllOutputsReady();
        }

        void Analyse(Image4DFloat input, Image4DBool mask)
        {
            // The eight offsets walk once around the centre voxel in order, starting at (1, 0).
            // Because of this, bit i always belongs to the same neighbour, and rotating the bits
            // is the same as rotating the neighbourhood.
            int numOfPoints = 8;
            int[] indexPointsX = new int[numOfPoints];
            int[] indexPointsY = new int[numOfPoints];
            indexPointsX[0] = 1;
            indexPointsX[1] = 1;
            indexPointsX[2] = 0;
            indexPointsX[3] = -1;
            indexPointsX[4] = -1;
            indexPointsX[5] = -1;
            indexPointsX[6] = 0;
            indexPointsX[7] = 1;

            indexPointsY[0] = 0;
            indexPointsY[1] = -1;
            indexPointsY[2] = -1;
            indexPointsY[3] = -1;
            indexPointsY[4] = 0;
            indexPointsY[5] = 1;
            indexPointsY[6] = 1;
            indexPointsY[7] = 1;

            // The offsets range from −1 to 1, so these extremes give a one-voxel border where the
            // full neighbourhood is not available.
            int xMin = indexPointsX.Min();
            int xMax = indexPointsX.Max();
            int yMin = indexPointsY.Min();
            int yMax = indexPointsY.Max();

            int n1 = input.SizeX;
            int n2 = input.SizeY;
            int n3 = input.SizeZ;
            // With XZ, planes are SizeX by SizeZ and there are SizeY of them. With YZ, planes are
            // SizeY by SizeZ and there are SizeX of them.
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


            double[,,] resampledImageDouble = new double[n1, n2, n3];
            bool[,,] resampledImageMask = new bool[n1, n2, n3];

            Image4DFloat result = input.CloneEmpty3D(input.Name + " LBP");

            // One progress step is reported per x in each of the two passes, which gives n1·2
            // steps in total.
            SetMaxProgressSteps(n1 * 2);
            // 2 loops for easier reading
            for (int x = 0; x < n1; x++)
            {
                if (Aborting) { break; }
                // Each iteration writes only cells with its own y, so the parallel writes do not
                // overlap.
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
                                    impix = input[z, x, y];
                                    if (useMask)
                                    {
                                        maskpix = mask[z, x, y] ? 1 : 0;
                                    }
                                    break;
                            }

                            resampledImageDouble[x, y, z] = impix;
                            // Voxels outside the mask stay false. With no mask the array is never
                            // read, because every test checks useMask first.
                            if (useMask && maskpix > 0)
                            {
                                resampledImageMask[x, y, z] = true;
                            }
                        }

                    if (Aborting) { state.Break(); }
                });
                ProgressStep();
            }

            for (int x = 0; x < n1; x++)
            {
                if (Aborting) { break; }
                Parallel.For(0, n2, (y, state) =>
                    {
                        // The bit buffers are created per y iteration, so parallel iterations
                        // never share them. Every bit is overwritten for each voxel that is kept.
                        BitArray bitsarr = new BitArray(numOfPoints);
                        int[] temparr = new int[1];
                        for (int z = 0; z < n3; z++)
                        {
                            if (!useMask || (useMask && resampledImageMask[x, y, z]))
                            {
                                // Voxels in the first or last row or column of a plane are
                                // skipped, so their result is not written.
                                if (x + xMin > -1 && x + xMax < n1 && y + yMin > -1 && y + yMax < n2)
                                {
                                    bool continueFlag = false;
                                    for (int i = 0; i < numOfPoints; i++)
                                    {
                                        // If any neighbour lies outside the mask, the loop stops
                                        // and the voxel gets no code.
                                        continueFlag = useMask && !resampledImageMask[x + indexPointsX[i], y + indexPointsY[i], z];
                                        if (continueFlag)
                                        { break; }
                                        if (method == LBPMethod.LessIsMore)
                                        {
                                            // A neighbour equal to the centre voxel gives a 0 bit
                                            // under both methods.
                                            bitsarr[i] = resampledImageDouble[x + indexPointsX[i], y + indexPointsY[i], z] > resampledImageDouble[x, y, z];
                                        }
                                        if (method == LBPMethod.MoreIsMore)
                                        {
                                            bitsarr[i] = resampledImageDouble[x + indexPointsX[i], y + indexPointsY[i], z] < resampledImageDouble[x, y, z];
                                        }

                                    }
                                    if (!continueFlag)    // no mask or data is within mask
                                    {
                                        int[] temp1 = new int[1];
                                        // BitArray.CopyTo into an int array puts bit 0 in the
                                        // least significant place, so the code is the sum of 2^i
                                        // over the set bits and ranges from 0 to 255.
                                        bitsarr.CopyTo(temp1, 0);
                                        // Eight rotations bring the pattern back to where it
                                        // started, and the smallest value seen is kept. For
                                        // example, 6 (bits 1 and 2) rotates to 3 and then to 129,
                                        // so the kept value is 3.
                                        if (rotInvar)
                                        {
                                            for (int i = 0; i < numOfPoints; i++)
                                            {
                                                RotateLeft(bitsarr);
                                                bitsarr.CopyTo(temparr, 0);
                                                if (temparr[0] < temp1[0])
                                                {
                                                    temp1[0] = temparr[0];
                                                }
                                            }
                                        }

                                        // The code is written back in the input's axis order,
                                        // reversing the mapping used when the data was read.
                                        switch (sliceOrient)
                                        {
                                            case ImagePlane.XY:
                                                result[x, y, z] = (float)temp1[0];
                                                break;
                                            case ImagePlane.XZ:
                                                result[x, z, y] = (float)temp1[0];
                                                break;
                                            case ImagePlane.YZ:
                                                result[z, x, y] = (float)temp1[0];
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        if (Aborting) { state.Break(); }
                    });
                ProgressStep();
            }
            Outputs["LBP Image"].SetValue(result);
        }
        /// <summary>
        /// Moves each bit to the next lower index and wraps bit 0 round to the top. For the packed
        /// integer this is a rotation to the right by one bit.
        /// </summary>
        private void RotateLeft(BitArray array)
        {
            bool temp = array[0];

            for (int i = 0; i < array.Length - 1; i++)
            {
                array[i] = array[i + 1];
            }
            array[(array.Length - 1)] = temp;
        }

        public enum LBPMethod
        {
            LessIsMore,
            MoreIsMore,
        }
    }
}
