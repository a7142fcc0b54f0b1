// Stand-in for Kitware.VTK's vtkMatrix4x4, vtkTransform and the implicit functions vtkPlane and vtkPlanes.
using System;

namespace Kitware.VTK
{
    public class vtkMatrix4x4 : vtkObject
    {
        internal double[,] M = { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };
        public static vtkMatrix4x4 New() { return new vtkMatrix4x4(); }
        public void SetElement(int i, int j, double value) { M[i, j] = value; }

        internal static double[,] Multiply(double[,] a, double[,] b)
        {
            double[,] r = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) r[i, j] += a[i, k] * b[k, j];
            return r;
        }

        /// <summary>Gauss-Jordan inverse with partial pivoting.</summary>
        internal static double[,] Invert(double[,] m)
        {
            double[,] a = (double[,])m.Clone(), r = new vtkMatrix4x4().M;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i, c]) > Math.Abs(a[p, c])) p = i;
                if (a[p, c] == 0) throw new InvalidOperationException("Singular matrix");
                for (int j = 0; j < 4; j++)
                {
                    double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t;
                    t = r[c, j]; r[c, j] = r[p, j]; r[p, j] = t;
                }
                double d = a[c, c];
                for (int j = 0; j < 4; j++) { a[c, j] /= d; r[c, j] /= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c || a[i, c] == 0) continue;
                    double f = a[i, c];
                    for (int j = 0; j < 4; j++) { a[i, j] -= f * a[c, j]; r[i, j] -= f * r[c, j]; }
                }
            }
            return r;
        }
    }

    public abstract class vtkAbstractTransform : vtkObject
    {
        internal abstract double[] TransformPoint(double x, double y, double z);
    }

    /// <summary>A 4x4 homogeneous transform; Translate and Scale post-multiply (VTK's PreMultiply mode).</summary>
    public class vtkTransform : vtkAbstractTransform
    {
        double[,] m = new vtkMatrix4x4().M;
        public static vtkTransform New() { return new vtkTransform(); }

        public void SetMatrix(vtkMatrix4x4 matrix) { m = (double[,])matrix.M.Clone(); Modified(); }
        public void Inverse() { m = vtkMatrix4x4.Invert(m); Modified(); }
        public void Translate(double x, double y, double z) { Concatenate(new double[,] { { 1, 0, 0, x }, { 0, 1, 0, y }, { 0, 0, 1, z }, { 0, 0, 0, 1 } }); }
        public void Scale(double x, double y, double z) { Concatenate(new double[,] { { x, 0, 0, 0 }, { 0, y, 0, 0 }, { 0, 0, z, 0 }, { 0, 0, 0, 1 } }); }

        void Concatenate(double[,] b) { m = vtkMatrix4x4.Multiply(m, b); Modified(); }

        internal override double[] TransformPoint(double x, double y, double z)
        {
            double[] p = { x, y, z, 1 }, r = new double[3];
            for (int i = 0; i < 3; i++)
                for (int k = 0; k < 4; k++) r[i] += m[i, k] * p[k];
            double w = m[3, 0] * x + m[3, 1] * y + m[3, 2] * z + m[3, 3];
            if (w != 1 && w != 0) for (int i = 0; i < 3; i++) r[i] /= w;
            return r;
        }
    }

    public class vtkImplicitFunction : vtkObject
    {
        internal virtual double EvaluateFunction(double x, double y, double z) { throw new NotSupportedException(GetType().Name + " is not evaluated by this stand-in"); }
    }

    public class vtkPlane : vtkImplicitFunction
    {
        double[] origin = { 0, 0, 0 }, normal = { 0, 0, 1 };
        public static vtkPlane New() { return new vtkPlane(); }
        public void SetOrigin(double x, double y, double z) { origin = new[] { x, y, z }; Modified(); }
        public void SetNormal(double x, double y, double z) { normal = new[] { x, y, z }; Modified(); }

        /// <summary>Signed distance along the normal (scaled by its length, as VTK does).</summary>
        internal override double EvaluateFunction(double x, double y, double z)
        {
            return normal[0] * (x - origin[0]) + normal[1] * (y - origin[1]) + normal[2] * (z - origin[2]);
        }
    }

    /// <summary>Clipping planes; the renderer stand-in fills and reads none.</summary>
    public class vtkPlanes : vtkImplicitFunction
    {
        public static vtkPlanes New() { return new vtkPlanes(); }
    }
}
