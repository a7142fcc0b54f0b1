/*
 * Fits Kety model parameters to a tissue concentration curve by linear least squares on cumulative
 * integrals. The constructor fixes the sample times and plasma curve and computes the plasma
 * integral CP once. Each Estimate call then integrates only the tissue curve and solves Ct ≈ x0·CP
 * − x1·IC, plus x2·Cp when the model is not Normal. From the solution it derives the parameters,
 * the fitted curve and the residual.
 */
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;

namespace Mice.Utility.Application
{
    /// <summary>
    /// Estimate Kety model parameters using least squares fit.
    /// </summary>
    internal class LinearKetyModelEstimator
    {
        Vector<double> t;
        Vector<double> Cp;
        Vector<double> CP;
        double undefValue;
        public KetyModel Model;

        /// <summary>
        /// t and Cp must have equal length of at least two samples, and every Ct passed to Estimate
        /// must have that length too.
        /// </summary>
        public LinearKetyModelEstimator(KetyModel Model, Vector<double> t, Vector<double> Cp, double undefValue)
        {
            this.Model = Model;
            this.t = t.Clone();
            this.Cp = Cp.Clone();
            CP = Integral(t, Cp);
            this.undefValue = undefValue;
        }

        /// <summary>
        /// Running sum of x times a step width: the first sample uses the first interval, the last
        /// sample the last interval, and each one between averages the previous width with the next
        /// interval. For t = 0, 1, 3, 4 and x all 1 the widths are 1, 1.5, 1.25, 1, giving 1, 2.5,
        /// 3.75, 4.75.
        /// </summary>
        private static Vector<double> Integral(Vector<double> t, Vector<double> x)
        {
            Vector<double> y = x.Clone();
            double dt = 0;
            for (int i = 0; i < t.Length; i++)
            {
                if (i == 0)
                {
                    dt = t[1] - t[0];
                    y[0] = x[0] * dt;
                }
                else if (i < t.Length - 1)
                {
                    dt = (dt + (t[i + 1] - t[i])) / 2;
                    y[i] = y[i - 1] + x[i] * dt;
                }
                else
                {
                    dt = t[i] - t[i - 1];
                    y[i] = y[i - 1] + x[i] * dt;
                }
            }
            return y;
        }

        public KetyEstimatorResult Estimate(Vector<double> Ct)
        {
            KetyEstimatorResult result = new KetyEstimatorResult();

            DenseMatrix<double> A;
            Vector<double> x;

            Vector<double> IC = Integral(t, Ct);

            // Columns are CP and the negated tissue integral, so x[0] is Ktrans and x[1] is kep,
            // and ve follows as Ktrans / kep.
            if (Model == KetyModel.Normal)
            {
                A = Matrix.Create<double>(Ct.Length, 2);
                for (int i = 0; i < A.RowCount; i++)
                {
                    A[i, 0] = CP[i];
                    A[i, 1] = -IC[i];
                }

                try
                {
                    if (!A.IsSingular())
                    {
                        x = A.LeastSquaresSolve(Ct);
                        result.x = x;
                        result.Ktrans = x[0];
                        result.kep = x[1];
                        result.ve = x[0] / x[1];
                        result.vp = undefValue;
                        result.Model = Model;
                        result.Ct_estimate = A * x;
                    }
                    else
                    {
                        // With a singular A every parameter is undefValue, x is all zeros and the
                        // fitted curve is all zeros.
                        result.x = Vector.Create<double>(2);
                        result.Ktrans = undefValue;
                        result.kep = undefValue;
                        result.ve = undefValue;
                        result.vp = undefValue;
                        result.Model = Model;
                        result.Ct_estimate = Vector.Create<double>(A.RowCount);
                    }
                }
                catch (MatrixSingularException) { }
            }
            else 
            {
                // The third column is the plasma curve itself, so x[2] is vp and x[0] also holds
                // kep·vp; Ktrans is therefore recovered below as x[0] − x[1]·x[2].
                A = Matrix.Create<double>(Ct.Length, 3);
                for (int i = 0; i < A.RowCount; i++)
                {
                    A[i, 0] = CP[i];
                    A[i, 1] = -IC[i];
                    A[i, 2] = Cp[i];
                }
                try
                {
                    if (!A.IsSingular())
                    {
                        x = A.LeastSquaresSolve(Ct);
                        result.x = x;
                        result.Ktrans = x[0]-x[1]*x[2];
                        result.kep = x[1];
                        result.ve = result.Ktrans / result.kep;
                        result.vp = x[2];
                        result.Model = Model;
                        result.Ct_estimate = A * x;
                    }
                    else
                    {
                        result.x = Vector.Create<double>(3);
                        result.Ktrans = undefValue;
                        result.kep = undefValue;
                        result.ve = undefValue;
                        result.vp = undefValue;
                        result.Model = Model;
                        result.Ct_estimate = A * result.x;
                    }
                } 
                catch (MatrixSingularException) {}
            }

            result.Residual = Ct - result.Ct_estimate;
            result.ResidualNorm = result.Residual.Norm();
            // The residual norm is divided by the fitted curve's norm; with the all-zero fitted
            // curve of the singular case this gives infinity, or NaN when the residual is also
            // zero.
            result.NormalizedResidualNorm = result.ResidualNorm / result.Ct_estimate.Norm();
            return result;
        }
    }

}
