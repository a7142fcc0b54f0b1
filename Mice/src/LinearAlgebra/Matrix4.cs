using System;
using System.Text;

namespace Mice.LinearAlgebra
{
    /// <summary>
    /// 4×4 affine matrix stored, like Matrix3, in a [column, row] array: m[3, 0], m[3, 1] and
    /// m[3, 2] hold the translation and the bottom row is normally 0 0 0 1.
    /// </summary>
    class Matrix4
    {
        public double this[int column, int row]
        {
            get
            {
                return values[column, row];
            }
            set
            {
                values[column, row] = value;
            }
        }
        private double[,] values = new double[4, 4];

        public Matrix4()
        {
        }
        /// <summary>
        /// Reads the array row by row, as DICOM stores a Frame of Reference Transformation Matrix:
        /// a[0..3] is the top row, a[3] its translation. Needs at least sixteen elements.
        /// </summary>
        public Matrix4(double[] a)
        {
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    values[column, row] = a[row * 4 + column];
                }
            }
        }
        public static Matrix4 Identity
        {
            get
            {
                return new Matrix4()
                {
                    [0, 0] = 1.0,
                    [1, 1] = 1.0,
                    [2, 2] = 1.0,
                    [3, 3] = 1.0
                };
            }
        }
        /// <summary>
        /// Exact floating-point comparison of all sixteen entries.
        /// </summary>
        public bool Equals(Matrix4 matrix)
        {
            for (int column = 0; column < 4; column++)
            {
                for (int row = 0; row < 4; row++)
                {
                    if (values[column, row] != matrix[column, row])
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        public Matrix4 Clone()
        {
            Matrix4 clone = new Matrix4();
            Array.Copy(values, clone.values, 16);
            return clone;
        }
        /// <summary>
        /// Inverse of x' = A·x + t, that is x = A⁻¹·x' − A⁻¹·t, with A the upper-left 3×3 block; the
        /// bottom row is taken to be 0 0 0 1. A singular A gives infinity or NaN entries.
        /// </summary>
        public Matrix4 InverseAffineTransform()
        {
            Matrix3 a = new Matrix3();
            Vector3 t = new Vector3(values[3, 0], values[3, 1], values[3, 2]);
            for (int column = 0; column < 3; column++)
            {
                for (int row = 0; row < 3; row++)
                {
                    a[column, row] = values[column, row];
                }
            }
            Matrix3 inverse = a.Inverse();
            Vector3 translation = -(inverse * t);
            Matrix4 result = Identity;
            for (int column = 0; column < 3; column++)
            {
                for (int row = 0; row < 3; row++)
                {
                    result[column, row] = inverse[column, row];
                }
                result[3, column] = translation[column];
            }
            return result;
        }
        /// <summary>
        /// One line per row, entries in G4 with the invariant culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    sb.Append(column == 0 ? "│ " : " ");
                    sb.Append(values[column, row].ToString("G4", System.Globalization.CultureInfo.InvariantCulture).PadLeft(10));
                }
                sb.Append(row < 3 ? " │\n" : " │");
            }
            return sb.ToString();
        }
    }
}
