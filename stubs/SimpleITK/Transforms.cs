// Stand-in for SimpleITK's transforms: y = A(x − c) + t + c, with ITK's parameter layouts per kind.
using System;
using System.Linq;

namespace itk.simple
{
    public class Transform
    {
        internal enum Kind { Affine, Euler, Similarity, Versor }
        internal readonly Kind kind;
        internal readonly int d;
        internal double[] A, t, c;

        public Transform(uint dimension, TransformEnum type) : this((int)dimension, Kind.Affine) { }

        internal Transform(int dim, Kind kind)
        {
            if (dim < 2 || dim > 3) throw new ArgumentException("Transforms are 2-D or 3-D.");
            d = dim; this.kind = kind;
            A = new double[d * d]; t = new double[d]; c = new double[d];
            for (int i = 0; i < d; i++) A[i * d + i] = 1;
        }

        /// <summary>Affine: matrix (row-major) + translation; Euler3D: angles + translation;
        /// Similarity3D: versor + translation + scale; VersorRigid3D: versor + translation.</summary>
        public VectorDouble GetParameters()
        {
            switch (kind)
            {
                case Kind.Euler:
                    return new VectorDouble { Math.Asin(Clamp(A[7])), Math.Atan2(-A[6], A[8]), Math.Atan2(-A[1], A[4]), t[0], t[1], t[2] };
                case Kind.Similarity:
                case Kind.Versor:
                    double s = Math.Pow(Math.Abs(Det()), 1.0 / 3);
                    var q = Versor(A.Select(a => a / s).ToArray());
                    var p = new VectorDouble { q[0], q[1], q[2], t[0], t[1], t[2] };
                    if (kind == Kind.Similarity) p.Add(s);
                    return p;
                default:
                    return new VectorDouble(A.Concat(t));
            }
        }

        public void SetParameters(VectorDouble p)
        {
            int n = kind == Kind.Affine ? d * d + d : kind == Kind.Similarity ? 7 : 6;
            if (p.Count != n) throw new ArgumentException("The transform takes " + n + " parameters.");
            switch (kind)
            {
                case Kind.Euler:
                    double cx = Math.Cos(p[0]), sx = Math.Sin(p[0]), cy = Math.Cos(p[1]), sy = Math.Sin(p[1]), cz = Math.Cos(p[2]), sz = Math.Sin(p[2]);
                    double[] rx = { 1, 0, 0, 0, cx, -sx, 0, sx, cx }, ry = { cy, 0, sy, 0, 1, 0, -sy, 0, cy }, rz = { cz, -sz, 0, sz, cz, 0, 0, 0, 1 };
                    A = Mat.Mul(rz, Mat.Mul(rx, ry, 3), 3);
                    break;
                case Kind.Similarity:
                case Kind.Versor:
                    double scale = kind == Kind.Similarity ? p[6] : 1;
                    A = Rotation(p[0], p[1], p[2]).Select(a => a * scale).ToArray();
                    break;
                default:
                    A = p.Take(d * d).ToArray();
                    break;
            }
            t = p.Skip(kind == Kind.Affine ? d * d : 3).Take(d).ToArray();
        }

        /// <summary>Replaces the transform by its inverse (same centre).</summary>
        public void SetInverse()
        {
            var inv = Mat.Inverse(A, d);
            var o = new double[d];
            var ac = Mat.Apply(A, c, d);
            for (int i = 0; i < d; i++) o[i] = t[i] + c[i] - ac[i];
            var io = Mat.Apply(inv, o, d);
            var ic = Mat.Apply(inv, c, d);
            A = inv;
            for (int i = 0; i < d; i++) t[i] = -io[i] + ic[i] - c[i];
        }

        public VectorDouble TransformPoint(VectorDouble p) => new VectorDouble(Map(p.ToArray()));

        internal double[] Map(double[] x)
        {
            var y = new double[d];
            for (int i = 0; i < d; i++)
            {
                y[i] = t[i] + c[i];
                for (int j = 0; j < d; j++) y[i] += A[i * d + j] * (x[j] - c[j]);
            }
            return y;
        }

        double Det() => d == 2 ? A[0] * A[3] - A[1] * A[2]
            : A[0] * (A[4] * A[8] - A[5] * A[7]) - A[1] * (A[3] * A[8] - A[5] * A[6]) + A[2] * (A[3] * A[7] - A[4] * A[6]);

        static double Clamp(double v) => Math.Max(-1, Math.Min(1, v));

        /// <summary>Rotation matrix of the unit quaternion whose vector part is (x, y, z).</summary>
        internal static double[] Rotation(double x, double y, double z)
        {
            double w = Math.Sqrt(Math.Max(0, 1 - x * x - y * y - z * z));
            return new[] {
                1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w),
                2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w),
                2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y) };
        }

        /// <summary>Vector part of the quaternion (w ≥ 0) of a rotation matrix.</summary>
        static double[] Versor(double[] r)
        {
            double tr = r[0] + r[4] + r[8], w, x, y, z;
            if (tr > 0)
            {
                double s = Math.Sqrt(tr + 1) * 2;
                w = s / 4; x = (r[7] - r[5]) / s; y = (r[2] - r[6]) / s; z = (r[3] - r[1]) / s;
            }
            else if (r[0] > r[4] && r[0] > r[8])
            {
                double s = Math.Sqrt(1 + r[0] - r[4] - r[8]) * 2;
                w = (r[7] - r[5]) / s; x = s / 4; y = (r[1] + r[3]) / s; z = (r[2] + r[6]) / s;
            }
            else if (r[4] > r[8])
            {
                double s = Math.Sqrt(1 + r[4] - r[0] - r[8]) * 2;
                w = (r[2] - r[6]) / s; x = (r[1] + r[3]) / s; y = s / 4; z = (r[5] + r[7]) / s;
            }
            else
            {
                double s = Math.Sqrt(1 + r[8] - r[0] - r[4]) * 2;
                w = (r[3] - r[1]) / s; x = (r[2] + r[6]) / s; y = (r[5] + r[7]) / s; z = s / 4;
            }
            double sign = w < 0 ? -1 : 1;
            return new[] { sign * x, sign * y, sign * z };
        }
    }

    public class AffineTransform : Transform
    {
        public AffineTransform(uint dimension) : base((int)dimension, Kind.Affine) { }
        public void SetTranslation(VectorDouble v) => t = v.Take(d).ToArray();
    }

    public class Euler3DTransform : Transform
    {
        public Euler3DTransform() : base(3, Kind.Euler) { }
    }

    public class Similarity3DTransform : Transform
    {
        public Similarity3DTransform() : base(3, Kind.Similarity) { }
    }

    public class VersorRigid3DTransform : Transform
    {
        public VersorRigid3DTransform() : base(3, Kind.Versor) { }
        public VersorRigid3DTransform(VectorDouble axis, double angle) : this() => SetRotation(axis, angle);

        public VersorRigid3DTransform(VectorDouble axis, double angle, VectorDouble translation, VectorDouble center) : this(axis, angle)
        {
            SetTranslation(translation);
            c = center.Take(3).ToArray();
        }

        /// <summary>Rotation by angle (radians) about the axis (normalised).</summary>
        public void SetRotation(VectorDouble axis, double angle)
        {
            double n = Math.Sqrt(axis.Take(3).Sum(a => a * a));
            if (n == 0) throw new ArgumentException("The rotation axis is zero.");
            double s = Math.Sin(angle / 2) / n * (Math.Cos(angle / 2) < 0 ? -1 : 1);
            A = Rotation(axis[0] * s, axis[1] * s, axis[2] * s);
        }

        public void SetTranslation(VectorDouble v) => t = v.Take(3).ToArray();
        public VectorDouble GetMatrix() => new VectorDouble(A);
    }
}
