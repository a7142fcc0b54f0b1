/*
 * Represents a two-component vector of doubles kept in a private two-element array, reached
 * through X, Y or index 0 and 1. Operators act component by component and return a new vector,
 * including * and / between two vectors, which combine matching components rather than form a dot
 * product. Dot products, norms and distances come in instance and static forms with the same
 * results. SetAll and CopyValues change a vector in place.
 */
using System;

namespace Mice.LinearAlgebra
{
    class Vector2
    {
        /// <summary>
        /// Zero and One build a fresh instance per call, so modifying a returned vector never
        /// alters what later calls return.
        /// </summary>
        public static Vector2 Zero
        {
            get
            {
                return new Vector2();
            }
        }
        public static Vector2 One
        {
            get
            {
                return new Vector2(1.0, 1.0);
            }
        }

        public double X
        {
            get
            {
                return values[0];
            }
            set
            {
                values[0] = value;
            }
        }
        public double Y
        {
            get
            {
                return values[1];
            }
            set
            {
                values[1] = value;
            }
        }
        /// <summary>
        /// Index 0 is X and 1 is Y; any other index throws IndexOutOfRangeException.
        /// </summary>
        public double this[int index]
        {
            get
            {
                return values[index];
            }
            set
            {
                values[index] = value;
            }
        }

        /// <summary>
        /// Always two elements; ToArray hands out this same array.
        /// </summary>
        private double[] values = new double[2];

        public Vector2()
        {
        }

        /// <summary>
        /// Copies the first two entries, so later changes to the argument do not reach the vector;
        /// an array shorter than two throws IndexOutOfRangeException.
        /// </summary>
        public Vector2(double[] values)
        {
            this.values[0] = values[0];
            this.values[1] = values[1];
        }

        public Vector2(double x, double y)
        {
            values[0] = x;
            values[1] = y;
        }

        /// <summary>
        /// Two null operands are equal; a null operand and a vector are not.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b)
        {
            // Components are compared with ==, so a NaN component makes a vector unequal to
            // itself.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            return (a[0] == b[0] && a[1] == b[1]);
        }

        public static bool operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }

        public static Vector2 operator -(Vector2 a)
        {
            return new Vector2()
            {
                [0] = -a[0],
                [1] = -a[1]
            };
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2()
            {

                [0] = a[0] - b[0],
                [1] = a[1] - b[1]
            };
        }
        public static Vector2 operator -(Vector2 a, double b)
        {
            return new Vector2()
            {

                [0] = a[0] - b,
                [1] = a[1] - b
            };
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2()
            {
                [0] = a[0] + b[0],
                [1] = a[1] + b[1]
            };
        }

        public static Vector2 operator +(Vector2 a, double b)
        {
            return new Vector2()
            {
                [0] = a[0] + b,
                [1] = a[1] + b
            };
        }

        /// <summary>
        /// Component-wise product: (2,3) * (4,5) is (8,15). DotProduct gives the scalar product.
        /// </summary>
        public static Vector2 operator *(Vector2 a, Vector2 b)
        {
            return new Vector2()
            {
                [0] = a[0] * b[0],
                [1] = a[1] * b[1]
            };
        }
        public static Vector2 operator *(Vector2 a, double b)
        {
            return new Vector2()
            {
                [0] = a[0] * b,
                [1] = a[1] * b
            };
        }

        public static Vector2 operator *(double b, Vector2 a)
        {
            return new Vector2()
            {
                [0] = a[0] * b,
                [1] = a[1] * b
            };
        }

        /// <summary>
        /// Divides matching components; a zero divisor yields infinity or NaN under IEEE rules
        /// instead of throwing.
        /// </summary>
        public static Vector2 operator /(Vector2 a, Vector2 b)
        {
            return new Vector2()
            {
                [0] = a[0] / b[0],
                [1] = a[1] / b[1]
            };
        }
        public static Vector2 operator /(Vector2 a, double b)
        {
            return new Vector2()
            {
                [0] = a[0] / b,
                [1] = a[1] / b
            };
        }

        /// <summary>
        /// The C# remainder keeps the sign of the dividend: (-5, 7) % 3 gives (-2, 1).
        /// </summary>
        public static Vector2 operator %(Vector2 a, Vector2 b)
        {
            return new Vector2()
            {
                [0] = a[0] % b[0],
                [1] = a[1] % b[1]
            };
        }
        public static Vector2 operator %(Vector2 a, double b)
        {
            return new Vector2()
            {
                [0] = a[0] % b,
                [1] = a[1] % b
            };
        }

        /// <summary>
        /// A null argument throws NullReferenceException when its indexer is read; operator ==
        /// handles nulls before comparing.
        /// </summary>
        public bool Equals(Vector2 vector)
        {
            return (values[0] == vector[0] && values[1] == vector[1]);
        }

        public override bool Equals(object o)
        {
            // Exact type check; a null argument is not equal.
            if (o != null && o.GetType() == typeof(Vector2))
            {
                Vector2 u = o as Vector2;
                return (values[0] == u[0] && values[1] == u[1]);
            }
            return false;
        }

        /// <summary>
        /// X is weighted by 397 before the xor, so swapping the two components usually changes the
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Value-based, consistent with equality.
            unchecked
            {
                return (values[0].GetHashCode() * 397) ^ values[1].GetHashCode();
            }
        }

        public void SetAll(double value)
        {
            values[0] = value;
            values[1] = value;
        }

        public double DotProduct(Vector2 vector)
        {
            return values[0] * vector[0] + values[1] * vector[1];
        }
        public static double DotProduct(Vector2 u, Vector2 v)
        {
            return u[0] * v[0] + u[1] * v[1];
        }

        /// <summary>
        /// (3, 4) has norm 5; NormSquared and SumOfSquares compute the same sum without the square
        /// root.
        /// </summary>
        public double Norm()
        {
            return Math.Sqrt(values[0] * values[0] + values[1] * values[1]);
        }
        public double NormSquared()
        {
            return values[0] * values[0] + values[1] * values[1];
        }

        /// <summary>
        /// Returns a new unit-length vector; for a zero-length vector the division is skipped and
        /// the zero vector is returned instead of NaN components. (3, 4) becomes (0.6, 0.8).
        /// </summary>
        public Vector2 Normalize()
        {

            Vector2 normalizedVector = new Vector2();
            double norm = this.Norm();
            if (norm > 0d)
            {
                normalizedVector[0] = values[0] / norm;
                normalizedVector[1] = values[1] / norm;
            }
            return normalizedVector;
        }
        public static double Norm(Vector2 vector)
        {
            return vector.Norm();
        }

        /// <summary>
        /// Distance between the two points: from (0, 0) to (3, 4) it is 5. The squared forms below
        /// skip the square root.
        /// </summary>
        public double EuclidianDistance(Vector2 vector)
        {
            return Math.Sqrt(Math.Pow(values[0] - vector[0], 2d) + Math.Pow(values[1] - vector[1], 2d));
        }
        public static double EuclidianDistance(Vector2 u, Vector2 v)
        {
            return Math.Sqrt(Math.Pow(u[0] - v[0], 2d) + Math.Pow(u[1] - v[1], 2d));
        }

        public double EuclidianDistanceSquared(Vector2 vector)
        {
            return Math.Pow(values[0] - vector[0], 2d) + Math.Pow(values[1] - vector[1], 2d);
        }
        public static double EuclidianDistanceSquared(Vector2 u, Vector2 v)
        {
            return Math.Pow(u[0] - v[0], 2d) + Math.Pow(u[1] - v[1], 2d);
        }

        public double SumOfSquares()
        {
            return values[0] * values[0] + values[1] * values[1];
        }

        /// <summary>
        /// Index of the component with the larger magnitude; a tie, or a NaN in Y, keeps index 0.
        /// (-3, 2) gives 0 and (1, -4) gives 1.
        /// </summary>
        public int AbsoluteMaxIndex()
        {
            double x = Math.Abs(values[0]);
            double y = Math.Abs(values[1]);
            double max = x;
            int maxIndex = 0;
            if (y > max)
            {
                maxIndex = 1;
                max = y;
            }
            return maxIndex;
        }
        /// <summary>
        /// Midpoints round to even, and decimals must be 0..15.
        /// </summary>
        public Vector2 Round(int decimals)
        {
            return new Vector2()
            {
                [0] = Math.Round(values[0], decimals),
                [1] = Math.Round(values[1], decimals)
            };
        }
        /// <summary>
        /// Overwrites this vector's components in place; the source is only read.
        /// </summary>
        public void CopyValues(Vector2 vector)
        {
            values[0] = vector[0];
            values[1] = vector[1];
        }
        /// <summary>
        /// Returns the internal array itself, so writes to it change this vector.
        /// </summary>
        public double[] ToArray()
        {
            return values;
        }
        public Vector2 Clone()
        {
            Vector2 clone = new Vector2();
            clone.CopyValues(this);
            return clone;
        }
    }
}
