/*
 * Reduces a general complex matrix in place to real bidiagonal form, or factors it as LQ or QR,
 * using Householder reflectors. The unblocked routines Zgebd2, Zgelq2 and Zgeqr2 work one row or
 * column at a time. The blocked drivers Zgebrd, Zgelqf and Zgeqrf process panels of blockSize,
 * with Zlabrd or with Zlarft plus Zlarfb, and then hand the remaining corner to the matching
 * unblocked routine. The reflector vectors overwrite the entries they annihilate, and the
 * reflector scalars go into the tau arrays. Each driver writes its preferred workspace size to
 * work[0] and returns after validation when workLength is -1; a bad argument gives negative info
 * and a ReportError call.
 */
using System;
using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;
namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// For each step i, a Householder reflector from the left and one from the right are
        /// generated and applied to the trailing submatrix. Their real results go into diagonal and
        /// offDiagonal, and their scalars into tauQ and tauP. work is scratch for Zlarf, used with
        /// length columns-i-1 on the left and rows-i-1 on the right.
        /// </summary>
        public static void Zgebd2(int rows, int columns, Array2D<Complex<A>> matrix, 
            Array1D<A> diagonal, Array1D<A> offDiagonal, Array1D<Complex<A>> tauQ, Array1D<Complex<A>> tauP, Array1D<Complex<A>> work, out int info)
        {
            info = 0;
            var zero = Complex<A>.Zero;
            var one = Complex<A>.One;
            var i = 0;
            var alpha = Complex<A>.Zero;
            
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            if (rows < 0)
            {
                info = -1;
            }
            else if (columns < 0)
            {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows))
            {
                info = -4;
            }
            // -info is the 1-based position of the first bad argument; on this path the matrix is
            // left unchanged.
            if (info < 0)
            {
                ManagedLapack.ReportError("ZGEBD2", -info);
                return;
            }
            // Upper bidiagonal case: left reflector H(i) zeroes matrix[i+1.., i], then right
            // reflector G(i) zeroes matrix[i, i+2..].
            if (rows >= columns)
            {
                i = 0;
                while(i < columns)
                {
                    alpha = matrix[i, i];
                    // The slice start min(i+2, rows)-1 is row i+1 normally, but clamps to i when i
                    // is the last row. With rows=5, i=4 it gives 4, keeping the slice in bounds
                    // while the length rows-i=1 leaves nothing to annihilate.
                    ManagedLapack<A>.Zlarfg(rows - i, ref alpha, (ArraySlice<Complex<A>>)matrix.ColumnFrom(Math.Min(i + 2, rows) - 1, i), out tauQ.Values[tauQ.GetIndex((i))]
                    );
                    // Zlarfg returns the new leading entry in alpha; only its real part is kept as
                    // the diagonal.
                    diagonal[i] = alpha.Re;
                    matrix[i, i] = one;
                    if (i + 1 < columns)
                    {
                        // Passing the conjugate of tauQ[i] applies H(i)^H to the rows-i by
                        // columns-i-1 block right of column i.
                        ManagedLapack<A>.Zlarf(MatrixOperationSide.Left, rows - i, columns - i - 1, (ArraySlice<Complex<A>>)matrix.ColumnFrom(i, i), Complex<A>.Conjugate(tauQ[i]), matrix.From(i, i + 1), work
                        );
                    }
                    matrix[i, i] = new Complex<A>(diagonal[i]);
                    if (i + 1 < columns)
                    {
                        ManagedLapack<A>.Zlacgv(columns - i - 1, matrix.RowFrom(i, i + 1));
                        alpha = matrix[i, i + 1];
                        // Same clamping as for columns: the slice starts at column i+2, or at i+1
                        // when only one column is left.
                        ManagedLapack<A>.Zlarfg(columns - i - 1, ref alpha, matrix.RowFrom(i, Math.Min(i + 3, columns) - 1), out tauP.Values[tauP.GetIndex((i))]
                        );
                        offDiagonal[i] = alpha.Re;
                        matrix[i, i + 1] = one;
                        // G(i) is applied from the right to rows i+1.. and columns i+1..; on the
                        // last row the row count rows-i-1 is zero.
                        ManagedLapack<A>.Zlarf(MatrixOperationSide.Right, rows - i - 1, columns - i - 1, matrix.RowFrom(i, i + 1), tauP[i], matrix.From(i + 1, i + 1), work
                        );
                        ManagedLapack<A>.Zlacgv(columns - i - 1, matrix.RowFrom(i, i + 1));
                        matrix[i, i + 1] = new Complex<A>(offDiagonal[i]);
                    }
                    else
                    {
                        // The last column has no entries right of the diagonal, so G is the
                        // identity.
                        tauP[i] = zero;
                    }
                    i += 1;
                }
            }
            else
            {
                // Lower bidiagonal case: right reflector G(i) zeroes matrix[i, i+1..] first, then
                // left reflector H(i) zeroes matrix[i+2.., i].
                i = 0;
                while(i < rows)
                {
                    ManagedLapack<A>.Zlacgv(columns - i, matrix.RowFrom(i, i));
                    alpha = matrix[i, i];
                    ManagedLapack<A>.Zlarfg(columns - i, ref alpha, matrix.RowFrom(i, Math.Min(i + 2, columns) - 1), out tauP.Values[tauP.GetIndex((i))]
                    );
                    diagonal[i] = alpha.Re;
                    matrix[i, i] = one;
                    if (i + 1 < rows)
                    {
                        // G(i) is applied to the rows below i over columns i..; matrix[i, i] is
                        // one here so the row serves as the full vector.
                        ManagedLapack<A>.Zlarf(MatrixOperationSide.Right, rows - i - 1, columns - i, matrix.RowFrom(i, i), tauP[i], matrix.From(i + 1, i), work
                        );
                    }
                    ManagedLapack<A>.Zlacgv(columns - i, matrix.RowFrom(i, i));
                    matrix[i, i] = new Complex<A>(diagonal[i]);
                    if (i + 1 < rows)
                    {
                        alpha = matrix[i + 1, i];
                        // The left reflector starts at the subdiagonal entry matrix[i+1, i]. Its
                        // slice begins at row i+2, clamped to i+1 when that is the last row.
                        ManagedLapack<A>.Zlarfg(rows - i - 1, ref alpha, (ArraySlice<Complex<A>>)matrix.ColumnFrom(Math.Min(i + 3, rows) - 1, i), out tauQ.Values[tauQ.GetIndex((i))]
                        );
                        offDiagonal[i] = alpha.Re;
                        matrix[i + 1, i] = one;
                        ManagedLapack<A>.Zlarf(MatrixOperationSide.Left, rows - i - 1, columns - i - 1, 
                            (ArraySlice<Complex<A>>)matrix.ColumnFrom(i + 1, i), Complex<A>.Conjugate(tauQ[i]), matrix.From(i + 1, i + 1), work
                        );
                        matrix[i + 1, i] = new Complex<A>(offDiagonal[i]);
                    }
                    else
                    {
                        // The last row has no subdiagonal, so H is the identity.
                        tauQ[i] = zero;
                    }
                    i += 1;
                }
            }
        }
        /// <summary>
        /// Blocked form of Zgebd2. work holds X (leading dimension rows) at offset 0 and Y (leading
        /// dimension columns) at offset rows*blockSize, so a full panel needs
        /// (rows+columns)*blockSize entries.
        /// </summary>
        public static void Zgebrd(int rows, int columns, Array2D<Complex<A>> matrix, Array1D<A> diagonal, Array1D<A> offDiagonal, Array1D<Complex<A>> tauQ, Array1D<Complex<A>> tauP, Array1D<Complex<A>> work, int workLength, out int info)
        {
            info = 0;
            var linearAlgebra = CoreImplementations<A>.LinearAlgebra;
            var one = Complex<A>.One;
            var queryOnly = false;
            var i = 0;
            var unblockedInfo = 0;
            var j = 0;
            var ldwrkx = 0;
            var ldwrky = 0;
            var optimalWork = 0;
            var minDimension = 0;
            var blockSize = 0;
            var minBlockSize = 0;
            var crossover = 0;
            var workSize = Operations<A>.Zero;
            
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            // Max keeps blockSize at least 1. The optimal size is stored in work[0] before
            // validation, so a query still gets it.
            blockSize = Math.Max(1, ManagedLapack<A>.Ilaenv(1, "ZGEBRD", " ", rows, columns, -1, -1));
            optimalWork = (rows + columns) * blockSize;
            work[(0)] = new Complex<A>(Operations<A>.FromInt32(optimalWork));
            queryOnly = workLength == -1;
            if (rows < 0)
            {
                info = -1;
            }
            else if (columns < 0)
            {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows))
            {
                info = -4;
            }
            else if (workLength < Math.Max(1, Math.Max(rows, columns)) && !queryOnly)
            {
                info = -10;
            }
            if (info < 0)
            {
                ManagedLapack.ReportError("ZGEBRD", -info);
                return;
            }
            if (queryOnly)
            {
                return;
            }
            minDimension = Math.Min(rows, columns);
            if (minDimension == 0)
            {
                // For an empty matrix there is nothing to reduce, so one unit of work is reported.
                work[(0)] = Operations<Complex<A>>.FromInt32(1);
                return;
            }
            workSize = Operations<A>.FromInt32(Math.Max(rows, columns));
            ldwrkx = rows;
            ldwrky = columns;
            // Blocking is used only when 1 < blockSize < minDimension. crossover, at least
            // blockSize, sets how much of the trailing corner is left to Zgebd2. With too little
            // work, blockSize shrinks to workLength/(rows+columns). For example, rows=100 and
            // columns=80 give 180, so workLength 2000 gives blockSize 11, provided Ilaenv(2)
            // allows 11; otherwise the whole reduction runs unblocked.
            if (blockSize > 1 && blockSize < minDimension)
            {
                crossover = Math.Max(blockSize, ManagedLapack<A>.Ilaenv(3, "ZGEBRD", " ", rows, columns, -1, -1));
                if (crossover < minDimension)
                {
                    workSize = Operations<A>.FromInt32((rows + columns) * blockSize);
                    if (Operations<A>.LessThan(Operations<A>.FromInt32(workLength), workSize))
                    {
                        minBlockSize = ManagedLapack<A>.Ilaenv(2, "ZGEBRD", " ", rows, columns, -1, -1);
                        if (workLength >= (rows + columns) * minBlockSize)
                        {
                            blockSize = workLength / (rows + columns);
                        }
                        else
                        {
                            blockSize = 1;
                            crossover = minDimension;
                        }
                    }
                }
            }
            else
            {
                crossover = minDimension;
            }
            i = 0;
            // blockSize is positive here, so this runs while i < minDimension - crossover. With
            // minDimension=80, crossover=32 and blockSize=32, panels start at i=0 and 32, and
            // Zgebd2 finishes the last 16. When crossover equals minDimension the loop does not
            // run.
            while(blockSize > 0 ? i <= minDimension - crossover - 1 : i >= minDimension - crossover - 1)
            {
                // Zlabrd reduces the first blockSize rows and columns of the trailing submatrix.
                // It returns X and Y so that the rest can be updated by the two multiplies below
                // instead of one reflector at a time.
                ManagedLapack<A>.Zlabrd(rows - i, columns - i, blockSize, matrix.From(i, i), diagonal.From(i), offDiagonal.From(i), tauQ.From(i), tauP.From(i), work.AsArray2DFrom((0), ldwrkx), work.AsArray2DFrom((ldwrkx * blockSize), ldwrky)
                );
                // A22 -= V * Y^H, where V is the panel's reflector columns below the block. Y is
                // read from row blockSize onward, at offset ldwrkx*blockSize + blockSize.
                linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.ConjugateTranspose, 
                    rows - i - blockSize, columns - i - blockSize, blockSize, Operations<Complex<A>>.Negate(one), matrix.From(i + blockSize, i), 
                    work.AsArray2DFrom((ldwrkx * blockSize + blockSize), ldwrky), one, matrix.From(i + blockSize, i + blockSize)
                );
                // A22 -= X * U, with X taken from row blockSize onward and U the panel's row
                // reflectors to the right of the block.
                linearAlgebra.MultiplyAndAddInPlace(TransposeOperation.None, TransposeOperation.None, 
                    rows - i - blockSize, columns - i - blockSize, blockSize, Operations<Complex<A>>.Negate(one), work.AsArray2DFrom(blockSize, ldwrkx), 
                    matrix.From(i, i + blockSize), one, matrix.From(i + blockSize, i + blockSize)
                );
                // Writes the real bidiagonal entries of this panel back into matrix: positions (j,
                // j+1) in the upper case, (j+1, j) in the lower case.
                if (rows >= columns)
                {
                    j = i;
                    while(j < i + blockSize)
                    {
                        matrix[j, j] = new Complex<A>(diagonal[j]);
                        matrix[j, j + 1] = new Complex<A>(offDiagonal[j]);
                        j = j + 1;
                    }
                }
                else
                {
                    j = i;
                    while(j < i + blockSize)
                    {
                        matrix[j, j] = new Complex<A>(diagonal[j]);
                        matrix[j + 1, j] = new Complex<A>(offDiagonal[j]);
                        j = j + 1;
                    }
                }
                i = i + blockSize;
            }
            // Finishes the remaining corner unblocked; without blocking, i is 0 and this reduces
            // the whole matrix.
            ManagedLapack<A>.Zgebd2(rows - i, columns - i, matrix.From(i, i), diagonal.From(i), offDiagonal.From(i), tauQ.From(i), tauP.From(i), work, out unblockedInfo)
            ;
            // Reports max(rows, columns), or (rows+columns) times the Ilaenv block size when
            // blocking was chosen, even if blockSize was later reduced.
            work[(0)] = new Complex<A>(workSize);
        }
        /// <summary>
        /// Computes an LQ factorization row by row. Each row i gets a right reflector that zeroes
        /// matrix[i, i+1..] and is applied to the rows below it. L ends in the lower triangle, and
        /// the reflector vectors to the right of the diagonal are stored in conjugated form because
        /// of the Zlacgv pair.
        /// </summary>
        public static void Zgelq2(int rows, int columns, Array2D<Complex<A>> matrix, 
            Array1D<Complex<A>> tau, Array1D<Complex<A>> work, out int info)
        {
            info = 0;
            var one = Complex<A>.One;
            var i = 0;
            var count = 0;
            var diagonalElement = Complex<A>.Zero;
            
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            if (rows < 0)
            {
                info = -1;
            }
            else if (columns < 0)
            {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows))
            {
                info = -4;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZGELQ2", -info);
                return;
            }
            count = Math.Min(rows, columns);
            i = 0;
            while(i < count)
            {
                ManagedLapack<A>.Zlacgv(columns - i, matrix.RowFrom(i, i));
                diagonalElement = matrix[i, i];
                ManagedLapack<A>.Zlarfg(columns - i, ref diagonalElement, matrix.RowFrom(i, Math.Min(i + 2, columns) - 1), out tau.Values[tau.GetIndex((i))]
                );
                if (i + 1 < rows)
                {
                    matrix[i, i] = one;
                    ManagedLapack<A>.Zlarf(MatrixOperationSide.Right, rows - i - 1, columns - i, matrix.RowFrom(i, i), tau[i], matrix.From(i + 1, i), work
                    );
                }
                matrix[i, i] = diagonalElement;
                ManagedLapack<A>.Zlacgv(columns - i, matrix.RowFrom(i, i));
                i = i + 1;
            }
        }
        /// <summary>
        /// Blocked LQ. work holds the blockRows×blockRows triangular factor T at offset 0 with
        /// leading dimension rows, and Zlarfb scratch from offset blockRows; a full panel needs
        /// rows*blockSize.
        /// </summary>
        public static void Zgelqf(int rows, int columns, Array2D<Complex<A>> matrix, Array1D<Complex<A>> tau, Array1D<Complex<A>> work, int workLength, out int info)
        {
            info = 0;
            var queryOnly = false;
            var i = 0;
            var blockRows = 0;
            var unblockedInfo = 0;
            var workSize = 0;
            var count = 0;
            var ldwork = 0;
            var optimalWork = 0;
            var blockSize = 0;
            var minBlockSize = 0;
            var crossover = 0;
            
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            blockSize = ManagedLapack<A>.Ilaenv(1, "ZGELQF", " ", rows, columns, -1, -1);
            optimalWork = rows * blockSize;
            work[(0)] = Operations<Complex<A>>.FromInt32(optimalWork);
            queryOnly = workLength == -1;
            if (rows < 0)
            {
                info = -1;
            }
            else if (columns < 0)
            {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows))
            {
                info = -4;
            }
            else if (workLength < Math.Max(1, rows) && !queryOnly)
            {
                info = -7;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZGELQF", -info);
                return;
            }
            if (queryOnly)
            {
                return;
            }
            count = Math.Min(rows, columns);
            if (count == 0)
            {
                work[(0)] = Operations<Complex<A>>.FromInt32(1);
                return;
            }
            minBlockSize = 2;
            crossover = 0;
            workSize = rows;
            // When work is short of rows*blockSize, blockSize becomes workLength/rows. For
            // example, rows=200 and workLength=1000 give 5, and blocking still happens only if 5
            // >= minBlockSize.
            if (blockSize > 1 && blockSize < count)
            {
                crossover = Math.Max(0, ManagedLapack<A>.Ilaenv(3, "ZGELQF", " ", rows, columns, -1, -1));
                if (crossover < count)
                {
                    ldwork = rows;
                    workSize = ldwork * blockSize;
                    if (workLength < workSize)
                    {
                        blockSize = workLength / ldwork;
                        minBlockSize = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "ZGELQF", " ", rows, columns, -1, -1));
                    }
                }
            }
            if (blockSize >= minBlockSize && blockSize < count && crossover < count)
            {
                i = 0;
                // Panels start at multiples of blockSize while i < count - crossover; blockRows
                // caps the last panel at count - i.
                while(blockSize > 0 ? i <= count - crossover - 1 : i >= count - crossover - 1)
                {
                    blockRows = Math.Min(count - i, blockSize);
                    // Factors the blockRows-row panel across all columns-i columns.
                    ManagedLapack<A>.Zgelq2(blockRows, columns - i, matrix.From(i, i), tau.From(i), work, out unblockedInfo);
                    if (i + blockRows < rows)
                    {
                        // Zlarft ('F' forward, 'R' rowwise) builds T for the panel's reflectors.
                        // Zlarfb then applies that block reflector from the right to every row
                        // below the panel.
                        ManagedLapack<A>.Zlarft('F', 'R', columns - i, blockRows, matrix.From(i, i), tau.From(i), work.AsArray2DFrom((0), ldwork));
                        ManagedLapack<A>.Zlarfb(MatrixOperationSide.Right, TransposeOperation.None, 'F', 
                            'R', rows - i - blockRows, columns - i, blockRows, matrix.From(i, i), work.AsArray2DFrom((0), ldwork), matrix.From(i + blockRows, i), work.AsArray2DFrom(blockRows, ldwork)
                        );
                    }
                    i += blockSize;
                }
            }
            else
            {
                // i=0 makes the call below factor the whole matrix unblocked.
                i = 0;
            }
            // The unblocked call covers all rows from i, including rows beyond count when rows >
            // columns.
            if (i < count)
            {
                ManagedLapack<A>.Zgelq2(rows - i, columns - i, matrix.From(i, i), tau.From(i), work, out unblockedInfo);
            }
            work[(0)] = Operations<Complex<A>>.FromInt32(workSize);
        }
        /// <summary>
        /// Computes a QR factorization column by column. Reflector i zeroes matrix[i+1.., i] and is
        /// applied as H(i)^H to the columns right of it, leaving R in the upper triangle and the
        /// reflector vectors below it.
        /// </summary>
        public static void Zgeqr2(int rows, int columns, Array2D<Complex<A>> matrix, 
            Array1D<Complex<A>> tau, Array1D<Complex<A>> work, out int info)
        {
            info = 0;
            var one = Complex<A>.One;
            var i = 0;
            var count = 0;
            var diagonalElement = Complex<A>.Zero;
            
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            if (rows < 0)
            {
                info = -1;
            }
            else if (columns < 0)
            {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows))
            {
                info = -4;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZGEQR2", -info);
                return;
            }
            count = Math.Min(rows, columns);
            i = 0;
            while(i < count)
            {
                var length = rows - i;
                // A ref into matrix storage lets Zlarfg write the new diagonal straight into
                // matrix[i, i], so the last column needs no restore.
                ref var diagonal = ref matrix.Values[matrix.GetIndex(i, i)];
                ManagedLapack<A>.Zlarfg(length, ref diagonal, (ArraySlice<Complex<A>>)matrix.ColumnFrom(Math.Min(i + 2, rows) - 1, i), out tau.Values[tau.GetIndex((i))]
                );
                if (i + 1 < columns)
                {
                    // The diagonal is saved, replaced by one to form v[0]=1 for Zlarf, and
                    // restored after the update.
                    diagonalElement = matrix[i, i];
                    matrix[i, i] = one;
                    ManagedLapack<A>.Zlarf(MatrixOperationSide.Left, rows - i, columns - i - 1, (ArraySlice<Complex<A>>)matrix.ColumnFrom(i, i), Complex<A>.Conjugate(tau[i]), matrix.From(i, i + 1), work
                    );
                    matrix[i, i] = diagonalElement;
                }
                i = i + 1;
            }
        }
        /// <summary>
        /// Blocked QR; T is stored at work offset 0 with leading dimension columns, and Zlarfb
        /// scratch starts at offset blockColumns, so a full panel needs columns*blockSize.
        /// </summary>
        public static void Zgeqrf(int rows, int columns, Array2D<Complex<A>> matrix, Array1D<Complex<A>> tau, Array1D<Complex<A>> work, int workLength, out int info)
        {
            info = 0;
            var queryOnly = false;
            var i = 0;
            var blockColumns = 0;
            var unblockedInfo = 0;
            var workSize = 0;
            var count = 0;
            var ldwork = 0;
            var optimalWork = 0;
            var blockSize = 0;
            var minBlockSize = 0;
            var crossover = 0;
            
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            blockSize = ManagedLapack<A>.Ilaenv(1, "ZGEQRF", " ", rows, columns, -1, -1);
            optimalWork = columns * blockSize;
            work[(0)] = Operations<Complex<A>>.FromInt32(optimalWork);
            queryOnly = workLength == -1;
            if (rows < 0)
            {
                info = -1;
            }
            else if (columns < 0)
            {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows))
            {
                info = -4;
            }
            else if (workLength < Math.Max(1, columns) && !queryOnly)
            {
                info = -7;
            }
            if (info != 0)
            {
                ManagedLapack.ReportError("ZGEQRF", -info);
                return;
            }
            if (queryOnly)
            {
                return;
            }
            count = Math.Min(rows, columns);
            if (count == 0)
            {
                work[(0)] = Operations<Complex<A>>.FromInt32(1);
                return;
            }
            minBlockSize = 2;
            crossover = 0;
            workSize = columns;
            if (blockSize > 1 && blockSize < count)
            {
                crossover = Math.Max(0, ManagedLapack<A>.Ilaenv(3, "ZGEQRF", " ", rows, columns, -1, -1));
                if (crossover < count)
                {
                    ldwork = columns;
                    workSize = ldwork * blockSize;
                    if (workLength < workSize)
                    {
                        blockSize = workLength / ldwork;
                        minBlockSize = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "ZGEQRF", " ", rows, columns, -1, -1));
                    }
                }
            }
            if (blockSize >= minBlockSize && blockSize < count && crossover < count)
            {
                i = 0;
                while(blockSize > 0 ? i <= count - crossover - 1 : i >= count - crossover - 1)
                {
                    blockColumns = Math.Min(count - i, blockSize);
                    // Factors the panel of blockColumns columns over all rows-i rows.
                    ManagedLapack<A>.Zgeqr2(rows - i, blockColumns, matrix.From(i, i), tau.From(i), work, out unblockedInfo);
                    if (i + blockColumns < columns)
                    {
                        // Zlarft ('F' forward, 'C' columnwise) forms T for the panel. Zlarfb then
                        // applies H^H from the left to the columns right of the panel.
                        ManagedLapack<A>.Zlarft('F', 'C', rows - i, blockColumns, matrix.From(i, i), tau.From(i), work.AsArray2DFrom((0), ldwork));
                        ManagedLapack<A>.Zlarfb(MatrixOperationSide.Left, TransposeOperation.ConjugateTranspose, 'F', 
                            'C', rows - i, columns - i - blockColumns, blockColumns, matrix.From(i, i), work.AsArray2DFrom((0), ldwork), matrix.From(i, i + blockColumns), work.AsArray2DFrom(blockColumns, ldwork)
                        );
                    }
                    i += blockSize;
                }
            }
            else
            {
                i = 0;
            }
            // Factors whatever is left of the matrix, from i to the end, unblocked.
            if (i < count)
            {
                ManagedLapack<A>.Zgeqr2(rows - i, columns - i, matrix.From(i, i), tau.From(i), work, out unblockedInfo);
            }
            // Reports columns, or columns times the Ilaenv block size when blocking was chosen.
            work[(0)] = Operations<Complex<A>>.FromInt32(workSize);
        }
    }
}
