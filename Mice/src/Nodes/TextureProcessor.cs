/*
 * Computes one texture statistic at a time from a gray-level co-occurrence matrix, returning two
 * results as a Vector2. Calculate is the entry point: it stores the supplied parameters and both
 * matrices in fields, checks that the matrix is a square single-slice image, and dispatches on the
 * requested statistic. Every statistic method reads those fields, so they are valid only after
 * Calculate has set them. Component 0 is built from GLCMImage with integer gray levels, and
 * component 1 from GLCMImageInvariant with levels divided by N and each term scaled by Delta,
 * DXPlusY or DXMinusY. Marginals, means and variances are read precomputed from the parameters
 * object.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Linq;

namespace Mice.Nodes
{
    class TextureProcessor
    {
        /// <summary>
        /// Selects which statistic Calculate returns; each member has a method of the same name.
        /// </summary>
        public enum Parameter
        {
            Contrast,
            Correlation,
            Dissimilarity,
            Energy,
            Homogeneity,
            InverseDifference,
            Entropy,
            MaximumProbability,
            SumOfSquaresVariance,
            SumAverage,
            SumVariance,
            SumEntropy,
            DifferenceVariance,
            DifferenceEntropy,
            InformationMeasureOfCorrelation1,
            InformationMeasureOfCorrelation2,
            Autocorrelation,
            ClusterShade,
            ClusterProminence,
            DifferenceAverage
        }

        /// <summary>
        /// Set on every Calculate call and read by all statistic methods for marginals, means, N
        /// and the step weights.
        /// </summary>
        TextureProcessorParameters Parameters;
        /// <summary>
        /// GLCM feeds component 0 and GLCMInvariant feeds component 1; both are replaced on every
        /// Calculate call.
        /// </summary>
        Image4DFloat GLCMInvariant,GLCM;

        /// <summary>
        /// Mean of the difference distribution: component 0 weights the difference i by
        /// PXMinusY[i], while component 1 uses (i + 1) / N as the level and multiplies each term by
        /// DXMinusY.
        /// </summary>
        Vector2 DifferenceAverage()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                toReturn[0] += i * Parameters.PXMinusY[i];
                toReturn[1] += ((i + 1) / Parameters.N * Parameters.PXMinusYDelta[i] * Parameters.DXMinusY);
            }
            return toReturn;
        }
        /// <summary>
        /// Fourth power of the centred sum of levels, so entries far from the mean in either
        /// direction dominate; component 1 repeats this on levels divided by N, centred on MuDelta
        /// and weighted by Delta.
        /// </summary>
        Vector2 ClusterProminence()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += Math.Pow(i + 1 - Parameters.Mu + (j + 1 - Parameters.Mu), 4) * GLCM[i, j];
                    toReturn[1] += Math.Pow((i + 1) / Parameters.N - Parameters.MuDelta + ((j + 1) / Parameters.N - Parameters.MuDelta), 4) * GLCMInvariant[i, j] * Parameters.Delta;
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Third power of the centred sum keeps the sign, so the result can be negative; with Mu =
        /// 2.5 and i = j = 0 the base is (1 - 2.5) + (1 - 2.5) = -3, contributing -27 times GLCM[0,
        /// 0].
        /// </summary>
        Vector2 ClusterShade()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += Math.Pow(i + 1 - Parameters.Mu + (j + 1 - Parameters.Mu), 3) * GLCM[i, j];
                    toReturn[1] += Math.Pow((i + 1) / Parameters.N - Parameters.MuDelta + ((j + 1) / Parameters.N - Parameters.MuDelta), 3) * GLCMInvariant[i, j] * Parameters.Delta;
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Expected product of the two 1-based levels; for i = 1 and j = 2 the weight is 2 * 3 = 6
        /// on GLCM[1, 2].
        /// </summary>
        Vector2 Autocorrelation()
        {
            Vector2 toReturn = new Vector2();

            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += (i + 1) * (j + 1) * GLCM[i, j];
                    toReturn[1] += (i + 1) / Parameters.N * ((j + 1) / Parameters.N) * GLCMInvariant[i, j] * Parameters.Delta;
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Builds a product-of-marginals entropy, then subtracts the joint entropy from Entropy()
        /// and maps the difference through sqrt(1 - exp(-2d)).
        /// </summary>
        Vector2 InformationMeasureOfCorrelation2()
        {
            Vector2 toReturn = new Vector2();
            double HXY2Invariant = 0, HXY2Normalized = 0;
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    // Terms with a zero marginal are skipped, because Math.Log(0) is negative
                    // infinity and multiplying it by zero gives NaN.
                    if (Parameters.PY[i] > 0 && Parameters.PY[j] > 0)
                    {
                        HXY2Invariant -= Parameters.PY[i] * Parameters.PY[j] * (Math.Log(Parameters.PY[i] * Parameters.PY[j]));
                    }
                    if (Parameters.PYDelta[i] > 0 && Parameters.PYDelta[j] > 0)
                    {
                        HXY2Normalized -= Parameters.PYDelta[i] * Parameters.PYDelta[j] * (Math.Log(Parameters.PYDelta[i] * Parameters.PYDelta[j])) * Parameters.Delta;
                    }
                }
            }

            Vector2 entropyVec = Entropy();

            // If the entropy difference is negative, exp gives more than 1, the Math.Sqrt argument
            // drops below zero and the component is NaN.
            toReturn[0] = Math.Sqrt(1 - Math.Exp(-2D * (HXY2Invariant - entropyVec[0])));
            toReturn[1] = Math.Sqrt(1 - Math.Exp(-2D * (HXY2Normalized - entropyVec[1])));

            return toReturn;
        }
        /// <summary>
        /// Joint entropy minus the cross-entropy against the product of marginals, divided by the
        /// row-marginal entropy HX; all three sums are gathered in one pass over the matrix.
        /// </summary>
        Vector2 InformationMeasureOfCorrelation1()
        {
            Vector2 toReturn = new Vector2();
            double HXInvariant = 0, HXNormalized = 0, HXY1Invariant = 0, HXY1Normalized = 0;

            for (int i = 0; i < GLCM.SizeX; i++)
            {
                // The zero checks keep Math.Log away from zero, where a 0 * -infinity term would
                // turn the whole sum into NaN.
                if (Parameters.PX[i] > 0)
                {
                    HXInvariant -= Parameters.PX[i] * Math.Log(Parameters.PX[i]);
                }
                if (Parameters.PXDelta[i] > 0)
                {
                    HXNormalized -= Parameters.PXDelta[i] * Math.Log(Parameters.PXDelta[i]) * Parameters.DXMinusY;
                }
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    if (Parameters.PX[i] > 0 && Parameters.PY[j] > 0)
                    {
                        HXY1Invariant -= GLCM[i, j] * Math.Log(Parameters.PX[i] * Parameters.PY[j]);
                    }
                    if (Parameters.PXDelta[i] > 0 && Parameters.PYDelta[j] > 0)
                    {
                        HXY1Normalized -= GLCMInvariant[i, j] * Math.Log(Parameters.PXDelta[i] * Parameters.PYDelta[j]) * Parameters.Delta;
                    }
                }
            }

            // When HX is zero, for example when every count falls in one row, the division gives
            // infinity or NaN rather than an exception.
            toReturn[0] = (Entropy()[0] - HXY1Invariant) / HXInvariant;
            toReturn[1] = (Entropy()[1] - HXY1Normalized) / HXNormalized;

            return toReturn;
        }
        /// <summary>
        /// The GLCM parameter hides the field and only its SizeX bounds the loop; the values come
        /// from the difference marginals PXMinusY and PXMinusYDelta.
        /// </summary>
        Vector2 DifferenceEntropy(Image4DFloat GLCM)
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                if (Parameters.PXMinusY[i] > 0)
                {
                    toReturn[0] -= Math.Log(Parameters.PXMinusY[i]) * Parameters.PXMinusY[i];
                }
                if (Parameters.PXMinusYDelta[i] > 0)
                {
                    toReturn[1] -= Math.Log(Parameters.PXMinusYDelta[i]) * Parameters.PXMinusYDelta[i] * Parameters.DXMinusY;
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Variance of the difference distribution around DifferenceAverage, so it repeats that
        /// method's full pass first; component 1 again uses (i + 1) / N as the level.
        /// </summary>
        Vector2 DifferenceVariance()
        {
            Vector2 toReturn = new Vector2();
            Vector2 differnceAverage = DifferenceAverage();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                toReturn[0] += Math.Pow(i - differnceAverage[0], 2) * Parameters.PXMinusY[i];
                toReturn[1] += Math.Pow((i + 1) / Parameters.N - differnceAverage[1], 2) * Parameters.PXMinusYDelta[i] * Parameters.DXMinusY;
            }

            return toReturn;
        }
        /// <summary>
        /// Entropy of the sum marginal, iterated over N * 2 slots, so PXPlusY and PXPlusYDelta must
        /// hold at least that many entries.
        /// </summary>
        Vector2 SumEntropy(Image4DFloat GLCM)
        {
            Vector2 toReturn = new Vector2();

            for (int i = 0; i < Parameters.N * 2; i++)
            {
                if (Parameters.PXPlusY[i] > 0)
                {
                    toReturn[0] -= Math.Log(Parameters.PXPlusY[i]) * Parameters.PXPlusY[i];
                }
                if (Parameters.PXPlusYDelta[i] > 0)
                {
                    toReturn[1] -= Math.Log(Parameters.PXPlusYDelta[i]) * Parameters.PXPlusYDelta[i] * Parameters.DXPlusY;
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Variance of the sum distribution around SumAverage, which is computed first; Index = i +
        /// 2 because the smallest sum of two 1-based levels is 1 + 1 = 2.
        /// </summary>
        Vector2 SumVariance()
        {
            Vector2 toReturn = new Vector2();
            Vector2 sumAverage = SumAverage();

            double Index = 0d;
            for (int i = 0; i < Parameters.N * 2; i++)
            {
                Index = i + 2;
                toReturn[0] += Math.Pow(Index - sumAverage[0], 2) * Parameters.PXPlusY[i];
                // Index - 1 is mapped onto [0, 2] relative to 2N - 1. With N = 4 and i = 0, this
                // gives 2/7.
                toReturn[1] += Math.Pow(2 * (Index - 1) / (2 * Parameters.N - 1) - sumAverage[1], 2) * Parameters.PXPlusYDelta[i] * Parameters.DXPlusY;
            }

            return toReturn;
        }
        /// <summary>
        /// Mean of the sum distribution over N * 2 slots; component 0 uses the raw sum Index, and
        /// component 1 rescales Index - 1 by 2 / (2N - 1), so with N = 4 and i = 6, Index = 8 maps
        /// to 2 * 7 / 7 = 2.
        /// </summary>
        Vector2 SumAverage()
        {
            double Index = 0d;
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < Parameters.N * 2; i++)
            {
                Index = i + 2;
                toReturn[0] += Index * Parameters.PXPlusY[i];
                toReturn[1] += 2 * (Index - 1) / (2 * Parameters.N - 1) * Parameters.PXPlusYDelta[i] * Parameters.DXPlusY;
            }

            return toReturn;
        }
        /// <summary>
        /// Each entry is weighted by 1 / (1 + (i - j)^2), so the diagonal counts in full and i = 0,
        /// j = 2 counts one fifth; component 1 divides the difference by N before squaring.
        /// </summary>
        Vector2 Homogeneity()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += GLCM[i, j] / (1 + Math.Pow(i - j, 2));
                    toReturn[1] += GLCMInvariant[i, j] / (1 + Math.Pow((i - j) / Parameters.N, 2)) * Parameters.Delta;
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Variance of the row level around Mu; j only walks the row so that each GLCM entry adds
        /// its weight to level i + 1.
        /// </summary>
        Vector2 SumOfSquaresVariance()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += (i + 1 - Parameters.Mu) * (i + 1 - Parameters.Mu) * GLCM[i, j];
                    toReturn[1] += (((i + 1) / Parameters.N - Parameters.MuDelta) * ((i + 1) / Parameters.N - Parameters.MuDelta) * GLCMInvariant[i, j] * Parameters.Delta);
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Covariance of the two 1-based levels divided by SigmaSquare; a zero SigmaSquare makes
        /// the 1d / factor infinite, and the sum becomes infinite or NaN.
        /// </summary>
        Vector2 Correlation()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += (1d / (Parameters.SigmaSquare)) * (i + 1 - Parameters.Mu) * (j + 1 - Parameters.Mu) * GLCM[i, j];
                    toReturn[1] += (1d / (Parameters.SigmaSquareDelta)) * ((i + 1) / Parameters.N - Parameters.MuDelta) * ((j + 1) / Parameters.N - Parameters.MuDelta) * GLCMInvariant[i, j] * Parameters.Delta;
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Squared level difference weighted by frequency; component 0 uses the raw indices, so i =
        /// 3 and j = 1 add 4 times GLCM[3, 1].
        /// </summary>
        Vector2 Contrast()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += GLCM[i, j] * Math.Pow(i - j, 2);
                    toReturn[1] += GLCMInvariant[i, j] * Math.Pow((i / Parameters.N) - (j / Parameters.N), 2) * Parameters.Delta;
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Uses the absolute difference rather than its square, giving 1 / (1 + |i - j|) so that i
        /// = 0, j = 2 counts one third.
        /// </summary>
        Vector2 InverseDifference()
        {
            Vector2 toReturn = new Vector2();

            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += GLCM[i, j] / (1 + Math.Abs(i - j));
                    toReturn[1] += (GLCMInvariant[i, j] / (1 + Math.Abs((i / Parameters.N) - (j / Parameters.N))) * Parameters.Delta);
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Frequency-weighted absolute level difference, the linear counterpart of Contrast.
        /// </summary>
        Vector2 Dissimilarity()
        {
            Vector2 toReturn = new Vector2();

            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    toReturn[0] += (GLCM[i, j] * Math.Abs(i - j));
                    toReturn[1] += ((GLCMInvariant[i, j] * Math.Abs((i / Parameters.N) - (j / Parameters.N))) * Parameters.Delta);
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Shannon entropy with the natural logarithm; the zero test keeps Math.Log(0) out of
        /// component 0.
        /// </summary>
        Vector2 Entropy()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    // The test reads only GLCM, so a nonzero GLCMInvariant entry that sits where
                    // GLCM is zero adds nothing to component 1.
                    if (GLCM[i, j] != 0)
                    {
                        toReturn[0] -= (GLCM[i, j] * Math.Log(GLCM[i, j]));
                        toReturn[1] -= (GLCMInvariant[i, j] * Math.Log(GLCMInvariant[i, j]) * Parameters.Delta);
                    }
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Sum of squared entries; skipping zero entries of GLCM leaves component 0 unchanged, and
        /// component 1 follows the same mask.
        /// </summary>
        Vector2 Energy()
        {
            Vector2 toReturn = new Vector2();
            for (int i = 0; i < GLCM.SizeX; i++)
            {
                for (int j = 0; j < GLCM.SizeY; j++)
                {
                    if (GLCM[i, j] != 0)
                    {
                        toReturn[0] += Math.Pow(GLCM[i, j], 2);
                        toReturn[1] += Math.Pow(GLCMInvariant[i, j], 2) * (Parameters.Delta);
                    }
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Largest value in each image, found with LINQ Max on the two image objects.
        /// </summary>
        Vector2 MaximumProbability()
        {
            return new Vector2(GLCM.Max(), GLCMInvariant.Max());
        }

        /// <summary>
        /// Must be called before any statistic method because it sets the shared fields; each call
        /// replaces the previous parameters.
        /// </summary>
        public Vector2 Calculate(Parameter pType, TextureProcessorParameters parameters)
        {
            Parameters = parameters;
            GLCMInvariant = parameters.GLCMImageInvariant;
            GLCM = parameters.GLCMImage;


            Vector2 toReturn = new Vector2();
            // Only a square matrix with one slice and one time point is accepted; anything else
            // throws before a statistic runs.
            if (GLCM.SizeX == GLCM.SizeY && GLCM.SizeZ == 1 && GLCM.SizeT == 1)
            {
                switch (pType)
                {
                    case Parameter.Contrast:
                        toReturn = Contrast();
                        break;
                    case Parameter.InverseDifference:
                        toReturn = InverseDifference();
                        break;
                    case Parameter.Dissimilarity:
                        toReturn = Dissimilarity();
                        break;
                    case Parameter.Entropy:
                        toReturn = Entropy();
                        break;
                    case Parameter.Energy:
                        toReturn = Energy();
                        break;
                    case Parameter.MaximumProbability:
                        toReturn = MaximumProbability();
                        break;
                    case Parameter.Correlation:
                        toReturn = Correlation();
                        break;
                    case Parameter.SumOfSquaresVariance:
                        toReturn = SumOfSquaresVariance();
                        break;
                    case Parameter.Homogeneity:
                        toReturn = Homogeneity();
                        break;
                    case Parameter.SumAverage:
                        toReturn = SumAverage();
                        break;
                    case Parameter.SumVariance:
                        toReturn = SumVariance();
                        break;
                    case Parameter.SumEntropy:
                        // Passes the field explicitly because this method takes the matrix as a
                        // parameter, unlike most others.
                        toReturn = SumEntropy(this.GLCM);
                        break;
                    case Parameter.DifferenceVariance:
                        toReturn = DifferenceVariance();
                        break;
                    case Parameter.DifferenceEntropy:
                        toReturn = DifferenceEntropy(this.GLCM);
                        break;
                    case Parameter.InformationMeasureOfCorrelation1:
                        toReturn = InformationMeasureOfCorrelation1();
                        break;
                    case Parameter.InformationMeasureOfCorrelation2:
                        toReturn = InformationMeasureOfCorrelation2();
                        break;
                    case Parameter.Autocorrelation:
                        toReturn = Autocorrelation();
                        break;
                    case Parameter.ClusterShade:
                        toReturn = ClusterShade();
                        break;
                    case Parameter.ClusterProminence:
                        toReturn = ClusterProminence();
                        break;
                    case Parameter.DifferenceAverage:
                        toReturn = DifferenceAverage();
                        break;
                    // Reached only for a Parameter value that has no case here, such as a cast
                    // integer outside the enum.
                    default:
                        throw new Exception("Unsupported texture parameter.");
                }
            }
            else
            {
                throw new Exception("Malformed GLCM.");
            }

            return toReturn;
        }
    }
}
