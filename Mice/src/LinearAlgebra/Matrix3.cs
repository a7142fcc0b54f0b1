/*
 * Represents a 3×3 matrix of doubles stored in a public array indexed [column, row], so values[c,
 * r] holds the entry in row r, column c. Every operator, Inverse, Transpose, Round and Clone
 * return a new Matrix3 and leave their operands unchanged, while the indexer setter, SetColumn,
 * SetRow and CopyValues write into the existing array. Inverse depends on Determinant and the
 * double-first scalar product. ToString formats entries with FormatNumberString and aligns them
 * with Pad. The nine-value constructors and ToArrayRowMajor share one row-by-row ordering.
 */
using System;

using System.Linq;
namespace Mice.LinearAlgebra
{
    class Matrix3
    {
        /// <summary>
        /// Column comes first: this[1, 0] is row 0, column 1. Indices outside 0..2 throw
        /// IndexOutOfRangeException from the array.
        /// </summary>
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
        /// <summary>
        /// Public and mutable, so code holding this reference can change entries directly;
        /// CopyValues overwrites it in place rather than replacing it. A new matrix starts as all
        /// zeros.
        /// </summary>
        public double[,] values = new double[3,3];

        public Matrix3()
        {
        }
        /// <summary>
        /// Zero, One and Identity each build a fresh instance per call, so changing a returned
        /// matrix never alters what later calls return.
        /// </summary>
        public static Matrix3 Zero
        {
            get
            {
                return new Matrix3();
            }
        }
        /// <summary>
        /// Every entry is 1, not just the diagonal; Identity is the matrix with ones on the
        /// diagonal only.
        /// </summary>
        public static Matrix3 One
        {
            get
            {
                return new Matrix3(new double[9] { 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 });
            }
        }
        public static Matrix3 Identity
        {
            get
            {
                return new Matrix3()
                {
                    [0, 0] = 1.0,
                    [1, 1] = 1.0,
                    [2, 2] = 1.0
                };
            }
        }
        /// <summary>
        /// Compares all nine entries with ==, so a NaN entry makes a matrix unequal even to itself,
        /// while 0.0 and -0.0 compare equal. A null argument throws NullReferenceException when its
        /// indexer is read.
        /// </summary>
        public bool Equals(Matrix3 matrix)
        {
            return (values[0, 0] == matrix[0, 0] && values[1, 0] == matrix[1, 0] && values[2, 0] == matrix[2, 0] &&
                    values[0, 1] == matrix[0, 1] && values[1, 1] == matrix[1, 1] && values[2, 1] == matrix[2, 1] &&
                    values[0, 2] == matrix[0, 2] && values[1, 2] == matrix[1, 2] && values[2, 2] == matrix[2, 2]);
        }
        public override bool Equals(object o)
        {
            // Exact type check, so an instance of a derived type never compares equal; a null
            // argument is not equal.
            if (o != null && o.GetType() == typeof(Matrix3))
            {
                Matrix3 b = o as Matrix3;
                return Equals(b);
            }
            return false;
        }
        /// <summary>
        /// Folds all nine entries in the array's storage order, so matrices with identical entries
        /// produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Value-based, consistent with Equals.
            int hash = 17;
            foreach (double v in values)
                hash = unchecked(hash * 397 ^ v.GetHashCode());
            return hash;
        }

        /// <summary>
        /// The reference checks come first, so two nulls are equal and a null against a matrix is
        /// unequal without calling Equals on null.
        /// </summary>
        public static bool operator ==(Matrix3 a, Matrix3 b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }
        public static bool operator !=(Matrix3 a, Matrix3 b)
        {
            return !(a == b);
        }
        /// <summary>
        /// Reads a row by row: a[0..2] fill row 0, a[3..5] row 1, a[6..8] row 2. The array needs at
        /// least nine entries; any beyond nine are ignored.
        /// </summary>
        public Matrix3(double[] a)
        {
            values[0, 0] = a[0];
            values[1, 0] = a[1];
            values[2, 0] = a[2];
            values[0, 1] = a[3];
            values[1, 1] = a[4];
            values[2, 1] = a[5];
            values[0, 2] = a[6];
            values[1, 2] = a[7];
            values[2, 2] = a[8];
        }
        /// <summary>
        /// Arguments are given row by row, so a, b, c form the first row: new Matrix3(1,2,3, 4,5,6,
        /// 7,8,9)[1, 0] is 2.
        /// </summary>
        public Matrix3(double a, double b, double c,
                       double d, double e, double f,
                       double g, double h, double i)
        {
            values[0, 0] = a;
            values[1, 0] = b;
            values[2, 0] = c;
            values[0, 1] = d;
            values[1, 1] = e;
            values[2, 1] = f;
            values[0, 2] = g;
            values[1, 2] = h;
            values[2, 2] = i;
        }

        public static Matrix3 operator -(Matrix3 a)
        {

            return new Matrix3()
            {
                [0, 0] = -a[0, 0],
                [1, 0] = -a[1, 0],
                [2, 0] = -a[2, 0],
                [0, 1] = -a[0, 1],
                [1, 1] = -a[1, 1],
                [2, 1] = -a[2, 1],
                [0, 2] = -a[0, 2],
                [1, 2] = -a[1, 2],
                [2, 2] = -a[2, 2]
            };
        }

        public static Matrix3 operator -(Matrix3 a, Matrix3 b)
        {
            return new Matrix3()
            {
                [0, 0] = a[0, 0] - b[0, 0],
                [1, 0] = a[1, 0] - b[1, 0],
                [2, 0] = a[2, 0] - b[2, 0],
                [0, 1] = a[0, 1] - b[0, 1],
                [1, 1] = a[1, 1] - b[1, 1],
                [2, 1] = a[2, 1] - b[2, 1],
                [0, 2] = a[0, 2] - b[0, 2],
                [1, 2] = a[1, 2] - b[1, 2],
                [2, 2] = a[2, 2] - b[2, 2]
            };
        }
        /// <summary>
        /// Subtracts the scalar from every entry, off-diagonal ones included, rather than
        /// subtracting b times the identity.
        /// </summary>
        public static Matrix3 operator -(Matrix3 a, double b)
        {
            return new Matrix3()
            {
                [0, 0] = a[0, 0] - b,
                [1, 0] = a[1, 0] - b,
                [2, 0] = a[2, 0] - b,
                [0, 1] = a[0, 1] - b,
                [1, 1] = a[1, 1] - b,
                [2, 1] = a[2, 1] - b,
                [0, 2] = a[0, 2] - b,
                [1, 2] = a[1, 2] - b,
                [2, 2] = a[2, 2] - b
            };
        }
        public static Matrix3 operator +(Matrix3 a, Matrix3 b)
        {
            return new Matrix3()
            {
                [0, 0] = a[0, 0] + b[0, 0],
                [1, 0] = a[1, 0] + b[1, 0],
                [2, 0] = a[2, 0] + b[2, 0],
                [0, 1] = a[0, 1] + b[0, 1],
                [1, 1] = a[1, 1] + b[1, 1],
                [2, 1] = a[2, 1] + b[2, 1],
                [0, 2] = a[0, 2] + b[0, 2],
                [1, 2] = a[1, 2] + b[1, 2],
                [2, 2] = a[2, 2] + b[2, 2]
            };
        }

        /// <summary>
        /// Adds b to all nine entries: Identity + 1 has 2 on the diagonal and 1 elsewhere.
        /// </summary>
        public static Matrix3 operator +(Matrix3 a, double b)
        {
            return new Matrix3()
            {
                [0, 0] = a[0, 0] + b,
                [1, 0] = a[1, 0] + b,
                [2, 0] = a[2, 0] + b,
                [0, 1] = a[0, 1] + b,
                [1, 1] = a[1, 1] + b,
                [2, 1] = a[2, 1] + b,
                [0, 2] = a[0, 2] + b,
                [1, 2] = a[1, 2] + b,
                [2, 2] = a[2, 2] + b
            };
        }

        /// <summary>
        /// Component r is row r of the matrix dotted with b. With rows (1,2,3), (4,5,6), (7,8,9)
        /// and b = (1,0,0), the result is the first column, (1,4,7).
        /// </summary>
        public static Vector3 operator *(Matrix3 a, Vector3 b)
        {
            return new Vector3()
            {
                [0] = a[0, 0] * b[0] + a[1, 0] * b[1] + a[2, 0] * b[2],
                [1] = a[0, 1] * b[0] + a[1, 1] * b[1] + a[2, 1] * b[2],
                [2] = a[0, 2] * b[0] + a[1, 2] * b[1] + a[2, 2] * b[2]
            };
        }

        /// <summary>
        /// Entry [c, r] is row r of a dotted with column c of b, so (a * b) * v equals a * (b * v);
        /// swapping the operands generally changes the result.
        /// </summary>
        public static Matrix3 operator *(Matrix3 a, Matrix3 b)
        {
            return new Matrix3()
            {
                [0, 0] = a[0, 0] * b[0, 0] + a[1, 0] * b[0, 1] + a[2, 0] * b[0, 2],
                [1, 0] = a[0, 0] * b[1, 0] + a[1, 0] * b[1, 1] + a[2, 0] * b[1, 2],
                [2, 0] = a[0, 0] * b[2, 0] + a[1, 0] * b[2, 1] + a[2, 0] * b[2, 2],
                [0, 1] = a[0, 1] * b[0, 0] + a[1, 1] * b[0, 1] + a[2, 1] * b[0, 2],
                [1, 1] = a[0, 1] * b[1, 0] + a[1, 1] * b[1, 1] + a[2, 1] * b[1, 2],
                [2, 1] = a[0, 1] * b[2, 0] + a[1, 1] * b[2, 1] + a[2, 1] * b[2, 2],
                [0, 2] = a[0, 2] * b[0, 0] + a[1, 2] * b[0, 1] + a[2, 2] * b[0, 2],
                [1, 2] = a[0, 2] * b[1, 0] + a[1, 2] * b[1, 1] + a[2, 2] * b[1, 2],
                [2, 2] = a[0, 2] * b[2, 0] + a[1, 2] * b[2, 1] + a[2, 2] * b[2, 2]
            };
        }

        /// <summary>
        /// Both scalar orders give the same result; Inverse uses the double-first form below.
        /// </summary>
        public static Matrix3 operator *(Matrix3 a, double b)
        {
            return new Matrix3()
            {
                [0, 0] = a[0, 0] * b,
                [1, 0] = a[1, 0] * b,
                [2, 0] = a[2, 0] * b,
                [0, 1] = a[0, 1] * b,
                [1, 1] = a[1, 1] * b,
                [2, 1] = a[2, 1] * b,
                [0, 2] = a[0, 2] * b,
                [1, 2] = a[1, 2] * b,
                [2, 2] = a[2, 2] * b
            };
        }
        public static Matrix3 operator *(double b, Matrix3 a)
        {
            return new Matrix3()
            {
                [0, 0] = a[0, 0] * b,
                [1, 0] = a[1, 0] * b,
                [2, 0] = a[2, 0] * b,
                [0, 1] = a[0, 1] * b,
                [1, 1] = a[1, 1] * b,
                [2, 1] = a[2, 1] * b,
                [0, 2] = a[0, 2] * b,
                [1, 2] = a[1, 2] * b,
                [2, 2] = a[2, 2] * b
            };
        }
        /// <summary>
        /// Builds the adjugate entry by entry and scales it by 1/Determinant. For diag(2, 4, 5) the
        /// determinant is 40 and a[0,0] is 4·5 = 20, giving 0.5. A zero determinant raises no
        /// exception: 1/0 is infinity, so nonzero adjugate entries become infinite and zero ones
        /// NaN.
        /// </summary>
        public Matrix3 Inverse()
        {
            Matrix3 a = new Matrix3();
            // Each a[c, r] holds the cofactor of row c, column r, which places the cofactors
            // transposed as the adjugate needs; the negated lines carry the checkerboard sign.
            a[0, 0] = values[1, 1] * values[2, 2] - values[2, 1] * values[1, 2];
            a[1, 0] = -(values[1, 0] * values[2, 2] - values[2, 0] * values[1, 2]);
            a[2, 0] = values[1, 0] * values[2, 1] - values[2, 0] * values[1, 1];

            a[0, 1] = -(values[0, 1] * values[2, 2] - values[2, 1] * values[0, 2]);
            a[1, 1] = values[0, 0] * values[2, 2] - values[2, 0] * values[0, 2];
            a[2, 1] = -(values[0, 0] * values[2, 1] - values[2, 0] * values[0, 1]);

            a[0, 2] = values[0, 1] * values[1, 2] - values[1, 1] * values[0, 2];
            a[1, 2] = -(values[0, 0] * values[1, 2] - values[1, 0] * values[0, 2]);
            a[2, 2] = values[0, 0] * values[1, 1] - values[1, 0] * values[0, 1];

            return (1 / this.Determinant()) * a;
        }
        /// <summary>
        /// Swaps the two indices of every entry; the diagonal stays in place.
        /// </summary>
        public Matrix3 Transpose()
        {
            return new Matrix3()
            {
                [0, 0] = values[0, 0],
                [1, 0] = values[0, 1],
                [2, 0] = values[0, 2],

                [0, 1] = values[1, 0],
                [1, 1] = values[1, 1],
                [2, 1] = values[1, 2],

                [0, 2] = values[2, 0],
                [1, 2] = values[2, 1],
                [2, 2] = values[2, 2]
            };
        }
        /// <summary>
        /// Static form of Inverse; a null argument throws NullReferenceException.
        /// </summary>
        public static Matrix3 GetInverse(Matrix3 matrix)
        {
            return matrix.Inverse();
        }

        /// <summary>
        /// index is the first array index, so the vector's three components fill rows 0..2 of that
        /// column in place; an index outside 0..2 throws.
        /// </summary>
        public void SetColumn(int index, Vector3 vector)
        {
            values[index, 0] = vector[0];
            values[index, 1] = vector[1];
            values[index, 2] = vector[2];
        }
        /// <summary>
        /// Writes the vector across row index, the second array index, mirroring SetColumn.
        /// </summary>
        public void SetRow(int index, Vector3 vector)
        {
            values[0, index] = vector[0];
            values[1, index] = vector[1];
            values[2, index] = vector[2];
        }

        /// <summary>
        /// Cofactor expansion along row 0: each term is a row-0 entry times its 2×2 minor, with B
        /// carrying the negative sign. Identity gives 1 + 0 + 0 = 1; rows (1,2,3), (4,5,6), (7,8,9)
        /// give -3 + 12 - 9 = 0.
        /// </summary>
        public double Determinant()
        {
            double A = values[0, 0] * (values[1, 1] * values[2, 2] - values[2, 1] * values[1, 2]);
            double B = values[1, 0] * -(values[0, 1] * values[2, 2] - values[2, 1] * values[0, 2]);
            double C = values[2, 0] * (values[0, 1] * values[1, 2] - values[1, 1] * values[0, 2]);
            return A + B + C;
        }
        public static double Determinant(Matrix3 matrix)
        {
            return matrix.Determinant();
        }

        /// <summary>
        /// Overwrites this matrix's existing array entry by entry, so any other holder of that
        /// array sees the new values; the source is only read.
        /// </summary>
        public void CopyValues(Matrix3 matrix)
        {
            values[0, 0] = matrix[0, 0];
            values[1, 0] = matrix[1, 0];
            values[2, 0] = matrix[2, 0];

            values[0, 1] = matrix[0, 1];
            values[1, 1] = matrix[1, 1];
            values[2, 1] = matrix[2, 1];

            values[0, 2] = matrix[0, 2];
            values[1, 2] = matrix[1, 2];
            values[2, 2] = matrix[2, 2];
        }

        /// <summary>
        /// Math.Round(double, int) rounds midpoints to even and throws ArgumentOutOfRangeException
        /// unless decimals is 0..15.
        /// </summary>
        public Matrix3 Round(int decimals)
        {
            return new Matrix3()
            {
                [0, 0] = Math.Round(values[0, 0], decimals),
                [1, 0] = Math.Round(values[1, 0], decimals),
                [2, 0] = Math.Round(values[2, 0], decimals),
                [0, 1] = Math.Round(values[0, 1], decimals),
                [1, 1] = Math.Round(values[1, 1], decimals),
                [2, 1] = Math.Round(values[2, 1], decimals),
                [0, 2] = Math.Round(values[0, 2], decimals),
                [1, 2] = Math.Round(values[1, 2], decimals),
                [2, 2] = Math.Round(values[2, 2], decimals)
            };
        }
        /// <summary>
        /// Gives an independent copy with its own array, unlike copying the reference.
        /// </summary>
        public Matrix3 Clone()
        {
            Matrix3 clone = new Matrix3();
            clone.CopyValues(this);
            return clone;
        }

        /// <summary>
        /// Renders three bracketed text lines. Each entry is formatted, then padded on the right to
        /// the widest entry of its matrix column, so columns align on the left; the second and
        /// third columns get a leading space as separator. A column holding 1, -2.5 and 10 has
        /// widths 1, 4 and 2, all padded to 4.
        /// </summary>
        public override string ToString()
        {
            // a1x collects column 0 from row 0 down, a2x column 1 and a3x column 2.
            string a11 = FormatNumberString(values[0, 0]);
            string a12 = FormatNumberString(values[0, 1]);
            string a13 = FormatNumberString(values[0, 2]);

            string a21 = " " + FormatNumberString(values[1, 0]);
            string a22 = " " + FormatNumberString(values[1, 1]);
            string a23 = " " + FormatNumberString(values[1, 2]);

            string a31 = " " + FormatNumberString(values[2, 0]);
            string a32 = " " + FormatNumberString(values[2, 1]);
            string a33 = " " + FormatNumberString(values[2, 2]);

            int maxFirstCollumn = (new int[] { a11.Length, a12.Length, a13.Length }).Max();
            a11 = Pad(a11, maxFirstCollumn - a11.Length);
            a12 = Pad(a12, maxFirstCollumn - a12.Length);
            a13 = Pad(a13, maxFirstCollumn - a13.Length);

            int maxSecondCollumn = (new int[] { a21.Length, a22.Length, a23.Length }).Max();
            a21 = Pad(a21, maxSecondCollumn - a21.Length);
            a22 = Pad(a22, maxSecondCollumn - a22.Length);
            a23 = Pad(a23, maxSecondCollumn - a23.Length);

            int maxThirdCollumn = (new int[] { a31.Length, a32.Length, a33.Length }).Max();
            a31 = Pad(a31, maxThirdCollumn - a31.Length);
            a32 = Pad(a32, maxThirdCollumn - a32.Length);
            a33 = Pad(a33, maxThirdCollumn - a33.Length);

            // Each text row takes one padded entry from every column; because each column was
            // padded to a common width, the three rows have equal length.
            string row1 = a11 + a21 + a31;
            string row2 = a12 + a22 + a32;
            string row3 = a13 + a23 + a33;

            maxFirstCollumn = (new int[] { row1.Length, row2.Length, row3.Length }).Max();
            // The top and bottom borders are blank strips as wide as a row, so the corner
            // characters line up with the side bars.
            string firstrow = Pad("", row1.Length);
            string lastrow = Pad("", row1.Length);

            firstrow = "┌ " + firstrow + " ┐\n";
            row1 = "│ " + row1 + " │\n";
            row2 = "│ " + row2 + " │\n";
            row3 = "│ " + row3 + " │\n";
            lastrow = "└ " + lastrow + " ┘";

            string outstring = firstrow + row1 + row2 + row3 + lastrow;
            return outstring;

        }
        /// <summary>
        /// Appends number spaces; a zero or negative count leaves s unchanged.
        /// </summary>
        private string Pad(string s, int number)
        {
            for (int i = 0; i < number; i++)
            {
                s += " ";
            }
            return s;
        }
        /// <summary>
        /// G4 keeps at most four significant digits, and the invariant culture fixes the separator
        /// to a period: 1/3 prints as 0.3333 and 12345 as 1.235E+04.
        /// </summary>
        private string FormatNumberString(double n)
        {
            return n.ToString("G4", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Row by row, the order the array constructor reads, so new Matrix3(m.ToArrayRowMajor())
        /// equals m.
        /// </summary>
        public double[] ToArrayRowMajor()
        {
            return new double[9] { values[0, 0], values[1, 0], values[2, 0], values[0, 1], values[1, 1], values[2, 1], values[0, 2], values[1, 2], values[2, 2] };
        }
        /// <summary>
        /// Column by column: the first three entries are column 0 from top to bottom.
        /// </summary>
        public double[] ToArrayColumnMajor()
        {
            return new double[9] { values[0, 0], values[0, 1], values[0, 2], values[1, 0], values[1, 1], values[1, 2], values[2, 0], values[2, 1], values[2, 2] };
        }
    }
}
