/*
 * Complex matrix kernels for a generic element type: a general product C = alpha*op(A)*op(B) +
 * beta*C, a matrix-vector product y = alpha*op(A)*x + beta*y, and the rank-one updates A +=
 * alpha*x*conj(y)^T and A += alpha*x*y^T. Each method checks its arguments in a fixed order and
 * passes the first failure to ManagedLapack.ReportError with the routine name and a code, then
 * returns without touching the output. Degenerate sizes or scalars cause an early return. The work
 * then splits by transpose mode and stride, so that unit-stride data goes through the whole-vector
 * helpers in ComplexVectorOperations and VectorDataOperations and other strides are walked index
 * by index.
 */
#pragma warning disable 1591
using System;
using Extreme.Collections;
using Extreme.Mathematics;

namespace Extreme.Mathematics.LinearAlgebra.Implementation
{

	public partial class GenericLinearAlgebraOperations<T> : LinearAlgebraOperations<T>
	{

		/// <summary>
		/// Computes C = alpha*op(A)*op(B) + beta*C in place, where op(A) is m-by-k, op(B) is k-by-n
		/// and C is m-by-n; op is chosen separately for A and B as none, transpose or conjugate
		/// transpose.
		/// </summary>
		public override void MultiplyAndAddInPlace(Extreme.Mathematics.TransposeOperation transa, Extreme.Mathematics.TransposeOperation transb, int m, int n, int k, Extreme.Mathematics.Complex<T> alpha, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<T>> a, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<T>> b, Extreme.Mathematics.Complex<T> beta, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<T>> c)
		{
			Extreme.Mathematics.Complex<T> temp = Extreme.Mathematics.Complex<T>.Zero;
			int i = 0;
			int info = 0;
			int j = 0;
			int l = 0;
			// nrowa and nrowb are the stored row counts of A and B, used only to check leading
			// dimensions; e.g. with transa = Transpose, m = 2 and k = 4, A is stored 4-by-2 and
			// needs LeadingDimension >= 4.
			int nrowa = 0;
			int nrowb = 0;
			bool nota = false;
			bool notb = false;
			bool conja = false;
			bool conjb = false;
			nota = transa == Extreme.Mathematics.TransposeOperation.None;
			notb = transb == Extreme.Mathematics.TransposeOperation.None;
			conja = transa == Extreme.Mathematics.TransposeOperation.ConjugateTranspose;
			conjb = transb == Extreme.Mathematics.TransposeOperation.ConjugateTranspose;
			if (nota)
			{
				nrowa = m;
			}
			else
			{
				nrowa = k;
			}
			if (notb)
			{
				nrowb = k;
			}
			else
			{
				nrowb = n;
			}
			info = 0;
			// A transpose value that is none of None, ConjugateTranspose or Transpose fails the
			// check; only the first failing check sets info, so later arguments are not examined.
			if ((!nota && !conja) && transa != Extreme.Mathematics.TransposeOperation.Transpose)
			{
				info = 1;
			}
			else if ((!notb && !conjb) && transb != Extreme.Mathematics.TransposeOperation.Transpose)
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
			else if (k < 0)
			{
				info = 5;
			}
			else if (a.LeadingDimension < Math.Max(1, nrowa))
			{
				info = 8;
			}
			else if (b.LeadingDimension < Math.Max(1, nrowb))
			{
				info = 10;
			}
			else if (c.LeadingDimension < Math.Max(1, m))
			{
				info = 13;
			}
			if (info != 0)
			{
				ManagedLapack.ReportError("ZGEMM ", info);
				return;
			}
			// Nothing to do when C is empty, or when the product adds nothing (alpha is zero or k
			// is zero) and beta is one, leaving C unchanged.
			if (m == 0 || n == 0 || ((alpha.Equals(Extreme.Mathematics.Complex<T>.Zero) || k == 0) && beta.Equals(Extreme.Mathematics.Complex<T>.One)))
			{
				return;
			}
			// With alpha zero only C = beta*C remains; beta zero writes zeros outright rather than
			// multiplying, so whatever C held before, NaN included, is cleared.
			if (alpha.Equals(Extreme.Mathematics.Complex<T>.Zero))
			{
				if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
				{
					for (j = 0; j < n; j++)
					{
						VectorDataOperations<Extreme.Mathematics.Complex<T>>.SetValue(m, Extreme.Mathematics.Complex<T>.Zero, c.Column(j));
						i = m;
					}
					return;
				}
				for (j = 0; j < n; j++)
				{
					Extreme.ComplexVectorOperations<T>.Scale(m, beta, c.Column(j));
					i = m;
				}
				return;
			}
			if (notb)
			{
				if (nota)
				{
					// A and B both untransposed: column j of C is scaled once, then each nonzero
					// B(l,j) adds alpha*B(l,j) times column l of A, so zero entries of B cost
					// nothing.
					for (j = 0; j < n; j++)
					{
						if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
						{
							VectorDataOperations<Extreme.Mathematics.Complex<T>>.SetValue(m, Extreme.Mathematics.Complex<T>.Zero, c.Column(j));
							i = m;
						}
						else if (!beta.Equals(Extreme.Mathematics.Complex<T>.One))
						{
							Extreme.ComplexVectorOperations<T>.Scale(m, beta, c.Column(j));
							i = m;
						}
						l = 0;
						for (; l < k; l++)
						{
							if (!b[l, j].Equals(Extreme.Mathematics.Complex<T>.Zero))
							{
								temp = Operations<Complex<T>>.Multiply(alpha, b[l, j]);
								Extreme.ComplexVectorOperations<T>.AddScaled(m, c.Column(j), temp, a.Column(l));
								i = m;
							}
						}
					}
					return;
				}
				if (conja)
				{
					// Conjugate-transposed A times plain B: each C(i,j) is a conjugated dot
					// product of stored column i of A (row i of op(A)) with column j of B over k
					// entries.
					for (j = 0; j < n; j++)
					{
						for (i = 0; i < m; i++)
						{
							temp = Extreme.Mathematics.Complex<T>.Zero;
							temp = Operations<Complex<T>>.Add(temp, Extreme.ComplexVectorOperations<T>.ConjugateDotProduct(k, a.Column(i), b.Column(j)));
							l = k;
							// When beta is zero C(i,j) is assigned without being read, so its old
							// contents never enter the result.
							if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
							{
								c[i, j] = Operations<Complex<T>>.Multiply(alpha, temp);
							}
							else
							{
								c[i, j] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp), Operations<Complex<T>>.Multiply(beta, c[i, j]));
							}
						}
					}
					return;
				}
				// Transposed A times plain B: the same per-entry dot product as above, without
				// conjugation.
				for (j = 0; j < n; j++)
				{
					for (i = 0; i < m; i++)
					{
						temp = Extreme.Mathematics.Complex<T>.Zero;
						temp = Operations<Complex<T>>.Add(temp, Extreme.ComplexVectorOperations<T>.DotProduct(k, a.Column(i), b.Column(j)));
						l = k;
						if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
						{
							c[i, j] = Operations<Complex<T>>.Multiply(alpha, temp);
						}
						else
						{
							c[i, j] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp), Operations<Complex<T>>.Multiply(beta, c[i, j]));
						}
					}
				}
				return;
			}
			if (nota)
			{
				if (conjb)
				{
					// Plain A with conjugate-transposed B: B is stored n-by-k, so B(j,l) is entry
					// (l,j) of op(B); ConjugateMultiply forms the column-l scale factor from
					// B(j,l) and alpha, and zero entries are skipped.
					for (j = 0; j < n; j++)
					{
						if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
						{
							VectorDataOperations<Extreme.Mathematics.Complex<T>>.SetValue(m, Extreme.Mathematics.Complex<T>.Zero, c.Column(j));
							i = m;
						}
						else if (!beta.Equals(Extreme.Mathematics.Complex<T>.One))
						{
							Extreme.ComplexVectorOperations<T>.Scale(m, beta, c.Column(j));
							i = m;
						}
						l = 0;
						for (; l < k; l++)
						{
							if (!b[j, l].Equals(Extreme.Mathematics.Complex<T>.Zero))
							{
								temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(b[j, l], alpha);
								Extreme.ComplexVectorOperations<T>.AddScaled(m, c.Column(j), temp, a.Column(l));
								i = m;
							}
						}
					}
					return;
				}
				// Plain A with transposed B: the scale factor for column l of A is alpha*B(j,l).
				for (j = 0; j < n; j++)
				{
					if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
					{
						VectorDataOperations<Extreme.Mathematics.Complex<T>>.SetValue(m, Extreme.Mathematics.Complex<T>.Zero, c.Column(j));
						i = m;
					}
					else if (!beta.Equals(Extreme.Mathematics.Complex<T>.One))
					{
						Extreme.ComplexVectorOperations<T>.Scale(m, beta, c.Column(j));
						i = m;
					}
					l = 0;
					for (; l < k; l++)
					{
						if (!b[j, l].Equals(Extreme.Mathematics.Complex<T>.Zero))
						{
							temp = Operations<Complex<T>>.Multiply(alpha, b[j, l]);
							Extreme.ComplexVectorOperations<T>.AddScaled(m, c.Column(j), temp, a.Column(l));
							i = m;
						}
					}
				}
				return;
			}
			if (conja)
			{
				if (conjb)
				{
					// Both operands conjugate-transposed: the k-term sum runs explicitly over
					// column i of A and row j of B rather than through a dot-product helper.
					for (j = 0; j < n; j++)
					{
						for (i = 0; i < m; i++)
						{
							temp = Extreme.Mathematics.Complex<T>.Zero;
							for (l = 0; l < k; l++)
							{
								temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.ConjugateMultiply.Invoke(a[l, i], Extreme.Mathematics.Complex<T>.Conjugate(b[j, l])));
							}
							if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
							{
								c[i, j] = Operations<Complex<T>>.Multiply(alpha, temp);
							}
							else
							{
								c[i, j] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp), Operations<Complex<T>>.Multiply(beta, c[i, j]));
							}
						}
					}
					return;
				}
				// Conjugate-transposed A with transposed B: the dot product pairs column i of A
				// with row j of B.
				for (j = 0; j < n; j++)
				{
					for (i = 0; i < m; i++)
					{
						temp = Extreme.Mathematics.Complex<T>.Zero;
						temp = Operations<Complex<T>>.Add(temp, Extreme.ComplexVectorOperations<T>.ConjugateDotProduct(k, a.Column(i), b.Row(j)));
						l = k;
						if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
						{
							c[i, j] = Operations<Complex<T>>.Multiply(alpha, temp);
						}
						else
						{
							c[i, j] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp), Operations<Complex<T>>.Multiply(beta, c[i, j]));
						}
					}
				}
				return;
			}
			if (conjb)
			{
				// Transposed A with conjugate-transposed B: each term multiplies A(l,i) by the
				// conjugate of B(j,l).
				for (j = 0; j < n; j++)
				{
					for (i = 0; i < m; i++)
					{
						temp = Extreme.Mathematics.Complex<T>.Zero;
						for (l = 0; l < k; l++)
						{
							temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.Multiply(a[l, i], Extreme.Mathematics.Complex<T>.Conjugate(b[j, l])));
						}
						if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
						{
							c[i, j] = Operations<Complex<T>>.Multiply(alpha, temp);
						}
						else
						{
							c[i, j] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp), Operations<Complex<T>>.Multiply(beta, c[i, j]));
						}
					}
				}
				return;
			}
			// Remaining case, both transposed: plain dot product of column i of A with row j of B.
			for (j = 0; j < n; j++)
			{
				for (i = 0; i < m; i++)
				{
					temp = Extreme.Mathematics.Complex<T>.Zero;
					temp = Operations<Complex<T>>.Add(temp, Extreme.ComplexVectorOperations<T>.DotProduct(k, a.Column(i), b.Row(j)));
					l = k;
					if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
					{
						c[i, j] = Operations<Complex<T>>.Multiply(alpha, temp);
					}
					else
					{
						c[i, j] = Operations<Complex<T>>.Add(Operations<Complex<T>>.Multiply(alpha, temp), Operations<Complex<T>>.Multiply(beta, c[i, j]));
					}
				}
			}
		}

		/// <summary>
		/// Computes y = alpha*op(A)*x + beta*y in place for an m-by-n A, with x and y as strided
		/// slices that may run backward.
		/// </summary>
		public override void MultiplyAndAddInPlace(Extreme.Mathematics.TransposeOperation trans, int m, int n, Extreme.Mathematics.Complex<T> alpha, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<T>> a, Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<T>> x, Extreme.Mathematics.Complex<T> beta, Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<T>> y)
		{
			Extreme.Mathematics.Complex<T> temp = Extreme.Mathematics.Complex<T>.Zero;
			int i = 0, info = 0, ix = 0, iy = 0, j = 0;
			int jx = 0, kx = 0, ky = 0, lenx = 0, leny = 0;
			bool noconj = false;
			// Strided and negative-stride access goes through the flat arrays behind the slices;
			// unit-stride paths use the slices directly.
			Extreme.Collections.Array1D<Extreme.Mathematics.Complex<T>> xData = x.AsArray1D();
			Extreme.Collections.Array1D<Extreme.Mathematics.Complex<T>> yData = y.AsArray1D();
			info = 0;
			if (trans != Extreme.Mathematics.TransposeOperation.None && trans != Extreme.Mathematics.TransposeOperation.Transpose && trans != Extreme.Mathematics.TransposeOperation.ConjugateTranspose)
			{
				info = 1;
			}
			else if (m < 0)
			{
				info = 2;
			}
			else if (n < 0)
			{
				info = 3;
			}
			else if (a.LeadingDimension < Math.Max(1, m))
			{
				info = 6;
			}
			else if (x.Stride == 0)
			{
				info = 8;
			}
			else if (y.Stride == 0)
			{
				info = 11;
			}
			if (info != 0)
			{
				ManagedLapack.ReportError("ZGEMV ", info);
				return;
			}
			// With alpha zero and beta one y stays as it is; with alpha zero and another beta, y
			// is still scaled below before returning.
			if (((m == 0 || n == 0) || (alpha.Equals(Extreme.Mathematics.Complex<T>.Zero) && beta.Equals(Extreme.Mathematics.Complex<T>.One))))
			{
				return;
			}
			noconj = trans == Extreme.Mathematics.TransposeOperation.Transpose;
			// Without transposition x has n entries and y has m; otherwise the lengths swap.
			if (trans == Extreme.Mathematics.TransposeOperation.None)
			{
				lenx = n;
				leny = m;
			}
			else
			{
				lenx = m;
				leny = n;
			}
			// kx and ky are one-based start positions; a negative stride starts at the far end,
			// e.g. lenx = 3 and stride -2 give kx = 5, so x is read at flat indices 4, 2, 0.
			if (x.Stride > 0)
			{
				kx = 1;
			}
			else
			{
				kx = 1 - (lenx - 1) * x.Stride;
			}
			if (y.Stride > 0)
			{
				ky = 1;
			}
			else
			{
				ky = 1 - (leny - 1) * y.Stride;
			}
			// y is scaled by beta first so the alpha terms can simply be added afterwards; beta
			// zero stores zeros instead of multiplying.
			if (!beta.Equals(Extreme.Mathematics.Complex<T>.One))
			{
				if (y.Stride == 1)
				{
					if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
					{
						VectorDataOperations<Extreme.Mathematics.Complex<T>>.SetValue(leny, Extreme.Mathematics.Complex<T>.Zero, y);
						i = leny;
					}
					else
					{
						Extreme.ComplexVectorOperations<T>.Scale(leny, beta, y);
						i = leny;
					}
				}
				else
				{
					iy = ky - 1;
					if (beta.Equals(Extreme.Mathematics.Complex<T>.Zero))
					{
						for (i = 0; i < leny; i++)
						{
							yData[iy] = Extreme.Mathematics.Complex<T>.Zero;
							iy = (iy + y.Stride);
						}
					}
					else
					{
						for (i = 0; i < leny; i++)
						{
							yData[iy] = Operations<Complex<T>>.Multiply(beta, yData[iy]);
							iy = (iy + y.Stride);
						}
					}
				}
			}
			// After scaling, alpha zero leaves nothing to add.
			if (alpha.Equals(Extreme.Mathematics.Complex<T>.Zero))
			{
				return;
			}
			if (trans == Extreme.Mathematics.TransposeOperation.None)
			{
				// Untransposed product: each nonzero x(j) adds alpha*x(j) times column j of A to
				// y, so zero x entries are skipped.
				jx = kx - 1;
				if (y.Stride == 1)
				{
					j = 0;
					for (; j < n; j++)
					{
						if (!xData[jx].Equals(Extreme.Mathematics.Complex<T>.Zero))
						{
							temp = Operations<Complex<T>>.Multiply(alpha, xData[jx]);
							Extreme.ComplexVectorOperations<T>.AddScaled(m, y, temp, a.Column(j));
							i = m;
						}
						jx = (jx + x.Stride);
					}
					return;
				}
				// Non-unit y stride: the same column update, with y walked from ky by its stride
				// for each column.
				j = 0;
				for (; j < n; j++)
				{
					if (!xData[jx].Equals(Extreme.Mathematics.Complex<T>.Zero))
					{
						temp = Operations<Complex<T>>.Multiply(alpha, xData[jx]);
						iy = ky - 1;
						i = 0;
						for (; i < m; i++)
						{
							yData[iy] = Operations<Complex<T>>.Add(yData[iy], Operations<Complex<T>>.Multiply(temp, a[i, j]));
							iy = (iy + y.Stride);
						}
					}
					jx = (jx + x.Stride);
				}
				return;
			}
			// Transposed product: each column j of A gives one y entry, so ix steps through y once
			// per column.
			ix = ky - 1;
			if (x.Stride == 1)
			{
				j = 0;
				for (; j < n; j++)
				{
					temp = Extreme.Mathematics.Complex<T>.Zero;
					// noconj is true only for Transpose, so ConjugateTranspose takes the
					// conjugated dot product.
					if (noconj)
					{
						temp = Operations<Complex<T>>.Add(temp, Extreme.ComplexVectorOperations<T>.DotProduct(m, a.Column(j), x));
						i = m;
					}
					else
					{
						temp = Operations<Complex<T>>.Add(temp, Extreme.ComplexVectorOperations<T>.ConjugateDotProduct(m, a.Column(j), x));
						i = m;
					}
					yData[ix] = Operations<Complex<T>>.Add(yData[ix], Operations<Complex<T>>.Multiply(alpha, temp));
					ix = (ix + y.Stride);
				}
				return;
			}
			// Non-unit x stride: the dot product is summed explicitly, restarting x at kx for
			// every column.
			j = 0;
			for (; j < n; j++)
			{
				temp = Extreme.Mathematics.Complex<T>.Zero;
				jx = kx - 1;
				if (noconj)
				{
					i = 0;
					for (; i < m; i++)
					{
						temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.Multiply(a[i, j], xData[jx]));
						jx = (jx + x.Stride);
					}
				}
				else
				{
					i = 0;
					for (; i < m; i++)
					{
						temp = Operations<Complex<T>>.Add(temp, Operations<Complex<T>>.ConjugateMultiply.Invoke(a[i, j], xData[jx]));
						jx = (jx + x.Stride);
					}
				}
				yData[ix] = Operations<Complex<T>>.Add(yData[ix], Operations<Complex<T>>.Multiply(alpha, temp));
				ix = (ix + y.Stride);
			}
		}

		/// <summary>
		/// Adds alpha*x*conj(y)^T to the m-by-n matrix A in place, with x of length m and y of
		/// length n as strided slices.
		/// </summary>
		public override void ConjugateRankUpdate(int m, int n, Extreme.Mathematics.Complex<T> alpha, Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<T>> x, Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<T>> y, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<T>> a)
		{
			Extreme.Mathematics.Complex<T> temp = Extreme.Mathematics.Complex<T>.Zero;
			int i = 0, info = 0, ix = 0, j = 0, jy = 0;
			int kx = 0;
			Extreme.Collections.Array1D<Extreme.Mathematics.Complex<T>> xData = x.AsArray1D();
			Extreme.Collections.Array1D<Extreme.Mathematics.Complex<T>> yData = y.AsArray1D();
			info = 0;
			if (m < 0)
			{
				info = 1;
			}
			else if (n < 0)
			{
				info = 2;
			}
			else if (x.Stride == 0)
			{
				info = 5;
			}
			else if (y.Stride == 0)
			{
				info = 7;
			}
			else if (a.LeadingDimension < Math.Max(1, m))
			{
				info = 9;
			}
			if (info != 0)
			{
				ManagedLapack.ReportError("ZGERC ", info);
				return;
			}
			// An empty matrix or zero alpha adds nothing, so A is left as is.
			if (((m == 0 || n == 0) || alpha.Equals(Extreme.Mathematics.Complex<T>.Zero)))
			{
				return;
			}
			// jy is a zero-based start index; a negative stride starts at the last element, e.g. n
			// = 4 and stride -1 give jy = 3.
			if (y.Stride > 0)
			{
				jy = 0;
			}
			else
			{
				jy = 1 - (n - 1) * y.Stride - 1;
			}
			// Unit-stride x: column j of A gains x scaled by a factor formed with
			// ConjugateMultiply from y(j) and alpha; columns whose y entry is zero are skipped.
			if (x.Stride == 1)
			{
				j = 0;
				for (; j < n; j++)
				{
					if (!yData[jy].Equals(Extreme.Mathematics.Complex<T>.Zero))
					{
						temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(yData[jy], alpha);
						Extreme.ComplexVectorOperations<T>.AddScaled(m, a.Column(j), temp, x);
						i = m;
					}
					jy = (jy + y.Stride);
				}
				return;
			}
			// kx is worked out only here since the unit-stride path reads x through the slice; it
			// is one-based, hence the ix = kx - 1 below.
			if (x.Stride > 0)
			{
				kx = 1;
			}
			else
			{
				kx = 1 - (m - 1) * x.Stride;
			}
			j = 0;
			for (; j < n; j++)
			{
				if (!yData[jy].Equals(Extreme.Mathematics.Complex<T>.Zero))
				{
					temp = Operations<Complex<T>>.ConjugateMultiply.Invoke(yData[jy], alpha);
					ix = kx - 1;
					i = 0;
					for (; i < m; i++)
					{
						// Entry A(i,j) gains x(i) times the column factor, with x walked from kx
						// by its stride.
						a[i, j] = Operations<Complex<T>>.Add(a[i, j], Operations<Complex<T>>.Multiply(xData[ix], temp));
						ix = (ix + x.Stride);
					}
				}
				jy = (jy + y.Stride);
			}
		}

		/// <summary>
		/// Adds alpha*x*y^T to the m-by-n matrix A in place; it follows the same steps as
		/// ConjugateRankUpdate except that y is not conjugated.
		/// </summary>
		public override void RankUpdate(int m, int n, Extreme.Mathematics.Complex<T> alpha, Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<T>> x, Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<T>> y, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<T>> a)
		{
			Extreme.Mathematics.Complex<T> temp = Extreme.Mathematics.Complex<T>.Zero;
			int i = 0, info = 0, ix = 0, j = 0, jy = 0;
			int kx = 0;
			Extreme.Collections.Array1D<Extreme.Mathematics.Complex<T>> xData = x.AsArray1D();
			Extreme.Collections.Array1D<Extreme.Mathematics.Complex<T>> yData = y.AsArray1D();
			info = 0;
			if (m < 0)
			{
				info = 1;
			}
			else if (n < 0)
			{
				info = 2;
			}
			else if (x.Stride == 0)
			{
				info = 5;
			}
			else if (y.Stride == 0)
			{
				info = 7;
			}
			else if (a.LeadingDimension < Math.Max(1, m))
			{
				info = 9;
			}
			if (info != 0)
			{
				ManagedLapack.ReportError("ZGERU ", info);
				return;
			}
			if (((m == 0 || n == 0) || alpha.Equals(Extreme.Mathematics.Complex<T>.Zero)))
			{
				return;
			}
			if (y.Stride > 0)
			{
				jy = 0;
			}
			else
			{
				// Zero-based start of y; for a negative stride it is -(n-1)*stride, the last
				// element.
				jy = 1 - (n - 1) * y.Stride - 1;
			}
			if (x.Stride == 1)
			{
				j = 0;
				for (; j < n; j++)
				{
					if (!yData[jy].Equals(Extreme.Mathematics.Complex<T>.Zero))
					{
						// The column factor is the plain product alpha*y(j), and zero y entries
						// skip their column.
						temp = Operations<Complex<T>>.Multiply(alpha, yData[jy]);
						Extreme.ComplexVectorOperations<T>.AddScaled(m, a.Column(j), temp, x);
						i = m;
					}
					jy = (jy + y.Stride);
				}
				return;
			}
			// One-based start of x for the strided loop; a negative stride starts at the far end
			// so x is read backward.
			if (x.Stride > 0)
			{
				kx = 1;
			}
			else
			{
				kx = 1 - (m - 1) * x.Stride;
			}
			j = 0;
			for (; j < n; j++)
			{
				if (!yData[jy].Equals(Extreme.Mathematics.Complex<T>.Zero))
				{
					temp = Operations<Complex<T>>.Multiply(alpha, yData[jy]);
					ix = kx - 1;
					i = 0;
					for (; i < m; i++)
					{
						a[i, j] = Operations<Complex<T>>.Add(a[i, j], Operations<Complex<T>>.Multiply(xData[ix], temp));
						ix = (ix + x.Stride);
					}
				}
				jy = (jy + y.Stride);
			}
		}
	}
}
