/*
 * Runs a principal component analysis over a 3D-vector image. Each slice along the chosen
 * Dimension becomes one variable (a matrix column), and the three components of each voxel in that
 * slice become three observations (rows). Evaluate packs the image into that matrix and skips
 * masked-out voxels. It then computes per-column means and spreads so it can patch columns with no
 * spread. Next it hands the matrix to the Extreme.Statistics PrincipalComponentAnalysis and
 * unpacks the score matrix, plus a reconstruction from NumComp components, back into images shaped
 * like the input. A table of each component's eigenvalue and eigenvector is emitted alongside.
 */
using System;
using Mice.Types;

using Extreme.DataAnalysis;
using Extreme.Mathematics;
using Extreme.Statistics.Multivariate;
using System.Collections.Generic;
using System.ComponentModel;
using Vector3 = Mice.LinearAlgebra.Vector3;

namespace Mice.Nodes
{
    class NodeVectorPCA : Node
    {
        /// <summary>
        /// Defaults to MeanCenter. Any value other than None also triggers the zero-spread check in
        /// Evaluate before the value is passed on to the analysis.
        /// </summary>
        private ScalingMethod sM = ScalingMethod.MeanCenter;
        /// <summary>
        /// The scaling method used to analyse the data. Possible values are 'None' for no scaling, 'MeanCenter' for mean centering, 'Standardize' for standardized scaling and 'MeanCenterAndNormalize' for mean centering followed by normalization columns.
        /// </summary>
        [DisplayName("Scaling Method")]
        [Category("PCA"), Browsable(true), Description("When the variables in a PCA analysis use very different scales, the principal components will give more weight to the variable with the larger values. To put all variables on an equal footing, the variables are often scaled. The ScalingMethod property determines if and how this transformation is performed. This value is of type ScalingMethod which can take on the following values:")]
        public ScalingMethod SM
        {
            get
            {
                return sM;
            }
            set
            {
                sM = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Number of components passed to GetPredictions. Evaluate throws if the analysis yields
        /// fewer components than this.
        /// </summary>
        private int numComp = 2;
        /// <summary>
        /// The number of components that is used to recreate the prediction of the output data, given the input data. If the number of components is set to the same number as the dimensionality of the input data, the output will equal the input. If set to a lower value, it will contain less noise.
        /// </summary>
        [DisplayName("Number of Components")]
        [Category("PCA"), Browsable(true), Description("The number of components that is used to recreate the prediction of the output data, given the input data. If the number of components is set to the same number as the dimensionality of the input data, the output will equal the input. If set to a lower value, it will contain less noise.")]
        public int NumComp
        {
            get
            {
                return numComp;
            }
            set
            {
                // Zero and negative values are ignored without invalidating, so numComp keeps its
                // previous value and is never below 1.
                if (value > 0)
                {
                    numComp = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// With the default T, each time frame becomes one variable of the analysis.
        /// </summary>
        private Image4D.ImageDimension dimension =  Image4D.ImageDimension.T;
        /// <summary>
        /// The image dimension along which the PCA is performed.
        /// </summary>
        [DisplayName("Dimension")]
        [Category("PCA"), Browsable(true), Description("Along which image dimension should the PCA be performed.")]
        public Image4D.ImageDimension Dimension
        {
            get
            {
                return dimension;
            }
            set
            {
                dimension = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Added only to row 0 of a column whose spread is exactly zero, and only when a scaling
        /// method is set.
        /// </summary>
        private double zV = 1e-100;
        /// <summary>
        /// If value scaling is used this value will be added to one element of columns with no variance, otherwise the scaling will fail.
        /// </summary>
        [DisplayName("Zero Variance Compensation")]
        [Category("PCA"), Browsable(true), Description("If value scaling is used this value will be added to one element of columns with no variance, otherwise the scaling will fail.")]
        public double ZV
        {
            get
            {
                return zV;
            }
            set
            {
                zV = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Declares one required vector image, an optional boolean mask and three outputs. No
        /// NodeType or MicroIcon is set here.
        /// </summary>
        public NodeVectorPCA() : base()
        {
            Name = "PCA";
            NodeVersion = "0.1";
            AddInput<Image4DVector3>("Image");
            AddInputOptional<Image4DBool>("Mask");
            AddOutput<Image4DVector3>("Prediction");
            AddOutput<Image4DVector3>("Components");
            AddOutput<DataCollection>("Data");
        }

        public override void Evaluate()
        {
            Image4DVector3 image = Inputs["Image"].GetValue<Image4DVector3>();
            // The mask is optional. When connected, it must match the image in all four
            // dimensions. It is read per voxel and per time point, so different frames can select
            // different voxels.
            Image4DBool mask = null;
            bool useMask = Inputs["Mask"].HasConnectedNodes();
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!mask.IsSizeCompatible4D(image))
                {
                    throw new Exception("Mask needs to be fully size compatible with the image");
                }
            }
            

            // Rows are observations and columns are variables. The switch below fills this matrix
            // together with the per-column averages.
            Matrix<double> data = null;

            // eigenValues first accumulates each column's sum of entries and is then divided down
            // to a mean. variance later receives the square root of the averaged squared deviation
            // from that mean.
            Vector<double> eigenValues = null;
            Vector<double> variance = null;

            // Rearrange data provided by user.
            switch (Dimension)
            {
                case Image4D.ImageDimension.T:
                    // Column sT holds the whole volume at frame sT, flattened with z fastest, then
                    // y, then x, three rows per voxel. For example, with SizeY = SizeZ = 2, voxel
                    // (1, 0, 1) starts at row 3 × (1·4 + 0·2 + 1) = 15 and fills rows 15 to 17.
                    data = Matrix.Create<double>(image.CountVolume * 3, image.SizeT); // Each 3D volume should be its own column, flattened.
                    eigenValues = Vector.Create<double>(image.SizeT);

                    for (int sT = 0; sT < image.SizeT; sT++)
                    {
                        int i = 0;
                        for (int sX = 0; sX < image.SizeX; sX++)
                        {
                            for (int sY = 0; sY < image.SizeY; sY++)
                            {
                                for (int sZ = 0; sZ < image.SizeZ; sZ++)
                                {
                                    // Masked-out voxels are skipped but still use up three rows.
                                    // This keeps the same row layout in every column, so the
                                    // write-back loops can use the same offsets.
                                    if(!useMask || mask[sX, sY, sZ, sT])
                                    {
                                        data[i, sT] = image[sX, sY, sZ, sT][0];
                                        data[i + 1, sT] = image[sX, sY, sZ, sT][1];
                                        data[i + 2, sT] = image[sX, sY, sZ, sT][2];

                                        // All three vector components are summed into a single
                                        // accumulator per column.
                                        eigenValues[sT] += image[sX, sY, sZ, sT][0];
                                        eigenValues[sT] += image[sX, sY, sZ, sT][1];
                                        eigenValues[sT] += image[sX, sY, sZ, sT][2];
                                    }
                                    i += 3;
                                }
                            }
                        }
                        // At this point i equals 3 × the voxel count of the slice, masked-out
                        // voxels included, so the unmasked sum is divided by every row. For
                        // example, 4 voxels of which 2 are unmasked, with component sums 6 and 3,
                        // give a mean of 9 / 12 = 0.75.
                        eigenValues[sT] /= i;
                    }

                    break;
                case Image4D.ImageDimension.X:
                    // Column sX gathers every y, z and t at that x, flattened with t fastest, then
                    // z, then y, three rows per voxel. So unlike the T case, time runs through the
                    // rows here.
                    data = Matrix.Create<double>(image.CountYZ * image.SizeT * 3, image.SizeX);
                    eigenValues = Vector.Create<double>(image.SizeX);

                    for (int sX = 0; sX < image.SizeX; sX++)
                    {
                        int i = 0;
                        for (int sY = 0; sY < image.SizeY; sY++)
                        {
                            for (int sZ = 0; sZ < image.SizeZ; sZ++)
                            {
                                for (int sT = 0; sT < image.SizeT; sT++)
                                {
                                    if (!useMask || mask[sX, sY, sZ, sT])
                                    {
                                        data[i, sX] = image[sX, sY, sZ, sT][0];
                                        data[i + 1, sX] = image[sX, sY, sZ, sT][1];
                                        data[i + 2, sX] = image[sX, sY, sZ, sT][2];

                                        eigenValues[sX] += image[sX, sY, sZ, sT][0];
                                        eigenValues[sX] += image[sX, sY, sZ, sT][1];
                                        eigenValues[sX] += image[sX, sY, sZ, sT][2];
                                    }
                                    i += 3;
                                }
                            }
                        }
                        eigenValues[sX] /= i;
                    }
                    break;
                case Image4D.ImageDimension.Y:
                    // Same pattern as X with the roles of x and y swapped: rows run over x, z and
                    // t, with t fastest.
                    data = Matrix.Create<double>(image.CountXZ * image.SizeT * 3, image.SizeY);
                    eigenValues = Vector.Create<double>(image.SizeY);

                    for (int sY = 0; sY < image.SizeY; sY++)
                    {
                        int i = 0;
                        for (int sX = 0; sX < image.SizeX; sX++)
                        {
                            for (int sZ = 0; sZ < image.SizeZ; sZ++)
                            {
                                for (int sT = 0; sT < image.SizeT; sT++)
                                {
                                    if (!useMask || mask[sX, sY, sZ, sT])
                                    {

                                        data[i, sY] = image[sX, sY, sZ, sT][0];
                                        data[i + 1, sY] = image[sX, sY, sZ, sT][1];
                                        data[i + 2, sY] = image[sX, sY, sZ, sT][2];

                                        eigenValues[sY] += image[sX, sY, sZ, sT][0];
                                        eigenValues[sY] += image[sX, sY, sZ, sT][1];
                                        eigenValues[sY] += image[sX, sY, sZ, sT][2];
                                    }
                                    i += 3;
                                }
                            }
                        }
                        eigenValues[sY] /= i;
                    }
                    break;
                case Image4D.ImageDimension.Z:
                    // One column per z slice, with rows running over x, y and t, t fastest.
                    data = Matrix.Create<double>(image.CountXY * image.SizeT * 3, image.SizeZ);
                    eigenValues = Vector.Create<double>(image.SizeZ);

                    for (int sZ = 0; sZ < image.SizeZ; sZ++)
                    {
                        int i = 0;
                        for (int sX = 0; sX < image.SizeX; sX++)
                        {
                            for (int sY = 0; sY < image.SizeY; sY++)
                            {
                                for (int sT = 0; sT < image.SizeT; sT++)
                                {
                                    if (!useMask || mask[sX, sY, sZ, sT])
                                    {
                                        data[i, sZ] = image[sX, sY, sZ, sT][0];
                                        data[i + 1, sZ] = image[sX, sY, sZ, sT][1];
                                        data[i + 2, sZ] = image[sX, sY, sZ, sT][2];

                                        eigenValues[sZ] += image[sX, sY, sZ, sT][0];
                                        eigenValues[sZ] += image[sX, sY, sZ, sT][1];
                                        eigenValues[sZ] += image[sX, sY, sZ, sT][2];
                                    }
                                    i += 3;
                                }
                            }
                        }
                        eigenValues[sZ] /= i;
                    }
                    break;
            }

            // One entry per column; it is filled only when a scaling method is chosen.
            variance = Vector.Create<double>(data.ColumnCount); // The variance of each column

            // With no scaling, the analysis gets the raw matrix and columns with no spread are
            // left as they are.
            if(SM != ScalingMethod.None)
            {
                for (int i = 0; i < data.ColumnCount; i++)
                {
                    double sum = 0;
                    for (int j = 0; j < data.RowCount; j++)
                    {
                        // Squared deviation of every row from the column mean computed during
                        // packing, masked-out rows included.
                        sum += (data[j, i] - eigenValues[i]) * (data[j, i] - eigenValues[i]);
                    }
                    // Divides by RowCount − 1. Rows come in threes, so this divisor is at least 2
                    // for any non-empty slice.
                    sum /= data.RowCount - 1;
                    // The stored value is a square root, i.e. a standard deviation; afterwards
                    // only its comparison with zero is used.
                    variance[i] = Math.Sqrt(sum);

                    // Check if we have zero variance in this column
                    if(variance[i] == 0)
                    {
                        // Add zero variance compensation
                        Log("Added variance to column " + i + ".");
                        // Only the first row of the zero-spread column is shifted, by ZV, and the
                        // column's mean and spread are not recomputed afterwards. The logged
                        // column index counts from 0.
                        data[0, i] += ZV;
                    }
                }
            }

            // The analysis receives the matrix as patched above and applies its own scaling
            // according to SM.
            PrincipalComponentAnalysis pca = new PrincipalComponentAnalysis(data);
            pca.ScalingMethod = SM;
            // Allows the library to use one worker per logical processor.
            pca.MaxDegreeOfParallelism = Environment.ProcessorCount;
            pca.Compute();

            // Checked after Compute, so a NumComp that is too large still costs a full analysis
            // before failing, and no output is set in that case.
            if(pca.Components.Count < numComp)
            {
                throw new Exception("Not enough components in the specified dimension to reconstruct the data with the requested number of components in the node settings. The maximum number of components for this dimension is " + pca.Components.Count + ".");
            }

            // Generate data collection for output.
            DataCollection dataCollection = new DataCollection();
            // Builds one table named "Components" with six fixed columns plus one column per
            // eigenvector entry. The count check above, with NumComp at least 1, guarantees that
            // Components[0] exists when the width is read.
            dataCollection.Name = "Components";
            var headers = new List<String>();
            headers.Add("Patient ID");
            headers.Add("Patient Name");
            headers.Add("Series Date");
            headers.Add("Image Name");
            headers.Add("Component");
            headers.Add("Eigen Value");
            for (int i = 0; i < pca.Components[0].Eigenvector.Length; i++)
            {
                headers.Add("Eigen Vector [" + i + "]");
            }
            dataCollection.NewDataTable("Components", headers);


            // Write data about the components and the eigen vectors to the output data collection.
            int compNumber = 1;
            // One row per component, in the order the analysis lists them and numbered from 1.
            // Each row repeats the input image's patient, series and name fields.
            foreach (var comp in pca.Components)
            {
                var row = new List<string>() {
                    image.Metadata.PatientID,
                    image.Metadata.PatientName,
                    image.Metadata.SeriesDate,
                    image.Name,
                    compNumber.ToString(),
                    comp.Eigenvalue.ToString() };

                // Each eigenvector entry is formatted with the default ToString, which follows the
                // current culture.
                for (int i = 0; i < comp.Eigenvector.Length; i++)
                {
                    row.Add(comp.Eigenvector[i].ToString());
                }

                dataCollection.AddRow(row.ToArray());
                compNumber++;
            }



            // Write data into image on same format as input.
            Image4DVector3 components = image.CloneEmpty();
            // Both output images start empty with the input's shape, and every voxel is written,
            // whether masked or not.
            Image4DVector3 prediction = image.CloneEmpty();

            // Reconstruction of the data from the first NumComp components. It is indexed like the
            // data matrix, so the packing offsets unpack it directly.
            var Dot = pca.GetPredictions(numComp);
            switch (Dimension)
            {
                // Each unpacking loop must visit voxels in exactly the order its matching packing
                // loop used; otherwise vectors land on the wrong voxels.
                case Image4D.ImageDimension.T:
                    for (int i = 0; i < image.SizeT; i++)
                    {
                        int j = 0;
                        for (int sX = 0; sX < image.SizeX; sX++)
                        {
                            for (int sY = 0; sY < image.SizeY; sY++)
                            {
                                for (int sZ = 0; sZ < image.SizeZ; sZ++)
                                {
                                    // Reads column i of ScoreMatrix for slice i and turns three
                                    // consecutive rows into one vector, so the slice count must
                                    // not exceed the score matrix's column count.
                                    components[sX, sY, sZ, i] = new Vector3(pca.ScoreMatrix[j, i], pca.ScoreMatrix[j + 1, i], pca.ScoreMatrix[j + 2, i]);
                                    prediction[sX, sY, sZ, i] = new Vector3(Dot[j, i], Dot[j + 1, i], Dot[j + 2, i]);
                                    j += 3;
                                }
                            }
                        }
                    }
                    break;
                case Image4D.ImageDimension.X:
                    // Mirrors the X packing order: y, then z, with t fastest.
                    for (int i = 0; i < image.SizeX; i++)
                    {
                        int j = 0;
                        for (int sY = 0; sY < image.SizeY; sY++)
                        {
                            for (int sZ = 0; sZ < image.SizeZ; sZ++)
                            {
                                for (int sT = 0; sT < image.SizeT; sT++)
                                {
                                    components[i, sY, sZ, sT] = new Vector3(pca.ScoreMatrix[j, i], pca.ScoreMatrix[j + 1, i], pca.ScoreMatrix[j + 2, i]);
                                    prediction[i, sY, sZ, sT] = new Vector3(Dot[j, i], Dot[j + 1, i], Dot[j + 2, i]);
                                    j += 3;
                                }
                            }
                        }
                    }
                    break;
                case Image4D.ImageDimension.Y:
                    // Mirrors the Y packing order: x, then z, with t fastest.
                    for (int i = 0; i < image.SizeY; i++)
                    {
                        int j = 0;
                        for (int sX = 0; sX < image.SizeX; sX++)
                        {
                            for (int sZ = 0; sZ < image.SizeZ; sZ++)
                            {
                                for (int sT = 0; sT < image.SizeT; sT++)
                                {
                                    components[sX, i, sZ, sT] = new Vector3(pca.ScoreMatrix[j, i], pca.ScoreMatrix[j + 1, i], pca.ScoreMatrix[j + 2, i]);
                                    prediction[sX, i, sZ, sT] = new Vector3(Dot[j, i], Dot[j + 1, i], Dot[j + 2, i]);
                                    j += 3;
                                }
                            }
                        }
                    }
                    break;
                case Image4D.ImageDimension.Z:
                    // Mirrors the Z packing order: x, then y, with t fastest.
                    for (int i = 0; i < image.SizeZ; i++)
                    {
                        int j = 0;
                        for (int sX = 0; sX < image.SizeX; sX++)
                        {
                            for (int sY = 0; sY < image.SizeY; sY++)
                            {
                                for (int sT = 0; sT < image.SizeT; sT++)
                                {
                                    components[sX, sY, i, sT] = new Vector3(pca.ScoreMatrix[j, i], pca.ScoreMatrix[j + 1, i], pca.ScoreMatrix[j + 2, i]);
                                    prediction[sX, sY, i, sT] = new Vector3(Dot[j, i], Dot[j + 1, i], Dot[j + 2, i]);
                                    j += 3;
                                }
                            }
                        }
                    }
                    break;
            }

            // Set output.
            Outputs["Prediction"].SetValue(prediction);
            // Outputs are set only after every stage has succeeded, and all three are marked ready
            // together.
            Outputs["Components"].SetValue(components);
            Outputs["Data"].SetValue(dataCollection);

            //Set all outputs as ready.
            SetAllOutputsReady();
        }
    }
}
