/*
 * Holds an ordered list of elastix parameter sets plus an optional link to an earlier transform,
 * forming a chain that Depth and Clone walk through InitialTransform until it is null. Open starts
 * a chain of depth 0 with one set loaded from a file. SetImageSpace writes the same image geometry
 * into every set in the list. Invert rewrites each set's TransformParameters in place by
 * rebuilding the transform with SimpleITK, inverting it and reading the parameters back. GetVector
 * is the shared parser that turns the stored strings into numbers for that step.
 */
using itk.simple;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Mice.Types
{
    /// <summary>
    /// A chain of elastix parameter sets. InitialTransform links to the transform to apply before
    /// this one.
    /// </summary>
    class TransformixParameter
    {
        /// <summary>
        /// A null value ends the chain, so a lone transform has depth 0.
        /// </summary>
        public TransformixParameter InitialTransform { get; set; }
        public System.TimeSpan[] TimeOffset { get; set; }
        public TransformixParameter()
        {
            TransformParameters = new List<ElastixParameters>();
        }
        /// <summary>
        /// Counts the linked InitialTransform entries, not counting this one.
        /// </summary>
        public int Depth()
        {
            int depth = 0;
            // The counter rises once per link followed. Example: A links to B, and B links to C,
            // which has no initial transform; A.Depth() steps to B, then C, then null and returns
            // 2.
            for (var initTrans = InitialTransform; initTrans != null; depth++)
                initTrans = initTrans.InitialTransform;
            return depth;
        }
        public List<ElastixParameters> TransformParameters { get; set; }
        public static TransformixParameter Open(string fileName)
        {
            var result = new TransformixParameter();

            // Only the named file is read, so InitialTransform stays null even if the file refers
            // to another transform.
            ElastixParameters parameters = ElastixParameters.Open(fileName);
            result.TransformParameters.Add(parameters);

            return result;
        }

        public TransformixParameter Clone()
        {
            TransformixParameter result = new TransformixParameter();
            // Clone recurses down the chain, so every linked TransformixParameter is copied, not
            // shared with the original.
            if (InitialTransform != null)
                result.InitialTransform = InitialTransform.Clone();
            foreach (var parameters in TransformParameters)
                result.TransformParameters.Add((ElastixParameters)parameters.Clone());
            // An empty TimeOffset array is not copied, so the clone holds null in that case.
            if (TimeOffset != null && TimeOffset.Length != 0)
                result.TimeOffset = (System.TimeSpan[])TimeOffset.Clone();
            return result;
        }

        public void SetImageSpace(Image4D image)
        {
            foreach (var par in TransformParameters)
            {
                // Size takes only the first three dimensions of the image, so any time axis is
                // left out of the parameter set.
                par["Size"] = new List<string>() { image.SizeX.ToString(), image.SizeY.ToString(), image.SizeZ.ToString() };
                // Invariant culture and up to 12 decimals keep the parameter file free of locale
                // separators.
                par["Spacing"] = new List<string>() { image.VoxelSizeX.ToString("0.############", CultureInfo.InvariantCulture),
                    image.VoxelSizeY.ToString("0.############", CultureInfo.InvariantCulture),
                    image.VoxelSizeZ.ToString("0.############", CultureInfo.InvariantCulture)};
                par["Origin"] = new List<string>() { image.Position[0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Position[1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Position[2].ToString("0.############", CultureInfo.InvariantCulture) };
                // Written column by column: all of column 0, then column 1, then column 2.
                par["Direction"] = new List<string>(){ image.Orientation[0,0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1,0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2,0].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[0,1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1,1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2,1].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[0,2].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[1,2].ToString("0.############", CultureInfo.InvariantCulture),
                    image.Orientation[2,2].ToString("0.############", CultureInfo.InvariantCulture)};
            }
        }

        /// <summary>
        /// Replaces each parameter set with its inverse, chosen by parameter count: 2 or 3
        /// translation, 6 Euler, 7 similarity, 12 affine. The "Transform" name is read but not used
        /// for the choice.
        /// </summary>
        public void Invert()
        {
            foreach (var par in TransformParameters)
            {
                var transformType = par["Transform"][0];

                VectorDouble parameters = this.GetVector(par["TransformParameters"]);

                VectorDouble inverseParameters = null;

                // A count of 12 or less that is not 2, 3, 6, 7 or 12 matches no branch, and
                // inverseParameters stays null.
                if (parameters.Count <= 12)
                {
                    if (parameters.Count == 2)
                    {
                        var translationTransform = new AffineTransform(3);

                        // A 2D translation is padded to 3D for the inverse, and only x and y are
                        // kept.
                        var ort = new VectorDouble() { parameters[0], parameters[1], 0.0 };
                        translationTransform.SetTranslation(ort);
                        translationTransform.SetInverse();
                        // An AffineTransform(3) stores the 9 matrix entries first and the
                        // translation at indices 9 to 11. Example: a translation of (5, -2)
                        // becomes (5, -2, 0), inverts to (-5, 2, 0), and is written back as (-5,
                        // 2).
                        inverseParameters = new VectorDouble() { translationTransform.GetParameters()[9], translationTransform.GetParameters()[10] };
                    }
                    else if (parameters.Count == 3)
                    {
                        var translationTransform = new AffineTransform(3);
                        translationTransform.SetTranslation(parameters);
                        translationTransform.SetInverse();
                        // The translation is loaded into an identity affine, so after inversion
                        // only indices 9 to 11 are taken, giving three values again.
                        inverseParameters = new VectorDouble() { translationTransform.GetParameters()[9], translationTransform.GetParameters()[10], translationTransform.GetParameters()[11] };
                    }
                    else if (parameters.Count == 6)
                    {
                        var transform = new Euler3DTransform();
                        // The six values go straight into the Euler transform in their stored
                        // order. The center of rotation is not set here, so the inverse is taken
                        // about the transform's default center.
                        transform.SetParameters(parameters);
                        transform.SetInverse();
                        inverseParameters = transform.GetParameters();
                    }
                    else if (parameters.Count == 7)
                    {
                        var transform = new Similarity3DTransform();
                        transform.SetParameters(parameters);
                        transform.SetInverse();
                        inverseParameters = transform.GetParameters();
                    }
                    else if (parameters.Count == 12)
                    {
                        var transform = new AffineTransform(3);
                        transform.SetParameters(parameters);
                        transform.SetInverse();
                        inverseParameters = transform.GetParameters();
                    }
                }
                else
                {
                    throw new Exception("Unsupported transform.");
                }
                // The list is cleared in place rather than replaced, so anything else that holds
                // the same list object sees the new values.
                par["TransformParameters"].Clear();
                // Written with the invariant culture, like SetImageSpace.
                for (var ii = 0; ii < inverseParameters.Count; ii++)
                    par["TransformParameters"].Add(inverseParameters[ii].ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Parses with the invariant culture, as elastix writes the values.
        /// </summary>
        private VectorDouble GetVector(List<string> values)
        {
            // Each value is parsed in list order, so the vector keeps the same parameter positions
            // that Invert indexes. Text that is not a number makes Double.Parse throw a
            // FormatException.
            VectorDouble res = new VectorDouble(values.Count);
            foreach (string v in values)
            {
                res.Add(Double.Parse(v, CultureInfo.InvariantCulture));
            }
            return res;
        }
    }
}
