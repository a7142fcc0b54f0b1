/*
 * Turns each normalized gray level co-occurrence matrix fed into the node into one row of Haralick
 * texture feature values in a data table. Evaluate gathers the feature switches that are on into a
 * list in a fixed order, and that one list sets both the column headers and the order of values in
 * every row, so the two stay aligned. For each input matrix it checks that the entries sum to one
 * and copies patient metadata and nine semicolon-separated fields from the matrix name. It then
 * builds a TextureProcessorParameters from the matrix and asks a new TextureProcessor for each
 * chosen feature. TextureProcessorParameters does the shared groundwork once per matrix: marginal
 * and sum/difference distributions, mean and variance, each in a plain form and a form scaled by
 * the matrix size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeTextureAnalyzeGLCM : Node
    {
        /// <summary>
        /// Backing field for DatasetName; Evaluate trims it and rejects an empty result, so a name
        /// made only of whitespace fails at evaluation time, not when it is set.
        /// </summary>
        private string datasetName;
        /// <summary>
        /// When true, Evaluate prefixes each feature column with "Invariant " and reads element 1
        /// of every TextureProcessor result instead of element 0.
        /// </summary>
        private bool inv;
        /// <summary>
        /// These System.ComponentModel attributes control how the property appears in a property
        /// grid: its label, its group ("Node" or "Features") and its help text.
        /// </summary>
        [DisplayName("Dataset Name")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The name or title of the data set.")]
        public string DatasetName
        {
            get
            {
                return datasetName;
            }
            set
            {
                // Every setter in this class calls Invalidate after storing the value, so any
                // change to a setting marks the node for re-evaluation.
                datasetName = value;
                Invalidate();
            }
        }
        [DisplayName("Gray Level Invariant Features")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Select if the resulting Haralick texture feature values should be invariant to the number of gray levels in the image. This is described in reference 4.")]
        public bool Inv
        {
            get
            {
                return inv;
            }
            set
            {
                inv = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Each feature switch from here on defaults to true, so a new node computes every feature
        /// until the user turns some off.
        /// </summary>
        private bool cont = true;
        [DisplayName("Contrast")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool Cont
        {
            get
            {
                return cont;
            }
            set
            {
                cont = value;
                Invalidate();
            }
        }
        private bool idiff = true;
        [DisplayName("Inverse Difference")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool IDiff
        {
            get
            {
                return idiff;
            }
            set
            {
                idiff = value;
                Invalidate();
            }
        }
        private bool ene = true;
        [DisplayName("Energy")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool Ene
        {
            get
            {
                return ene;
            }
            set
            {
                ene = value;
                Invalidate();
            }
        }
        private bool ent = true;
        [DisplayName("Entropy")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool Ent
        {
            get
            {
                return ent;
            }
            set
            {
                ent = value;
                Invalidate();
            }
        }
        private bool maxP = true;
        [DisplayName("Maximum Probability")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool MaxP
        {
            get
            {
                return maxP;
            }
            set
            {
                maxP = value;
                Invalidate();
            }
        }
        private bool corr = true;
        [DisplayName("Correlation")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool Corr
        {
            get
            {
                return corr;
            }
            set
            {
                corr = value;
                Invalidate();
            }
        }
        private bool sosVar = true;
        [DisplayName("Sum of Squares: Variance")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool SosVar
        {
            get
            {
                return sosVar;
            }
            set
            {
                sosVar = value;
                Invalidate();
            }
        }
        private bool homog = true;
        [DisplayName("Homogeneity")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool Homog
        {
            get
            {
                return homog;
            }
            set
            {
                homog = value;
                Invalidate();
            }
        }
        private bool dissim = true;
        [DisplayName("Dissimilarity")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool Dissim
        {
            get
            {
                return dissim;
            }
            set
            {
                dissim = value;
                Invalidate();
            }
        }
        private bool sumAvg = true;
        [DisplayName("Sum Average")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool SumAvg
        {
            get
            {
                return sumAvg;
            }
            set
            {
                sumAvg = value;
                Invalidate();
            }
        }
        private bool sumVar = true;
        [DisplayName("Sum Variance")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool SumVar
        {
            get
            {
                return sumVar;
            }
            set
            {
                sumVar = value;
                Invalidate();
            }
        }
        private bool sumEnt = true;
        [DisplayName("Sum Entropy")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool SumEnt
        {
            get
            {
                return sumEnt;
            }
            set
            {
                sumEnt = value;
                Invalidate();
            }
        }
        private bool diffVar = true;
        [DisplayName("Difference Variance")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool DiffVar
        {
            get
            {
                return diffVar;
            }
            set
            {
                diffVar = value;
                Invalidate();
            }
        }
        private bool diffEnt = true;
        [DisplayName("Difference Entropy")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool DiffEnt
        {
            get
            {
                return diffEnt;
            }
            set
            {
                diffEnt = value;
                Invalidate();
            }
        }
        private bool iMC1 = true;
        [DisplayName("Information Measure of Correlation 1")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool IMC1
        {
            get
            {
                return iMC1;
            }
            set
            {
                iMC1 = value;
                Invalidate();
            }
        }
        private bool iMC2 = true;
        [DisplayName("Information Measure of Correlation 2")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool IMC2
        {
            get
            {
                return iMC2;
            }
            set
            {
                iMC2 = value;
                Invalidate();
            }
        }
        private bool ac = true;
        [DisplayName("Autoorrelation")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool AC
        {
            get
            {
                return ac;
            }
            set
            {
                ac = value;
                Invalidate();
            }
        }
        private bool cs = true;
        [DisplayName("Cluster Shade")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool CS
        {
            get
            {
                return cs;
            }
            set
            {
                cs = value;
                Invalidate();
            }
        }
        private bool cProm = true;
        [DisplayName("Cluster Prominence")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool CProm
        {
            get
            {
                return cProm;
            }
            set
            {
                cProm = value;
                Invalidate();
            }
        }
        private bool diffA = true;
        [DisplayName("Difference Average")]
        [Category("Features")]
        [Browsable(true)]
        [Description("If TRUE, this feature is calculated and presented in the resulting Data Table.")]
        public bool DiffA
        {
            get
            {
                return diffA;
            }
            set
            {
                diffA = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Tolerance for the sum check in Evaluate: a matrix passes only if its entries add up to
        /// between 1 - 1e-7 and 1 + 1e-7.
        /// </summary>
        private double epsilon = 0.0000001;

        /// <summary>
        /// Declares one DataCollection output and one multi-input that accepts any number of
        /// Image4DFloat co-occurrence matrices, and lists the literature the features follow.
        /// </summary>
        public NodeTextureAnalyzeGLCM()
        {
            Name = "Texture";
            Description = "Haralick Texture Features";
            ToolTip = "Calculate Haralick Texture Features from a Gray level co-occurrence matrix (GLCM).";
            NodeVersion = "0.1";
            AddOutput<Types.DataCollection>("Result");
            AddInputMulti<Types.Image4DFloat>("GLCM Inputs");
            // Goes through the DatasetName setter, so Invalidate also runs during construction.
            DatasetName = "Texture Parameters";
            References.Add("Haralick, R. M., Shanmugam, K. & Dinstein, I. Textural Features for Image Classification. IEEE Trans. Syst. Man. Cybern. 3, 610–621 (1973).");
            References.Add("Soh, L., Tsatsoulis, C. & Member, S. Texture Analysis of SAR Sea Ice Imagery Using Gray Level Co-Occurence Matrices. IEEE Trans. Geosci. Remote Sens. 37, 780–795 (1999).");
            References.Add("Clausi, D. a. An analysis of co-occurrence texture statistics as a function of grey level quantization. Can. J. Remote Sens. 28, 45–62 (2002).");
        }

        /// <summary>
        /// Builds the whole result table in one pass; any exception below aborts the evaluation
        /// before the output is set, so a single malformed matrix leaves the node with no result.
        /// </summary>
        public override void Evaluate()
        {
            // Writing the trimmed name back through the setter stores it and calls Invalidate
            // again.
            DatasetName = DatasetName.Trim();
            if(DatasetName.Length == 0)
            {
                throw new Exception("Invalid dataset name.");
            }
            // The order of the checks below fixes the column order; headers and row values both
            // loop over this list, so a new feature must be added here once to keep columns and
            // values aligned.
            List<TextureProcessor.Parameter> activeParameters = new List<TextureProcessor.Parameter>();
            if(Cont)
            {
                activeParameters.Add(TextureProcessor.Parameter.Contrast);
            }
            if(IDiff)
            {
                activeParameters.Add(TextureProcessor.Parameter.InverseDifference);
            }
            if (Ent)
            {
                activeParameters.Add(TextureProcessor.Parameter.Entropy);
            }
            if (Ene)
            {
                activeParameters.Add(TextureProcessor.Parameter.Energy);
            }
            if (MaxP)
            {
                activeParameters.Add(TextureProcessor.Parameter.MaximumProbability);
            }
            if (Corr)
            {
                activeParameters.Add(TextureProcessor.Parameter.Correlation);
            }
            if (SosVar)
            {
                activeParameters.Add(TextureProcessor.Parameter.SumOfSquaresVariance);
            }
            if (Homog)
            {
                activeParameters.Add(TextureProcessor.Parameter.Homogeneity);
            }
            if (Dissim)
            {
                activeParameters.Add(TextureProcessor.Parameter.Dissimilarity);
            }
            if (SumAvg)
            {
                activeParameters.Add(TextureProcessor.Parameter.SumAverage);
            }
            if (SumVar)
            {
                activeParameters.Add(TextureProcessor.Parameter.SumVariance);
            }
            if (SumEnt)
            {
                activeParameters.Add(TextureProcessor.Parameter.SumEntropy);
            }
            if (DiffVar)
            {
                activeParameters.Add(TextureProcessor.Parameter.DifferenceVariance);
            }
            if (DiffEnt)
            {
                activeParameters.Add(TextureProcessor.Parameter.DifferenceEntropy);
            }
            if (IMC1)
            {
                activeParameters.Add(TextureProcessor.Parameter.InformationMeasureOfCorrelation1);
            }
            if (IMC2)
            {
                activeParameters.Add(TextureProcessor.Parameter.InformationMeasureOfCorrelation2);
            }
            if (AC)
            {
                activeParameters.Add(TextureProcessor.Parameter.Autocorrelation);
            }
            if (CS)
            {
                activeParameters.Add(TextureProcessor.Parameter.ClusterShade);
            }
            if (CProm)
            {
                activeParameters.Add(TextureProcessor.Parameter.ClusterProminence);
            }
            if (DiffA)
            {
                activeParameters.Add(TextureProcessor.Parameter.DifferenceAverage);
            }
            // With every switch off, the table would have no feature columns, so evaluation stops
            // instead.
            if(activeParameters.Count == 0)
            {
                throw new Exception("Need at least one parameter to calculate.");
            }
            Types.DataCollection result = new Types.DataCollection();
            result.Name = DatasetName;
            // Twelve fixed columns come first: three from metadata, then nine that match the nine
            // fields expected in each matrix name.
            List<string> headerLabels = new List<string>();
            headerLabels.Add("ID");
            headerLabels.Add("Name");
            headerLabels.Add("Date");
            headerLabels.Add("Direction");
            headerLabels.Add("Orientation");
            headerLabels.Add("Bins");
            headerLabels.Add("Slicewise Max-Min");
            headerLabels.Add("Fixed Window");
            headerLabels.Add("Fixed Window Min");
            headerLabels.Add("Fixed Window Max");
            headerLabels.Add("Ignore Voxels Outside Window");
            headerLabels.Add("Mask");
            // Feature headers use the enum member name, for example "Contrast", or "Invariant
            // Contrast" when Inv is set.
            foreach (var parameter in activeParameters)
            {
                if(!Inv)
                {
                    headerLabels.Add(parameter.ToString());
                }
                else
                {
                    headerLabels.Add("Invariant " + parameter.ToString());
                }
            }
            string resultTableName = "Texture Analysis";
            result.NewDataTable(resultTableName, headerLabels);
            // Zero connected matrices is allowed and produces a table with headers but no rows.
            List<Types.Image4DFloat> glcms = Inputs["GLCM Inputs"].GetValues<Types.Image4DFloat>();
            // One progress step per feature per matrix, matching the single ProgressStep call
            // inside the inner loop; for 3 matrices and 5 features that is 15 steps.
            SetMaxProgressSteps(glcms.Count * activeParameters.Count);
            foreach (var glcm in glcms)
            {
                // The feature formulas assume a probability matrix, so raw co-occurrence counts
                // are rejected with a hint to normalize them first.
                double sum = glcm.Sum();
                if(sum > 1 + epsilon || sum < 1 - epsilon)
                {
                    throw new Exception("Error: Sum of GLCM is " + sum.ToString() + " and should be 1, did you forget to divide?");
                }
                List<string> row = new List<string>();
                row.Add(glcm.Metadata.PatientID);
                row.Add(glcm.Metadata.PatientName);
                row.Add(glcm.Metadata.SeriesDate);
                // The name must split into exactly nine fields to fill the Direction through Mask
                // columns; any other count, such as a plain name with no semicolons, fills all
                // nine with "Unknown" so the row keeps its width.
                var splitName = glcm.Name.Split(';');
                if(splitName.Length == 9)
                {
                    foreach (var s in splitName)
                    {
                        row.Add(s);   
                    }
                }
                else
                {
                    for (int i = 0; i < 9; i++)
                    {
                        row.Add("Unknown");
                    }
                }
                // A new processor is made for each matrix, while the precomputed statistics are
                // built once per matrix and shared by all of its features.
                TextureProcessor textureProcessor = new TextureProcessor();
                TextureProcessorParameters parameters = new TextureProcessorParameters(glcm);
                foreach (var parameter in activeParameters)
                {
                    var textureParameter = textureProcessor.Calculate(parameter, parameters);
                    // Element 0 of the result fills the plain column and element 1 the column
                    // labelled as invariant; only one of the two is written, matching the single
                    // header made for that feature.
                    if (!Inv)
                    {
                        row.Add(textureParameter[0].ToString());
                    }
                    else
                    {
                        row.Add(textureParameter[1].ToString());
                    }
                    ProgressStep();
                }
                // The row holds 12 metadata cells followed by one value per active feature, the
                // same count as the header list.
                result.AddRow(resultTableName, row.ToArray());
            }
            // The output is set only after every matrix has been processed without error.
            Outputs["Result"].SetValue(result);
            SetAllOutputsReady();
        }
    }

    /// <summary>
    /// Statistics derived from one normalized co-occurrence matrix, all computed in the constructor
    /// and read afterwards through public fields by the feature calculations.
    /// </summary>
    class TextureProcessorParameters
    {
        /// <summary>
        /// Matrix width, treated as the number of gray levels; it is kept as a double so the ratios
        /// below use floating-point division.
        /// </summary>
        public double N;

        /// <summary>
        /// Sum distribution indexed by i + j, and difference distribution indexed by |i - j|.
        /// </summary>
        public double[] PXPlusY;
        public double[] PXMinusY;

        /// <summary>
        /// The same two distributions built from the invariant matrix and weighted by 1 / N.
        /// </summary>
        public double[] PXPlusYDelta;
        public double[] PXMinusYDelta;

        /// <summary>
        /// Step sizes for the sum and difference axes: 1 / (2N - 1) and 1 / N.
        /// </summary>
        public double DXPlusY;
        public double DXMinusY;

        /// <summary>
        /// Area of one matrix cell on a unit square, 1 / (N * N); dividing by it turns
        /// probabilities into a density.
        /// </summary>
        public double Delta;

        /// <summary>
        /// Mean and variance of the 1-based gray level along the first index, plus their
        /// counterparts with gray levels scaled to i / N.
        /// </summary>
        public double Mu;
        public double SigmaSquare;
        public double MuDelta;
        public double SigmaSquareDelta;

        /// <summary>
        /// Marginals: PY sums each first-index row over the second index, and PX sums each
        /// second-index column over the first index.
        /// </summary>
        public double[] PY;
        public double[] PX;

        public double[] PYDelta;
        public double[] PXDelta;

        /// <summary>
        /// The input matrix, held by reference, and a new image of the same shape that holds the
        /// matrix divided by Delta.
        /// </summary>
        public Types.Image4DFloat GLCMImage;
        public Types.Image4DFloat GLCMImageInvariant;

        public TextureProcessorParameters(Types.Image4DFloat glcm)
        {
            GLCMImage = glcm;
            // CloneEmpty supplies an image with the same dimensions, and the loop below fills its
            // values.
            GLCMImageInvariant = GLCMImage.CloneEmpty();
            N = GLCMImage.SizeX; // Should be same as SizeY
            // The sum array has 2N slots, but i + j reaches at most 2N - 2, so its last slot stays
            // zero.
            PXPlusY = new double[(int)N*2];
            PXMinusY = new double[(int)N];
            PXPlusYDelta = new double[(int)N*2];
            PXMinusYDelta = new double[(int)N];
            DXPlusY = 1.0 / (2.0 * N - 1.0); // Like 1.0f/(2*Ng-1)
            DXMinusY = 1.0 / N; // Like 1 / Ng
            Delta = 1.0 / (N * N); // Like 1 / (Ng * Ng)
            Mu = 0;
            SigmaSquare = 0;
            MuDelta = 0;
            SigmaSquareDelta = 0;
            PY = new double[(int)N];
            PX = new double[(int)N];
            PYDelta = new double[(int)N];
            PXDelta = new double[(int)N];
            // Each invariant cell is p * N * N; with N = 2 a probability of 0.5 becomes 2.
            for (int z = 0; z < GLCMImage.Count; z++)
            {
                GLCMImageInvariant[z] = (float)(GLCMImage[z] / Delta);
            }
            // The first pass accumulates all distributions; the mean is added after each inner
            // loop because PY[i] is complete only once every j for that i has been summed.
            for (int i = 0; i < GLCMImage.SizeX; i++)
            {
                for (int j = 0; j < GLCMImage.SizeY; j++)
                {
                    PY[i] += GLCMImage[i, j];
                    PX[j] += GLCMImage[i, j];
                    // Scaling the invariant values by 1 / N makes each Delta marginal N times the
                    // plain one: with N = 2 and PY[i] = 0.5, PYDelta[i] is 1.
                    PYDelta[i] += GLCMImageInvariant[i, j] * DXMinusY;
                    PXDelta[j] += GLCMImageInvariant[i, j] * DXMinusY;
                    // Sum and difference bins collect cells by diagonal: for N = 2 the cells (0,1)
                    // and (1,0) both go to PXPlusY[1] and to PXMinusY[1].
                    PXPlusY[i + j] += GLCMImage[i, j];
                    PXMinusY[Math.Abs(i - j)] += GLCMImage[i, j];
                    PXPlusYDelta[i + j] += GLCMImageInvariant[i, j] * DXMinusY;
                    PXMinusYDelta[Math.Abs(i - j)] += GLCMImageInvariant[i, j] * DXMinusY;
                }
                // Gray levels count from 1, so level index i contributes i + 1; for PY = [0.5,
                // 0.5], Mu = 0.5 * 1 + 0.5 * 2 = 1.5.
                Mu += PY[i] * (i + 1);
                // Working through the factors gives MuDelta = Mu / N; in the example above it is
                // 0.75.
                MuDelta += PYDelta[i] * ((i + 1) / N) * DXMinusY;
            }
            // A second pass is needed because the variance needs the final mean, which exists only
            // after the first pass ends.
            for (int i = 0; i < GLCMImage.SizeX; i++)
            {
                for (int j = 0; j < GLCMImage.SizeY; j++)
                {
                    // Weights the squared deviation of the 1-based level by each cell; with p(0,0)
                    // = p(1,1) = 0.5 and Mu = 1.5 this gives 0.25 * 0.5 + 0.25 * 0.5 = 0.25.
                    SigmaSquare += ((i + 1) - Mu) * ((i + 1) - Mu) * GLCMImage[i, j];
                    // Multiplying the invariant cell by Delta gives back p, so the result equals
                    // SigmaSquare / (N * N); in the same example it is 0.0625.
                    SigmaSquareDelta += (((i + 1) / N) - MuDelta) * (((i + 1) / N) - MuDelta) * GLCMImageInvariant[i, j] * Delta;
                }
            }
        }
    }
}
