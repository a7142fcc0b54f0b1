using System;

namespace Mice.LinearAlgebra
{
    /// <summary>
    /// 3D vector over a three-element array, the twin of Vector2; operators return new instances,
    /// while the indexer, X/Y/Z setters, SetValue and CopyValues change it in place.
    /// </summary>
    class Vector3
    {
        /// <summary>
        /// Names for the indexer positions: (int)Components.Y is 1.
        /// </summary>
        public enum Components
        {
            X,
            Y,
            Z
        }

        public static Vector3 Zero
        {
            get
            {
                return new Vector3();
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
        public double Z
        {
            get
            {
                return values[2];
            }
            set
            {
                values[2] = value;
            }
        }
        /// <summary>
        /// Index must be 0, 1 or 2; anything else throws IndexOutOfRangeException.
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

        private double[] values = new double[3];

        public Vector3()
        {
        }

        /// <summary>
        /// Copies the first three elements; a shorter array throws and extra elements are ignored.
        /// </summary>
        public Vector3(double[] values)
        {
            this.values[0] = values[0];
            this.values[1] = values[1];
            this.values[2] = values[2];
        }

        /// <summary>
        /// The same copy as the double[] constructor, for arrays such as VTK points.
        /// </summary>
        public static explicit operator Vector3(double[] values)
        {
            return new Vector3(values);
        }

        public Vector3(double x, double y, double z)
        {
            values[0] = x;
            values[1] = y;
            values[2] = z;
        }

        /// <summary>
        /// Two null operands are equal; a null operand and a vector are not.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            return (a[0] == b[0] && a[1] == b[1] && a[2] == b[2]);
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3()
            {
                [0] = -a[0],
                [1] = -a[1],
                [2] = -a[2]
            };
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3()
            {
                [0] = a[0] - b[0],
                [1] = a[1] - b[1],
                [2] = a[2] - b[2]
            };
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3()
            {
                [0] = a[0] + b[0],
                [1] = a[1] + b[1],
                [2] = a[2] + b[2]
            };
        }

        public static Vector3 operator +(Vector3 a, double b)
        {
            return new Vector3()
            {
                [0] = a[0] + b,
                [1] = a[1] + b,
                [2] = a[2] + b
            };
        }

        /// <summary>
        /// Component-wise product, not a dot product; use DotProduct or CrossProduct for those.
        /// </summary>
        public static Vector3 operator *(Vector3 a, Vector3 b)
        {
            return new Vector3()
            {
                [0] = a[0] * b[0],
                [1] = a[1] * b[1],
                [2] = a[2] * b[2]
            };
        }
        public static Vector3 operator *(Vector3 a, double b)
        {
            return new Vector3()
            {
                [0] = a[0] * b,
                [1] = a[1] * b,
                [2] = a[2] * b
            };
        }

        public static Vector3 operator *(double b, Vector3 a)
        {
            return new Vector3()
            {
                [0] = a[0] * b,
                [1] = a[1] * b,
                [2] = a[2] * b
            };
        }

        /// <summary>
        /// Component-wise; dividing by zero gives infinity or NaN, not an exception.
        /// </summary>
        public static Vector3 operator /(Vector3 a, Vector3 b)
        {
            return new Vector3()
            {
                [0] = a[0] / b[0],
                [1] = a[1] / b[1],
                [2] = a[2] / b[2]
            };
        }
        public static Vector3 operator /(Vector3 a, double b)
        {
            return new Vector3()
            {
                [0] = a[0] / b,
                [1] = a[1] / b,
                [2] = a[2] / b
            };
        }

        public bool Equals(Vector3 vector)
        {
            return (values[0] == vector[0] && values[1] == vector[1] && values[2] == vector[2]);
        }

        public override bool Equals(object o)
        {
            // Exact type check; a null argument is not equal.
            if (o != null && o.GetType() == typeof(Vector3))
            {
                return Equals(o as Vector3);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Value-based, consistent with equality.
            unchecked
            {
                return ((values[0].GetHashCode() * 397) ^ values[1].GetHashCode()) * 397 ^ values[2].GetHashCode();
            }
        }

        public void SetValue(double x, double y, double z)
        {
            values[0] = x;
            values[1] = y;
            values[2] = z;
        }

        public double DotProduct(Vector3 vector)
        {
            return values[0] * vector[0] + values[1] * vector[1] + values[2] * vector[2];
        }

        /// <summary>
        /// Right-handed: X cross Y gives Z.
        /// </summary>
        public Vector3 CrossProduct(Vector3 vector)
        {
            return new Vector3(values[1] * vector[2] - values[2] * vector[1],
                               values[2] * vector[0] - values[0] * vector[2],
                               values[0] * vector[1] - values[1] * vector[0]);
        }

        public double Norm()
        {
            return Math.Sqrt(NormSquared());
        }
        public double NormSquared()
        {
            return values[0] * values[0] + values[1] * values[1] + values[2] * values[2];
        }

        /// <summary>
        /// Returns a new unit vector and leaves this one unchanged. A zero vector, or one whose norm
        /// is NaN, returns (0, 0, 0) instead of dividing by zero.
        /// </summary>
        public Vector3 Normalize()
        {
            Vector3 normalizedVector = new Vector3();
            double norm = this.Norm();
            if (norm > 0d)
            {
                normalizedVector[0] = values[0] / norm;
                normalizedVector[1] = values[1] / norm;
                normalizedVector[2] = values[2] / norm;
            }
            return normalizedVector;
        }

        /// <summary>
        /// Example: from (0, 0, 0) to (2, 3, 6) gives 7.
        /// </summary>
        public double EuclidianDistance(Vector3 vector)
        {
            return Math.Sqrt(EuclidianDistanceSquared(vector));
        }

        public double EuclidianDistanceSquared(Vector3 vector)
        {
            double dx = values[0] - vector[0];
            double dy = values[1] - vector[1];
            double dz = values[2] - vector[2];
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// A tie returns the lower index, since a later component must be strictly larger.
        /// </summary>
        public int AbsoluteMaxIndex()
        {
            int maxIndex = 0;
            double max = Math.Abs(values[0]);
            for (int i = 1; i < 3; i++)
            {
                if (Math.Abs(values[i]) > max)
                {
                    max = Math.Abs(values[i]);
                    maxIndex = i;
                }
            }
            return maxIndex;
        }
        public void CopyValues(Vector3 vector)
        {
            values[0] = vector[0];
            values[1] = vector[1];
            values[2] = vector[2];
        }
        /// <summary>
        /// Returns the internal array itself, so writes to it change this vector; call Clone first
        /// to get an independent copy.
        /// </summary>
        public double[] ToArray()
        {
            return values;
        }
        public Vector3 Clone()
        {
            Vector3 clone = new Vector3();
            clone.CopyValues(this);
            return clone;
        }

        /// <summary>
        /// "(x, y, z)" with the invariant culture, so CSV and log output read the same on every
        /// locale.
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2})", values[0], values[1], values[2]);
        }
    }
}
