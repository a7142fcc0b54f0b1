/*
 * Three routines compute Hermitian products in place, in the form result := alpha*A*operand +
 * beta*result, on generic Complex<T> values: one for a band-stored matrix times a vector, one for
 * a full matrix times a vector, and one for a full matrix times a matrix from the left or the
 * right. Each one follows the same order. It checks its arguments and reports the first bad one
 * through ManagedLapack.ReportError with a routine tag and a numeric code, then returns. It
 * returns early when the sizes are empty or when alpha is zero and beta is one. Otherwise it
 * applies beta to the output first and then adds alpha times the product. The product reads only
 * the triangle of A chosen by uplo, gets the other triangle by conjugating stored entries, and
 * uses only the real part of each diagonal element. The vector routines accept any nonzero stride,
 * including negative ones, and have separate faster loops for unit stride; no state is shared
 * between calls.
 */
using System;
using Extreme.Collections;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{
  public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
  {
    #region Public methods

    /// <summary>
    /// Computes y := alpha*A*x + beta*y, where A is an n-by-n Hermitian band matrix with k
    /// off-diagonals stored one column per matrix column in a. In upper form A(i,j) sits in band
    /// row k+i-j with the diagonal in row k; in lower form it sits in row i-j with the diagonal in
    /// row 0. For example, with k = 2 in upper form, column 4 holds A(2,4), A(3,4) and A(4,4) in
    /// rows 0, 1 and 2.
    /// </summary>
    public void BandHermitianMultiplyAndAddInPlace(
      MatrixTriangle uplo, int n, int k, Complex<T> alpha, Array2D<Complex<T>> a,
      ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y)
    {
      Complex<T> temp1 = Complex<T>.Zero, temp2 = Complex<T>.Zero;
      int i;
      int j;
      int ix, info, jx, ky, l, kx;
      int iy, jy, kplus1;

      // The band storage needs at least k+1 rows per column, which is what the lda check below
      // enforces.
      int lda = a.LeadingDimension;
      Array1D<Complex<T>> xArray = x.AsArray1D();
      int xStride = x.Stride;
      Array1D<Complex<T>> yArray = y.AsArray1D();
      int yStride = y.Stride;

      // Test the input parameters.

      info = 0;
      if (uplo != MatrixTriangle.Upper && uplo != MatrixTriangle.Lower)
      {
        info = 1;
      }
      else if (n < 0)
      {
        info = 2;
      }
      else if (k < 0)
      {
        info = 3;
      }
      else if (lda < k + 1)
      {
        info = 6;
      }
      else if (xStride == 0)
      {
        info = 8;
      }
      else if (yStride == 0)
      {
        info = 11;
      }
      if (info != 0)
      {
        ManagedLapack.ReportError("ZHBMV ", info);
        return;
      }

      // Quick return if possible.

      if ((n == 0) || (alpha.Equals(Complex<T>.Zero) && beta.Equals(Complex<T>.One)))
      {
        return;
      }

      // Set up the start points in X and Y.

      if (xStride > 0)
      {
        kx = 1;
      }
      else
      {
        kx = 1 - ((n - 1) * xStride);
      }
      if (yStride > 0)
      {
        ky = 1;
      }
      else
      {
        ky = 1 - ((n - 1) * yStride);
      }

      // Start the operations. In this version the elements of the array A
      // are accessed sequentially with one pass through A.
      // First form  y := beta*y.

      if (!beta.Equals(Complex<T>.One))
      {
        // Unit stride uses the bulk helpers; any other stride walks y element by element from
        // ky-1.
        if (yStride == 1)
        {
          // When beta is zero, zeros are written instead of multiplied in, so whatever y held
          // before, including NaN or infinity, does not carry into the result.
          if (beta.Equals(Complex<T>.Zero))
          {
            VectorDataOperations<Complex<T>>.SetValue(n, Complex<T>.Zero, y);
          }
          else
          {
            ComplexBlas<T>.Scale(n, beta, y);
          }
        }
        else
        {
          iy = ky - 1;
          if (beta.Equals(Complex<T>.Zero))
          {
            for (i = 0; i < n; i++)
            {
              yArray[iy] = Complex<T>.Zero;
              iy = iy + yStride;
            }
          }
          else
          {
            for (i = 0; i < n; i++)
            {
              yArray[iy] = Operations<Complex<T>>.Multiply(beta, yArray[iy]);
              iy = iy + yStride;
            }
          }
        }
      }

      // Once y holds beta*y, a zero alpha leaves nothing to add.
      if (alpha.Equals(Complex<T>.Zero))
      {
        return;
      }

      // In upper form kplus1 is the 0-based band row of the diagonal, because the band rows run
      // from 0 to k.
      if (uplo == MatrixTriangle.Upper)
      {
        // Form y when upper triangle of A is stored.
        kplus1 = k;

        if (xStride == 1 && yStride == 1)
        {
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> aColumn = a.Column(j);
            temp1 = Operations<Complex<T>>.Multiply(alpha, xArray[j]);
            temp2 = Complex<T>.Zero;
            // l shifts a matrix row i to its band row, so aColumn[l+i] is A(i,j). The loop start
            // reduces to max(0, j-k), for example rows 2 and 3 (band rows 0 and 1) when k = 2 and
            // j = 4.
            l = kplus1 - j;
            for (i = System.Math.Max(1, j - k + 1) - 1; i < j; i++)
            {
              // Each stored A(i,j) is used twice. temp1 spreads column j into y(i). temp2 gathers
              // the conjugate of the stored value times x(i), which by Hermitian symmetry is
              // A(j,i)*x(i), the part of row j that lies left of the diagonal.
              yArray[i] = Operations<Complex<T>>.Add(yArray[i], Operations<Complex<T>>.Multiply(temp1, aColumn[l + i]));
              temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply(aColumn[l + i], xArray[i]));
            }
            // Only the real part of the diagonal is used, so any imaginary part stored there is
            // ignored.
            yArray[j] = Operations<Complex<T>>.Add(
              Operations<Complex<T>>.Add(yArray[j], Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[kplus1, j].Re)),
              Operations<Complex<T>>.Multiply(alpha, temp2));
          }
        }
        else
        {
          jx = kx - 1;
          jy = ky - 1;
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> aColumn = a.Column(j);
            temp1 = Operations<Complex<T>>.Multiply(alpha, xArray[jx]);
            temp2 = Complex<T>.Zero;
            // ix and iy restart at the first in-band row of column j, whose position is tracked by
            // kx and ky.
            ix = kx - 1;
            iy = ky - 1;
            l = kplus1 - j;
            for (i = System.Math.Max(1, j - k + 1) - 1; i < j; i++)
            {
              yArray[iy] = Operations<Complex<T>>.Add(yArray[iy], Operations<Complex<T>>.Multiply(temp1, aColumn[l + i]));
              temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply(aColumn[l + i], xArray[ix]));
              ix = ix + xStride;
              iy = iy + yStride;
            }
            yArray[jy] = Operations<Complex<T>>.Add(
              Operations<Complex<T>>.Add(yArray[jy], Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[kplus1, j].Re)),
              Operations<Complex<T>>.Multiply(alpha, temp2));
            jx = jx + xStride;
            jy = jy + yStride;
            // Columns 0 through k all start their band at row 0. After that, each new column
            // starts one row lower, so kx and ky move one stride further. With k = 2, column 3
            // starts at row 1.
            if (j + 1 > k)
            {
              kx = kx + xStride;
              ky = ky + yStride;
            }
          }
        }
      }
      else
      {
        // Form y when lower triangle of A is stored.
        if (xStride == 1 && yStride == 1)
        {
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> aColumn = a.Column(j);
            temp1 = Operations<Complex<T>>.Multiply(alpha, xArray[j]);
            temp2 = Complex<T>.Zero;
            // In lower form the diagonal sits in band row 0 and is added first; the gathered row
            // part is added after the loop.
            yArray[j] = Operations<Complex<T>>.Add(yArray[j], Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[0, j].Re));
            // With l = -j, aColumn[l+i] is A(i,j) at band row i-j; i runs from j+1 up to min(n-1,
            // j+k).
            l = -j;
            for (i = j + 1; i < System.Math.Min(n, j + k + 1); i++)
            {
              yArray[i] = Operations<Complex<T>>.Add(yArray[i], Operations<Complex<T>>.Multiply(temp1, aColumn[l + i]));
              temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply(aColumn[l + i], xArray[i]));
            }
            yArray[j] = Operations<Complex<T>>.Add(yArray[j], Operations<Complex<T>>.Multiply(alpha, temp2));
          }
        }
        else
        {
          jx = kx - 1;
          jy = ky - 1;
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> aColumn = a.Column(j);
            temp1 = Operations<Complex<T>>.Multiply(alpha, xArray[jx]);
            temp2 = Complex<T>.Zero;
            yArray[jy] = Operations<Complex<T>>.Add(yArray[jy], Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[0, j].Re));
            l = -j;
            // ix and iy start at the diagonal position and step before each use, because the loop
            // begins one row below the diagonal.
            ix = jx;
            iy = jy;
            for (i = j + 1; i < System.Math.Min(n, j + k + 1); i++)
            {
              ix = ix + xStride;
              iy = iy + yStride;
              yArray[iy] = Operations<Complex<T>>.Add(yArray[iy], Operations<Complex<T>>.Multiply(temp1, aColumn[l + i]));
              temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply(aColumn[l + i], xArray[ix]));
            }
            yArray[jy] = Operations<Complex<T>>.Add(yArray[jy], Operations<Complex<T>>.Multiply(alpha, temp2));
            jx = jx + xStride;
            jy = jy + yStride;
          }
        }
      }
    }


    /// <summary>
    /// Computes C := alpha*A*B + beta*C when side is Left (A is m-by-m) or C := alpha*B*A + beta*C
    /// when side is Right (A is n-by-n). B and C are m-by-n and A is Hermitian; only its uplo
    /// triangle and the real parts of its diagonal are read.
    /// </summary>
    public override void HermitianMultiplyAndAddInPlace(
      MatrixOperationSide side, MatrixTriangle uplo, int m, int n, Complex<T> alpha,
      Array2D<Complex<T>> a, Array2D<Complex<T>> b, Complex<T> beta, Array2D<Complex<T>> c)
    {
      Complex<T> temp1 = Complex<T>.Zero, temp2 = Complex<T>.Zero;
      int i;
      int j;
      int info, k;
      int nrowa;
      bool upper;

      int lda = a.LeadingDimension;
      int ldb = b.LeadingDimension;
      int ldc = c.LeadingDimension;

      // Set NROWA as the number of rows of A.
      if (side == MatrixOperationSide.Left)
      {
        nrowa = m;
      }
      else
      {
        nrowa = n;
      }
      upper = uplo == MatrixTriangle.Upper;

      // Test the input parameters.
      info = 0;
      // Checks run in order and only the first failure is reported (side 1, uplo 2, m 3, n 4, lda
      // 7, ldb 9, ldc 12), after which C is left unchanged.
      if ((side != MatrixOperationSide.Left) && (side != MatrixOperationSide.Right))
      {
        info = 1;
      }
      else if (!upper && (uplo != MatrixTriangle.Lower))
      {
        info = 2;
      }
      else if (m < 0)
      {
        info = 3;
      }
      else if (n < 0)
      {
        info = 4;
      }
      else if (lda < System.Math.Max(1, nrowa))
      {
        info = 7;
      }
      else if (ldb < System.Math.Max(1, m))
      {
        info = 9;
      }
      else if (ldc < System.Math.Max(1, m))
      {
        info = 12;
      }
      if (info != 0)
      {
        ManagedLapack.ReportError("ZHEMM ", info);
        return;
      }

      // Quick return if possible.
      if (m == 0 || n == 0 ||
        (alpha.Equals(Complex<T>.Zero) && beta.Equals(Complex<T>.One)))
      {
        return;
      }

      // And when  alpha.eq.zero.
      if (alpha.Equals(Complex<T>.Zero))
      {
        if (beta.Equals(Complex<T>.Zero))
        {
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> cColumn = c.Column(j);
            VectorDataOperations<Complex<T>>.SetValue(m, Complex<T>.Zero, cColumn);
          }
        }
        else
        {
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> cColumn = c.Column(j);
            ComplexBlas<T>.Scale(m, beta, cColumn);
          }
        }
        return;
      }

      // Start the operations.
      if (side == MatrixOperationSide.Left)
      {
        // form  c := alpha*A*B + beta*C.
        if (upper)
        {
          // For each column j of B and C, row i of the result is completed at step i. Rows k < i
          // of C also receive temp1*A(k,i) from the stored upper column i. Going in ascending
          // order means each such row already had its beta scaling at its own earlier step, so
          // that scaling is never applied on top of these additions.
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> bColumn = b.Column(j);
            Array1D<Complex<T>> cColumn = c.Column(j);

            for (i = 0; i < m; i++)
            {
              Array1D<Complex<T>> aColumn = a.Column(i);
              temp1 = Operations<Complex<T>>.Multiply(alpha, bColumn[i]);
              temp2 = Complex<T>.Zero;
              // temp2 sums the conjugate of A(k,i) times B(k,j), which equals A(i,k)*B(k,j) from
              // the unstored lower part of row i.
              for (k = 0; k < i; k++)
              {
                cColumn[k] = Operations<Complex<T>>.Add(cColumn[k], Operations<Complex<T>>.Multiply(temp1, aColumn[k]));
                temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.Multiply(bColumn[k], Complex<T>.Conjugate(aColumn[k])));
              }
              // When beta is zero, C(i,j) is assigned rather than scaled, so its previous contents
              // are never read.
              if (beta.Equals(Complex<T>.Zero))
              {
                cColumn[i] = Operations<Complex<T>>.Add(
                  Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[i, i].Re),
                  Operations<Complex<T>>.Multiply(alpha, temp2));
              }
              else
              {
                cColumn[i] = Operations<Complex<T>>.Add(
                  Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(beta, cColumn[i]),
                    Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[i, i].Re)),
                  Operations<Complex<T>>.Multiply(alpha, temp2));
              }
            }
          }
        }
        else
        {
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> bColumn = b.Column(j);
            Array1D<Complex<T>> cColumn = c.Column(j);
            // The lower triangle spreads into rows k > i, so rows are processed from the bottom
            // up. That way each target row has already had beta applied before it receives
            // additions.
            for (i = m - 1; i >= 0; i--)
            {
              Array1D<Complex<T>> aColumn = a.Column(i);
              temp1 = Operations<Complex<T>>.Multiply(alpha, bColumn[i]);
              temp2 = Complex<T>.Zero;
              for (k = i + 1; k < m; k++)
              {
                cColumn[k] = Operations<Complex<T>>.Add(cColumn[k], Operations<Complex<T>>.Multiply(temp1, aColumn[k]));
                temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.Multiply(bColumn[k], Complex<T>.Conjugate(aColumn[k])));
              }
              if (beta.Equals(Complex<T>.Zero))
              {
                cColumn[i] = Operations<Complex<T>>.Add(
                  Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[i, i].Re),
                  Operations<Complex<T>>.Multiply(alpha, temp2));
              }
              else
              {
                cColumn[i] = Operations<Complex<T>>.Add(
                  Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(beta, cColumn[i]),
                    Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[i, i].Re)),
                  Operations<Complex<T>>.Multiply(alpha, temp2));
              }
            }
          }
        }
      }
      else
      {
        // form  c := alpha*B*A + beta*C
        for (j = 0; j < n; j++)
        {

          // For the right side, column j of C is built as beta*C(:,j) + alpha*Re(A(j,j))*B(:,j),
          // plus alpha*A(k,j) times column k of B for every k other than j.
          Array1D<Complex<T>> cColumn = c.Column(j);
          Array1D<Complex<T>> bColumn = b.Column(j);
          Array1D<Complex<T>> aColumn = a.Column(j);
          ArraySlice<Complex<T>> aRow = a.Row(j);

          // temp1 = alpha*A(j, j).re
          temp1 = Operations<Complex<T>>.Multiply(alpha, (Complex<T>)a[j, j].Re);

          // As with the left side, a zero beta overwrites C(:,j) instead of scaling it.
          if (beta.Equals(Complex<T>.Zero))
          {
            // C(i, j) = temp1*B(i, j)
            for (i = 0; i < m; i++)
            {
              cColumn[i] = Operations<Complex<T>>.Multiply(temp1, bColumn[i]);
            }
          }
          else
          {
            // C(i, j) = beta*C(i, j) + temp1*B(i, j)
            for (i = 0; i < m; i++)
            {
              cColumn[i] = Operations<Complex<T>>.Add(
                Operations<Complex<T>>.Multiply(beta, cColumn[i]),
                Operations<Complex<T>>.Multiply(temp1, bColumn[i]));
            }
          }

          // C(i, j) = C(i, j) + alpha*A(k, j)*B(i, k)
          for (k = 0; k < j; k++)
          {
            Array1D<Complex<T>> bkColumn = b.Column(k);

            // For k < j, upper storage holds A(k,j) directly in column j. Lower storage holds only
            // A(j,k) in row j, so its conjugate is used.
            if (upper)
            {
              temp1 = Operations<Complex<T>>.Multiply(alpha, aColumn[k]);
            }
            else
            {
              temp1 = Operations<Complex<T>>.ConjugateMultiply(aRow[k], alpha);
            }
            ComplexBlas<T>.MultiplyAndAdd(m, cColumn, temp1, bkColumn);
          }

          // C(i, j) = C(i, j) + alpha*A(j, k)*B(i, k)
          for (k = j + 1; k < n; k++)
          {
            Array1D<Complex<T>> bkColumn = b.Column(k);

            // For k > j the roles swap: upper storage uses the conjugate of row entry A(j,k), and
            // lower storage reads A(k,j) from column j.
            if (upper)
            {
              temp1 = Operations<Complex<T>>.ConjugateMultiply(aRow[k], alpha);
            }
            else
            {
              temp1 = Operations<Complex<T>>.Multiply(alpha, aColumn[k]);
            }

            ComplexBlas<T>.MultiplyAndAdd(m, cColumn, temp1, bkColumn);
          }
        }
      }
    }


    /// <summary>
    /// Computes y := alpha*A*x + beta*y for an n-by-n Hermitian A stored in full columns, reading
    /// only the uplo triangle. It uses the same validation, start-position and beta-first scheme as
    /// the band routine, but without band offsets.
    /// </summary>
    public override void HermitianMultiplyAndAddInPlace(
      MatrixTriangle uplo, int n, Complex<T> alpha, Array2D<Complex<T>> a,
      ArraySlice<Complex<T>> x, Complex<T> beta, ArraySlice<Complex<T>> y)
    {
      Complex<T> temp1 = Complex<T>.Zero;
      Complex<T> temp2 = Complex<T>.Zero;

      int info;
      int i, j;
      int ky;
      int kx, ix, jx;
      int iy, jy;

      int lda = a.LeadingDimension;
      Array1D<Complex<T>> xArray = x.AsArray1D();
      int xStride = x.Stride;
      Array1D<Complex<T>> yArray = y.AsArray1D();
      int yStride = y.Stride;

      // Test the input parameters.
      info = 0;
      if ((uplo != MatrixTriangle.Upper) && (uplo != MatrixTriangle.Lower))
      {
        info = 1;
      }
      else if (n < 0)
      {
        info = 2;
      }
      else if (lda < System.Math.Max(1, n))
      {
        info = 5;
      }
      else if (xStride == 0)
      {
        info = 7;
      }
      else if (yStride == 0)
      {
        info = 10;
      }
      if (info != 0)
      {
        ManagedLapack.ReportError("ZHEMV ", info);
        return;
      }

      // Quick return if possible.
      if (n == 0 || (alpha.Equals(Complex<T>.Zero) && beta.Equals(Complex<T>.One)))
      {
        return;
      }

      // Set up the start points in X and Y.
      if (xStride > 0)
      {
        kx = 1;
      }
      else
      {
        kx = 1 - (n - 1) * xStride;
      }
      if (yStride > 0)
      {
        ky = 1;
      }
      else
      {
        ky = 1 - (n - 1) * yStride;
      }

      // Start the operations. In this version the elements of A are
      // accessed sequentially with one pass through the triangular part
      // of A.
      // First form  y := beta*y.
      if (!beta.Equals(Complex<T>.One))
      {
        if (yStride == 1)
        {
          // A zero beta writes zeros rather than multiplying, so earlier contents of y are
          // discarded outright.
          if (beta.Equals(Complex<T>.Zero))
          {
            VectorDataOperations<Complex<T>>.SetValue(n, Complex<T>.Zero, y);
          }
          else
          {
            ComplexBlas<T>.Scale(n, beta, y);
          }
        }
        else
        {
          iy = ky - 1;
          if (beta.Equals(Complex<T>.Zero))
          {
            for (i = 0; i < n; i++)
            {
              yArray[iy] = Complex<T>.Zero;
              iy = iy + yStride;
            }
          }
          else
          {
            for (i = 0; i < n; i++)
            {
              yArray[iy] = Operations<Complex<T>>.Multiply(beta, yArray[iy]);
              iy = iy + yStride;
            }
          }
        }
      }

      if (alpha.Equals(Complex<T>.Zero))
      {
        return;
      }

      if (uplo == MatrixTriangle.Upper)
      {
        // Form y when A is stored in upper triangle.
        if (xStride == 1 && yStride == 1)
        {
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> aColumn = a.Column(j);
            temp1 = Operations<Complex<T>>.Multiply(alpha, xArray[j]);
            temp2 = Complex<T>.Zero;
            // Upper storage: column j spreads temp1*A(i,j) into y(i) for i < j, while temp2
            // gathers the conjugated entries times x(i), giving the row-j terms left of the
            // diagonal.
            for (i = 0; i < j; i++)
            {
              yArray[i] = Operations<Complex<T>>.Add(yArray[i], Operations<Complex<T>>.Multiply(temp1, aColumn[i]));
              temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply(aColumn[i], xArray[i]));
            }
            yArray[j] = Operations<Complex<T>>.Add(
              Operations<Complex<T>>.Add(yArray[j], Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[j, j].Re)),
              Operations<Complex<T>>.Multiply(alpha, temp2));
          }
        }
        else
        {
          jx = kx - 1;
          jy = ky - 1;
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> aColumn = a.Column(j);
            temp1 = Operations<Complex<T>>.Multiply(alpha, xArray[jx]);
            temp2 = Complex<T>.Zero;
            // Every upper column starts at row 0, so ix and iy restart at kx-1 and ky-1; unlike
            // the band routine, kx and ky never move.
            ix = kx - 1;
            iy = ky - 1;
            for (i = 0; i < j; i++)
            {
              yArray[iy] = Operations<Complex<T>>.Add(yArray[iy], Operations<Complex<T>>.Multiply(temp1, aColumn[i]));
              temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply(aColumn[i], xArray[ix]));
              ix = ix + xStride;
              iy = iy + yStride;
            }
            yArray[jy] = Operations<Complex<T>>.Add(
              Operations<Complex<T>>.Add(yArray[jy], Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[j, j].Re)),
              Operations<Complex<T>>.Multiply(alpha, temp2));
            jx = jx + xStride;
            jy = jy + yStride;
          }
        }
      }
      else
      {
        // Form  y  when A is stored in lower triangle.
        if (xStride == 1 && yStride == 1)
        {
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> aColumn = a.Column(j);
            temp1 = Operations<Complex<T>>.Multiply(alpha, xArray[j]);
            temp2 = Complex<T>.Zero;
            // Lower storage adds the real diagonal term first, then spreads into rows below j, and
            // adds the gathered row part at the end.
            yArray[j] = Operations<Complex<T>>.Add(yArray[j], Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[j, j].Re));
            for (i = j + 1; i < n; i++)
            {
              yArray[i] = Operations<Complex<T>>.Add(yArray[i], Operations<Complex<T>>.Multiply(temp1, aColumn[i]));
              temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply(aColumn[i], xArray[i]));
            }
            yArray[j] = Operations<Complex<T>>.Add(yArray[j], Operations<Complex<T>>.Multiply(alpha, temp2));
          }
        }
        else
        {
          jx = kx - 1;
          jy = ky - 1;
          for (j = 0; j < n; j++)
          {
            Array1D<Complex<T>> aColumn = a.Column(j);
            temp1 = Operations<Complex<T>>.Multiply(alpha, xArray[jx]);
            temp2 = Complex<T>.Zero;
            yArray[jy] = Operations<Complex<T>>.Add(yArray[jy], Operations<Complex<T>>.Multiply(temp1, (Complex<T>)a[j, j].Re));
            // ix and iy start on the diagonal and step before each use, because the inner loop
            // starts at row j+1.
            ix = jx;
            iy = jy;
            for (i = j + 1; i < n; i++)
            {
              ix = ix + xStride;
              iy = iy + yStride;
              yArray[iy] = Operations<Complex<T>>.Add(yArray[iy], Operations<Complex<T>>.Multiply(temp1, aColumn[i]));
              temp2 = Operations<Complex<T>>.Add(temp2, Operations<Complex<T>>.ConjugateMultiply(aColumn[i], xArray[ix]));
            }
            yArray[jy] = Operations<Complex<T>>.Add(yArray[jy], Operations<Complex<T>>.Multiply(alpha, temp2));
            jx = jx + xStride;
            jy = jy + yStride;
          }
        }
      }
    }

    #endregion
  }
}
