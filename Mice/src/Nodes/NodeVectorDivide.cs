/*
 * Divides a vector image voxel by voxel. It divides by every image connected to the optional
 * Divide Images input in turn or, when none is connected, by a constant vector from the three
 * scalar properties. A zero component in a divisor stops evaluation with a division-by-zero
 * exception before that division happens. Each result voxel is also checked for infinite or NaN
 * components, and the output takes its layout from the Image input.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeVectorDivide : Node
    {
        #region Properties

        private float scalarX;

        [DisplayName("Scalar X"), Category("Division"), Browsable(true),
        Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarX
        {
            get { return scalarX; }
            set
            {
                scalarX = value;
                Invalidate();
            }
        }

        private float scalarY;

        [DisplayName("Scalar Y"), Category("Division"), Browsable(true),
        Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarY
        {
            get { return scalarY; }
            set
            {
                scalarY = value;
                Invalidate();
            }
        }


        private float scalarZ;
        [DisplayName("Scalar Z"), Category("Division"), Browsable(true),
        Description("A value used to perform the calculation if no secondary image is connected.")]
        public float ScalarZ
        {
            get { return scalarZ; }
            set
            {
                scalarZ = value;
                Invalidate();
            }
        }

        #endregion Properties

        public NodeVectorDivide()
        {
            Name = "Divide";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;

            this.AddOutput<Image4DVector3>("Out");
            this.AddInput<Image4DVector3>("Image");
            this.AddInputOptionalMulti<Image4DVector3>("Divide Images");

            MicroIcon = "microDivBitmap";

            // These defaults of one make the unconnected case return the input values.
            ScalarX = 1f;
            ScalarY = 1f;
            ScalarZ = 1f;
        }

        public override void Evaluate()
        {
            Image4DVector3 img = Inputs["Image"].GetValue<Image4DVector3>();
            Image4DVector3 resultImag = img.CloneEmpty();

            // The branch is chosen by connection state only. Once divisor images are connected,
            // the scalar properties are ignored.
            if (Inputs["Divide Images"].HasConnectedNodes())
            {
                List<Image4DVector3> divideImages = Inputs["Divide Images"].GetValues<Image4DVector3>();
                // Every divisor is compared with the main image before any voxel is computed, so a
                // mismatch fails before any result is written.
                foreach (Image4DVector3 iAux in divideImages)
                {
                    if (!iAux.IsSizeCompatible4D(img))
                    {
                        throw new Exception("Matrix sizes not compatible.");
                    }
                }
                SetRunProgress(100);
                for (int i = 0; i < img.Count; i++)
                {
                    // Divisors are applied one after another in connection order, so with divisors
                    // d1 and d2 a voxel becomes img / d1 / d2.
                    Vector3 result = img[i];
                    for (int j = 0; j < divideImages.Count; j++)
                    {
                        // A zero in any one component rejects the whole voxel, even when the other
                        // two components are non-zero.
                        if (divideImages[j][i][0] == 0 || divideImages[j][i][1] == 0 || divideImages[j][i][2] == 0)
                        {
                            throw new Exception("Division by zero.");
                        }
                        result /= divideImages[j][i];
                    }
                    resultImag[i] = result;
                    CheckResult(resultImag[i]);
                }
            }
            else
            {
                ProgressStep();
                Vector3 v = new Vector3(scalarX, scalarY, scalarZ);
                // The constant is validated once, before the loop, so a zero scalar throws
                // whatever the image holds, even when it has no voxels.
                if (v[0] == 0 || v[1] == 0 || v[2] == 0)
                {
                    throw new Exception("Division by zero.");
                }
                else
                {
                    for (int i = 0; i < img.Count; i++)
                    {
                        resultImag[i] = img[i] / v;
                        CheckResult(resultImag[i]);
                    }
                }
            }
            Outputs["Out"].SetValue(resultImag);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Catches overflow, for example from dividing by a very small component, and reports
        /// infinity before NaN.
        /// </summary>
        private void CheckResult(Vector3 result)
        {
            if (double.IsInfinity(result[0]) || double.IsInfinity(result[1]) || double.IsInfinity(result[2]))
            {
                throw new Exception("Generates numbers too large to represent with this value type.");
            }
            if (double.IsNaN(result[0]) || double.IsNaN(result[1]) || double.IsNaN(result[2]))
            {
                throw new Exception("Generates numbers that are not defined.");
            }
        }
    }
}
