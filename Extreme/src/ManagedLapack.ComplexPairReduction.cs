/*
 * Balances a pair of complex square matrices (A, B), reduces the pair to Hessenberg-triangular
 * form, and undoes the balancing on eigenvector rows. Zggbal permutes and scales A and B in place
 * and returns 1-based window bounds ilo and ihi. It also fills lscale and rscale with 1-based
 * permutation indices outside that window and power-of-ten factors inside it. Zgghrd then uses ilo
 * and ihi to limit its rotations, and Zggbak reads the same lscale/rscale arrays to map vectors
 * back to the unbalanced problem. Each routine checks its arguments first, reports the negated
 * info code through ManagedLapack.ReportError, and returns at once on the first bad argument.
 */
using System;
using System.Linq;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme
{
  internal partial class ManagedLapack<A>
  {
    /// <summary>
    /// Rows ilo..ihi (1-based) of v are multiplied by the factors Zggbal stored, and rows outside
    /// that window are swapped back by the indices stored there. The scaling and the swaps act
    /// across all m columns. side selects rscale (Right) or lscale (Left); info is 0 on success or
    /// minus the position of the first bad argument.
    /// </summary>
    public static void Zggbak(char job, MatrixOperationSide side, int n,
        int ilo, int ihi, Array1D<A> lscale, Array1D<A> rscale, int m, Array2D<Complex<A>> v,
        out int info)
    {
      int i, k;
      bool rightv, leftv;

      info = 0;
      LinearAlgebraOperations<A> linalgops = CoreImplementations<A>.LinearAlgebra;

      // Decode and Test the input parameters
      rightv = (side == MatrixOperationSide.Right);
      leftv = (side == MatrixOperationSide.Left);

      info = 0;
      // An unknown job gives -1 at once; otherwise the checks below run in order and only the
      // first failing one sets info.
      switch (job)
      {
        case 'N':
        case 'P':
        case 'S':
        case 'B':
          if (!rightv && !leftv)
          {
            info = -2;
          }
          else if (n < 0)
          {
            info = -3;
          }
          else if (ilo < 1 || (n == 0 && ihi == 0 && ilo != 1))
          {
            info = -4;
          }
          else if (n > 0 && (ihi < ilo || ihi > Math.Max(1, n)))
          {
            info = -5;
          }
          else if ((n == 0 && ilo == 1 && ihi != 0))
          {
            info = -5;
          }
          else if (m < 0)
          {
            info = -8;
          }
          else if (v.LeadingDimension < Math.Max(1, n))
          {
            info = -10;
          }
          break;
        default:
          info = -1;
          break;
      }
      if (info != 0)
      {
        ManagedLapack.ReportError("ZGGBAK", -info);
        return;
      }

      // Quick return if possible
      if (n == 0)
      { return; }
      if (m == 0)
      { return; }
      if (job == 'N')
      { return; }

      // Backward balance
      if (ilo != ihi)
      {
        if (job == 'S' || job == 'B')
        {
          // Backward transformation on right eigenvectors
          if (rightv)
          {
            // Zero-based rows ilo-1..ihi-1 form the balanced window, e.g. ilo=2, ihi=4 scales rows
            // 1, 2 and 3.
            for (i = ilo - 1; i < ihi; i++)
            {
              linalgops.MultiplyInPlace(m, rscale[i], v.Row(i));
            }
          }
          // Backward transformation on left eigenvectors
          if (leftv)
          {
            for (i = ilo - 1; i < ihi; i++)
            {
              linalgops.MultiplyInPlace(m, lscale[i], v.Row(i));
            }
          }
        }
      }

      // Backward permutation
      if (job == 'P' || job == 'B')
      {
        // Backward transformation on right eigenvectors
        if (rightv)
        {
          if (ilo != 1)
          {
            // Zggbal fills indices above the window while k grows from 0, so they are undone from
            // ilo-2 down to 0, the reverse of that order.
            for (i = ilo - 2; i >= 0; i--)
            {
              // Indices are stored 1-based as values of type A, so rscale[i]=3 swaps row i with
              // row 2.
              k = Operations<A>.ToInt32(rscale[i]) - 1;
              if (k != i)
              {
                linalgops.Swap(m, v.Row(i), v.Row(k));
              }
            }
          }
          if (ihi != n)
          {
            // Zggbal records rows below the window while l shrinks from n, so they are undone
            // upward from ihi to n-1.
            for (i = ihi; i < n; i++)
            {
              k = Operations<A>.ToInt32(rscale[i]) - 1;
              if (k != i)
              {
                linalgops.Swap(m, v.Row(i), v.Row(k));
              }
            }
          }
        }
        // Backward transformation on left eigenvectors.
        if (leftv)
        {
          // Same reversal as for right eigenvectors, but driven by the row indices in lscale.
          if (ilo != 1)
          {
            for (i = ilo - 2; i >= 0; i--)
            {
              k = Operations<A>.ToInt32(lscale[i]) - 1;
              if (k != i)
              {
                linalgops.Swap(m, v.Row(i), v.Row(k));
              }
            }
          }
          if (ihi != n)
          {
            for (i = ihi; i < n; i++)
            {
              k = Operations<A>.ToInt32(lscale[i]) - 1;
              if (k != i)
              {
                linalgops.Swap(m, v.Row(i), v.Row(k));
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The permutation phase moves rows and columns that isolate eigenvalues to the bottom and top,
    /// shrinking the active window. The scaling phase solves, by a conjugate-gradient iteration,
    /// for log10 row and column exponents that even out the nonzero magnitudes. It then rounds them
    /// to clamped powers of ten and applies them. work must hold at least 6n entries, since indices
    /// up to ihi-1+5n are used.
    /// </summary>
    public static void Zggbal(char job, int n, Array2D<Complex<A>> a,
      Array2D<Complex<A>> b, out int ilo, out int ihi, Array1D<A> lscale,
      Array1D<A> rscale, Array1D<A> work, out int info)
    {
      ilo = 0;
      ihi = 0;
      info = 0;

      LinearAlgebraOperations<A> linalgops = CoreImplementations<A>.LinearAlgebra;

      A zero = Operations<A>.Zero;
      A half = Operations<A>.FromDouble(0.5);
      A one = Operations<A>.One;
      A three = Operations<A>.FromInt32(3);
      A ten = Operations<A>.FromInt32(10);
      Complex<A> zeroc = Complex<A>.Zero;

      int lp = a.LeadingDimension;
      int ldr = b.LeadingDimension;
      Func<Complex<A>, A> atoa = (Complex<A> ss) => Complex<A>.Abs(ss);

      // Decode and test the input parameters
      info = 0;
      if (job != 'N' && job != 'P' && job != 'S' && job != 'B')
      {
        info = -1;
      }
      else if (n < 0)
      {
        info = -2;
      }
      else if (lp < Math.Max(1, n))
      {
        info = -4;
      }
      else if (ldr < Math.Max(1, n))
      {
        info = -6;
      }
      if (info != 0)
      {
        ManagedLapack.ReportError("ZGGBAL", -info);
        return;
      }
      // Quick return if possible
      if (n == 0)
      {
        // For n=0 the window is empty: ilo=1, ihi=0.
        ilo = 1;
        ihi = n;
        return;
      }
      if (n == 1)
      {
        ilo = 1;
        ihi = n;
        lscale[0] = one;
        rscale[0] = one;
        return;
      }
      // job 'N' leaves A and B untouched and reports unit factors over the whole range.
      if (job == 'N')
      {
        ilo = 1;
        ihi = n;
        for (int i = 0; i < n; i++)
        {
          lscale[i] = one;
          rscale[i] = one;
        }
        return;
      }

      // Permute the matrices to isolate eigenvalues if possible
      int k = 0;
      int l = n;
      if (job != 'S')
      {
        // Row search runs first; once it finds nothing, the loop switches to column search and
        // never returns to rows.
        bool searchRows = true;
        while (true)
        {
          int lm1 = l - 1;
          int iswap = -1;
          int jswap = -1;
          int m = -1;
          if (searchRows)
          {
            // Find a row with one nonzero in columns 1 through l
            for (int i = l - 1; i >= 0 && m < 0; i--)
            {
              ArraySlice<Complex<A>> rowi = a.Row(i);
              ArraySlice<Complex<A>> rowori = b.Row(i);
              int j = 0;
              while (j < lm1 && rowi[j] == zeroc && rowori[j] == zeroc)
              {
                j++;
              }
              bool isolated = true;
              for (int j2 = j + 1; j2 < l; j2++)
              {
                if (rowi[j2] != zeroc || rowori[j2] != zeroc)
                {
                  isolated = false;
                  break;
                }
              }
              if (isolated)
              {
                iswap = i;
                jswap = j;
                m = lm1;
              }
            }
            // No isolated row remains in the window, so the rest of the loop searches columns.
            if (m < 0)
            {
              searchRows = false;
            }
          }
          if (!searchRows)
          {
            // Find a column with one nonzero in rows k through l
            for (int j = k; j < l && m < 0; j++)
            {
              Array1D<Complex<A>> colj = a.Column(j);
              Array1D<Complex<A>> colorj = b.Column(j);
              int i = k;
              while (i < lm1 && colj[i] == zeroc && colorj[i] == zeroc)
              {
                i++;
              }
              bool isolated = true;
              for (int i2 = i + 1; i2 < l; i2++)
              {
                if (colj[i2] != zeroc || colorj[i2] != zeroc)
                {
                  isolated = false;
                  break;
                }
              }
              if (isolated)
              {
                iswap = i;
                jswap = j;
                m = k;
              }
            }
            if (m < 0)
            {
              break;
            }
          }

          // Swap rows and columns into place
          lscale[m] = Operations<A>.FromInt32(iswap + 1);
          if (iswap != m)
          {
            linalgops.Swap(n - k, a.RowFrom(iswap, k), a.RowFrom(m, k));
            linalgops.Swap(n - k, b.RowFrom(iswap, k), b.RowFrom(m, k));
          }
          // The column swap spans rows 0..l-1; rows at l and below already belong to isolated
          // rows.
          rscale[m] = Operations<A>.FromInt32(jswap + 1);
          if (jswap != m)
          {
            linalgops.Swap(l, (ArraySlice<Complex<A>>)a.Column(jswap), (ArraySlice<Complex<A>>)a.Column(m));
            linalgops.Swap(l, (ArraySlice<Complex<A>>)b.Column(jswap), (ArraySlice<Complex<A>>)b.Column(m));
          }
          if (searchRows)
          {
            // k is still 0 in row mode, so when one row is left it is row 0, given unit factors,
            // and the search stops.
            l = lm1;
            if (l == 1)
            {
              rscale[0] = Operations<A>.FromInt32(1);
              lscale[0] = Operations<A>.FromInt32(1);
              break;
            }
          }
          else
          {
            k++;
          }
        }
      }

      ilo = k + 1;
      ihi = l;
      // job 'P' permutes only, so the window gets unit factors and no scaling.
      if (job == 'P')
      {
        for (int i = ilo - 1; i < ihi; i++)
        {
          lscale[i] = one;
          rscale[i] = one;
        }
        return;
      }
      if (ilo == ihi)
        return;

      // Balance the submatrix in rows ilo to ihi
      int nr = ihi - ilo + 1;
      // Inside the window lscale and rscale now accumulate log10 exponents, so they start at zero.
      // Work is six n-long blocks: 0 and 1 are search directions for column and row exponents, 2
      // and 3 hold matrix-times-direction products, and 4 and 5 hold row and column residuals.
      for (int i = ilo - 1; i < ihi; i++)
      {
        rscale[i] = zero;
        lscale[i] = zero;
        work[i] = zero;
        work[i + n] = zero;
        work[i + 2 * n] = zero;
        work[i + 3 * n] = zero;
        work[i + 4 * n] = zero;
        work[i + 5 * n] = zero;
      }

      // Compute the right side vector of the linear equations
      A basl = Math<A>.Log10(ten);
      for (int i = ilo - 1; i < ihi; i++)
      {
        ArraySlice<Complex<A>> rowli = a.Row(i);
        ArraySlice<Complex<A>> rowori = b.Row(i);
        for (int j = ilo - 1; j < ihi; j++)
        {
          A p1, p2;
          // Zero entries add nothing. For a_ij=100 and b_ij=0, p1=2 and p2=0, so both the row-i
          // and column-j residuals drop by 2.
          if (rowli[j] == zeroc)
            p1 = zero;
          else
            p1 = Operations<A>.Divide(Math<A>.Log10(atoa.Invoke(rowli[j])), basl);
          if (rowori[j] == zeroc)
            p2 = zero;
          else
            p2 = Operations<A>.Divide(Math<A>.Log10(atoa.Invoke(rowori[j])), basl);
          work[i + 4 * n] = Operations<A>.Subtract(Operations<A>.Subtract(work[i + 4 * n], p1), p2);
          work[j + 5 * n] = Operations<A>.Subtract(Operations<A>.Subtract(work[j + 5 * n], p1), p2);
        }
      }

      // For nr=4, coef=0.125, coef2=0.015625 and coef5=0.0078125; nrp2 caps the iteration count at
      // nr+2.
      A coef = Operations<A>.Divide(one, Operations<A>.FromInt32(2 * nr));
      A coef2 = Operations<A>.Multiply(coef, coef);
      A coef5 = Operations<A>.Multiply(half, coef2);
      int nrp2 = nr + 2;
      A beta = zero;
      A pgamma = zero;
      int it = 1;

      // Generalized conjugate gradient iteration
      do
      {
        // gamma is the squared residual norm, corrected by the residual sums ew and ewc. A zero
        // gamma means the residual vanished, and the loop stops before gamma is used as a divisor.
        A gamma = Operations<A>.Add(
          linalgops.DotProduct(nr, (ArraySlice<A>)work.From(ilo + 4 * n - 1), (ArraySlice<A>)work.From(ilo + 4 * n - 1)),
          linalgops.DotProduct(nr, (ArraySlice<A>)work.From(ilo + 5 * n - 1), (ArraySlice<A>)work.From(ilo + 5 * n - 1)));
        A ew = zero;
        A ewc = zero;
        for (int i = ilo - 1; i < ihi; i++)
        {
          ew = Operations<A>.Add(ew, work[i + 4 * n]);
          ewc = Operations<A>.Add(ewc, work[i + 5 * n]);
        }
        gamma = Operations<A>.Subtract(
          Operations<A>.Subtract(Operations<A>.Multiply(coef, gamma),
            Operations<A>.Multiply(coef2, Operations<A>.Add(Math<A>.Pow(ew, 2), Math<A>.Pow(ewc, 2)))),
          Operations<A>.Multiply(coef5, Math<A>.Pow(Operations<A>.Subtract(ew, ewc), 2)));
        if (Operations<A>.EqualTo(gamma, zero))
          break;
        // On the first pass beta stays zero, so the old directions are wiped and rebuilt from the
        // residuals alone.
        if (it != 1)
        {
          beta = Operations<A>.Divide(gamma, pgamma);
        }
        // t and tc are uniform shifts added to every row and column direction entry, built from
        // the residual sums.
        A t = Operations<A>.Multiply(coef5, Operations<A>.Subtract(ewc, Operations<A>.Multiply(three, ew)));
        A tc = Operations<A>.Multiply(coef5, Operations<A>.Subtract(ew, Operations<A>.Multiply(three, ewc)));
        linalgops.MultiplyInPlace(nr, beta, (ArraySlice<A>)work.From(ilo - 1));
        linalgops.MultiplyInPlace(nr, beta, (ArraySlice<A>)work.From(ilo + n - 1));
        linalgops.MultiplyAndAddInPlace(nr, coef, (ArraySlice<A>)work.From(ilo + 4 * n - 1), (ArraySlice<A>)work.From(ilo + n - 1));
        linalgops.MultiplyAndAddInPlace(nr, coef, (ArraySlice<A>)work.From(ilo + 5 * n - 1), (ArraySlice<A>)work.From(ilo - 1));
        for (int i = ilo - 1; i < ihi; i++)
        {
          work[i] = Operations<A>.Add(work[i], tc);
          work[i + n] = Operations<A>.Add(work[i + n], t);
        }

        // Apply the matrix to the vector
        for (int i = ilo - 1; i < ihi; i++)
        {
          ArraySlice<Complex<A>> rowi = a.Row(i);
          ArraySlice<Complex<A>> rowori = b.Row(i);
          int nzcoun = 0;
          A spsum = zero;
          for (int j = ilo - 1; j < ihi; j++)
          {
            if (rowi[j] != zeroc)
            {
              nzcoun += 1;
              spsum = Operations<A>.Add(spsum, work[j]);
            }
            if (rowori[j] != zeroc)
            {
              nzcoun += 1;
              spsum = Operations<A>.Add(spsum, work[j]);
            }
          }
          work[i + 2 * n] = Operations<A>.Add(Operations<A>.Multiply(Operations<A>.FromInt32(nzcoun), work[i + n]), spsum);
        }
        for (int j = ilo - 1; j < ihi; j++)
        {
          Array1D<Complex<A>> coli = a.Column(j);
          Array1D<Complex<A>> colorij = b.Column(j);
          int nzcoun = 0;
          A spsum = zero;
          for (int i = ilo - 1; i < ihi; i++)
          {
            if (coli[i] != zeroc)
            {
              nzcoun += 1;
              spsum = Operations<A>.Add(spsum, work[i + n]);
            }
            if (colorij[i] != zeroc)
            {
              nzcoun += 1;
              spsum = Operations<A>.Add(spsum, work[i + n]);
            }
          }
          work[j + 3 * n] = Operations<A>.Add(Operations<A>.Multiply(Operations<A>.FromInt32(nzcoun), work[j]), spsum);
        }
        A sum = Operations<A>.Add(
          linalgops.DotProduct(nr, (ArraySlice<A>)work.From(ilo + n - 1), (ArraySlice<A>)work.From(ilo + 2 * n - 1)),
          linalgops.DotProduct(nr, (ArraySlice<A>)work.From(ilo - 1), (ArraySlice<A>)work.From(ilo + 3 * n - 1)));
        // alpha is the step length: gamma over the direction's inner product with its matrix
        // product.
        A alpha = Operations<A>.Divide(gamma, sum);

        // Determine the correction to the current iterate
        A cmax = zero;
        // Each exponent moves by alpha times its direction, and cmax tracks the largest absolute
        // move.
        for (int i = ilo - 1; i < ihi; i++)
        {
          A cor = Operations<A>.Multiply(alpha, work[i + n]);
          if (Operations<A>.GreaterThan(Operations<A>.Abs.Invoke(cor), cmax))
          {
            cmax = Operations<A>.Abs.Invoke(cor);
          }
          lscale[i] = Operations<A>.Add(lscale[i], cor);
          cor = Operations<A>.Multiply(alpha, work[i]);
          if (Operations<A>.GreaterThan(Operations<A>.Abs.Invoke(cor), cmax))
          {
            cmax = Operations<A>.Abs.Invoke(cor);
          }
          rscale[i] = Operations<A>.Add(rscale[i], cor);
        }
        // Iteration stops once every exponent moved by less than half a decade.
        if (Operations<A>.LessThan(cmax, half))
        {
          break;
        }
        // Residuals are updated with the same step, -alpha times the matrix products, ready for
        // the next gamma.
        linalgops.MultiplyAndAddInPlace(nr, Operations<A>.Negate(alpha), (ArraySlice<A>)work.From(ilo + 2 * n - 1), (ArraySlice<A>)work.From(ilo + 4 * n - 1));
        linalgops.MultiplyAndAddInPlace(nr, Operations<A>.Negate(alpha), (ArraySlice<A>)work.From(ilo + 3 * n - 1), (ArraySlice<A>)work.From(ilo + 5 * n - 1));
        pgamma = gamma;
        it += 1;
      } while (it <= nrp2);

      // Round the scaling factors to powers of ten within safe range
      A sfmin = ManagedLapack<A>.Dlamch('S');
      A sfmax = Operations<A>.Divide(one, sfmin);
      // lsfmin and lsfmax bound the exponents so that scale factors stay within the safe
      // floating-point range given by Dlamch('S').
      int lsfmin = Operations<A>.ToInt32.Invoke(Operations<A>.Add(Operations<A>.Divide(Math<A>.Log10(sfmin), basl), one));
      int lsfmax = Operations<A>.ToInt32.Invoke(Operations<A>.Divide(Math<A>.Log10(sfmax), basl));

      for (int i = ilo - 1; i < ihi; i++)
      {
        // AbsoluteMaxIndex works on the slice starting at column ilo-1, so adding 1 and then ilo-2
        // maps the offset back to a column. rab is the largest magnitude in row i over A and B.
        int irab = linalgops.AbsoluteMaxIndex(n - ilo + 1, a.RowFrom(i, ilo - 1)) + 1;
        A rab = Complex<A>.Abs(a[i, irab + ilo - 2]);
        irab = linalgops.AbsoluteMaxIndex(n - ilo + 1, b.RowFrom(i, ilo - 1)) + 1;
        rab = Math<A>.Max(rab, Complex<A>.Abs(b[i, irab + ilo - 2]));
        int lrab = Operations<A>.ToInt32.Invoke(Operations<A>.Add(Operations<A>.Divide(Math<A>.Log10(Operations<A>.Add(rab, sfmin)), basl), one));
        // The exponent is pushed half a unit in the direction of its sign before conversion to an
        // integer. It is then clamped so that 10^ir times the row maximum stays within lsfmax and
        // ir stays at or above lsfmin.
        int ir = Operations<A>.ToInt32.Invoke(Operations<A>.Add(lscale[i], Fortran.Sign<A>(half, lscale[i])));
        ir = Math.Min(Math.Max(ir, lsfmin), Math.Min(lsfmax, lsfmax - lrab));
        lscale[i] = Math<A>.Pow(ten, ir);

        // Column maxima are taken over rows 0..ihi-1 of A and B, then rounded and clamped as for
        // rows.
        int icab = linalgops.AbsoluteMaxIndex(ihi, (ArraySlice<Complex<A>>)a.Column(i));
        A cab = Complex<A>.Abs(a[icab, i]);
        icab = linalgops.AbsoluteMaxIndex(ihi, (ArraySlice<Complex<A>>)b.Column(i));
        cab = Math<A>.Max(cab, Complex<A>.Abs(b[icab, i]));
        int lcab = Operations<A>.ToInt32.Invoke(Operations<A>.Add(Operations<A>.Divide(Math<A>.Log10(Operations<A>.Add(cab, sfmin)), basl), one));
        int jc = Operations<A>.ToInt32.Invoke(Operations<A>.Add(rscale[i], Fortran.Sign<A>(half, rscale[i])));
        jc = Math.Min(Math.Max(jc, lsfmin), Math.Min(lsfmax, lsfmax - lcab));
        rscale[i] = Math<A>.Pow(ten, jc);
      }
      // Row scaling
      for (int i = ilo - 1; i < ihi; i++)
      {
        // Rows are scaled from column ilo-1 to the end, and columns over rows 0..ihi-1, matching
        // the ranges used to bound the factors.
        linalgops.MultiplyInPlace(n - ilo + 1, lscale[i], a.RowFrom(i, ilo - 1));
        linalgops.MultiplyInPlace(n - ilo + 1, lscale[i], b.RowFrom(i, ilo - 1));
      }
      // Column scaling
      for (int j = ilo - 1; j < ihi; j++)
      {
        linalgops.MultiplyInPlace(ihi, rscale[j], (ArraySlice<Complex<A>>)a.Column(j));
        linalgops.MultiplyInPlace(ihi, rscale[j], (ArraySlice<Complex<A>>)b.Column(j));
      }
    }

    /// <summary>
    /// A is reduced to upper Hessenberg form and B is kept upper triangular, both in place, by
    /// complex Givens rotations within rows and columns ilo..ihi. Entries below B's diagonal are
    /// overwritten with zero rather than reduced, so B is expected to be triangular already. 'V'
    /// updates the given Q or Z, 'I' starts it from the identity, and 'N' leaves it alone.
    /// </summary>
    public static void Zgghrd(char compq, char compz, int n, int ilo, int ihi, Array2D<Complex<A>> a,
        Array2D<Complex<A>> b,
        Array2D<Complex<A>> q, Array2D<Complex<A>> z, out int info)
    {
      info = 0;

      Complex<A> one = Complex<A>.One;
      Complex<A> zero = Complex<A>.Zero;

      bool wantq = false;
      bool wantz = false;
      int icompq, icompz;
      int jcol, jrow;
      A temp;
      Complex<A> temp2;

      int lda = a.LeadingDimension;
      int ldb = b.LeadingDimension;
      int ldq = q.LeadingDimension;
      int ldz = z.LeadingDimension;

      // Decode the job parameters
      if (compq == 'N')
      {
        wantq = false;
        icompq = 1;
      }
      else if (compq == 'V')
      {
        wantq = true;
        icompq = 2;
      }
      else if (compq == 'I')
      {
        wantq = true;
        icompq = 3;
      }
      else
      {
        // icompq=0 marks an unknown compq value for the check below.
        icompq = 0;
      }
      if (compz == 'N')
      {
        wantz = false;
        icompz = 1;
      }
      else if (compz == 'V')
      {
        wantz = true;
        icompz = 2;
      }
      else if (compz == 'I')
      {
        wantz = true;
        icompz = 3;
      }
      else
      {
        icompz = 0;
      }

      // Test the input parameters
      info = 0;
      if (icompq <= 0)
      {
        info = -1;
      }
      else if (icompz <= 0)
      {
        info = -2;
      }
      else if (n < 0)
      {
        info = -3;
      }
      else if (ilo < 1)
      {
        info = -4;
      }
      else if (ihi > n || ihi < ilo - 1)
      {
        info = -5;
      }
      else if (lda < Math.Max(1, n))
      {
        info = -7;
      }
      else if (ldb < Math.Max(1, n))
      {
        info = -9;
      }
      else if ((wantq && ldq < n) || ldq < 1)
      {
        info = -11;
      }
      else if ((wantz && ldz < n) || ldz < 1)
      {
        info = -13;
      }
      if (info != 0)
      {
        ManagedLapack.ReportError("ZGGHRD", -info);
        return;
      }

      /*--------------initialization------------------------*/
      if (icompq == 3)
      {
        // Q and Z are reset to the identity before the n<=1 quick return, so they are still
        // initialised for n=1.
        ManagedLapack<A>.Zlaset(MatrixTriangle.Both, n, n, zero, one, q);
      }
      if (icompz == 3)
        ManagedLapack<A>.Zlaset(MatrixTriangle.Both, n, n, zero, one, z);

      // Quick return if possible
      if (n <= 1)
      {
        return;
      }

      // Zero out the lower triangle of B
      for (jcol = 0; jcol <= n - 2; jcol++)
      {
        Array1D<Complex<A>> bcol = b.Column(jcol);
        VectorOperations.SetValue<Complex<A>>(n - jcol - 1, zero, bcol.From(jcol + 1));
      }

      // Reduce A and B
      for (jcol = ilo - 1; jcol <= ihi - 3; jcol++)
      {
        Array1D<Complex<A>> acol = a.Column(jcol);
        for (jrow = ihi - 1; jrow >= jcol + 2; jrow--)
        {
          // Rotate rows jrow-1 and jrow to annihilate A(jrow, jcol)
          ManagedLapack<A>.Zlartg(acol[jrow - 1], acol[jrow], out temp, out temp2, out acol.Values[acol.GetIndex(jrow - 1)]);
          acol[jrow] = zero;
          ManagedLapack<A>.Zrot(n - jcol - 1, a.RowFrom(jrow - 1, jcol + 1), a.RowFrom(jrow, jcol + 1), temp, temp2);
          // In B the rotation starts at column jrow-1, because both rows are zero to the left of
          // it. It creates one fill-in at B[jrow,jrow-1].
          ManagedLapack<A>.Zrot(n - jrow + 1, b.RowFrom(jrow - 1, jrow - 1), b.RowFrom(jrow, jrow - 1), temp, temp2);
          if (wantq)
          {
            // Accumulate the transformations in Q
            ManagedLapack<A>.Zrot(n, (ArraySlice<Complex<A>>)q.Column(jrow - 1), (ArraySlice<Complex<A>>)q.Column(jrow),
                temp, Complex<A>.Conjugate(temp2));
          }
          // Rotate columns jrow and jrow-1 to annihilate B(jrow, jrow-1)
          ManagedLapack<A>.Zlartg(b[jrow, jrow], b[jrow, jrow - 1], out temp, out temp2, out b.Values[b.GetIndex(jrow, jrow)]);
          b[jrow, jrow - 1] = zero;
          // A columns are rotated over rows 0..ihi-1 and B columns over rows 0..jrow-1, the rows
          // that can hold nonzeros there.
          ManagedLapack<A>.Zrot(ihi, (ArraySlice<Complex<A>>)a.Column(jrow), (ArraySlice<Complex<A>>)a.Column(jrow - 1), temp, temp2);
          ManagedLapack<A>.Zrot(jrow, (ArraySlice<Complex<A>>)b.Column(jrow), (ArraySlice<Complex<A>>)b.Column(jrow - 1), temp, temp2);
          if (wantz)
          {
            // Accumulate the transformations in Z
            ManagedLapack<A>.Zrot(n, (ArraySlice<Complex<A>>)z.Column(jrow), (ArraySlice<Complex<A>>)z.Column(jrow - 1), temp, temp2);
          }
        }
      }
    }
  }
}
