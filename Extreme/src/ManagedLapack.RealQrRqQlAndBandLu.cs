/*
 * Computes orthogonal factorizations of a general dense matrix (QR with column pivoting, RQ and
 * QL, each blocked with an unblocked kernel) and, for band matrices, an unblocked LU factorization
 * plus a reciprocal condition estimate built on that band LU layout. The blocked drivers share one
 * pattern: validate arguments and report a bad argument through ReportError with the negated code;
 * treat a work length of -1 as a size query answered in work[0]; pick a block size and crossover
 * from Ilaenv, shrinking the block to fit the given workspace; factor panels with the unblocked
 * kernel, form the block reflector with Dlarft and apply it with Dlarfb; finish the leftover with
 * the unblocked kernel. Dgbcon reads the multipliers and 1-based pivots in the same band positions
 * Dgbtf2 writes.
 */
using System;

using Extreme.Collections;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra.Implementation;
using Extreme.Mathematics.LinearAlgebra;

namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        #region QR
        /// <summary>
        /// ManagedLapack.DGEQP3
        /// </summary>
        public static void Dgeqp3(int numRows, int numCols, Array2D<A> matrix, Array1D<int> pivots,
            Array1D<A> tau, Array1D<A> work, int maxWorkSpace, out int info) {

            info = 0;
            LinearAlgebraOperations<A> o = CoreImplementations<A>.LinearAlgebra;
            bool workQuery = false;
            int blockStep = 0;
            int j = 0;
            int currentBlock = 0;
            int workSize = 0;
            int optimalWork = 0;
            int minDim = 0;
            int minWork = 0;
            int fixedCount = 0;
            int blockSize = 0;
            int minBlockSize = 0;
            int fixedColumns = 0;
            int crossover = 0;
            int subRows = 0;
            int subMinDim = 0;
            int subColumns = 0;
            int top = 0;
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            // A work length of exactly -1 asks only for the workspace size; argument checks still
            // run, but no factoring happens.
            workQuery = maxWorkSpace == -1;
            if (numRows < 0) {
                info = -1;
            }
            else if (numCols < 0) {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, numRows)) {
                info = -4;
            }

            if (info == 0) {
                minDim = Math.Min(numRows, numCols);
                if (minDim == 0) {
                    workSize = 1;
                    optimalWork = 1;
                }
                else {
                    // Minimum workspace is 3n+1 and optimal is 2n+(n+1)*nb; for example numCols =
                    // 10 with a block size of 32 gives a minimum of 31 and an optimum of 20 +
                    // 11*32 = 372.
                    workSize = (3 * numCols) + 1;
                    blockSize = ManagedLapack<A>.Ilaenv(1, "DGEQRF", " ", numRows, numCols, -1, -1);
                    optimalWork = (2 * numCols) + ((numCols + 1) * blockSize);
                }

                // The optimal size is written before the size check, so a query and an undersized
                // call both see it in work[0].
                work[0] = Operations<A>.FromInt32(optimalWork);
                if (maxWorkSpace < workSize && !workQuery) {
                    info = -8;
                }
            }
            if (info != 0) {
                ManagedLapack.ReportError("DGEQP3", -info);
                return;
            }
            if (workQuery) {
                return;
            }

            // On entry a nonzero pivots[j] marks column j to be moved to the front and factored
            // first; on exit pivots holds 1-based original column numbers. Example: input [0,1,0]
            // swaps columns 1 and 0 and yields [2,1,3].
            fixedColumns = 0;
            j = 0;
            while (j < numCols) {
                if (pivots[j] != 0) {
                    if (j != fixedColumns) {
                        o.Swap(numRows, (ArraySlice<A>)matrix.Column(j),
                            (ArraySlice<A>)matrix.Column(fixedColumns));
                        pivots[j] = pivots[fixedColumns];
                        pivots[fixedColumns] = j + 1;
                    }
                    else {
                        pivots[j] = j + 1;
                    }
                    fixedColumns++;
                }
                else {
                    pivots[j] = j + 1;
                }

                ++j;
            }

            // After the decrement fixedColumns is the 0-based index of the last fixed column, or
            // -1 when none were marked, so fixedColumns + 1 is the fixed count.
            fixedColumns--;
            if ((fixedColumns + 1) > 0) {
                fixedCount = Math.Min(numRows, fixedColumns + 1);
                // The fixed columns get a plain unpivoted QR, limited to numRows columns when
                // there are more fixed columns than rows.
                ManagedLapack<A>.Dgeqrf(numRows, fixedCount, matrix, tau, work, maxWorkSpace, out info);
                workSize = Math.Max(workSize, Operations<A>.ToInt32.Invoke(work[0]));
                if (fixedCount < numCols) {
                    // Q transposed from the fixed-column QR is applied to every remaining column
                    // so that the pivoted stage starts from the updated trailing matrix.
                    ManagedLapack<A>.Dormqr(MatrixOperationSide.Left, TransposeOperation.Transpose, numRows, numCols - fixedCount, fixedCount, matrix, tau, matrix.From(0, fixedCount), work, maxWorkSpace, out info);
                    workSize = Math.Max(workSize, Operations<A>.ToInt32.Invoke(work[0]));
                }
            }
            // Pivoted factorization runs only on the free part: rows and columns from fixedColumns
            // + 1 onward, with subMinDim reflectors still to compute.
            if ((fixedColumns + 1) < minDim) {
                subRows = numRows - fixedColumns - 1;
                subColumns = numCols - fixedColumns - 1;
                subMinDim = minDim - fixedColumns - 1;
                blockSize = ManagedLapack<A>.Ilaenv(1, "DGEQRF", " ", subRows, subColumns, -1, -1);
                minBlockSize = 2;
                crossover = 0;
                // Blocking is tried only when the tuned block size is above 1 and smaller than the
                // free part; otherwise the unblocked routine handles everything.
                if (blockSize > 1 && blockSize < subMinDim) {
                    crossover = Math.Max(0, ManagedLapack<A>.Ilaenv(3, "DGEQRF", " ", subRows, subColumns, -1, -1));
                    if (crossover < subMinDim) {
                        minWork = (2 * subColumns) + ((subColumns + 1) * blockSize);
                        workSize = Math.Max(workSize, minWork);
                        if (maxWorkSpace < minWork) {
                            // When the caller's workspace is short of the blocked optimum, the
                            // block size is cut to the largest that fits 2*subColumns +
                            // (subColumns+1)*blockSize, and the tuned minimum block size then
                            // decides whether blocking still pays off.
                            blockSize = (maxWorkSpace - (2 * subColumns)) / (subColumns + 1);
                            minBlockSize = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DGEQRF", " ", subRows, subColumns, -1, -1));
                        }
                    }
                }
                // Each free column's norm below the fixed rows is stored twice: work[j] is the
                // running partial norm that the pivoting routines downdate, and work[numCols + j]
                // keeps the starting value they refer back to.
                j = fixedColumns + 1;
                while (j < numCols) {
                    work[j] = o.TwoNorm(subRows, (ArraySlice<A>)matrix.ColumnFrom(fixedColumns + 1, j));
                    work[numCols + j] = work[j];
                    ++j;
                }

                if (blockSize >= minBlockSize && blockSize < subMinDim && crossover < subMinDim) {
                    j = fixedColumns + 1;
                    // Blocked steps stop crossover columns before minDim; the last columns go to
                    // the unblocked routine.
                    top = minDim - crossover;
                    while (j < top) {
                        currentBlock = Math.Min(blockSize, top - j);
                        // Dlaqps reports in blockStep how many columns it actually factored, which
                        // can be fewer than currentBlock, so j advances by that count rather than
                        // by the block size.
                        ManagedLapack<A>.Dlaqps(numRows, numCols - j, j, currentBlock, out blockStep,
                            matrix.From(0, j), pivots.From(j), tau.From(j),
                            work.From(j), work.From(numCols + j), work.From(2 * numCols),
                            work.AsArray2DFrom(2 * numCols + currentBlock, numCols - j));
                        j += blockStep;
                    }
                }
                else {
                    j = fixedColumns + 1;
                }

                // Any columns left below minDim, whether after the blocked loop or because
                // blocking was skipped, are factored one at a time with column pivoting.
                if (j < minDim) {
                    ManagedLapack<A>.Dlaqp2(numRows, numCols - j, j, matrix.From(0, j),
                        pivots.From(j), tau.From(j), work.From(j),
                        work.From(numCols + j), work.From(2 * numCols));
                }
            }

            // work[0] returns the largest workspace any stage reported or needed, not the optimum
            // computed at the start.
            work[0] = Operations<A>.FromInt32(workSize);
        }
        #endregion

        #region RQ
        /// <summary>
        /// ManagedLapack.DGERQ2
        /// </summary>
        public static void Dgerq2(int rows, int columns, Array2D<A> matrix,
            Array1D<A> tau, Array1D<A> work, out int info) {
            info = 0;
            A one = Operations<A>.One;
            int i = 0;
            int k = 0;
            A diagonal = Operations<A>.Zero;
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            if (rows < 0) {
                info = -1;
            }
            else if (columns < 0) {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows)) {
                info = -4;
            }
            if (info != 0) {
                ManagedLapack.ReportError("DGERQ2", -info);
                return;
            }
            // Reflectors are built from the bottom row of the trailing min(rows, columns) square
            // upward, each one annihilating the entries to the left of its diagonal.
            k = Math.Min(rows, columns);
            i = k - 1;
            while (i >= 0) {
                // Row rows-k+i has its diagonal at column columns-k+i, so the reflector spans that
                // row's first length entries, ending at the diagonal. Example: rows = 2, columns =
                // 4 gives k = 2; i = 1 uses length 4 on row 1, and i = 0 uses length 3 on row 0.
                int length = columns - k + i + 1;

                ref A alpha = ref matrix.Values[matrix.GetIndex(rows - k + i, columns - k + i)];
                // alpha is a reference into the matrix, so Dlarfg overwrites the diagonal entry in
                // place with beta and the rest of the row with the reflector vector, storing its
                // scale in tau[i].
                ManagedLapack<A>.Dlarfg(length, ref alpha, matrix.Row(rows - k + i), out tau.Values[tau.GetIndex(i)]);
                diagonal = matrix[rows - k + i, columns - k + i];
                // The diagonal is set to 1 temporarily so the stored row is the full reflector
                // vector whose last element is 1, as Dlarf needs; beta is saved first and restored
                // right after.
                matrix[rows - k + i, columns - k + i] = one;
                // Only rows above the current one, restricted to the reflector's columns, are
                // updated from the right; on the top row this count is zero and nothing is
                // applied.
                ManagedLapack<A>.Dlarf(MatrixOperationSide.Right, rows - k + i,
                    columns - k + i + 1, matrix.Row(rows - k + i),
                    tau[i], matrix, work);
                matrix[rows - k + i, columns - k + i] = diagonal;
                --i;
            }
        }

        /// <summary>
        /// ManagedLapack.DGERQF
        /// </summary>
        public static void Dgerqf(int rows, int columns, Array2D<A> matrix, Array1D<A> tau,
            Array1D<A> work, int workLength, out int info) {
            info = 0;
            bool workQuery = false;
            int i = 0;
            int currentBlock = 0;
            int stepInfo = 0;
            int workSize = 0;
            int minDim = 0;
            int lastBlockStart = 0;
            int blockedCount = 0;
            int workLeadingDimension = 0;
            int optimalWork = 0;
            int remainingRows = 0;
            int blockSize = 0;
            int minBlockSize = 0;
            int remainingColumns = 0;
            int crossover = 0;
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            // A work length of -1 is a size query; the optimum rows*blockSize is reported in
            // work[0] and nothing is factored.
            workQuery = workLength == -1;
            if (rows < 0) {
                info = -1;
            }
            else if (columns < 0) {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows)) {
                info = -4;
            }
            if (info == 0) {
                minDim = Math.Min(rows, columns);
                if (minDim == 0) {
                    optimalWork = 1;
                }
                else {
                    blockSize = ManagedLapack<A>.Ilaenv(1, "DGERQF", " ", rows, columns, -1, -1);
                    optimalWork = rows * blockSize;
                }
                work[0] = Operations<A>.FromInt32(optimalWork);
                // At least max(1, rows) work entries are needed, enough for the unblocked routine
                // alone.
                if (workLength < Math.Max(1, rows) && !workQuery) {
                    info = -7;
                }
            }
            if (info != 0) {
                ManagedLapack.ReportError("DGERQF", -info);
                return;
            }
            if (workQuery) {
                return;
            }

            if (minDim == 0) {
                return;
            }
            minBlockSize = 2;
            // Crossover defaults to 1 so that, if Ilaenv is not consulted, the later blocking test
            // is decided by the block size alone.
            crossover = 1;

            workSize = rows;
            // Blocking needs a block size above 1 that is smaller than minDim, plus a crossover
            // below minDim.
            if (blockSize > 1 && blockSize < minDim) {

                crossover = Math.Max(0, ManagedLapack<A>.Ilaenv(3, "DGERQF", " ", rows, columns, -1, -1));
                if (crossover < minDim) {

                    workLeadingDimension = rows;
                    workSize = workLeadingDimension * blockSize;
                    if (workLength < workSize) {
                        // With too little workspace, the block size drops to workLength / rows
                        // columns of the rows-high triangular-factor-plus-scratch area; blocking
                        // is then used only if this stays at or above the tuned minimum.
                        blockSize = workLength / workLeadingDimension;
                        minBlockSize = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DGERQF", " ", rows, columns, -1, -1));
                    }
                }
            }

            if (blockSize >= minBlockSize && blockSize < minDim && crossover < minDim) {
                // Blocks are laid out from the bottom of the trailing square upward. Example:
                // minDim 100, crossover 10, block 32: lastBlockStart = (89/32)*32 = 64,
                // blockedCount = 96, and i runs 68, 36, 4, covering the last 96 rows of the
                // square.
                lastBlockStart = ((minDim - crossover - 1) / blockSize) * blockSize;
                blockedCount = Math.Min(minDim, lastBlockStart + blockSize);
                i = minDim - blockedCount + lastBlockStart;
                // blockSize is at least 2 here, so the first branch never applies and the loop
                // runs while i >= minDim - blockedCount, stepping down by blockSize.
                while (-blockSize > 0 ? i <= minDim - blockedCount : i >= minDim - blockedCount) {
                    currentBlock = Math.Min(minDim - i, blockSize);
                    // Each panel is the currentBlock rows ending at row
                    // rows-minDim+i+currentBlock-1, factored over all columns up to its right
                    // edge.
                    ManagedLapack<A>.Dgerq2(currentBlock, columns - minDim + i + currentBlock,
                        matrix.From(rows - minDim + i, 0), tau.From(i), work, out stepInfo);

                    // The block reflector is formed and applied only when rows remain above the
                    // panel to be updated.
                    if (rows - minDim + i + 1 > 1) {
                        // Dlarft builds the triangular factor of the panel's reflectors, stored
                        // rowwise and combined backward, into the start of work using rows as the
                        // leading dimension.
                        ManagedLapack<A>.Dlarft('B', 'R', columns - minDim + i + currentBlock, currentBlock,
                            matrix.From(rows - minDim + i, 0), tau.From(i),
                            work.AsArray2DFrom(0, workLeadingDimension));

                        // The block reflector is applied from the right to all rows above the
                        // panel; work from offset currentBlock serves as scratch with the same
                        // leading dimension.
                        ManagedLapack<A>.Dlarfb(MatrixOperationSide.Right, TransposeOperation.None, 'B', 'R',
                            rows - minDim + i, columns - minDim + i + currentBlock, currentBlock,
                            matrix.From(rows - minDim + i, 0), work.AsArray2DFrom(0, workLeadingDimension),
                            matrix, work.AsArray2DFrom(currentBlock, workLeadingDimension));
                    }
                    i -= blockSize;
                }
                // After the loop i has moved one block past the last panel, so adding blockSize
                // back gives the unblocked leftover. In the example above i ends at -28 and rows -
                // 96 rows remain.
                remainingRows = rows - minDim + i + blockSize;
                remainingColumns = columns - minDim + i + blockSize;
            }
            else {
                remainingRows = rows;
                remainingColumns = columns;
            }

            if (remainingRows > 0 && remainingColumns > 0) {
                // The leftover leading part, or the whole matrix when blocking was skipped, is
                // factored unblocked; its tau entries start at index 0.
                ManagedLapack<A>.Dgerq2(remainingRows, remainingColumns, matrix, tau, work, out stepInfo);
            }

            // work[0] reports the workspace the chosen path needed: rows for unblocked,
            // rows*blockSize when blocked with enough space.
            work[0] = Operations<A>.FromInt32(workSize);
        }
        #endregion

        #region QL
        /// <summary>
        /// ManagedLapack.DGEQL2
        /// </summary>
        public static void Dgeql2(int rows, int columns, Array2D<A> matrix, Array1D<A> tau,
            Array1D<A> work, out int info) {
            info = 0;
            A one = Operations<A>.One;
            int i = 0;
            int k = 0;
            A diagonal = Operations<A>.Zero;
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            if (rows < 0) {
                info = -1;
            }
            else if (columns < 0) {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows)) {
                info = -4;
            }
            if (info != 0) {
                ManagedLapack.ReportError("DGEQL2", -info);
                return;
            }
            // Reflectors are built from the last column of the trailing square leftward, each
            // annihilating the entries above its diagonal.
            k = Math.Min(rows, columns);
            i = k - 1;
            while (i >= 0) {
                // The reflector covers entries 0..rows-k+i of column columns-k+i, whose last
                // element is the diagonal.
                int length = rows - k + i + 1;

                ref A alpha = ref matrix.Values[matrix.GetIndex(rows - k + i, columns - k + i)];
                // Dlarfg writes beta into the diagonal through the alpha reference and the
                // reflector vector into the column above it; tau[i] receives the scale.
                ManagedLapack<A>.Dlarfg(length, ref alpha, (ArraySlice<A>)matrix.Column(columns - k + i), out tau.Values[tau.GetIndex(i)]);

                diagonal = matrix[rows - k + i, columns - k + i];
                // A 1 is put on the diagonal so the stored column is the complete reflector vector
                // during Dlarf; beta is restored right after.
                matrix[rows - k + i, columns - k + i] = one;
                // Only the columns to the left, limited to the reflector's rows, are updated from
                // the left; for the first column there are none.
                ManagedLapack<A>.Dlarf(MatrixOperationSide.Left, rows - k + i + 1,
                    columns - k + i, (ArraySlice<A>)matrix.Column(columns - k + i),
                    tau[i], matrix, work);

                matrix[rows - k + i, columns - k + i] = diagonal;
                --i;
            }
        }

        /// <summary>
        /// ManagedLapack.DGEQLF
        /// </summary>
        public static void Dgeqlf(int rows, int columns, Array2D<A> matrix, Array1D<A> tau,
            Array1D<A> work, int workLength, out int info) {
            info = 0;
            bool workQuery = false;
            int i = 0;
            int currentBlock = 0;
            int stepInfo = 0;
            int workSize = 0;
            int minDim = 0;
            int lastBlockStart = 0;
            int blockedCount = 0;
            int workLeadingDimension = 0;
            int optimalWork = 0;
            int remainingRows = 0;
            int blockSize = 0;
            int minBlockSize = 0;
            int remainingColumns = 0;
            int crossover = 0;
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            workQuery = workLength == -1;
            if (rows < 0) {
                info = -1;
            }
            else if (columns < 0) {
                info = -2;
            }
            else if (leadingDimension < Math.Max(1, rows)) {
                info = -4;
            }

            if (info == 0) {
                minDim = Math.Min(rows, columns);
                if (minDim == 0) {
                    optimalWork = 1;
                }
                else {
                    blockSize = ManagedLapack<A>.Ilaenv(1, "DGEQLF", " ", rows, columns, -1, -1);
                    // Here the workspace scales with columns, because reflectors are applied from
                    // the left to whole rows of the column panels.
                    optimalWork = columns * blockSize;
                }

                work[0] = Operations<A>.FromInt32(optimalWork);
                // At least max(1, columns) work entries are required for the unblocked routine.
                if (workLength < Math.Max(1, columns) && !workQuery) {
                    info = -7;
                }
            }

            if (info != 0) {
                ManagedLapack.ReportError("DGEQLF", -info);
                return;
            }

            if (workQuery) {
                return;
            }

            if (minDim == 0) {
                return;
            }
            minBlockSize = 2;
            crossover = 1;
            workSize = columns;
            if (blockSize > 1 && blockSize < minDim) {
                crossover = Math.Max(0, ManagedLapack<A>.Ilaenv(3, "DGEQLF", " ", rows, columns, -1, -1));
                if (crossover < minDim) {
                    workLeadingDimension = columns;
                    workSize = workLeadingDimension * blockSize;
                    if (workLength < workSize) {
                        // With too little workspace the block size becomes workLength / columns,
                        // and blocking is kept only if this reaches the tuned minimum.
                        blockSize = workLength / workLeadingDimension;
                        minBlockSize = Math.Max(2, ManagedLapack<A>.Ilaenv(2, "DGEQLF", " ", rows, columns, -1, -1));
                    }
                }
            }
            if (blockSize >= minBlockSize && blockSize < minDim && crossover < minDim) {
                // This uses the same backward block layout as the RQ driver, over columns instead
                // of rows; for minDim 100, crossover 10 and block 32, i runs 68, 36, 4.
                lastBlockStart = ((minDim - crossover - 1) / blockSize) * blockSize;
                blockedCount = Math.Min(minDim, lastBlockStart + blockSize);
                i = minDim - blockedCount + lastBlockStart;
                while (-blockSize > 0 ? i <= minDim - blockedCount : i >= minDim - blockedCount) {
                    currentBlock = Math.Min(minDim - i, blockSize);
                    // Each panel is currentBlock columns whose last column is
                    // columns-minDim+i+currentBlock-1, factored over all rows up to the panel's
                    // bottom edge.
                    ManagedLapack<A>.Dgeql2(rows - minDim + i + currentBlock, currentBlock,
                        matrix.From(0, columns - minDim + i), tau.From(i),
                        work, out stepInfo);
                    if (columns - minDim + i + 1 > 1) {

                        // Dlarft forms the triangular factor of the panel's columnwise reflectors,
                        // combined backward, in work with columns as the leading dimension.
                        ManagedLapack<A>.Dlarft('B', 'C', rows - minDim + i + currentBlock, currentBlock,
                            matrix.From(0, columns - minDim + i), tau.From(i),
                            work.AsArray2DFrom(0, workLeadingDimension));
                        // The transposed block reflector is applied from the left to every column
                        // left of the panel; work from offset currentBlock is scratch.
                        ManagedLapack<A>.Dlarfb(MatrixOperationSide.Left, TransposeOperation.Transpose, 'B', 'C',
                            rows - minDim + i + currentBlock, columns - minDim + i,
                            currentBlock, matrix.From(0, columns - minDim + i), work.AsArray2DFrom(0, workLeadingDimension),
                            matrix, work.AsArray2DFrom(currentBlock, workLeadingDimension));
                    }
                    i -= blockSize;
                }
                // i ends one block past the last panel, so adding blockSize back gives the
                // dimensions of the leading part still to be factored unblocked.
                remainingRows = rows - minDim + i + blockSize;
                remainingColumns = columns - minDim + i + blockSize;
            }
            else {
                remainingRows = rows;
                remainingColumns = columns;
            }

            if (remainingRows > 0 && remainingColumns > 0) {
                ManagedLapack<A>.Dgeql2(remainingRows, remainingColumns, matrix, tau, work, out stepInfo);
            }

            work[0] = Operations<A>.FromInt32(workSize);
        }
        #endregion

        #region Band
        /// <summary>
        /// ManagedLapack.DGBCON
        /// </summary>
        public static void Dgbcon(MatrixNorm norm, int order, int lower, int upper, Array2D<A> matrix, Array1D<int> pivots,
            A anorm, out A rcond, Array1D<A> work, Array1D<int> iwork, out int info) {

            rcond = Operations<A>.Zero;
            info = 0;
            LinearAlgebraOperations<A> o = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            bool hasLower = false;
            bool isOneNorm = false;
            MatrixNorm scaleNorm = MatrixNorm.OneNorm;
            int maxIndex = 0;
            int j = 0;
            int pivot = 0;
            int kase = 0;
            int kase1 = 0;
            int diagonalRow = 0;
            int length = 0;
            A inverseNorm = Operations<A>.Zero;
            A scale = Operations<A>.Zero;
            A safeMinimum = Operations<A>.Zero;
            A temp = Operations<A>.Zero;
            // Dlacn2 keeps its reverse-communication state in isave between calls, so the array
            // has to persist across the whole estimation loop.
            Array1D<int> isave = new Array1D<int>(3);
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            isOneNorm = norm == MatrixNorm.OneNorm;
            if (!isOneNorm && norm != MatrixNorm.InfinityNorm) {
                info = -1;
            }
            else if (order < 0) {
                info = -2;
            }
            else if (lower < 0) {
                info = -3;
            }
            else if (upper < 0) {
                info = -4;
            }
            else if (leadingDimension < 2 * lower + upper + 1) {
                // The band storage must hold lower extra rows for pivoting fill-in above the upper
                // + lower + 1 rows of the band, matching the layout the LU produces.
                info = -6;
            }
            else if (Operations<A>.LessThan(anorm, zero)) {
                info = -8;
            }

            if (info != 0) {
                ManagedLapack.ReportError("DGBCON", -info);
                return;
            }
            rcond = zero;
            // An empty matrix counts as perfectly conditioned, with rcond 1.
            if (order == 0) {
                rcond = one;
                return;
            }

            // A zero norm leaves rcond at zero.
            if (Operations<A>.EqualTo(anorm, zero)) {
                return;
            }

            safeMinimum = ManagedLapack<A>.Dlamch("Safe minimum");
            inverseNorm = zero;
            scaleNorm = MatrixNorm.OneNorm;
            if (isOneNorm) {
                // Dlacn2 asks with kase 1 or 2 for a product with the inverse or its transpose;
                // kase1 names the request that matches the chosen norm, since the infinity norm of
                // A equals the one norm of its transpose.
                kase1 = 1;
            }
            else {
                kase1 = 2;
            }
            // diagonalRow is the 0-based storage row just below the diagonal, where the
            // multipliers of L sit in each column.
            diagonalRow = lower + upper + 1;
            hasLower = lower > 0;
            kase = 0;
            while (true) {
                // work[0..order) is the vector Dlacn2 hands back to be multiplied,
                // work[order..2*order) is its internal vector, and iwork holds signs; the loop
                // ends when kase comes back 0 with inverseNorm set.
                ManagedLapack<A>.Dlacn2(order, work.From(order), work, iwork, ref inverseNorm, ref kase, isave);
                if (kase == 0) {
                    break;
                }
                // This branch multiplies by the inverse of A: first L's inverse (row interchanges
                // from the 1-based pivots, then elimination with the stored multipliers), then the
                // inverse of U.
                if (kase == kase1) {
                    if (hasLower) {
                        j = 0;
                        while (j <= order - 2) {
                            length = Math.Min(lower, order - j - 1);
                            pivot = pivots[j] - 1;
                            temp = work[pivot];
                            if (pivot != j) {
                                work[pivot] = work[j];
                                work[j] = temp;
                            }
                            o.MultiplyAndAddInPlace(length, Operations<A>.Negate(temp),
                                (ArraySlice<A>)matrix.ColumnFrom(diagonalRow, j), (ArraySlice<A>)work.From(j + 1));

                            ++j;
                        }
                    }
                    // U's upper bandwidth is lower + upper because row interchanges can push fill
                    // that far above the diagonal; Dlatbs may scale the solution and returns that
                    // factor in scale, using work from 2*order on for column norms.
                    ManagedLapack<A>.Dlatbs(MatrixTriangle.Upper, TransposeOperation.None,
                        MatrixDiagonal.NonUnitDiagonal, scaleNorm, order, lower + upper, matrix,
                        work, out scale, work.From(2 * order), out info);
                }
                else {
                    // The transposed solve runs in reverse order: U transposed first, then L
                    // transposed from the last column back to the first, undoing each interchange
                    // after its dot-product update.
                    ManagedLapack<A>.Dlatbs(MatrixTriangle.Upper, TransposeOperation.Transpose,
                        MatrixDiagonal.NonUnitDiagonal, scaleNorm, order, lower + upper, matrix,
                        work, out scale, work.From(2 * order), out info);
                    if (hasLower) {
                        j = order - 2;
                        while (j >= 0) {
                            length = Math.Min(lower, order - j - 1);
                            work[j] = Operations<A>.Subtract(work[j],
                                o.DotProduct(length, (ArraySlice<A>)matrix.ColumnFrom(diagonalRow, j),
                                (ArraySlice<A>)work.From(j + 1)));
                            pivot = pivots[j] - 1;
                            if (pivot != j) {
                                temp = work[pivot];
                                work[pivot] = work[j];
                                work[j] = temp;
                            }
                            --j;
                        }
                    }
                }
                scaleNorm = MatrixNorm.OneNorm;
                // A scale other than 1 means the solve was scaled to avoid overflow; the vector is
                // rescaled by 1/scale so the estimate stays consistent.
                if (Operations<A>.NotEqualTo(scale, one)) {
                    maxIndex = o.AbsoluteMaxIndex(order, (ArraySlice<A>)work);

                    // If the rescale would overflow, or scale is zero, the routine returns early
                    // with rcond still zero, treating the matrix as singular to working precision.
                    if (Operations<A>.LessThan(scale, Operations<A>.Multiply(Operations<A>.Abs.Invoke(work[maxIndex]), safeMinimum)) ||
                        Operations<A>.EqualTo(scale, zero)) {
                        return;
                    }
                    ManagedLapack<A>.Drscl(order, scale, (ArraySlice<A>)work);
                }
            }
            if (Operations<A>.NotEqualTo(inverseNorm, zero)) {
                // The estimate is rcond = 1 / (norm(A) * estimated norm(inverse of A)); it stays
                // zero when the inverse-norm estimate is zero.
                rcond = Operations<A>.Divide(Operations<A>.Divide(one, inverseNorm), anorm);
            }
        }

        /// <summary>
        /// DGBTF2
        /// </summary>
        public static void Dgbtf2(int rows, int columns, int lower, int upper, Array2D<A> matrix,
            Array1D<int> pivots, out int info) {
            info = 0;
            LinearAlgebraOperations<A> o = CoreImplementations<A>.LinearAlgebra;
            A one = Operations<A>.One;
            A zero = Operations<A>.Zero;
            int j = 0;
            int pivotOffset = 0;
            int lastColumn = 0;
            int count = 0;
            int bandOffset = 0;
            int leadingDimension = matrix.LeadingDimension;
            // Storage row bandOffset + 1, which is upper + lower, holds the diagonal; rows
            // 0..lower-1 are fill-in space, and the check below requires at least 2*lower + upper
            // + 1 rows.
            bandOffset = upper + lower - 1;
            info = 0;
            if (rows < 0) {
                info = -1;
            }
            else if (columns < 0) {
                info = -2;
            }
            else if (lower < 0) {
                info = -3;
            }
            else if (upper < 0) {
                info = -4;
            }
            else if (leadingDimension < lower + bandOffset + 2) {
                info = -6;
            }
            if (info != 0) {
                ManagedLapack.ReportError("DGBTF2", -info);
                return;
            }
            if (rows == 0 || columns == 0) {
                return;
            }
            // Fill-in rows are zeroed for the first columns that the main loop never clears.
            // Example: lower 2, upper 1 gives bandOffset 2, so only column 2 is touched, clearing
            // storage row 1, which maps to matrix row 0.
            j = upper + 1;
            while (j < Math.Min(bandOffset + 1, columns)) {

                Array1D<A> column = matrix.Column(j);
                VectorOperations.SetValue(lower - (bandOffset - j) - 1, zero, column.From(bandOffset - j + 1));
                ++j;
            }

            // lastColumn is an exclusive 0-based bound on the columns reached by fill-in from
            // interchanges so far; it only grows, so rows swapped earlier stay covered.
            lastColumn = 1;
            j = 0;
            while (j < Math.Min(rows, columns)) {
                // Before step j the fill-in rows of column j + bandOffset + 1 are cleared, because
                // that column enters the active window now.
                if (j + bandOffset + 2 <= columns) {
                    VectorOperations.SetValue(lower, zero, matrix.Column(j + bandOffset + 1));
                }
                // count is the number of subdiagonal entries in column j that are stored and lie
                // inside the matrix.
                count = Math.Min(lower, rows - j - 1);
                // AbsoluteMaxIndex is treated as 0-based over the diagonal and the entries below
                // it, so pivotOffset 1 means the diagonal itself is the pivot.
                pivotOffset = o.AbsoluteMaxIndex(count + 1, (ArraySlice<A>)matrix.ColumnFrom(bandOffset + 1, j)) + 1;
                // Pivots are stored 1-based as matrix row numbers: pivotOffset + j is the 0-based
                // row j + pivotOffset - 1 plus one.
                pivots[j] = pivotOffset + j;
                if (Operations<A>.NotEqualTo(matrix[bandOffset + pivotOffset, j], zero)) {
                    // Swapping in row j + pivotOffset - 1 brings entries up to column j + upper +
                    // pivotOffset - 1, so the update width is extended to cover them, capped at
                    // columns.
                    lastColumn = Math.Max(lastColumn, Math.Min(j + upper + pivotOffset, columns));

                    if (pivotOffset != 1) {
                        // In band storage a matrix row runs along a stride of leadingDimension -
                        // 1, one storage row up per column to the right, so these vectors are the
                        // pivot row and row j over columns j..lastColumn-1.
                        o.Swap(lastColumn - j, matrix.VectorFrom(bandOffset + pivotOffset, j, matrix.LeadingDimension - 1),
                            matrix.VectorFrom(bandOffset + 1, j, matrix.LeadingDimension - 1));
                    }

                    if (count > 0) {
                        // Dividing by the pivot turns the entries below it into the multipliers of
                        // L, stored in place.
                        o.MultiplyInPlace(count, Operations<A>.Divide(one, matrix[bandOffset + 1, j]),
                            (ArraySlice<A>)matrix.ColumnFrom(bandOffset + 2, j));

                        if (lastColumn > j + 1) {
                            // The rank-one update subtracts multipliers times the pivot row, whose
                            // elements start at storage row bandOffset in column j + 1, from the
                            // trailing block, which also steps along the stride leadingDimension -
                            // 1.
                            o.RankUpdate(count, lastColumn - j - 1, Operations<A>.Negate(one),
                                (ArraySlice<A>)matrix.ColumnFrom(bandOffset + 2, j), matrix.VectorFrom(bandOffset, j + 1,
                                matrix.LeadingDimension - 1), matrix.From(bandOffset + 1, j + 1,
                                matrix.LeadingDimension - 1));
                        }
                    }
                }
                else if (info == 0) {
                    // A zero pivot is recorded only once, as the 1-based column of its first
                    // occurrence; the factorization keeps going, so U is complete but exactly
                    // singular.
                    info = j + 1;
                }

                ++j;
            }
        }
        #endregion
    }
}
