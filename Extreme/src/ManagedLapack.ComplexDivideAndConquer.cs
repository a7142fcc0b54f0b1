/*
 * Computes the eigenvalues of a real symmetric tridiagonal matrix, together with a complex matrix
 * of qSize rows multiplied by its eigenvectors, by divide and conquer. Zlaed0 cuts the matrix into
 * blocks, solves each block on its own, and then merges neighbouring blocks level by level through
 * Zlaed7. Zlaed7 builds the rank-one coupling of two halves, deflates it, solves the rest and
 * folds the result into the shared vectors. Each Zlaed7 call reads the pointer arrays Zlaed0 set
 * up at slot problemPointer and extends them at problemPointer + 1, so the merges on one level
 * must run in currentProblem order. Zlasr is separate: it applies a sequence of real plane
 * rotations to a complex matrix.
 */
namespace Extreme
{
    internal partial class ManagedLapack<A>
    {
        /// <summary>
        /// Merges two already solved halves of size cutPoint and n - cutPoint, coupled by rho, into
        /// one eigen-decomposition. diagonal holds the halves' eigenvalues, eigenvectors holds
        /// their complex vectors, and indexQ returns a 1-based order for the merged result. qStore,
        /// qPointers, permutations and the Givens arrays are packed stores shared with every other
        /// merge. Each is indexed by a slot derived from totalLevels, currentLevel and
        /// currentProblem.
        /// </summary>
        public static void Zlaed7(int n, int cutPoint, int qSize, int totalLevels, int currentLevel, int currentProblem, Extreme.Collections.Array1D<A> diagonal, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> eigenvectors, A rho, Extreme.Collections.Array1D<int> indexQ, Extreme.Collections.Array1D<A> qStore, Extreme.Collections.Array1D<int> qPointers, Extreme.Collections.Array1D<int> permutationPointers, Extreme.Collections.Array1D<int> permutations, Extreme.Collections.Array1D<int> givensPointers, Extreme.Collections.Array2D<int> givensColumns, Extreme.Collections.Array2D<A> givensNumbers, Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> work, Extreme.Collections.Array1D<A> realWork, Extreme.Collections.Array1D<int> intWork, out int info)
        {
            info = 0;

            //===================================================================
            // Test the input parameters

            int problemPointer = 0;
            int i = 0;
            int lambdaIndex = 0;
            int indexStart = 0;
            int indexPStart = 0;
            int qIndex = 0;
            int wIndex = 0;
            int zIndex = 0;
            int nonDeflated = 0;
            int deflated = 0;
            int current = 0;
            // The leading dimension of the vector matrix is checked against n below.
            int leadingDimension = eigenvectors.LeadingDimension;
            info = 0;
            // Valid input needs n >= 0, min(1, n) <= cutPoint <= n, qSize >= n and a leading
            // dimension of at least max(1, n). Each failure sets info to minus that argument's
            // position.
            if (n < 0)
            {
                info = -1;
            }
            else if (System.Math.Min(1, n) > cutPoint || n < cutPoint)
            {
                info = -2;
            }
            else if (qSize < n)
            {
                info = -3;
            }
            else if (leadingDimension < System.Math.Max(1, n))
            {
                info = -9;
            }

            if (info != 0)
            {
                // ReportError gets the positive position of the first bad argument, and the method
                // returns without touching any array.
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("ZLAED7", -info);
                return;
            }

            // An empty merge returns with info 0 and leaves the pointer arrays unchanged.
            if (n == 0)
            {
                return;
            }

            //===================================================================
            // Calculate some indices

            zIndex = 0;
            // Layout of realWork: z in [0, n), the merged eigenvalues lambda in [n, 2n), w in [2n,
            // 3n), and scratch for Zlacrm from 3n on.
            lambdaIndex = zIndex + n;
            wIndex = lambdaIndex + n;
            qIndex = wIndex + n;
            indexStart = 0;
            // Layout of intWork: index starts at 0 and indexP starts at 3n, so the first 3n
            // integers belong to index.
            indexPStart = indexStart + n + 1 + n + n - 1;
            // current starts at 2^totalLevels + 1, and each finished level l adds 2^(totalLevels -
            // l - 1). For example, with totalLevels = 2, level 1 starts at 5 and level 2 starts at
            // 5 + 2 = 7.
            current = (int)Extreme.Mathematics.Elementary.Pow(2.0, totalLevels) + 1;
            i = 0;
            for (; i <= currentLevel - 2; i++)
            {
                current += (int)Extreme.Mathematics.Elementary.Pow(2.0, (totalLevels - i - 1));
            }

            // The first problem of a level has currentProblem 0. With totalLevels = 2, the level 1
            // problems get slots 4 and 5 and the single level 2 problem gets slot 6. Slots 0 to 3
            // are the leaf blocks Zlaed0 stored.
            problemPointer = current + currentProblem - 1;
            //===================================================================
            // Form the Z-vector which consists of the last row of Q_1 and the
            // first row of Q_2

            Extreme.ManagedLapack<A>.Dlaeda(n, totalLevels, currentLevel, currentProblem, permutationPointers, permutations, givensPointers, givensColumns, givensNumbers, qStore, qPointers, realWork.From(zIndex), realWork.From(zIndex + n), out info);
            // At the last level the merged data is the final result. Its pointers are reset to 1,
            // so the Q block, permutation and rotations are written from the start of their stores
            // and do not follow the earlier ones.
            if (currentLevel == totalLevels)
            {
                qPointers[problemPointer] = 1;
                permutationPointers[problemPointer] = 1;
                givensPointers[problemPointer] = 1;
            }
            //===================================================================
            // Deflate eigenvalues

            int deflateSize = n;
            int deflateQSize = qSize;
            Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> deflateQ = eigenvectors;
            Extreme.Collections.Array1D<A> deflateDiagonal = diagonal;
            int deflateCut = cutPoint;
            Extreme.Collections.Array1D<A> zVector = realWork.From(zIndex);
            Extreme.Collections.Array1D<A> lambda = realWork.From(lambdaIndex);
            Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> q2 = work.AsArray2DFrom(0, qSize);
            Extreme.Collections.Array1D<A> wVector = realWork.From(wIndex);
            Extreme.Collections.Array1D<int> indexP = intWork.From(indexPStart);
            Extreme.Collections.Array1D<int> index = intWork.From(indexStart);
            Extreme.Collections.Array1D<int> indexQVector = indexQ;
            Extreme.Collections.Array1D<int> permutation = permutations.From(permutationPointers[problemPointer] - 1);
            // This is a ref into the next slot, so the rotation count that Zlaed8 returns through
            // out lands directly in givensPointers[problemPointer + 1].
            ref int givensPointer = ref givensPointers.Values[givensPointers.GetIndex(problemPointer + 1)];
            // Deflation returns nonDeflated, the count of values left for the secular solve, and
            // may change rho through ref. The permutation and rotation outputs are written at this
            // problem's own pointers in the shared arrays.
            Extreme.ManagedLapack<A>.Zlaed8(out nonDeflated, deflateSize, deflateQSize, deflateQ, deflateDiagonal, ref rho, deflateCut, zVector, lambda, q2, wVector, indexP, index, indexQVector, permutation, out givensPointer, givensColumns.From(0, givensPointers[problemPointer] - 1), givensNumbers.From(0, givensPointers[problemPointer] - 1), out info);
            // Each merge stores exactly n permutation entries, so the next slot begins n past this
            // one.
            permutationPointers[problemPointer + 1] = permutationPointers[problemPointer] + n;
            // This turns the count stored through givensPointer into a 1-based start. For example,
            // a pointer of 1 and 3 rotations give 4.
            givensPointers[problemPointer + 1] += givensPointers[problemPointer];
            // When nonDeflated is zero, every value was deflated, so no secular solve or matrix
            // product is needed.
            if (nonDeflated != 0)
            {
                // Uses the nonDeflated entries of lambda and w with the updated rho, writes new
                // eigenvalues into diagonal, and writes a nonDeflated by nonDeflated real block
                // into qStore at this problem's Q pointer.
                Extreme.ManagedLapack<A>.Dlaed9(nonDeflated, 1, nonDeflated, n, diagonal, realWork.AsArray2DFrom(qIndex, nonDeflated), rho, realWork.From(lambdaIndex), realWork.From(wIndex), qStore.AsArray2DFrom(qPointers[problemPointer] - 1, nonDeflated), out info);
                // Multiplies the complex work columns, which have qSize rows, by the real block
                // just stored, and writes the product into eigenvectors. realWork from 3n is its
                // scratch.
                Extreme.ManagedLapack<A>.Zlacrm(qSize, nonDeflated, work.AsArray2DFrom(0, qSize), qStore.AsArray2DFrom(qPointers[problemPointer] - 1, nonDeflated), eigenvectors, realWork.From(qIndex));
                // The Q store grows by nonDeflated squared. For example, a pointer of 27 and
                // nonDeflated = 3 give 36 for the next slot.
                qPointers[problemPointer + 1] = qPointers[problemPointer] + (int)Extreme.Mathematics.Elementary.Pow((double)nonDeflated, (double)2);
                // On failure the method returns before indexQ is rebuilt, so the caller must not
                // use indexQ or diagonal.
                if (info != 0)
                {
                    return;
                }

                int count = nonDeflated;
                deflated = n - nonDeflated;
                // Merges the first nonDeflated eigenvalues, read forward, with the last deflated
                // ones, read backward (stride -1), into one 1-based ascending order in indexQ.
                Extreme.ManagedLapack<A>.Dlamrg(count, deflated, diagonal, 1, -1, indexQ);
            }
            else
            {
                // No new Q block was stored, so the next slot shares this pointer and the order is
                // the identity 1..n.
                qPointers[problemPointer + 1] = qPointers[problemPointer];
                i = 0;
                for (; i < n; i++)
                {
                    indexQ[i] = i + 1;
                }
            }
        }

        /// <summary>
        /// Divide and conquer driver. It splits the tridiagonal matrix (diagonal, offDiagonal) into
        /// pieces no larger than the size from Ilaenv, solves each piece, then merges pairs level by
        /// level. On exit diagonal holds the sorted eigenvalues and eigenvectors holds qStore's
        /// columns after they pass through the merges, reordered to match. A positive info encodes
        /// the failing block as (submatrix + 1)(n + 1) + submatrix + matrixSize.
        /// </summary>
        public static void Zlaed0(int qSize, int n, Extreme.Collections.Array1D<A> diagonal, Extreme.Collections.Array1D<A> offDiagonal, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> eigenvectors, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> qStore, int qStoreLeadingDimension, Extreme.Collections.Array1D<A> realWork, Extreme.Collections.Array1D<int> intWork, out int info)
        {
            info = 0;

            // The linear algebra provider is used only for the final column and eigenvalue copies.
            Extreme.Mathematics.LinearAlgebra.Implementation.LinearAlgebraOperations<A> linearAlgebra = Extreme.Mathematics.CoreImplementations<A>.LinearAlgebra;
            A two = Extreme.Mathematics.Operations<A>.FromInt32(2);

            // Local scalars
            int currentLevel = 0;
            int currentProblem = 0;
            int current = 0;
            int i = 0;
            int givensColumnIndex = 0;
            int givensNumberIndex = 0;
            int givensPointerIndex = 0;
            int indexQIndex = 0;
            int permutationIndex = 0;
            int permutationPointerIndex = 0;
            int qStoreIndex = 0;
            int qPointerIndex = 0;
            int workIndex = 0;
            int j = 0;
            int k = 0;
            int levels = 0;
            int storeOffset = 0;
            int matrixSize = 0;
            int halfSize = 0;
            int maxSize = 0;
            int previous = 0;
            int splitCount = 0;
            int lastPair = 0;
            int submatrix = 0;
            int lastSubproblem = 0;
            int levelCount = 0;

            A logN = Extreme.Mathematics.Operations<A>.Zero;
            int leadingDimension = eigenvectors.LeadingDimension;
            info = 0;
            // Checks run in order qSize, n, vector leading dimension, qStore leading dimension.
            // Only the first failure is reported, as minus its argument position.
            if (qSize < System.Math.Max(0, n))
            {
                info = -1;
            }
            else if (n < 0)
            {
                info = -2;
            }
            else if (leadingDimension < System.Math.Max(1, n))
            {
                info = -6;
            }
            else if (qStoreLeadingDimension < System.Math.Max(1, n))
            {
                info = -8;
            }

            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("ZLAED0", -info);
                return;
            }

            // An empty matrix returns with info 0 and leaves every argument unchanged.
            if (n == 0)
            {
                return;
            }

            // maxSize is the largest block that is solved directly and not split further.
            maxSize = Extreme.ManagedLapack<A>.Ilaenv(9, "ZLAED0", " ", 0, 0, 0, 0);
            // intWork[0..lastSubproblem] holds block sizes while splitting. For example, n = 10
            // and maxSize = 3 give [10], then [5, 5], then [2, 3, 2, 3]. Only the last entry is
            // tested because it is never smaller than the others, since (x + 1) / 2 >= x / 2.
            intWork[0] = n;
            lastSubproblem = 0;
            levelCount = 0;
            for (; intWork[lastSubproblem] > maxSize; lastSubproblem = (2 * (lastSubproblem + 1) - 1))
            {
                j = lastSubproblem;
                // j runs downward because block j writes to slots 2j and 2j + 1, which are at or
                // above j. Going down keeps every size still to be read intact.
                for (; j >= 0; j--)
                {
                    intWork[(2 * (j + 1) - 1)] = (intWork[j] + 1) / 2;
                    intWork[(2 * (j + 1) - 2)] = intWork[j] / 2;
                }

                // levelCount counts the halvings, which is the number of merge levels. It is
                // passed to Zlaed7 as totalLevels.
                levelCount++;
            }

            // Prefix sums turn sizes into exclusive end offsets. For example, [2, 3, 2, 3] becomes
            // [2, 5, 7, 10], so block i spans from intWork[i - 1] up to intWork[i].
            j = 1;
            for (; j <= lastSubproblem; j++)
            {
                intWork[j] += intWork[(j - 1)];
            }

            //
            // Construct the rank-one modified subproblems
            //
            splitCount = lastSubproblem;
            i = 0;
            for (; i < splitCount; i++)
            {
                submatrix = intWork[i];
                previous = submatrix - 1;
                diagonal[previous] = Extreme.Mathematics.Operations<A>.Subtract(diagonal[previous], Extreme.Mathematics.Operations<A>.Abs.Invoke(offDiagonal[previous]));
                diagonal[submatrix] = Extreme.Mathematics.Operations<A>.Subtract(diagonal[submatrix], Extreme.Mathematics.Operations<A>.Abs.Invoke(offDiagonal[previous]));
            }

            // The merged 1-based order of every block lives in intWork from 4n + 3.
            indexQIndex = (4 * n + 3);

            //
            // Set up the workspace layout
            //
            logN = Extreme.Mathematics.Operations<A>.Divide(Extreme.Mathematics.Operations<A>.Log.Invoke(Extreme.Mathematics.Operations<A>.FromInt32(n)), Extreme.Mathematics.Operations<A>.Log.Invoke(two));
            levels = Extreme.Mathematics.Operations<A>.ToInt32.Invoke(logN);
            if ((int)Extreme.Mathematics.Elementary.Pow((double)2, (double)levels) < n)
            {
                levels++;
            }

            if ((int)Extreme.Mathematics.Elementary.Pow((double)2, (double)levels) < n)
            {
                levels++;
            }

            // Layout of intWork after indexQ: permutation pointers, permutations (n * levels
            // each), Q pointers (n + 2), Givens pointers, then Givens column pairs. For example, n
            // = 10 and levels = 4 give offsets 53, 93, 133, 145 and 185.
            permutationPointerIndex = (indexQIndex + n);
            permutationIndex = (permutationPointerIndex + (n * levels));
            qPointerIndex = (permutationIndex + (n * levels));
            givensPointerIndex = (qPointerIndex + n + 2);
            givensColumnIndex = (givensPointerIndex + (n * levels));
            // These offsets are into realWork, not intWork. Givens numbers start at 0, the packed
            // Q blocks start at 2 * n * levels, and scratch follows n^2 + 1 later. For example,
            // with n = 10 that is 80 and 181.
            givensNumberIndex = 0;
            qStoreIndex = (givensNumberIndex + (2 * n * levels));
            workIndex = qStoreIndex + (int)Extreme.Mathematics.Elementary.Pow((double)n, 2) + 1;
            // Starting at -1 covers slots 0 through lastSubproblem + 1. Every pointer is 1-based,
            // so 1 means the start of its store.
            i = -1;
            for (; i <= lastSubproblem; i++)
            {
                intWork[permutationPointerIndex + i + 1] = 1;
                intWork[givensPointerIndex + i + 1] = 1;
            }

            intWork[qPointerIndex] = 1;

            //
            // Solve each subproblem
            //
            current = 0;
            // i = -1 stands for the first block, which begins at 0 and has no earlier end offset.
            i = -1;
            for (; i < splitCount; i++)
            {
                if (i + 1 == 0)
                {
                    submatrix = 0;
                    matrixSize = intWork[0];
                }
                else
                {
                    submatrix = intWork[i];
                    matrixSize = intWork[i + 1] - intWork[i];
                }

                // current counts the blocks solved so far and selects that block's Q pointer. One
                // is subtracted because the pointers are 1-based.
                storeOffset = qStoreIndex + intWork[qPointerIndex + current] - 1;

                // The 'I' request solves the block's tridiagonal matrix from scratch and leaves
                // its real eigenvectors as a square block in realWork at storeOffset. realWork
                // from 0 serves as scratch.
                Extreme.ManagedLapack<A>.Dsteqr('I', matrixSize, diagonal.From(submatrix), offDiagonal.From(submatrix), realWork.AsArray2DFrom(storeOffset, matrixSize), realWork, out info);
                // Multiplies this block's columns of the input vectors by the real eigenvector
                // block and writes them into the same columns of qStore. From here on, qStore
                // holds the working vectors.
                Extreme.ManagedLapack<A>.Zlacrm(qSize, matrixSize, eigenvectors.From(0, submatrix), realWork.AsArray2DFrom(storeOffset, matrixSize), qStore.From(0, submatrix), realWork.From(workIndex));
                // For the sizes [2, 3, 2, 3], the Q pointers become 1, 5, 14, 18 and 27. The last
                // value is where the first merge stores its block.
                intWork[qPointerIndex + current + 1] = intWork[qPointerIndex + current] + (int)Extreme.Mathematics.Elementary.Pow((double)matrixSize, 2);
                current++;
                // The check comes after the pointer update, so a failed block still advances the
                // pointers before the method returns.
                if (info > 0)
                {
                    info = (((submatrix + 1) * (n + 1)) + submatrix + matrixSize);
                    return;
                }

                // Each block's order starts as the local 1-based sequence 1..size, so Zlaed7 sees
                // each half as already sorted in place.
                k = 1;
                j = submatrix;
                while (j < intWork[i + 1])
                {
                    intWork[indexQIndex + j] = k;
                    k++;
                    j++;
                }
            }

            //
            // Merge adjacent pairs of subproblems
            //
            currentLevel = 1;
            // Each pass merges pairs and halves the block count. For example, with ends [2, 5, 7,
            // 10], the first pass makes [5, 10] and the second makes [10].
            while ((lastSubproblem + 1) > 1)
            {
                lastPair = lastSubproblem + -1;
                i = -1;
                for (; i < lastPair; i += 2)
                {
                    // The first pair reads its sizes straight from the first two end offsets.
                    // Later pairs take the difference of ends two apart.
                    if (i + 1 == 0)
                    {
                        submatrix = 0;
                        matrixSize = intWork[1];
                        halfSize = intWork[0];
                        currentProblem = 0;
                    }
                    else
                    {
                        submatrix = intWork[i];
                        matrixSize = intWork[i + 2] - intWork[i];
                        // The split gave floor(x / 2) to the left child, so halving the merged
                        // size again finds the same cut. For example, 5 gives a halfSize of 2.
                        halfSize = matrixSize / 2;
                        currentProblem++;
                    }

                    // rho is the off-diagonal entry removed at this cut. The vectors of this pair
                    // live in qStore. The column of the eigenvectors argument at submatrix serves
                    // only as complex scratch, and intWork past the end offsets serves as integer
                    // scratch.
                    Extreme.ManagedLapack<A>.Zlaed7(matrixSize, halfSize, qSize, levelCount, currentLevel, currentProblem, diagonal.From(submatrix), qStore.From(0, submatrix), offDiagonal[submatrix + halfSize - 1], intWork.From(indexQIndex + submatrix), realWork.From(qStoreIndex), intWork.From(qPointerIndex), intWork.From(permutationPointerIndex), intWork.From(permutationIndex), intWork.From(givensPointerIndex), intWork.AsArray2DFrom(givensColumnIndex, 2), realWork.AsArray2DFrom(givensNumberIndex, 2), eigenvectors.Column(submatrix), realWork.From(workIndex), intWork
                        .From(lastSubproblem + 1), out info);

                    // Zlaed7 reports its failure through info, and the driver re-encodes it with
                    // the merged block's start and size.
                    if (info > 0)
                    {
                        info = (((submatrix + 1) * (n + 1)) + submatrix + matrixSize);
                        return;
                    }

                    // Compacts the end offsets so pair p's end sits at slot p. The writes only
                    // reach slots below the next pair's i, so offsets not yet read stay intact.
                    intWork[((i + 1) / 2)] = intWork[(i + 2)];
                }

                // For example, lastSubproblem goes 3 to 1 to 0 across the passes, and currentLevel
                // rises with each pass.
                lastSubproblem = (((lastSubproblem + 1) / 2) - 1);
                currentLevel++;
            }

            //
            // Permute eigenvalues back
            //
            i = 0;
            // After the last merge, indexQ gives the sorted order. Eigenvalues are staged in
            // realWork because diagonal is still being read, and each column is copied from qStore
            // into its sorted place.
            for (; i < n; i++)
            {
                j = intWork[indexQIndex + i] - 1;
                realWork[i] = diagonal[j];

                linearAlgebra.Copy(qSize, (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)qStore.Column(j), (Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>>)eigenvectors.Column(i));
            }

            // Copies the staged eigenvalues back so diagonal holds them in the same order as the
            // copied columns.
            linearAlgebra.Copy(n, (Extreme.Collections.ArraySlice<A>)realWork, (Extreme.Collections.ArraySlice<A>)diagonal);
        }

        /// <summary>
        /// Multiplies a complex matrix by a sequence of real plane rotations. With Left, each
        /// rotation mixes two rows and there are rows - 1 rotations. With Right, each mixes two
        /// columns and there are columns - 1 rotations. Pivot 'V' pairs neighbours i and i+1, 'T'
        /// pairs the first with i, and 'B' pairs i with the last. Direction 'F' applies them from
        /// low to high index and 'B' from high to low.
        /// </summary>
        public static void Zlasr(Extreme.Mathematics.MatrixOperationSide side, char pivot, char direction, int rows, int columns, Extreme.Collections.Array1D<A> cosines, Extreme.Collections.Array1D<A> sines, Extreme.Collections.Array2D<Extreme.Mathematics.Complex<A>> matrix)
        {
            // General scalars
            A one = Extreme.Mathematics.Operations<A>.One;
            A zero = Extreme.Mathematics.Operations<A>.Zero;

            // Inner loop counter
            int j = 0;

            // Error code
            int info = 0;

            // Rotation index
            int i = 0;

            // Cosine and sine of the current rotation
            A cosine = Extreme.Mathematics.Operations<A>.Zero;
            A sine = Extreme.Mathematics.Operations<A>.Zero;

            // Temporary storage
            Extreme.Mathematics.Complex<A> temp = Extreme.Mathematics.Complex<A>.Zero;
            // Unlike the other routines, errors here are positive codes: 1 side, 2 pivot, 3
            // direction, 4 rows, 5 columns, 9 leading dimension.
            int leadingDimension = matrix.LeadingDimension;
            info = 0;
            if (side != Extreme.Mathematics.MatrixOperationSide.Left && side != Extreme.Mathematics.MatrixOperationSide.Right)
            {
                info = 1;
            }
            else if (pivot != 'V' && pivot != 'T' && pivot != 'B')
            {
                info = 2;
            }
            else if (direction != 'F' && direction != 'B')
            {
                info = 3;
            }
            else if (rows < 0)
            {
                info = 4;
            }
            else if (columns < 0)
            {
                info = 5;
            }
            else if (leadingDimension < System.Math.Max(1, rows))
            {
                info = 9;
            }

            if (info != 0)
            {
                Extreme.Mathematics.LinearAlgebra.Implementation.ManagedLapack.ReportError("ZLASR ", info);
                return;
            }

            // With no rows or no columns, nothing is read from cosines or sines.
            if (rows == 0 || columns == 0)
            {
                return;
            }

            if (side == Extreme.Mathematics.MatrixOperationSide.Left)
            {
                //
                // Form  P * A
                //
                if (pivot == 'V')
                {
                    //
                    // Plane rotation matrix
                    //
                    if (direction == 'F')
                    {
                        //
                        // Forward sweep
                        //
                        i = 0;
                        // Rotation i mixes rows i and i+1 and uses cosines[i] and sines[i], for i
                        // up to rows - 2.
                        for (; i <= (rows - 2); i++)
                        {
                            Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> row = matrix.Row(i);
                            cosine = cosines[i];
                            sine = sines[i];
                            // A pair with cosine 1 and sine 0 is the identity, so the row loop is
                            // skipped.
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < columns; j++)
                            {
                                // The old value of row i+1 is kept because both new entries need
                                // the originals. For example, cosine 0 and sine 1 set row i+1 to
                                // minus row i and row i to the old row i+1.
                                temp = matrix[(i + 1), j];
                                matrix[(i + 1), j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, row[j]));
                                row[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, row[j]));
                            }
                        }
                    }
                    else if (direction == 'B')
                    {
                        //
                        // Backward sweep
                        //
                        i = (rows - 2);
                        // Order matters because consecutive rotations share a row, so applying
                        // them backward gives a different product from applying them forward.
                        for (; i >= 0; i--)
                        {
                            // Data view
                            Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> row = matrix.Row(i);
                            cosine = cosines[i];
                            sine = sines[i];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < columns; j++)
                            {
                                // Temporary storage
                                temp = matrix[(i + 1), j];
                                matrix[(i + 1), j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, row[j]));

                                // [C,S]' * [X(I),X(I+1)]
                                row[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, row[j]));
                            }
                        }
                    }
                }
                else if (pivot == 'T')
                {
                    //
                    // Plane rotation matrix
                    //
                    if (direction == 'F')
                    {
                        //
                        // Forward sweep
                        //
                        i = 1;
                        // Rotation i mixes row i with row 0 and uses the pair at index i - 1.
                        for (; i < rows; i++)
                        {
                            Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> row = matrix.Row(i);
                            cosine = cosines[i - 1];
                            sine = sines[i - 1];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < columns; j++)
                            {
                                // Row 0 collects every rotation in turn, so after each step it
                                // already holds the earlier updates.
                                temp = row[j];
                                row[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, matrix[0, j]));
                                matrix[0, j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, matrix[0, j]));
                            }
                        }
                    }
                    else if (direction == 'B')
                    {
                        //
                        // Backward sweep
                        //
                        i = (rows - 1);
                        for (; i >= 1; i--)
                        {
                            // Data view
                            Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> row = matrix.Row(i);
                            cosine = cosines[i - 1];
                            sine = sines[i - 1];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < columns; j++)
                            {
                                // Temporary storage
                                temp = row[j];
                                row[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, matrix[0, j]));

                                // [C,S]' * [X(I),X(I+1)]
                                matrix[0, j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, matrix[0, j]));
                            }
                        }
                    }
                }
                else if (pivot == 'B')
                {
                    //
                    // Plane rotation matrix
                    //
                    if (direction == 'F')
                    {
                        //
                        // Forward sweep
                        //
                        i = 0;
                        // Rotation i mixes row i with the last row, rows - 1, using cosines[i].
                        for (; i <= (rows - 2); i++)
                        {
                            // Data view
                            Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> row = matrix.Row(i);
                            cosine = cosines[i];
                            sine = sines[i];
                            // This test runs the update only for a non-identity pair, which is the
                            // same rule the other branches express with continue.
                            if (Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) ||
                                Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                j = 0;
                                for (; j < columns; j++)
                                {
                                    temp = row[j];
                                    row[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                        Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, matrix[(rows - 1), j]),
                                        Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp));
                                    // The last row is read again after row i is written, so the
                                    // old row i value comes from temp.
                                    matrix[(rows - 1), j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                        Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, matrix[(rows - 1), j]),
                                        Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp));
                                }
                            }
                        }
                    }
                    else if (direction == 'B')
                    {
                        //
                        // Backward sweep
                        //
                        i = (rows - 2);
                        // Here the last row accumulates the rotations from high i to low i.
                        for (; i >= 0; i--)
                        {
                            // Data view
                            Extreme.Collections.ArraySlice<Extreme.Mathematics.Complex<A>> row = matrix.Row(i);
                            cosine = cosines[i];
                            sine = sines[i];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < columns; j++)
                            {
                                // Temporary storage
                                temp = row[j];
                                row[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, matrix[(rows - 1), j]),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp));

                                matrix[(rows - 1), j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, matrix[(rows - 1), j]),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp));
                            }
                        }
                    }
                }
            }
            else if (side == Extreme.Mathematics.MatrixOperationSide.Right)
            {
                //
                // Form  A * P'
                //
                if (pivot == 'V')
                {
                    //
                    // Plane rotation matrix
                    //
                    if (direction == 'F')
                    {
                        //
                        // Forward sweep
                        //
                        i = 0;
                        // Rotation i mixes columns i and i+1 and uses cosines[i] for i up to
                        // columns - 2, with the same formulas as the left case.
                        for (; i <= (columns - 2); i++)
                        {
                            Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> column = matrix.Column(i);
                            cosine = cosines[i];
                            sine = sines[i];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < rows; j++)
                            {
                                // temp keeps the old column i+1 entry, because column i's update
                                // needs it.
                                temp = matrix[j, (i + 1)];
                                matrix[j, (i + 1)] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, column[j]));
                                column[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, column[j]));
                            }
                        }
                    }
                    else if (direction == 'B')
                    {
                        //
                        // Backward sweep
                        //
                        i = (columns - 2);
                        // The same neighbour rotations are applied from the last pair back to the
                        // first.
                        for (; i >= 0; i--)
                        {
                            // Data view
                            Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> column = matrix.Column(i);
                            cosine = cosines[i];
                            sine = sines[i];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < rows; j++)
                            {
                                // Temporary storage
                                temp = matrix[j, (i + 1)];
                                matrix[j, (i + 1)] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, column[j]));

                                column[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, column[j]));
                            }
                        }
                    }
                }
                else if (pivot == 'T')
                {
                    //
                    // Plane rotation matrix
                    //
                    if (direction == 'F')
                    {
                        //
                        // Forward sweep
                        //
                        i = 1;
                        // Rotation i mixes column i with column 0 and uses the pair at index i -
                        // 1.
                        for (; i < columns; i++)
                        {
                            Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> column = matrix.Column(i);
                            cosine = cosines[i - 1];
                            sine = sines[i - 1];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < rows; j++)
                            {
                                temp = column[j];
                                column[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, matrix[j, 0]));
                                // Column 0 carries each earlier rotation into the next step.
                                matrix[j, 0] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, matrix[j, 0]));
                            }
                        }
                    }
                    else if (direction == 'B')
                    {
                        //
                        // Backward sweep
                        //
                        i = (columns - 1);
                        // The backward sweep folds columns into column 0 from the last column down
                        // to column 1.
                        for (; i >= 1; i--)
                        {
                            // Data view
                            Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> column = matrix.Column(i);
                            cosine = cosines[i - 1];
                            sine = sines[i - 1];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < rows; j++)
                            {
                                // Temporary storage
                                temp = column[j];
                                column[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, matrix[j, 0]));

                                // [C,S]' * [X(I),X(I+1)]
                                matrix[j, 0] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, matrix[j, 0]));
                            }
                        }
                    }
                }
                else if (pivot == 'B')
                {
                    //
                    // Plane rotation matrix
                    //
                    if (direction == 'F')
                    {
                        //
                        // Forward sweep
                        //
                        i = 0;
                        // Rotation i mixes column i with the last column, columns - 1, using
                        // cosines[i].
                        for (; i <= (columns - 2); i++)
                        {
                            Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> column = matrix.Column(i);
                            cosine = cosines[i];
                            sine = sines[i];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < rows; j++)
                            {
                                temp = column[j];
                                column[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, matrix[j, (columns - 1)]),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp));
                                // The last column's new value uses the old column i entry kept in
                                // temp.
                                matrix[j, (columns - 1)] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, matrix[j, (columns - 1)]),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp));
                            }
                        }
                    }
                    else if (direction == 'B')
                    {
                        //
                        // Backward sweep
                        //
                        i = (columns - 2);
                        // The last column accumulates these rotations from high i to low i.
                        for (; i >= 0; i--)
                        {
                            // Data view
                            Extreme.Collections.Array1D<Extreme.Mathematics.Complex<A>> column = matrix.Column(i);
                            cosine = cosines[i];
                            sine = sines[i];
                            if (!Extreme.Mathematics.Operations<A>.NotEqualTo(cosine, one) &&
                                !Extreme.Mathematics.Operations<A>.NotEqualTo(sine, zero))
                            {
                                continue;
                            }

                            j = 0;
                            for (; j < rows; j++)
                            {
                                temp = column[j];
                                column[j] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Add(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, matrix[j, (columns - 1)]),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, temp));
                                matrix[j, (columns - 1)] = Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Subtract(
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)cosine, matrix[j, (columns - 1)]),
                                    Extreme.Mathematics.Operations<Extreme.Mathematics.Complex<A>>.Multiply((Extreme.Mathematics.Complex<A>)sine, temp));
                            }
                        }
                    }
                }
            }
        }
    }
}
