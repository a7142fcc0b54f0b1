/*
 * Multiplies a complex triangular band matrix by a vector, or solves a system with one, in place,
 * for generic scalars, on the pattern of the BLAS routines ZTBMV and ZTBSV. Both methods check
 * their arguments in the same order, report the first failure through ManagedLapack.ReportError
 * and return with x untouched, then run one of eight loop nests chosen by transpose mode, triangle
 * and whether the stride is one. Entry (i, j) of an upper matrix is read from a[k + i - j, j],
 * with the diagonal in row k; a lower one is read from a[i - j, j], with the diagonal in row 0.
 * Each loop runs in the direction that reads every x element before overwriting it.
 */
using System;
using Extreme.Collections;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
  /// <summary>
  /// Implements linear algebraic matrix operations with generic BLAS and LAPACK routines.
  /// </summary>
  /// <typeparam name="T">Type of the scalars stored in the vectors and matrices.</typeparam>
  public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
  {
    #region Public methods

    /// <summary>
    /// Multiplies a triangular band matrix with a vector and stores the result in the vector.
    /// </summary>
    /// <param name="uplo">Indicates whether the matrix is lower or upper triangular.</param>
    /// <param name="trans">Indicates the transpose operation to be performed on the matrix.</param>
    /// <param name="diag">Indicates whether the matrix contains an explicit diagonal.</param>
    /// <param name="n">The vector length.</param>
    /// <param name="k">The number of matrix bands.</param>
    /// <param name="a">A matrix.</param>
    /// <param name="x">A complex vector slice.</param>
    public override void BandTriangularMultiplyInPlace(MatrixTriangle uplo,
      TransposeOperation trans, MatrixDiagonal diag, int n, int k,
      Array2D<Complex<T>> a, ArraySlice<Complex<T>> x)
    {
      Complex<T> temp = Complex<T>.Zero;
      int i = 0, info = 0, ix = 0;
      int j = 0,  jx = 0, kplus1 = 0, kx = 0, m = 0;
      bool noconj = false, nounit = false;
      // The checks below need at least k + 1 rows per column, so that the band and its diagonal
      // fit.
      int lda = a.LeadingDimension;
      // xData is the backing array and incx the step between logical elements; all writes go
      // through it, so the caller's slice is updated in place.
      Array1D<Complex<T>> xData = x.AsArray1D();
      int incx = x.Stride;

      // Each check sets a distinct code for the argument it rejects, and only the first failing
      // check counts because of the else-if chain; the matrix leading dimension is reported as 7
      // and the stride as 9.
      info = 0;
      if (!(uplo == MatrixTriangle.Upper || uplo == MatrixTriangle.Lower))
      {
        info = 1;
      }
      else if (!(trans == TransposeOperation.None || trans == TransposeOperation.Transpose || trans == TransposeOperation.ConjugateTranspose))
      {
        info = 2;
      }
      else if (!(diag == MatrixDiagonal.Unit || diag == MatrixDiagonal.NonUnit))
      {
        info = 3;
      }
      else if (n < 0)
      {
        info = 4;
      }
      else if (k < 0)
      {
        info = 5;
      }
      else if (lda < (k + 1))
      {
        info = 7;
      }
      else if (incx == 0)
      {
        info = 9;
      }
      // On error nothing is computed and x keeps its input values.
      if (info != 0)
      {
        ManagedLapack.ReportError("ZTBMV ", info);
        return;
      }
      // An empty vector has nothing to update.
      if (n == 0) { return; }
      // Inside the transposed branches trans is Transpose or ConjugateTranspose, so noconj false
      // selects the conjugating ConjugateMultiply calls; with a unit diagonal the diagonal entries
      // are never read and are taken as one.
      noconj = (trans == TransposeOperation.Transpose);
      nounit = (diag == MatrixDiagonal.NonUnit);
      // kx is a 1-based position of the first logical element, used only on strided paths. With a
      // negative stride it is the highest stored slot: n = 4, incx = -2 gives kx = 1 + 6 = 7,
      // zero-based slot 6. With incx = 1 it stays 0 and is unused.
      kx = 0;
      if (incx <= 0)
        kx = 1 - (n - 1) * incx;
      else if (incx != 1)
        kx = 1;
      // Computes x := A x. Row i of the result needs the original x[j] for columns j on its side
      // of the diagonal, so the loop order keeps those values unmodified until used.
      if (trans == TransposeOperation.None)
      {
        if (uplo == MatrixTriangle.Upper)
        {
          // kplus1 holds k, the band row of the diagonal in upper storage.
          kplus1 = k;
          if (incx == 1)
          {
            // Ascending columns for the upper triangle: step j adds x[j] times column j into rows
            // above j and then scales x[j] itself, so x[j] is still original when read and rows
            // below j are no longer needed.
            for (j = 0; j < n; j++)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              // A zero x[j] contributes nothing and would leave x[j] zero after scaling, so the
              // column is skipped.
              if (!(Object.Equals(xData[j], Complex<T>.Zero)))
              {
                temp = xData[j];
                // With m = k - j, aj[m + i] is band row k + i - j, the stored position of entry
                // (i, j).
                m = kplus1 - j;
                // Rows start at max(0, j - k), the top of the band in column j; for j = 5, k = 2
                // this is max(1, 4) - 1 = 3, so rows 3 and 4 are updated.
                for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                {
                  xData[i] = Operations<Complex<T>>.Add(xData[i],
                    Operations<Complex<T>>.Multiply(temp, aj[m + i]));
                }
                // The diagonal factor is applied after the off-diagonal updates because those used
                // the original x[j].
                if (nounit)
                {
                  xData[j] = Operations<Complex<T>>.Multiply(xData[j],
                    a[kplus1, j]);
                }
              }
            }
          }
          else
          {
            // jx tracks column j in xData, while kx - 1 is the slot of the first row touched in
            // the band, max(0, j - k).
            jx = kx - 1;
            for (j = 0; j < n; j++)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              if (!(Object.Equals(xData[jx], Complex<T>.Zero)))
              {
                temp = xData[jx];
                ix = kx - 1;
                m = kplus1 - j;
                for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                {
                  xData[ix] = Operations<Complex<T>>.Add(xData[ix],
                    Operations<Complex<T>>.Multiply(temp, aj[m + i]));
                  ix += incx;
                }
                if (nounit)
                {
                  xData[jx] = Operations<Complex<T>>.Multiply(xData[jx],
                    a[kplus1, j]);
                }
              }
              jx += incx;
              // Once j reaches k the band top advances by one row per column, so the start moves
              // one stride. With k = 2, incx = 2: after j = 2 kx becomes 3, slot 2, which is x[1],
              // the top row for j = 3.
              if (j + 1 > k) { kx += incx; }
            }
          }
        }
        else
        {
          if (incx == 1)
          {
            // Descending columns for the lower triangle: step j adds into rows below j, which
            // later steps no longer read.
            for (j = n - 1; j >= 0; j -= 1)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              if (!(Object.Equals(xData[j], Complex<T>.Zero)))
              {
                temp = xData[j];
                // m = -j, so aj[m + i] is band row i - j, the stored position of lower entry (i,
                // j).
                m = (1 - j - 1);
                // Rows run from min(n - 1, j + k), the bottom of the band, down to j + 1.
                for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i -= 1)
                {
                  xData[i] = Operations<Complex<T>>.Add(xData[i],
                    Operations<Complex<T>>.Multiply(temp, aj[m + i]));
                }
                if (nounit)
                {
                  xData[j] = Operations<Complex<T>>.Multiply(xData[j],
                    a[0, j]);
                }
              }
            }
          }
          else
          {
            // Moves kx to the last logical element so the walk can go backwards; jx and ix are
            // zero-based slots.
            kx += (n - 1) * incx;
            jx = kx - 1;
            for (j = n - 1; j >= 0; j -= 1)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              if (!(Object.Equals(xData[jx], Complex<T>.Zero)))
              {
                temp = xData[jx];
                ix = kx - 1;
                m = (1 - j - 1);
                for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i -= 1)
                {
                  xData[ix] = Operations<Complex<T>>.Add(xData[ix],
                    Operations<Complex<T>>.Multiply(temp, aj[m + i]));
                  ix -= incx;
                }
                if (nounit)
                {
                  xData[jx] = Operations<Complex<T>>.Multiply(xData[jx],
                    a[0, j]);
                }
              }
              jx -= incx;
              // ix starts at row min(n - 1, j + k). That bottom row moves up only when j + k < n,
              // that is once n - j > k. With n = 5, k = 2 it first shifts after j = 2, so j = 1
              // starts at x[3].
              if ((n - j) > k) { kx -= incx; }
            }
          }
        }
      }
      else
      {
        // Transposed multiply: element j of the result is a dot product of column j of the stored
        // band with x, accumulated in temp and written back once.
        if (uplo == MatrixTriangle.Upper)
        {
          kplus1 = k;
          if (incx == 1)
          {
            // Upper transposed needs x[i] for i <= j, so columns go in descending order and
            // smaller indices stay original.
            for (j = n - 1; j >= 0; j -= 1)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              temp = xData[j];
              m = (kplus1 - j);
              // The Transpose branch multiplies plainly; the ConjugateTranspose branch uses
              // ConjugateMultiply with the band entry as first argument.
              if (noconj)
              {
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Multiply(temp,
                    a[kplus1, j]);
                }
                for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i -= 1)
                {
                  temp = Operations<Complex<T>>.Add(temp,
                    Operations<Complex<T>>.Multiply(aj[m + i], xData[i]));
                }
              }
              else
              {
                if (nounit)
                {
                  temp = Operations<Complex<T>>.ConjugateMultiply(a[kplus1, j],
                     temp);

                }
                for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i -= 1)
                {
                  temp = Operations<Complex<T>>.Add(temp,
                    Operations<Complex<T>>.ConjugateMultiply(aj[m + i],
                     xData[i]));
                }
              }
              // Written only after the full sum, since the sum read no element above index j.
              xData[j] = temp;
            }
          }
          else
          {
            // Starts at the last element; inside the loop kx is first moved back one stride so ix
            // points at x[j - 1] before summing downward.
            kx += (n - 1) * incx;
            jx = kx - 1;
            for (j = n - 1; j >= 0; j -= 1)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              temp = xData[jx];
              kx -= incx;
              ix = kx - 1;
              m = kplus1 - j;
              if (noconj)
              {
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Multiply(temp,
                    a[kplus1, j]);
                }
                for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i -= 1)
                {
                  temp = Operations<Complex<T>>.Add(temp,
                    Operations<Complex<T>>.Multiply(aj[m + i], xData[ix]));
                  ix -= incx;
                }
              }
              else
              {
                if (nounit)
                {
                  temp = Operations<Complex<T>>.ConjugateMultiply(a[kplus1, j],
                    temp);
                }
                for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i -= 1)
                {
                  temp = Operations<Complex<T>>.Add(temp,
                    Operations<Complex<T>>.ConjugateMultiply(aj[m + i],
                    xData[ix]));
                  ix -= incx;
                }
              }
              xData[jx] = temp;
              jx -= incx;
            }
          }
        }
        else
        {
          // Lower transposed reads x[i] for i >= j, so columns go in ascending order.
          if (incx == 1)
          {
            for (j = 0; j < n; j++)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              temp = xData[j];
              m = (1 - j - 1);
              if (noconj)
              {
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Multiply(temp, a[0, j]);
                }
                for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                {
                  temp = Operations<Complex<T>>.Add(temp,
                    Operations<Complex<T>>.Multiply(aj[m + i], xData[i]));
                }
              }
              else
              {
                if (nounit)
                {
                  temp = Operations<Complex<T>>.ConjugateMultiply(a[0, j],
                     temp);
                }
                for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                {
                  temp = Operations<Complex<T>>.Add(temp,
                    Operations<Complex<T>>.ConjugateMultiply(aj[m + i],
                    xData[i]));
                }
              }
              xData[j] = temp;
            }
          }
          else
          {
            jx = kx - 1;
            for (j = 0; j < n; j++)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              temp = xData[jx];
              // kx is moved forward before use so that ix points at x[j + 1], the first row below
              // the diagonal.
              kx += incx;
              ix = kx - 1;
              m = (1 - j - 1);
              if (noconj)
              {
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Multiply(temp, a[0, j]);
                }
                for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                {
                  temp = Operations<Complex<T>>.Add(temp,
                    Operations<Complex<T>>.Multiply(aj[m + i], xData[ix]));
                  ix += incx;
                }
              }
              else
              {
                if (nounit)
                {
                  temp = Operations<Complex<T>>.ConjugateMultiply(a[0, j],
                    temp);
                }
                for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                {
                  temp = Operations<Complex<T>>.Add(temp,
                    Operations<Complex<T>>.ConjugateMultiply(aj[m + i],
                     xData[ix]));
                  ix += incx;
                }
              }
              xData[jx] = temp;
              jx += incx;
            }
          }
        }
      }
    }

    /// <summary>
    /// Solves a system of linear equations with a triangular band matrix and stores
    /// the result in the right-hand side.
    /// </summary>
    /// <param name="uplo">Indicates whether the matrix is lower or upper triangular.</param>
    /// <param name="trans">Indicates the transpose operation to be performed on the matrix.</param>
    /// <param name="diag">Indicates whether the matrix contains an explicit diagonal.</param>
    /// <param name="n">The vector length.</param>
    /// <param name="k">The number of matrix bands.</param>
    /// <param name="a">A matrix.</param>
    /// <param name="x">A complex vector slice.</param>
    public override void BandTriangularSolveInPlace(MatrixTriangle uplo,
      TransposeOperation trans, MatrixDiagonal diag, int n, int k,
      Array2D<Complex<T>> a, ArraySlice<Complex<T>> x)
    {
      Complex<T> temp = Complex<T>.Zero;
      int i = 0, info = 0, ix = 0;
      int j = 0,  jx = 0, kplus1 = 0, kx = 0, m = 0;
      bool noconj = false, nounit = false;
      int lda = a.LeadingDimension;
      Array1D<Complex<T>> xData = x.AsArray1D();
      int incx = x.Stride;

      // Same argument checks and codes as the multiply, reported under the solve routine name.
      info = 0;
      if (!(uplo == MatrixTriangle.Upper || uplo == MatrixTriangle.Lower))
      {
        info = 1;
      }
      else if (!(trans == TransposeOperation.None || trans == TransposeOperation.Transpose || trans == TransposeOperation.ConjugateTranspose))
      {
        info = 2;
      }
      else if (!(diag == MatrixDiagonal.Unit || diag == MatrixDiagonal.NonUnit))
      {
        info = 3;
      }
      else if (n < 0)
      {
        info = 4;
      }
      else if (k < 0)
      {
        info = 5;
      }
      else if (lda < (k + 1))
      {
        info = 7;
      }
      else if (incx == 0)
      {
        info = 9;
      }
      if (info != 0)
      {
        ManagedLapack.ReportError("ZTBSV ", info);
        return;
      }
      // Nothing to solve for an empty system.
      if (n == 0) { return; }
      noconj = (trans == TransposeOperation.Transpose);
      nounit = (diag == MatrixDiagonal.NonUnit);
      // kx has the same meaning and starting values as in the multiply.
      kx = 0;
      if (incx <= 0)
        kx = 1 - (n - 1) * incx;
      else if (incx != 1)
        kx = 1;
      // Solves A x = b, with b in x on entry. No test for a zero diagonal is made before dividing;
      // a unit diagonal skips the division.
      if (trans == TransposeOperation.None)
      {
        if (uplo == MatrixTriangle.Upper)
        {
          kplus1 = k;
          if (incx == 1)
          {
            // Back substitution: the last unknown is solved first, then its multiple is removed
            // from the rows above it that lie within the band.
            for (j = n - 1; j >= 0; j -= 1)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              // A zero right-hand side value gives a zero unknown and no updates, so the column is
              // skipped.
              if (!(Object.Equals(xData[j], Complex<T>.Zero)))
              {
                m = (kplus1 - j);
                if (nounit)
                {
                  xData[j] = Operations<Complex<T>>.Divide(xData[j],
                    a[kplus1, j]);
                }
                temp = xData[j];
                // Rows are updated from j - 1 down to max(0, j - k).
                for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i -= 1)
                {
                  xData[i] = Operations<Complex<T>>.Subtract(xData[i],
                    Operations<Complex<T>>.Multiply(temp, aj[m + i]));
                }
              }
            }
          }
          else
          {
            // Starts at the last element; kx is stepped back each column so that ix is at x[j -
            // 1].
            kx += (n - 1) * incx;
            jx = kx - 1;
            for (j = n - 1; j >= 0; j -= 1)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              kx -= incx;
              if (!(Object.Equals(xData[jx], Complex<T>.Zero)))
              {
                ix = kx - 1;
                m = (kplus1 - j);
                if (nounit)
                {
                  xData[jx] = Operations<Complex<T>>.Divide(xData[jx],
                   a[kplus1, j]);
                }
                temp = xData[jx];
                for (i = j - 1; i >= Math.Max(1, j - k + 1) - 1; i -= 1)
                {
                  xData[ix] = Operations<Complex<T>>.Subtract(xData[ix],
                    Operations<Complex<T>>.Multiply(temp, aj[m + i]));
                  ix -= incx;
                }
              }
              jx -= incx;
            }
          }
        }
        else
        {
          if (incx == 1)
          {
            // Forward substitution for the lower triangle: x[j] is final once columns before it
            // are eliminated, then it is removed from rows j + 1 to min(n - 1, j + k).
            for (j = 0; j < n; j++)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              if (!(Object.Equals(xData[j], Complex<T>.Zero)))
              {
                m = (1 - j - 1);
                if (nounit)
                {
                  xData[j] = Operations<Complex<T>>.Divide(xData[j],
                    a[0, j]);
                }
                temp = xData[j];
                for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                {
                  xData[i] = Operations<Complex<T>>.Subtract(xData[i],
                    Operations<Complex<T>>.Multiply(temp, aj[m + i]));
                }
              }
            }
          }
          else
          {
            jx = kx - 1;
            for (j = 0; j < n; j++)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              // Advancing kx first puts ix at x[j + 1], the first row below the diagonal.
              kx += incx;
              if (!(Object.Equals(xData[jx], Complex<T>.Zero)))
              {
                ix = kx - 1;
                m = (1 - j - 1);
                if (nounit)
                {
                  xData[jx] = Operations<Complex<T>>.Divide(xData[jx],
                    a[0, j]);
                }
                temp = xData[jx];
                for (i = j + 1; i < Math.Min(n, j + k + 1); i++)
                {
                  xData[ix] = Operations<Complex<T>>.Subtract(xData[ix],
                    Operations<Complex<T>>.Multiply(temp, aj[m + i]));
                  ix += incx;
                }
              }
              jx += incx;
            }
          }
        }
      }
      else
      {
        // Transposed solve: column j of the band acts as row j, so each unknown is its right-hand
        // side minus a dot product with already solved values, then divided by the diagonal.
        if (uplo == MatrixTriangle.Upper)
        {
          kplus1 = k;
          if (incx == 1)
          {
            // Upper transposed depends on smaller indices, so j ascends and the x[i] read for i <
            // j are already solutions.
            for (j = 0; j < n; j++)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              temp = xData[j];
              m = (kplus1 - j);
              if (noconj)
              {
                // Band rows from max(0, j - k) up to j - 1 are subtracted before the division, the
                // reverse of the order in the non-transposed solve.
                for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                {
                  temp = Operations<Complex<T>>.Subtract(temp,
                    Operations<Complex<T>>.Multiply(aj[m + i], xData[i]));
                }
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Divide(temp,
                    a[kplus1, j]);
                }
              }
              else
              {
                for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                {
                  temp = Operations<Complex<T>>.Subtract(temp,
                    Operations<Complex<T>>.ConjugateMultiply(aj[m + i],
                     xData[i]));
                }
                // For the conjugate transpose the divisor is the conjugate of the diagonal,
                // matching the conjugated products above.
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Divide(temp,
                    Complex<T>.Conjugate(a[kplus1, j]));
                }
              }
              xData[j] = temp;
            }
          }
          else
          {
            // ix starts at the slot of row max(0, j - k) for each column, kept in kx.
            jx = kx - 1;
            for (j = 0; j < n; j++)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              temp = xData[jx];
              ix = kx - 1;
              m = (kplus1 - j);
              if (noconj)
              {
                for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                {
                  temp = Operations<Complex<T>>.Subtract(temp,
                    Operations<Complex<T>>.Multiply(aj[m + i], xData[ix]));
                  ix += incx;
                }
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Divide(temp,
                    a[kplus1, j]);
                }
              }
              else
              {
                for (i = Math.Max(1, j - k + 1) - 1; i < j; i++)
                {
                  temp = Operations<Complex<T>>.Subtract(temp,
                    Operations<Complex<T>>.ConjugateMultiply(aj[m + i],
                     xData[ix]));
                  ix += incx;
                }
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Divide(temp,
                     Complex<T>.Conjugate(a[kplus1, j]));
                }
              }
              xData[jx] = temp;
              jx += incx;
              // Same band-top shift as the multiply: from j = k on, the first row used rises by
              // one, so kx advances one stride.
              if ((j + 1) > k) { kx += incx; }
            }
          }
        }
        else
        {
          if (incx == 1)
          {
            // Lower transposed depends on larger indices, so j descends and entries below j are
            // already solved.
            for (j = n - 1; j >= 0; j -= 1)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              temp = xData[j];
              m = (1 - j - 1);
              if (noconj)
              {
                // Rows run from min(n - 1, j + k) down to j + 1, the stored part of column j below
                // the diagonal.
                for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i -= 1)
                {
                  temp = Operations<Complex<T>>.Subtract(temp,
                    Operations<Complex<T>>.Multiply(aj[m + i], xData[i]));
                }
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Divide(temp, a[0, j]);
                }
              }
              else
              {
                for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i -= 1)
                {
                  temp = Operations<Complex<T>>.Subtract(temp,
                    Operations<Complex<T>>.ConjugateMultiply(aj[m + i],
                     xData[i]));
                }
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Divide(temp,
                    Complex<T>.Conjugate(a[0, j]));
                }
              }
              xData[j] = temp;
            }
          }
          else
          {
            // Starts at the last element; ix begins at the bottom band row of each column, at kx -
            // 1.
            kx += (n - 1) * incx;
            jx = kx - 1;
            for (j = n - 1; j >= 0; j -= 1)
            {
              Array1D<Complex<T>> aj = a.Column(j);
              temp = xData[jx];
              ix = kx - 1;
              m = (1 - j - 1);
              if (noconj)
              {
                for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i -= 1)
                {
                  temp = Operations<Complex<T>>.Subtract(temp,
                    Operations<Complex<T>>.Multiply(aj[m + i], xData[ix]));
                  ix -= incx;
                }
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Divide(temp, a[0, j]);
                }
              }
              else
              {
                for (i = Math.Min(n, j + k + 1) - 1; i >= j + 1; i -= 1)
                {
                  temp = Operations<Complex<T>>.Subtract(temp,
                    Operations<Complex<T>>.ConjugateMultiply(aj[m + i],
                     xData[ix]));
                  ix -= incx;
                }
                if (nounit)
                {
                  temp = Operations<Complex<T>>.Divide(temp,
                     Complex<T>.Conjugate(a[0, j]));
                }
              }
              xData[jx] = temp;
              jx -= incx;
              // The bottom row min(n - 1, j + k) moves up only once n - j > k, so kx is stepped
              // back then. For n = 5, k = 2 the first shift follows j = 2.
              if ((n - j) > k) { kx -= incx; }
            }
          }
        }
      }
    }
    #endregion
  }
}
