/*
 * Runs principal component analysis along one chosen image axis and writes the results back as two
 * images and a table. Evaluate first flattens the image into a matrix. The chosen axis (time, X, Y
 * or Z) becomes the columns, and the other three axes are walked in a fixed order to form the
 * rows. When scaling is on, it nudges constant columns, then fits the PCA. Finally it unpacks the
 * score matrix and the numComp-component predictions into two images, using the same row order
 * that filled the matrix. The four settings are read only in Evaluate, and each setter calls
 * Invalidate.
 */
using System;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using Extreme.Statistics.Multivariate;
using Extreme.Mathematics.Optimization;
using Extreme.Mathematics.SignalProcessing;
using Extreme.Statistics;
using Extreme.Mathematics.Curves;
using Mice.Types;
using Mice;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    // A node part defines the basics of a node. It has an Evaluate() method that gets run when the flowchart is run.
    class NodeImagePCA : Node
    {
        /// <summary>
        /// Passed straight to the library PCA; any value other than None also turns on the
        /// constant-column check before fitting.
        /// </summary>
        ScalingMethod sM = ScalingMethod.UnitVariance;
        /// <summary>
        /// How many leading components feed the Prediction output; Evaluate throws if the fit
        /// yields fewer than this.
        /// </summary>
        int numComp = 2;
        /// <summary>
        /// Selects which axis becomes the matrix columns; the remaining three axes are flattened
        /// into rows.
        /// </summary>
        Image4D.ImageDimension dimension = Image4D.ImageDimension.T;
        /// <summary>
        /// Added to the first element of a zero-variance column before a scaled fit.
        /// </summary>
        double zV = 1e-100;


        #region PublicProperties
        [DisplayName("Scaling Method")]
        [Category("PCA")]
        [Browsable(true)]
        [Description("When the variables in a PCA analysis use very different scales, the principal components will give more weight to the variable with the larger values. To put all variables on an equal footing, the variables are often scaled. The ScalingMethod property determines if and how this transformation is performed. This value is of type ScalingMethod which can take on the following values:")]
        public ScalingMethod SM
        {
            get { return this.sM; }
            set { sM = value; Invalidate(); }
        }

        [DisplayName("Number of Components")]
        [Category("PCA")]
        [Browsable(true)]
        [Description("The number of components that is used to recreate the prediction of the output data, given the input data. If the number of components is set to the same number as the dimensionality of the input data, the output will equal the input. If set to a lower value, it will contain less noise.")]
        public int NumComp
        {
            get { return this.numComp; }
            // Zero or negative values are ignored and the previous value is kept, so numComp stays
            // at least 1.
            set { if (value > 0) { numComp = value; Invalidate(); } }
        }

        [DisplayName("Dimension")]
        [Category("PCA")]
        [Browsable(true)]
        [Description("Along which image dimension should the PCA be performed.")]
        public Image4D.ImageDimension Dimension
        {
            get { return this.dimension; }
            set { dimension = value; Invalidate(); }
        }

        [DisplayName("Zero Variance Compensation")]
        [Category("PCA")]
        [Browsable(true)]
        [Description("If value scaling is used this value will be added to one element of columns with no variance, otherwise the scaling will fail.")]
        public double ZV
        {
            get { return this.zV; }
            set { zV = value; Invalidate(); }
        }
        #endregion

        public NodeImagePCA() : base()
        {
            // ====================================================================
            // Define node meta-data here
            // ====================================================================
            // Display name of the node
            Name = "PCA";

            NodeVersion = "0.1";

            // Pre-define data input plugs
            AddInput<Image4DFloat>("Image");
            // Optional plug; when nothing is connected every voxel takes part.
            AddInputOptional<Image4DBool>("Mask");

            // Pre-define data output plugs
            AddOutput<Image4DFloat>("Prediction");
            AddOutput<Image4DFloat>("Components");
            AddOutput<DataCollection>("Data");
        }

        // Evaluate() runs in a separate thread from the main thread. Use it to calculate and save your outputs.
        public override void Evaluate()
        {
            Image4DFloat img = Inputs["Image"].GetValue<Image4DFloat>();

            Image4DBool mask = null;
            // hasMask guards every mask lookup below, since mask stays null without a connection.
            var hasMask = Inputs["Mask"].HasConnectedNodes();
            if(hasMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                // The mask is indexed with the same x, y, z, t as the image, so all four sizes
                // must match.
                if(!mask.IsSizeCompatible4D(img))
                {
                    throw new Exception("Mask needs to be fully size compatible with the image");
                }
            }

            Matrix<double> InData = null;
            Vector<double> mean = null;
            Vector<double> std = null;

            switch (dimension)
            {
                case Image4D.ImageDimension.T:
                    // Rows are voxels of one volume and columns are time points. The fill loop
                    // writes SizeX*SizeY*SizeZ rows per column, and Math.Max keeps at least as
                    // many rows as columns. For example, a 2x1x1 image over 5 frames gets 5 rows,
                    // of which rows 2 to 4 stay zero.
                    InData = Matrix.Create<double>(Math.Max(img.CountVolume, img.SizeT), img.SizeT);
                    mean = Vector.Create<double>(img.SizeT);
                    for(int t = 0; t < img.SizeT; t++)
                    {
                        // The row index restarts for every column and follows row = (x*SizeY +
                        // y)*SizeZ + z; the unpacking loops further down depend on this exact
                        // order.
                        var row = 0;
                        for (int x = 0; x < img.SizeX; x++)
                        {
                            for (int y = 0; y < img.SizeY; y++)
                            {
                                for (int z = 0; z< img.SizeZ; z++)
                                {
                                    // A masked-out voxel leaves its cell at zero and adds nothing
                                    // to the sum, but row still advances. Every column therefore
                                    // shares one row layout, and the mean below divides by all
                                    // visited voxels, not only the masked ones.
                                    if(!hasMask || mask[x, y, z, t])
                                    { 
                                        InData[row, t] = img[x, y, z, t];
                                        mean[t] += img[x, y, z, t];
                                    }
                                    row++;
                                }
                            }
                        }
                        mean[t] = mean[t] / row;
                    }
                    break;
                case Image4D.ImageDimension.X:
                    // For X the columns are X indices and each row is one (y, z, t) combination,
                    // with t varying fastest; SizeY=4, SizeZ=3, SizeT=2 gives 24 rows per column.
                    InData = Matrix.Create<double>(Math.Max(img.CountYZ * img.SizeT, img.SizeX), img.SizeX);
                    mean = Vector.Create<double>(img.SizeX);
                    for (int x = 0; x < img.SizeX; x++)
                    {
                        var row = 0;
                        for (int y = 0; y < img.SizeY; y++)
                        {
                            for (int z = 0; z < img.SizeZ; z++)
                            {
                                for (int t= 0; t < img.SizeT; t++)
                                {
                                    if(!hasMask || mask[x, y, z, t])
                                    {
                                        InData[row, x] = img[x, y, z, t];
                                        mean[x] += img[x, y, z, t];
                                    }
                                    row++;
                                }
                            }
                        }
                        mean[x] = mean[x] / row;
                    }
                    break;
                case Image4D.ImageDimension.Y:
                    // Same layout as the X case with Y as the column axis; rows run over x, z, t
                    // with t fastest.
                    InData = Matrix.Create<double>(Math.Max(img.CountXZ * img.SizeT, img.SizeY), img.SizeY);
                    mean = Vector.Create<double>(img.SizeY);
                    for (int y = 0; y < img.SizeY; y++)
                    {
                        var row = 0;
                        for (int x = 0; x < img.SizeX; x++)
                        {
                            for (int z = 0; z < img.SizeZ; z++)
                            {
                                for (int t = 0; t < img.SizeT; t++)
                                {
                                    if(!hasMask || mask[x, y, z, t])
                                    {
                                        InData[row, y] = img[x, y, z, t];
                                        mean[y] += img[x, y, z, t];
                                    }
                                    row++;
                                }
                            }
                        }
                        mean[y] = mean[y] / row;
                    }
                    break;
                case Image4D.ImageDimension.Z:
                    // Same layout with Z as the column axis; rows run over x, y, t with t fastest.
                    InData = Matrix.Create<double>(Math.Max(img.CountXY * img.SizeT, img.SizeZ), img.SizeZ);
                    mean = Vector.Create<double>(img.SizeZ);
                    for (int z = 0; z < img.SizeZ; z++)
                    {
                        var row = 0;
                        for (int x = 0; x < img.SizeX; x++)
                        {
                            for (int y = 0; y < img.SizeY; y++)
                            {
                                for (int t = 0; t < img.SizeT; t++)
                                {
                                    if(!hasMask || mask[x, y, z, t])
                                    {
                                        InData[row, z] = img[x, y, z, t];
                                        mean[z] += img[x, y, z, t];
                                    }
                                    row++;
                                }
                            }
                        }
                        mean[z] = mean[z] / row;
                    }
                    break;
            }

            // One entry per column; with ScalingMethod.None the loop below is skipped and no
            // column is checked or nudged.
            std = Vector.Create<double>(InData.ColumnCount);
            if (sM != ScalingMethod.None)
            {
                for (int c = 0; c < InData.ColumnCount; c++)
                {
                    var s = 0.0;
                    // The variance runs over all RowCount rows, including padding and masked-out
                    // zero rows, and uses the n-1 divisor.
                    for (int r = 0; r < InData.RowCount; r++)
                    {
                        s += (InData[r, c] - mean[c]) * (InData[r, c] - mean[c]);
                    }
                    s /= (InData.RowCount - 1);
                    std[c] = Math.Sqrt(s);
                    // A constant column has zero standard deviation, and scaling would then divide
                    // by zero. Nudging one element by ZV, or by the smallest representable step when
                    // ZV is lost to rounding, gives the column a tiny nonzero variance.
                    if(std[c] == 0)
                    {
                        // Logged so the user can see which column was altered before the fit.
                        Log("Added variance to column " + c.ToString() + ".");
                        var nudged = InData[0, c] + ZV;
                        if (ZV != 0 && nudged == InData[0, c])
                        {
                            // Adding 1 to the raw bit pattern gives the adjacent representable
                            // double; for 0.0 this is the smallest positive subnormal. When ZV is
                            // 0 the value is left unchanged.
                            nudged = BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(InData[0, c]) + 1);
                        }
                        InData[0, c] = nudged;
                    }
                }
            }

            //Perform PCA
            Extreme.Statistics.Multivariate.PrincipalComponentAnalysis pca = new Extreme.Statistics.Multivariate.PrincipalComponentAnalysis(InData);
            // The library applies the chosen scaling itself; the loop above only ensures no column
            // has zero variance.
            pca.ScalingMethod = sM;
            // Lets the fit spread its work over every logical processor.
            pca.MaxDegreeOfParallelism = Environment.ProcessorCount;
            pca.Fit();

            // A PCA over X on an image 3 voxels wide has 3 columns, so a NumComp of 4 cannot be
            // met and stops here with the available count in the message.
            if (pca.Components.Count < numComp)
            {
                throw new Exception("Not enough components in the specified dimension to reconstruct the data with the requested number of components in the node settings. The maximum number of components for this dimension is " + pca.Components.Count + ".");
            }

            //Write out components to DataCollection
            var CompData = new DataCollection();
            CompData.Name = "Components";
            // Six fixed metadata columns come first, followed by one column per eigenvector entry.
            System.Collections.Generic.List<string> keysCos = new System.Collections.Generic.List<string>();
            keysCos.Add("Patient ID");
            keysCos.Add("Patient Name");
            keysCos.Add("Series Date");
            keysCos.Add("Image Name");
            keysCos.Add("Component");
            keysCos.Add("Eigen Value");
            // The header width comes from the first component's eigenvector, and each row added
            // below writes one value per eigenvector entry after the six metadata fields.
            for (int i = 0; i < pca.Components[0].Eigenvector.Length; i++)
            {
                keysCos.Add("Eigen Vector [" + i + "]");
            }
            CompData.NewDataTable("Components", keysCos);
            // Component numbers in the table start at 1, in the order the library lists the
            // components.
            var n = 1;
            foreach (var comp in pca.Components)
            {
                // Every row repeats the same image metadata, so tables from several images can be
                // told apart.
                var rows = new List<string>() { img.Metadata.PatientID, img.Metadata.PatientName, img.Metadata.SeriesDate, img.Name, n.ToString(), comp.Eigenvalue.ToString() };
                for (int i = 0; i < comp.Eigenvector.Length; i++)
                {
                    rows.Add(comp.Eigenvector[i].ToString());
                }
                CompData.AddRow(rows.ToArray());
                n++;
            }

            //Prepare image components and predictions for output
            Image4DFloat outImgC = img.CloneEmpty();
            // Both images keep the input's geometry and are filled voxel by voxel below.
            Image4DFloat outImgP = img.CloneEmpty();
            // The prediction matrix has the same shape as InData, so it is read back with the same
            // row indices.
            Extreme.Mathematics.Matrix<double> predictions = pca.GetPredictions(numComp);
            switch (dimension)
            {
                // Slice t of Components receives column t of the score matrix, that is, the scores
                // of component t. With 10 time points, frame 0 shows the first component's score
                // map. Padding rows beyond the voxel count are never read.
                case Image4D.ImageDimension.T:
                    for (int t = 0; t < img.SizeT; t++)
                    {
                        var row = 0;
                        for (int x = 0; x < img.SizeX; x++)
                        {
                            for (int y = 0; y < img.SizeY; y++)
                            {
                                for (int z = 0; z < img.SizeZ; z++)
                                {
                                    // Values are narrowed from double to float for the float
                                    // image.
                                    outImgC[x, y, z, t] = (float)pca.ScoreMatrix[row, t];
                                    outImgP[x, y, z, t] = (float)predictions[row, t];
                                    row++;
                                }
                            }
                        }
                    }
                    break;
                // Same unpacking with X slices; the y, z, t row order must match the fill loop, or
                // voxels land in the wrong place.
                case Image4D.ImageDimension.X:
                    for (int x = 0; x < img.SizeX; x++)
                    {
                        var row = 0;
                        for (int y = 0; y < img.SizeY; y++)
                        {
                            for (int z = 0; z < img.SizeZ; z++)
                            {
                                for (int t = 0; t < img.SizeT; t++)
                                {
                                    outImgC[x, y, z, t] = (float)pca.ScoreMatrix[row, x];
                                    outImgP[x, y, z, t] = (float)predictions[row, x];
                                    row++;
                                }
                            }
                        }
                    }
                    break;
                // Y slices, read in the x, z, t order used when filling.
                case Image4D.ImageDimension.Y:
                    for (int y = 0; y < img.SizeY; y++)
                    {
                        var row = 0;
                        for (int x = 0; x < img.SizeX; x++)
                        {
                            for (int z = 0; z < img.SizeZ; z++)
                            {
                                for (int t = 0; t < img.SizeT; t++)
                                {
                                    outImgC[x, y, z, t] = (float)pca.ScoreMatrix[row, y];
                                    outImgP[x, y, z, t] = (float)predictions[row, y];
                                    row++;
                                }
                            }
                        }
                    }
                    break;
                // Z slices, read in the x, y, t order used when filling.
                case Image4D.ImageDimension.Z:
                    for (int z = 0; z < img.SizeZ; z++)
                    {
                        var row = 0;
                        for (int x = 0; x < img.SizeX; x++)
                        {
                            for (int y = 0; y < img.SizeY; y++)
                            {
                                for (int t = 0; t < img.SizeT; t++)
                                {
                                    outImgC[x, y, z, t] = (float)pca.ScoreMatrix[row, z];
                                    outImgP[x, y, z, t] = (float)predictions[row, z];
                                    row++;
                                }
                            }
                        }
                    }
                    break;
            }

            // Send the data to the output plug.
            // These must match with AddOutput<type>() names exactly.
            Outputs["Prediction"].SetValue(outImgP);
            // The score images and the eigen table go out alongside the reconstruction.
            Outputs["Components"].SetValue(outImgC);
            Outputs["Data"].SetValue(CompData);

            // Tell the flowchart we are done with the calculations.
            SetAllOutputsReady();
        }
    }
}
