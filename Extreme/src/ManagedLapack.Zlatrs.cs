/*
 * Solves a complex triangular system in plain, transposed or conjugate-transposed form and
 * overwrites x with a solution scaled by the returned factor, so that no intermediate value
 * overflows. Zlatrs first checks its arguments and fills normVector with the off-diagonal column
 * norms, shrinking them by tscal when they come too close to bignum. A growth estimate built from
 * the diagonal and those norms then chooses between one call to the core TriangularSolveInPlace
 * and a column-by-column loop. That loop rescales x, scale and xmax together whenever the next
 * step could overflow. On return the norms are restored by 1/tscal, and scale is the accumulated
 * factor divided by tscal.
 */
namespace Extreme
{
    using System;
    using Collections;
    using Mathematics;
    using Mathematics.LinearAlgebra;
    using Mathematics.LinearAlgebra.Implementation;

    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Solves a triangular system of equations with the scale factor set to prevent overflow.
        /// </summary>
        /// <param name="upperOrLower">Whether the matrix is lower or upper triangular.</param>
        /// <param name="transposeOperation">Specifies the operation applied to the matrix.</param>
        /// <param name="diagonalType">Indicates whether the matrix is unit triangular.</param>
        /// <param name="normType">Specifies that the column norms are to be computed.</param>
        /// <param name="dimension">The number of rows and columns in the matrix.</param>
        /// <param name="matrix">Matrix.</param>
        /// <param name="x">Right-hand side of the system on input, solution on output.</param>
        /// <param name="scale">Scale factor that is used to avoid overflow.</param>
        /// <param name="normVector">
        /// Used to store a bound on the 1-norm of each column of matrix.
        /// </param>
        /// <param name="info">
        /// Set to 0 if successful, -i if i&lt;sup&gt;th&lt;/sup&gt; argument had
        /// illegal value.
        /// </param>
        public static void Zlatrs(
            MatrixTriangle upperOrLower,
            TransposeOperation transposeOperation,
            MatrixDiagonal diagonalType,
            MatrixNorm normType,
            int dimension,
            Array2D<Complex<A>> matrix,
            Array1D<Complex<A>> x,
            out A scale,
            Array1D<A> normVector,
            out int info)
        {
            scale = Operations<A>.Zero;
            info = 0;
            // Every vector kernel used below goes through this one object: norms, the max index,
            // in-place scaling, the multiply-and-add update, dot products and the triangular
            // solve.
            LinearAlgebraOperations<A> operations = CoreImplementations<A>.LinearAlgebra;
            // The constants are built through Operations<A>, so every comparison and every scaling
            // step stays in the generic arithmetic.
            A rZero = Operations<A>.Zero, half = Operations<A>.FromDouble.Invoke(0.5),
              one = Operations<A>.One, two = Operations<A>.FromInt32(2);
            bool notrans, upper, nounit;
            // Records whether a non-unit growth loop stopped early, so that its tiny grow value is
            // kept instead of being replaced by xbnd afterwards.
            bool growthTooSmall = false;
            // beginSubscript, endSubscript and increment are set in every branch of the growth
            // phase and are reused unchanged by the solve loops, so the direction picked there is
            // also the order of substitution.
            int beginSubscript, endSubscript, increment = 0, iMax;
            int i, j;
            // xmax bounds the magnitude of the entries of x that later steps still read. xbnd
            // bounds the solution during the growth estimate. tscal is the factor the column
            // norms, and in effect the matrix, are multiplied by.
            A smallValue, bignum = Operations<A>.Zero, grow = Operations<A>.Zero, tscal = Operations<A>.Zero,
              tmax = Operations<A>.Zero, rec = Operations<A>.Zero, tj, tjj, xbnd = Operations<A>.Zero,
              xmax = Operations<A>.Zero, xj = Operations<A>.Zero;
            Complex<A> sumj = Complex<A>.Zero, csumj = Complex<A>.Zero, tjjs = Complex<A>.Zero,
              uscal = Complex<A>.Zero;

            // The leading dimension is read only to validate the matrix argument.
            int leadingDim = matrix.LeadingDimension;
            // Two magnitude measures are used. absRealPlusAbsImag drives every test in the solve
            // loops, while absValue only sets the initial xmax. Because |re|+|im| never exceeds √2
            // times the modulus, doubling xmax later keeps it a valid bound.
            System.Func<Complex<A>, A> absRealPlusAbsImag = (value => operations.RealOneNorm(value));
            System.Func<Complex<A>, A> absValue = (value => operations.RealEuclideanNorm(value));

            //Test the input parameters
            info = 0;
            upper = (upperOrLower == MatrixTriangle.Upper);
            notrans = (transposeOperation == TransposeOperation.None);
            nounit = (diagonalType == MatrixDiagonal.NonUnitDiagonal);

            // Only the first failing check is recorded. info becomes the negated position of the
            // faulty argument. Any normType other than OneNorm is rejected, so the column norms
            // are always computed here and never taken from the caller.
            if (!upper && upperOrLower != MatrixTriangle.Lower)
            {
                info = -1;
            }
            else if (notrans == false
                     && transposeOperation != TransposeOperation.Transpose
                     && transposeOperation != TransposeOperation.ConjugateTranspose)
            {
                info = -2;
            }
            else if (nounit == false && diagonalType != MatrixDiagonal.UnitDiagonal)
            {
                info = -3;
            }
            else if (normType != MatrixNorm.OneNorm)
            {
                info = -4;
            }
            else if (dimension < 0)
            {
                info = -5;
            }
            else if (leadingDim < Math.Max(1, dimension))
            {
                info = -7;
            }

            /* Check arguments */
            if (info != 0)
            {
                // On an argument error, x and normVector are left untouched and scale keeps the
                // zero it was given above.
                ManagedLapack.ReportError("ZLATRS", -info);
                return;
            }

            // Quick return if possible
            if (dimension == 0)
            {
                // An empty system returns with scale still zero, because scale is only set to one
                // further down.
                return;
            }

            // Determine machine dependent parameters to control overflow
            smallValue = Dlamch("Safe minimum");
            // bignum is taken as the reciprocal of the safe minimum. Both values then pass through
            // Dlabad before the adjustment below.
            bignum = Operations<A>.Divide(one, smallValue);
            Dlabad(ref smallValue, ref bignum);
            // After smallValue is divided by the value Dlamch returns for "Precision", bignum is
            // recomputed as its reciprocal. Every threshold below relies on bignum being
            // 1/smallValue.
            smallValue = Operations<A>.Divide(smallValue, Dlamch("Precision"));
            bignum = Operations<A>.Divide(one, smallValue);

            // On the regular-solver path scale is never touched again, so it is returned as one.
            scale = one;

            if (normType == MatrixNorm.OneNorm)
            {
                // Compute the 1-norm of each column, not including diagonal
                if (upper)
                {
                    // A is upper triangular.
                    for (j = 0; j < dimension; j++)
                    {
                        // For upper storage the norm covers the first j entries of column j, the
                        // part above the diagonal. For j = 0 the count is zero.
                        normVector[j] =
                            operations.RealOneNorm(j, matrix.Column(j));
                    }
                }
                else
                {
                    // A is lower triangular.
                    for (j = 0; j <= dimension - 2; j++)
                    {
                        // For lower storage the norm covers entries j+1 through n-1 of column j.
                        // The last column has no such entries, so its norm is set to zero
                        // explicitly.
                        normVector[j] = operations.RealOneNorm(
                            dimension - j - 1, matrix.ColumnFrom(j + 1, j));
                    }
                    normVector[dimension - 1] = rZero;
                }
            }

            // tmax is the largest column norm. The later overflow tests compare against it, so it
            // decides whether the matrix must be scaled.
            iMax = operations.AbsoluteMaxIndex(dimension, normVector);
            tmax = normVector[iMax];
            // The norms need no scaling while tmax is at most bignum/2.
            if (Operations<A>.LessThanOrEqual(tmax, Operations<A>.Multiply(bignum, half)))
            {
                tscal = one;
            }
            else
            {
                // tscal = 0.5/(smallValue*tmax), which equals (bignum/2)/tmax, so the largest
                // scaled norm becomes exactly bignum/2. For example, tmax = bignum gives tscal =
                // 0.5. The matrix itself is never modified; every product with its entries below
                // multiplies by tscal instead.
                tscal =
                    Operations<A>.Divide(half, Operations<A>.Multiply(smallValue, tmax));
                operations.MultiplyInPlace(dimension, tscal, normVector);
            }

            // Compute a bound on the computed solution vector to see if
            // the triangular solver can be used.
            xmax = rZero;
            // xmax starts as the largest modulus in the right-hand side b, and xbnd starts equal
            // to it.
            for (j = 0; j < dimension; j++)
            {
                xmax = Math<A>.Max(xmax, absValue(x[j]));
            }
            xbnd = xmax;

            if (notrans)
            {
                // Compute the growth in A * x = b
                if (upper)
                {
                    // For A*x = b, an upper matrix is solved from the last component back to the
                    // first and a lower one from the first forward. The loop conditions below
                    // handle either sign of increment.
                    beginSubscript = dimension - 1;
                    endSubscript = 0;
                    increment = -1;
                }
                else
                {
                    beginSubscript = 0;
                    endSubscript = dimension - 1;
                    increment = 1;
                }

                // Whenever the norms were scaled, grow is forced to zero. The final test then
                // always takes the scaled loop, so the regular solver only ever runs with tscal
                // equal to one.
                if (Operations<A>.NotEqualTo(tscal, one))
                {
                    grow = rZero;
                }
                else if (nounit)
                {
                    // Starting bound 0.5/max(xbnd, smallValue). The smallValue floor prevents a
                    // division by zero when b is all zeros.
                    grow = Operations<A>.Divide(
                        half, Math<A>.Max(xbnd, smallValue));
                    xbnd = grow;
                    // Each step tightens xbnd by min(1,|A(j,j)|)*grow and shrinks grow by
                    // |A(j,j)|/(|A(j,j)|+norm j). For example, with xbnd = 1, grow starts at 0.5.
                    // A step with tjj = 2 and norm 2 gives xbnd 0.5 and grow 0.25. A next step
                    // with tjj = 0.5 and norm 0.5 gives xbnd 0.125 and grow 0.125.
                    for (j = beginSubscript; increment > 0 ? j <= endSubscript : j >= endSubscript; j += increment)
                    {
                        // Exit the loop if the growth factor is too small.
                        if (Operations<A>.LessThanOrEqual(grow, smallValue))
                        {
                            growthTooSmall = true;
                            break;
                        }
                        tjjs = matrix[j, j];
                        tjj = absRealPlusAbsImag(tjjs);
                        // A diagonal below smallValue could make x(j) overflow, so the solution
                        // bound drops to zero and the scaled loop will be used.
                        if (Operations<A>.GreaterThanOrEqual(tjj, smallValue))
                        {
                            uscal = uscal;
                            xbnd = Math<A>.Min(
                                xbnd, Operations<A>.Multiply(Math<A>.Min(one, tjj), grow));
                        }
                        else
                        {
                            // x(j) could overflow.
                            xbnd = rZero;
                        }
                        // If both the diagonal and the column norm are negligible, the ratio would
                        // be undefined, so grow is set to zero instead.
                        if (Operations<A>.GreaterThanOrEqual(
                                Operations<A>.Add(tjj, normVector[j]),
                                smallValue))
                        {
                            grow = Operations<A>.Multiply(
                                grow, Operations<A>.Divide(
                                    tjj, Operations<A>.Add(tjj, normVector[j])));
                        }
                        else
                        {
                            // The growth factor could overflow.
                            grow = rZero;
                        }
                    }
                    // After a full pass, the solution bound xbnd becomes the growth value that is
                    // tested. After an early exit, grow keeps its value at or below smallValue,
                    // which sends the solve to the scaled loop.
                    if (!growthTooSmall)
                    {
                        grow = xbnd;
                    }
                }
                else
                {
                    // A is unit triangular.
                    grow = Math<A>.Min(
                        one, Operations<A>.Divide(
                            half, Math<A>.Max(xbnd, smallValue)));
                    // Unit diagonal: grow starts at min(1, 0.5/max(xbnd, smallValue)) and is
                    // divided by 1+norm j at each step. For example, xbnd = 4 gives 0.125, and
                    // norms 3 then 1 give 0.03125 and then 0.015625.
                    for (j = beginSubscript; increment > 0 ? j <= endSubscript : j >= endSubscript; j += increment)
                    {
                        // Exit the loop if the growth factor is too small.
                        if (Operations<A>.LessThanOrEqual(grow, smallValue))
                        {
                            break;
                        }
                        grow = Operations<A>.Multiply(
                            grow, Operations<A>.Divide(
                                one, Operations<A>.Add(one, normVector[j])));
                    }
                }
            }
            else
            {
                // Compute the growth in A ** T * x = b  or  A ** H * x = b.
                if (upper)
                {
                    // In the transposed case the effective triangle flips, so an upper matrix is
                    // processed forward and a lower one backward.
                    beginSubscript = 0;
                    endSubscript = dimension - 1;
                    increment = 1;
                }
                else
                {
                    beginSubscript = dimension - 1;
                    endSubscript = 0;
                    increment = -1;
                }

                if (Operations<A>.NotEqualTo(tscal, one))
                {
                    grow = rZero;
                }
                else if (nounit)
                {
                    // The starting bound is the same as in the non-transposed estimate. xbnd and
                    // grow then evolve separately.
                    grow = Operations<A>.Divide(
                        half, Math<A>.Max(xbnd, smallValue));
                    xbnd = grow;
                    for (j = beginSubscript; increment > 0 ? j <= endSubscript : j >= endSubscript; j += increment)
                    {
                        // Exit the loop if the growth factor is too small.
                        if (Operations<A>.LessThanOrEqual(grow, smallValue))
                        {
                            growthTooSmall = true;
                            break;
                        }
                        // tj = 1 + norm j bounds how much the dot product for column j can add.
                        // grow is capped by xbnd/tj before xbnd is updated for this step.
                        tj = Operations<A>.Add(one, normVector[j]);
                        grow = Math<A>.Min(
                            grow, Operations<A>.Divide(xbnd, tj));
                        tjjs = matrix[j, j];
                        tjj = absRealPlusAbsImag(tjjs);

                        if (Operations<A>.GreaterThanOrEqual(tjj, smallValue))
                        {
                            // xbnd only shrinks when the column norm term outweighs the diagonal.
                            // A diagonal below smallValue zeroes it instead.
                            if (Operations<A>.GreaterThan(tj, tjj))
                            {
                                xbnd = Operations<A>.Multiply(
                                    xbnd, Operations<A>.Divide(tjj, tj));
                            }
                        }
                        else
                        {
                            // x(j) could overflow.
                            xbnd = rZero;
                        }
                    }
                    if (!growthTooSmall)
                    {
                        // After a full pass, the tested growth is the smaller of the running grow
                        // and the solution bound.
                        grow = Math<A>.Min(grow, xbnd);
                    }
                }
                else
                {
                    // A is unit triangular.
                    grow = Math<A>.Min(
                        one, Operations<A>.Divide(
                            half, Math<A>.Max(xbnd, smallValue)));
                    // Unit diagonal, transposed: grow is divided by 1 + norm j at each step until
                    // it falls to smallValue or the columns run out.
                    for (j = beginSubscript; increment > 0 ? j <= endSubscript : j >= endSubscript; j += increment)
                    {
                        // Exit the loop if the growth factor is too small.
                        if (Operations<A>.LessThanOrEqual(grow, smallValue))
                        {
                            break;
                        }
                        tj = Operations<A>.Add(one, normVector[j]);
                        grow = Operations<A>.Divide(grow, tj);
                    }
                }
            }

            // grow*tscal above smallValue means the unscaled solve cannot overflow. In that case x
            // is overwritten in place by the core solver and scale stays one.
            if (Operations<A>.GreaterThan(
                    Operations<A>.Multiply(grow, tscal), smallValue))
            {
                // The growth factor is large enough: use the regular
                // triangular solver.
                operations.TriangularSolveInPlace(
                    upperOrLower, transposeOperation, diagonalType, dimension,
                    matrix, x);
            }
            else
            {
                // Use a level 1 algorithm with scaling.
                if (Operations<A>.GreaterThan(
                        xmax, Operations<A>.Multiply(bignum, half)))
                {
                    // Scale x so that its components are less than or equal
                    // to bignum in absolute value.
                    scale = Operations<A>.Divide(
                        Operations<A>.Multiply(bignum, half), xmax);
                    operations.MultiplyInPlace(dimension, scale, x);
                    xmax = bignum;
                }
                else
                {
                    // The magnitudes were measured as moduli, so doubling turns xmax into a bound
                    // on |re|+|im| for the tests below.
                    xmax = Operations<A>.Multiply(xmax, two);
                }

                if (notrans)
                {
                    // Solve A * x = b
                    for (j = beginSubscript; increment > 0 ? j <= endSubscript : j >= endSubscript; j += increment)
                    {
                        // Compute x(j) = b(j) / A(j,j), scaling x if necessary.
                        xj = absRealPlusAbsImag(x[j]);
                        if (nounit)
                        {
                            // The divisor is A(j,j)*tscal, matching the scaling of the norms. For
                            // a unit diagonal it is tscal alone.
                            tjjs = Operations<Complex<A>>.Multiply(matrix[j, j], (Complex<A>)tscal);
                        }
                        else
                        {
                            tjjs = new Complex<A>(tscal);
                        }
                        // With a unit diagonal and tscal equal to one the divisor is one, so no
                        // division or overflow check is needed.
                        if (nounit || !Operations<A>.EqualTo(tscal, one))
                        {
                            tjj = absRealPlusAbsImag(tjjs);
                            if (Operations<A>.GreaterThan(tjj, smallValue))
                            {
                                // abs(A(j,j)) > smallValue
                                if (Operations<A>.LessThan(tjj, one))
                                {
                                    // When |A(j,j)| < 1, the quotient overflows if xj >
                                    // tjj*bignum. Scaling x by 1/xj brings x(j) to magnitude 1, so
                                    // the quotient is at most 1/tjj. For example, tjj = 0.5 and xj
                                    // = bignum give 1 and then 2.
                                    if (Operations<A>.GreaterThan(
                                            xj, Operations<A>.Multiply(tjj, bignum)))
                                    {
                                        // Scale x by 1/b(j).
                                        rec = Operations<A>.Divide(one, xj);
                                        operations.MultiplyInPlace(dimension, rec, x);
                                        scale = Operations<A>.Multiply(scale, rec);
                                        xmax = Operations<A>.Multiply(xmax, rec);
                                    }
                                }
                                // x(j) is replaced by Zladiv(x(j), tjjs). xj is refreshed because
                                // the update tests below depend on it.
                                x[j] = Zladiv(x[j], tjjs);
                                xj = absRealPlusAbsImag(x[j]);
                            }
                            else if (Operations<A>.GreaterThan(tjj, rZero))
                            {
                                // 0 < abs(A(j,j)) <= smallValue
                                if (Operations<A>.GreaterThan(
                                        xj, Operations<A>.Multiply(tjj, bignum)))
                                {
                                    // Scale x by (1/abs(x(j)))*abs(A(j,j))*bignum
                                    // to avoid overflow when dividing by A(j,j).
                                    rec = Operations<A>.Divide(Operations<A>.Multiply(tjj, bignum), xj);
                                    // Dividing further by a norm above one keeps x(j) times column
                                    // j within range during the update below.
                                    if (Operations<A>.GreaterThan(normVector[j], one))
                                    {
                                        // Scale by 1/normVector(j) to avoid overflow when
                                        // multiplying x(j) times column j.
                                        rec = Operations<A>.Divide(rec, normVector[j]);
                                    }

                                    operations.MultiplyInPlace(dimension, rec, x);
                                    scale = Operations<A>.Multiply(scale, rec);
                                    xmax = Operations<A>.Multiply(xmax, rec);
                                }
                                x[j] = Zladiv(x[j], tjjs);
                                xj = absRealPlusAbsImag(x[j]);
                            }
                            else
                            {
                                // A(j,j) = 0: set x(1:n) = 0, x(j) = 1, and
                                // scale = 0, and compute a solution to A*x = 0.
                                VectorOperations.SetValue(dimension, new Complex<A>(rZero), x);
                                x[j] = new Complex<A>(one);
                                xj = one;
                                scale = rZero;
                                xmax = rZero;
                            }
                        }

                        // Before the update, xmax + |x(j)|*norm j must stay within bignum. For
                        // |x(j)| > 1, the test is the rearranged form norm j > (bignum -
                        // xmax)/|x(j)|.
                        if (Operations<A>.GreaterThan(xj, one))
                        {
                            //Scale x if necessary to avoid overflow when adding a
                            // multiple of column j of A
                            rec = Operations<A>.Divide(one, xj);
                            if (Operations<A>.GreaterThan(normVector[j], Operations<A>.Multiply(Operations<A>.Subtract(bignum, xmax), rec)))
                            {
                                // Scale x by 1/(2*abs(x(j))).
                                rec = Operations<A>.Multiply(rec, half);
                                operations.MultiplyInPlace(dimension, rec, x);
                                scale = Operations<A>.Multiply(scale, rec);
                            }
                        }
                        else if (Operations<A>.GreaterThan(
                                     Operations<A>.Multiply(xj, normVector[j]),
                                     Operations<A>.Subtract(bignum, xmax)))
                        {
                            // Scale x by 1/2
                            operations.MultiplyInPlace(dimension, half, x);
                            scale = Operations<A>.Multiply(scale, half);
                        }

                        if (upper)
                        {
                            // For j = 0 there are no entries above the diagonal, so neither the
                            // update nor the xmax refresh runs.
                            if (j > 0)
                            {
                                // compute the update x(1: j-1) = x(1:j-1) - x(j) * A(1:j-1,j)
                                operations.MultiplyAndAddInPlace(
                                    j,
                                    Operations<Complex<A>>.Negate(
                                        Operations<Complex<A>>.Multiply(x[j], (Complex<A>)tscal)),
                                    matrix.Column(j), x);
                                // xmax now covers only x(0..j-1), the entries that later steps
                                // still read. Solved entries no longer matter in this direction.
                                i = operations.AbsoluteMaxIndex(j, x);
                                xmax = absRealPlusAbsImag(x[i]);
                            }
                        }
                        else if (j + 1 < dimension)
                        {
                            // compute the update x(j + 1:n) = x(j + 1:n) - x(j) * A(j + 1:n,j)
                            operations.MultiplyAndAddInPlace(
                                dimension - j - 1,
                                Operations<Complex<A>>.Negate(
                                    Operations<Complex<A>>.Multiply(x[j], (Complex<A>)tscal)),
                                matrix.ColumnFrom(j + 1, j),
                                x.From(j + 1));
                            // The max index is relative to the slice starting at j+1, so j+1 is
                            // added back before x is indexed.
                            i = j + operations.AbsoluteMaxIndex(
                                dimension - j - 1, x.From(j + 1)) + 1;
                            xmax = absRealPlusAbsImag(x[i]);
                        }
                    }
                }
                else if (transposeOperation == TransposeOperation.Transpose)
                {
                    // Solve A(T) * x = b
                    for (j = beginSubscript; increment > 0 ? j <= endSubscript : j >= endSubscript; j += increment)
                    {
                        // The column view is fetched once for the inline dot products below.
                        Array1D<Complex<A>> column = matrix.Column(j);

                        // Compute x(j) = b(j) - sum(A(k,j) * x(k)).
                        // k/=j

                        xj = absRealPlusAbsImag(x[j]);
                        // uscal is the factor applied to the column entries in the dot product. It
                        // starts as tscal and is replaced only when the division by the diagonal
                        // is folded in.
                        uscal = new Complex<A>(tscal);
                        rec = Operations<A>.Divide(one, Math<A>.Max(xmax, one));
                        // The test is the rearranged form of xj + norm j * max(xmax, 1) > bignum,
                        // which means the sum for x(j) could overflow.
                        if (Operations<A>.GreaterThan(normVector[j],
                            Operations<A>.Multiply(Operations<A>.Subtract(bignum, xj), rec)))
                        {
                            // If x(j) could overflow, scale x by 1/(2*xmax).
                            rec = Operations<A>.Multiply(rec, half);
                            if (nounit)
                            {
                                tjjs = Operations<Complex<A>>.Multiply(matrix[j, j], (Complex<A>)tscal);
                            }
                            else
                            {
                                tjjs = new Complex<A>(tscal);
                            }
                            tjj = absRealPlusAbsImag(tjjs);
                            // For a diagonal larger than one, dividing the dot product by it lets
                            // the x scaling relax by tjj, capped at one. uscal becomes tscal/tjjs,
                            // and tjjs is kept for the final step.
                            if (Operations<A>.GreaterThan(tjj, one))
                            {
                                // Divide by A(j,j) when computing b(j) to prevent
                                // overflow when computing the sum.
                                rec = Math<A>.Min(one, Operations<A>.Multiply(rec, tjj));
                                uscal = Zladiv(uscal, tjjs);
                            }
                            // x is rescaled only when a real reduction remains. Scale and xmax are
                            // adjusted by the same factor so they stay consistent with x.
                            if (Operations<A>.LessThan(rec, one))
                            {
                                operations.MultiplyInPlace(dimension, rec, x);
                                scale = Operations<A>.Multiply(scale, rec);
                                xmax = Operations<A>.Multiply(xmax, rec);
                            }
                        }
                        sumj = new Complex<A>(rZero);
                        // uscal equals one only when tscal is one and no division was folded in.
                        // In that case the plain dot-product kernel gives the same sum.
                        if (uscal == new Complex<A>(one))
                        {
                            // If the scaling needed for A in the dot product is 1,
                            // use the dot product routine.
                            if (upper)
                            {
                                sumj = operations.DotProduct(
                                    j, matrix.Column(j), x);
                            }
                            else if (j + 1 < dimension)
                            {
                                // lower
                                sumj = operations.DotProduct(
                                    dimension - j - 1, matrix.ColumnFrom(j + 1, j), x.From(j + 1));
                            }
                        }
                        else if (upper)
                        {
                            // Otherwise, use in-line code for the dot product.
                            for (i = 0; i < j; i++)
                            {
                                sumj = Operations<Complex<A>>.Add(sumj, Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(column[i], uscal), x[i]));
                            }
                        }
                        else if (j + 1 < dimension)
                        {
                            for (i = j + 1; i < dimension; i++)
                            {
                                sumj = Operations<Complex<A>>.Add(sumj, Operations<Complex<A>>.Multiply(Operations<Complex<A>>.Multiply(column[i], uscal), x[i]));
                            }
                        }

                        // An unchanged uscal means the sum was not divided, so the subtraction
                        // comes first and is followed by the guarded division, as in the
                        // non-transposed loop.
                        if (uscal == new Complex<A>(tscal))
                        {
                            // Compute x(j) := ( x(j) - sumj ) / A(j,j) if 1/A(j,j)
                            // was not used to scale the dot product.
                            x[j] = Operations<Complex<A>>.Subtract(x[j], sumj);
                            xj = absRealPlusAbsImag(x[j]);
                            if (nounit)
                            {
                                tjjs = Operations<Complex<A>>.Multiply(matrix[j, j], (Complex<A>)tscal);
                            }
                            else
                            {
                                tjjs = new Complex<A>(tscal);
                            }
                            if (nounit || !Operations<A>.EqualTo(tscal, one))
                            {
                                tjj = absRealPlusAbsImag(tjjs);
                                if (Operations<A>.GreaterThan(tjj, smallValue))
                                {
                                    if (Operations<A>.LessThan(tjj, one))
                                    {
                                        // As in the non-transposed loop, scaling by 1/xj bounds
                                        // the quotient by 1/tjj when the diagonal is below one.
                                        if (Operations<A>.GreaterThan(xj, Operations<A>.Multiply(tjj, bignum)))
                                        {
                                            // Scale x by 1/abs(x(j)).
                                            rec = Operations<A>.Divide(one, xj);
                                            operations.MultiplyInPlace(dimension, rec, x);
                                            scale = Operations<A>.Multiply(scale, rec);
                                            xmax = Operations<A>.Multiply(xmax, rec);
                                        }
                                    }
                                    x[j] = Zladiv(x[j], tjjs);
                                }
                                else if (Operations<A>.GreaterThan(tjj, rZero))
                                {
                                    // 0 < abs(A(j,j)) <= smallValue
                                    if (Operations<A>.GreaterThan(xj, Operations<A>.Multiply(tjj, bignum)))
                                    {
                                        // A tiny but nonzero diagonal scales |x(j)| to tjj*bignum,
                                        // so the quotient stays near bignum. The overflow check at
                                        // the next column accounts for it.
                                        rec = Operations<A>.Divide(Operations<A>.Multiply(tjj, bignum), xj);
                                        operations.MultiplyInPlace(dimension, rec, x);
                                        scale = Operations<A>.Multiply(scale, rec);
                                        xmax = Operations<A>.Multiply(xmax, rec);
                                    }
                                    x[j] = Zladiv(x[j], tjjs);
                                }
                                else
                                {
                                    // A(j,j) = 0: set x(1:n) = 0, x(j) = 1, and
                                    // scale = 0, and compute a solution to A(T)*x = 0.
                                    VectorOperations.SetValue(dimension, new Complex<A>(rZero), x);
                                    x[j] = new Complex<A>(one);
                                    scale = rZero;
                                    xmax = rZero;
                                }
                            }
                        }
                        else
                        {
                            // Compute x(j) := x(j) / A(j,j) - sumj if the dot
                            // product has already been divided by 1/A(j,j).
                            x[j] = Operations<Complex<A>>.Subtract(Zladiv(x[j], tjjs), sumj);
                        }
                        // In this direction the solved components feed later dot products, so xmax
                        // grows as a running maximum over them.
                        xmax = Math<A>.Max(xmax, absRealPlusAbsImag(x[j]));
                    }
                }
                else
                {
                    // Solve 'A(H)*x = b'
                    for (j = beginSubscript; increment > 0 ? j <= endSubscript : j >= endSubscript; j += increment)
                    {
                        // Compute x(j) = b(j) - sum(A(k,j) * x(k)).
                        // k/=j

                        Array1D<Complex<A>> column = matrix.Column(j);
                        xj = absRealPlusAbsImag(x[j]);
                        uscal = new Complex<A>(tscal);
                        rec = Operations<A>.Divide(one, Math<A>.Max(xmax, one));
                        if (Operations<A>.GreaterThan(
                                normVector[j],
                                Operations<A>.Multiply(Operations<A>.Subtract(bignum, xj), rec)))
                        {
                            // If x(j) could overflow, scale x by 1/(2*xmax).
                            rec = Operations<A>.Multiply(rec, half);
                            if (nounit)
                            {
                                // The conjugated diagonal times tscal is the divisor of the
                                // conjugate-transposed system.
                                tjjs = Operations<Complex<A>>.Multiply(
                                    Complex<A>.Conjugate(matrix[j, j]), (Complex<A>)tscal);
                            }
                            else
                            {
                                tjjs = new Complex<A>(tscal);
                            }
                            tjj = absRealPlusAbsImag(tjjs);
                            if (Operations<A>.GreaterThan(tjj, one))
                            {
                                // Divide by A(j,j) when computing b(j) to prevent
                                // overflow when computing the sum.
                                rec = Math<A>.Min(one, Operations<A>.Multiply(rec, tjj));
                                // The division by the conjugated diagonal is folded into uscal,
                                // exactly as in the transposed loop.
                                uscal = Zladiv(uscal, tjjs);
                            }
                            if (Operations<A>.LessThan(rec, one))
                            {
                                operations.MultiplyInPlace(dimension, rec, x);
                                scale = Operations<A>.Multiply(scale, rec);
                                xmax = Operations<A>.Multiply(xmax, rec);
                            }
                        }
                        csumj = new Complex<A>(rZero);
                        if (uscal == new Complex<A>(one))
                        {
                            // If the scaling needed for A in the dot product is 1,
                            // use the dot product routine.
                            if (upper)
                            {
                                csumj = operations.ConjugateDotProduct(j, matrix.Column(j), x);
                            }
                            else if (j + 1 < dimension)
                            {
                                csumj = operations.ConjugateDotProduct(dimension - j - 1, matrix.ColumnFrom(j + 1, j), x.From(j + 1));
                            }
                        }
                        else if (upper)
                        {
                            // Otherwise, use in-line code for the dot product.
                            for (i = 0; i < j; i++)
                            {
                                // Each column entry is combined with uscal through
                                // ConjugateMultiply before being multiplied by the matching x
                                // entry.
                                csumj = Operations<Complex<A>>.Add(
                                    csumj, Operations<Complex<A>>.Multiply(
                                        Complex<A>.ConjugateMultiply(column[i], uscal), x[i]));
                            }
                        }
                        else if (j + 1 < dimension)
                        {
                            for (i = j + 1; i < dimension; i++)
                            {
                                csumj = Operations<Complex<A>>.Add(
                                    csumj, Operations<Complex<A>>.Multiply(
                                        Complex<A>.ConjugateMultiply(column[i], uscal), x[i]));
                            }
                        }

                        if (uscal == new Complex<A>(tscal))
                        {
                            // Compute x(j) := ( x(j) - csumj ) / A(j,j) if 1/A(j,j)
                            // was not used to scale the dot product.
                            x[j] = Operations<Complex<A>>.Subtract(x[j], csumj);
                            xj = absRealPlusAbsImag(x[j]);
                            if (nounit)
                            {
                                tjjs = Operations<Complex<A>>.Multiply(
                                    Complex<A>.Conjugate(matrix[j, j]), (Complex<A>)tscal);
                            }
                            else
                            {
                                tjjs = new Complex<A>(tscal);
                            }
                            if (nounit || !Operations<A>.EqualTo(tscal, one))
                            {
                                tjj = absRealPlusAbsImag(tjjs);
                                if (Operations<A>.GreaterThan(tjj, smallValue))
                                {
                                    if (Operations<A>.LessThan(tjj, one))
                                    {
                                        if (Operations<A>.GreaterThan(xj, Operations<A>.Multiply(tjj, bignum)))
                                        {
                                            // Scale x by 1/abs(x(j)).
                                            rec = Operations<A>.Divide(one, xj);
                                            operations.MultiplyInPlace(dimension, rec, x);
                                            scale = Operations<A>.Multiply(scale, rec);
                                            xmax = Operations<A>.Multiply(xmax, rec);
                                        }
                                    }
                                    x[j] = Zladiv(x[j], tjjs);
                                }
                                else if (Operations<A>.GreaterThan(tjj, rZero))
                                {
                                    // 0 < abs(A(j,j)) <= smallValue
                                    if (Operations<A>.GreaterThan(xj, Operations<A>.Multiply(tjj, bignum)))
                                    {
                                        // A tiny but nonzero conjugated diagonal scales |x(j)| to
                                        // tjj*bignum before the division, matching the transposed
                                        // case.
                                        rec = Operations<A>.Divide(Operations<A>.Multiply(tjj, bignum), xj);
                                        operations.MultiplyInPlace(dimension, rec, x);
                                        scale = Operations<A>.Multiply(scale, rec);
                                        xmax = Operations<A>.Multiply(xmax, rec);
                                    }
                                    x[j] = Zladiv(x[j], tjjs);
                                }
                                else
                                {
                                    // A(j,j) = 0: set x(1:n) = 0, x(j) = 1, and
                                    // scale = 0, and compute a solution to A(H)*x = 0.
                                    VectorOperations.SetValue(dimension, new Complex<A>(rZero), x);
                                    x[j] = new Complex<A>(one);
                                    scale = rZero;
                                    xmax = rZero;
                                }
                            }
                        }
                        else
                        {
                            // Compute x(j) := x(j) / A(j,j) - csumj if the dot
                            // product has already been divided by 1/A(j,j).
                            x[j] = Operations<Complex<A>>.Subtract(
                                Zladiv(x[j], tjjs), csumj);
                        }
                        // The running maximum over the solved components bounds the next conjugate
                        // dot product.
                        xmax = Math<A>.Max(xmax, absRealPlusAbsImag(x[j]));
                    }
                }
                // The loops solved op(tscal*A)*x = scale*b, so op(A)*x = (scale/tscal)*b. For
                // example, tscal = 0.5 with no other scaling returns scale = 2.
                scale = Operations<A>.Divide(scale, tscal);
            }

            // Scale the column norms by 1/tscal for return.
            if (Operations<A>.NotEqualTo(tscal, one))
            {
                // Multiplying by 1/tscal returns normVector, up to rounding, to the unscaled
                // column norms computed at the start.
                operations.MultiplyInPlace(dimension, Operations<A>.Divide(one, tscal), normVector);
            }
        }
    }
}
