/*
 * Computes dense matrix-vector products for a generic element type A and accumulates them into an
 * existing vector y. Each method first scales y with Dscal and then loops over the matrix columns.
 * The plain forms add a multiple of each column to y with Daxpy. The transpose forms update each
 * y[j] with the dot product of column j and x, computed by Ddot. Overloads differ in whether x and
 * y are ArraySlice or Array1D, and in whether a separate product factor exists; all arithmetic on
 * A goes through Operations<A>.
 */
using Extreme.Mathematics;
using Extreme.Collections;

namespace Extreme
{
    /// <summary>
    /// Holds no state, and each call writes only y. Because y is scaled before any column or x
    /// entry is read, a y that shared storage with x or the matrix would feed already-scaled values
    /// into the later reads.
    /// </summary>
    static class DenseMatrixVectorKernels<A>
    {
        #region Multiply constant and vector

        /// <summary>
        /// Computes y = alpha*A*x + beta*y with A taken as rowCount by columnCount, so x needs
        /// columnCount entries and y needs rowCount. Example: with A rows (1,2),(3,4), x=(1,1),
        /// alpha=2 and beta=0, y becomes 0, then (2,6), then (6,14).
        /// </summary>
        public static void MultiplyAdd(int rowCount, int columnCount,
            A alpha, Array2D<A> matrix, ArraySlice<A> x,
            A beta, ArraySlice<A> y)
        {
            // y = beta * y
            BlasVectorKernels<A>.Dscal(rowCount, beta, y);


            // Folding alpha into x[j] first means each column costs one scalar product plus one
            // Daxpy. When columnCount is zero, y is only scaled.
            for (int j = 0; j < columnCount; j++)
            {
                Array1D<A> matrixColumn = matrix.Column(j);
                // y = y + alpha * x[j] * A[:, j]
                BlasVectorKernels<A>.Daxpy(rowCount, y,
                    Operations<A>.Multiply(alpha, x[j]), matrixColumn);
            }
        }

        /// <summary>
        /// Gives the same result as the ArraySlice-x overload; only the indexing used to read x[j]
        /// differs.
        /// </summary>
        public static void MultiplyAdd(int rowCount, int columnCount,
            A alpha, Array2D<A> matrix, Array1D<A> x,
            A beta, ArraySlice<A> y)
        {
            // y = beta * y
            BlasVectorKernels<A>.Dscal(rowCount, beta, y);


            for (int j = 0; j < columnCount; j++)
            {
                Array1D<A> matrixColumn = matrix.Column(j);
                // y = y + alpha * x[j] * A[:, j]
                BlasVectorKernels<A>.Daxpy(rowCount, y,
                    Operations<A>.Multiply(alpha, x[j]), matrixColumn);
            }
        }

        /// <summary>
        /// Here y is an Array1D, so Dscal and Daxpy run on their Array1D overloads; the steps and
        /// the result match MultiplyAdd.
        /// </summary>
        public static void MultiplyAddDense(int rowCount, int columnCount,
            A alpha, Array2D<A> matrix, ArraySlice<A> x,
            A beta, Array1D<A> y)
        {
            // y = beta * y
            BlasVectorKernels<A>.Dscal(rowCount, beta, y);


            for (int j = 0; j < columnCount; j++)
            {
                Array1D<A> matrixColumn =
                    matrix.Column(j);
                // y = y + alpha * x[j] * A[:, j]
                BlasVectorKernels<A>.Daxpy(rowCount, y,
                    Operations<A>.Multiply(alpha, x[j]), matrixColumn);
            }
        }

        /// <summary>
        /// Both vectors are Array1D; otherwise this matches the other alpha-beta forms.
        /// </summary>
        public static void MultiplyAddDense(int rowCount, int columnCount,
            A alpha, Array2D<A> matrix, Array1D<A> x,
            A beta, Array1D<A> y)
        {
            // y = beta * y
            BlasVectorKernels<A>.Dscal(rowCount, beta, y);

            for (int j = 0; j < columnCount; j++)
            {
                Array1D<A> matrixColumn =
                    matrix.Column(j);
                // y = y + alpha * x[j] * A[:, j]
                BlasVectorKernels<A>.Daxpy(rowCount, y,
                    Operations<A>.Multiply(alpha, x[j]), matrixColumn);
            }
        }

        #endregion

        #region Multiply vector and constant

        /// <summary>
        /// The single constant scales only the old y, giving y = alpha*y + A*x with each x[j] used
        /// unscaled. Example: with A rows (1,2),(3,4), y=(1,1), alpha=2 and x=(1,0), y becomes
        /// (2,2), then (3,5).
        /// </summary>
        public static void MultiplyAdd(int rowCount, int columnCount,
            Array2D<A> matrix, ArraySlice<A> x, A alpha, ArraySlice<A> y)
        {
            // y = alpha * y
            BlasVectorKernels<A>.Dscal(rowCount, alpha, y);

            // With stride 1 the entries of y lie one after another in y.Values starting at
            // y.Offset. They are therefore wrapped as an Array1D so that Daxpy takes its Array1D
            // overload, while other strides keep the slice form.
            if (y.Stride == 1)
            {
                Array1D<A> yd = new Array1D<A>(y.Values, y.Offset);
                for (int j = 0; j < columnCount; j++)
                    BlasVectorKernels<A>.Daxpy(rowCount, yd, x[j], matrix.Column(j));
            }
            else
            {
                for (int j = 0; j < columnCount; j++)
                    BlasVectorKernels<A>.Daxpy(rowCount, y, x[j], matrix.Column(j));
            }
        }

        /// <summary>
        /// Gives the same alpha*y + A*x result as above but has no stride test, so every Daxpy runs
        /// on the slice y.
        /// </summary>
        public static void MultiplyAdd(int rowCount, int columnCount,
            Array2D<A> matrix, Array1D<A> x, A alpha,
            ArraySlice<A> y)
        {
            // y = alpha * y
            BlasVectorKernels<A>.Dscal(rowCount, alpha, y);
            
            for (int j = 0; j < columnCount; j++)
                BlasVectorKernels<A>.Daxpy(rowCount, y, x[j], matrix.Column(j));
        }

        /// <summary>
        /// Because y is already an Array1D, the Array1D Daxpy is used directly and no stride test
        /// is needed.
        /// </summary>
        public static void MultiplyAddDense(int rowCount, int columnCount,
            Array2D<A> matrix, ArraySlice<A> x, A alpha, Array1D<A> y)
        {
            // y = alpha * y
            BlasVectorKernels<A>.Dscal(rowCount, alpha, y);
            
            for (int j = 0; j < columnCount; j++)
            {
                Array1D<A> matrixColumn =
                    matrix.Column(j);
                BlasVectorKernels<A>.Daxpy(rowCount, y, x[j], matrixColumn);
            }
        }

        /// <summary>
        /// Both vectors are Array1D; the steps and the alpha*y + A*x result match the other
        /// vector-and-constant forms.
        /// </summary>
        public static void MultiplyAddDense(int rowCount, int columnCount,
            Array2D<A> matrix, Array1D<A> x, A alpha, Array1D<A> y)
        {
            // y = alpha * y
            BlasVectorKernels<A>.Dscal(rowCount, alpha, y);
            
            for (int j = 0; j < columnCount; j++)
            {
                Array1D<A> matrixColumn =
                    matrix.Column(j);
                BlasVectorKernels<A>.Daxpy(rowCount, y, x[j], matrixColumn);
            }
        }

        #endregion

        #region General case

        /// <summary>
        /// Computes y = alpha*Aᵀ*x + beta*y. Since y holds one entry per column, Dscal covers
        /// columnCount entries, while each dot product runs over rowCount entries of column j and
        /// of x. Example: with A rows (1,2),(3,4), x=(1,1), alpha=1 and beta=0, y becomes (4,6).
        /// </summary>
        public static void TransposeMultiplyAdd(int rowCount, int columnCount,
            A alpha, Array2D<A> matrix, ArraySlice<A> x,
            A beta, ArraySlice<A> y)
        {
            // y = beta * y
            BlasVectorKernels<A>.Dscal(columnCount, beta, y);

            for (int j = 0; j < columnCount; j++)
            {
                // The column is cast to ArraySlice so that both Ddot arguments are slices.
                ArraySlice<A> matrixColumn = (ArraySlice<A>)matrix.Column(j);
                // alpha multiplies the finished dot product once per column, and the sum
                // overwrites y[j] after the earlier scaling.
                y[j] = Operations<A>.Add(y[j],
                    Operations<A>.Multiply(alpha,
                        BlasVectorKernels<A>.Ddot(rowCount, matrixColumn, x)));
            }
        }

        public static void TransposeMultiplyAdd(int rowCount, int columnCount, A alpha,
            Array2D<A> matrix, Array1D<A> x, A beta, ArraySlice<A> y)
        {
            // y = beta * y
            BlasVectorKernels<A>.Dscal(columnCount, beta, y);
            
            for (int j = 0; j < columnCount; j++)
            {
                // x is also cast to ArraySlice, so Ddot receives two slices just as in the
                // ArraySlice-x overload.
                ArraySlice<A> matrixColumn = (ArraySlice<A>)matrix.Column(j);
                y[j] = Operations<A>.Add(y[j],
                    Operations<A>.Multiply(alpha,
                        BlasVectorKernels<A>.Ddot(rowCount, matrixColumn, (ArraySlice<A>)x)));
            }
        }

        /// <summary>
        /// Array1D-y form of TransposeMultiplyAdd; y[j] is read and written through Array1D
        /// indexing.
        /// </summary>
        public static void TransposeMultiplyAddDense(int rowCount, int columnCount,
            A alpha, Array2D<A> matrix, ArraySlice<A> x,
            A beta, Array1D<A> y)
        {
            // y = beta * y
            BlasVectorKernels<A>.Dscal(columnCount, beta, y);

            for (int j = 0; j < columnCount; j++)
            {
                ArraySlice<A> matrixColumn = (ArraySlice<A>)matrix.Column(j);
                y[j] = Operations<A>.Add(y[j],
                    Operations<A>.Multiply(alpha,
                        BlasVectorKernels<A>.Ddot(rowCount, matrixColumn, x)));
            }
        }

        /// <summary>
        /// Both x and y are Array1D here, and x is cast to ArraySlice only for the Ddot call.
        /// </summary>
        public static void TransposeMultiplyAddDense(int rowCount, int columnCount,
            A alpha, Array2D<A> matrix, Array1D<A> x,
            A beta, Array1D<A> y)
        {
            // y = beta * y
            BlasVectorKernels<A>.Dscal(columnCount, beta, y);

            for (int j = 0; j < columnCount; j++)
            {
                ArraySlice<A> matrixColumn = (ArraySlice<A>)matrix.Column(j);
                y[j] = Operations<A>.Add(y[j],
                    Operations<A>.Multiply(alpha,
                        BlasVectorKernels<A>.Ddot(rowCount, matrixColumn, (ArraySlice<A>)x)));
            }
        }

        /// <summary>
        /// The constant again scales only the old y, giving y = alpha*y + Aᵀ*x with the dot
        /// products added unscaled. Example: with A rows (1,2),(3,4), x=(1,1), alpha=0 and y=(5,5),
        /// y becomes (4,6).
        /// </summary>
        public static void TransposeMultiplyAdd(int rowCount, int columnCount,
            Array2D<A> matrix, ArraySlice<A> x, A alpha,
            ArraySlice<A> y)
        {
            // y = alpha * y
            BlasVectorKernels<A>.Dscal(columnCount, alpha, y);
            for (int j = 0; j < columnCount; j++)
            {
                y[j] =
                    Operations<A>.Add(y[j],
                        BlasVectorKernels<A>.Ddot(rowCount, (ArraySlice<A>)matrix.Column(j), x));
            }
        }

        /// <summary>
        /// Both the column and x are cast to ArraySlice before Ddot.
        /// </summary>
        public static void TransposeMultiplyAdd(int rowCount, int columnCount,
            Array2D<A> matrix, Array1D<A> x, A alpha,
            ArraySlice<A> y)
        {
            // y = alpha * y
            BlasVectorKernels<A>.Dscal(columnCount, alpha, y);
            for (int j = 0; j < columnCount; j++)
            {
                y[j] =
                    Operations<A>.Add(y[j],
                        BlasVectorKernels<A>.Ddot(rowCount, (ArraySlice<A>)matrix.Column(j),
                        (ArraySlice<A>)x));
            }
        }

        /// <summary>
        /// Array1D-y form with a slice x, so only the column needs a cast.
        /// </summary>
        public static void TransposeMultiplyAddDense(int rowCount, int columnCount,
            Array2D<A> matrix, ArraySlice<A> x, A alpha, Array1D<A> y)
        {
            // y = alpha * y
            BlasVectorKernels<A>.Dscal(columnCount, alpha, y);
            for (int j = 0; j < columnCount; j++)
            {
                y[j] =
                    Operations<A>.Add(y[j],
                        BlasVectorKernels<A>.Ddot(rowCount, (ArraySlice<A>)matrix.Column(j), x));
            }
        }

        /// <summary>
        /// Both vectors are Array1D, and each is cast to ArraySlice only for the dot product.
        /// </summary>
        public static void TransposeMultiplyAddDense(int rowCount, int columnCount,
            Array2D<A> matrix, Array1D<A> x, A alpha, Array1D<A> y)
        {
            // y = alpha * y
            BlasVectorKernels<A>.Dscal(columnCount, alpha, y);
            for (int j = 0; j < columnCount; j++)
            {
                y[j] =
                    Operations<A>.Add(y[j],
                        BlasVectorKernels<A>.Ddot(rowCount, (ArraySlice<A>)matrix.Column(j),
                        (ArraySlice<A>)x));
            }
        }

        #endregion

    }
}
