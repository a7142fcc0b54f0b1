/*
 * Fills runs of empty slices in a binary volume by interpolating between the shapes on the set
 * slices at either end of each run. Both MorphologicalContourInterpolation overloads scan slices
 * along the axis normal to the chosen plane. At each gap they split the two bounding slices into
 * 8-connected islands with GetIslands, and for every pair of islands build in-between masks by
 * repeatedly inserting Interpolate results between neighbours. Interpolate aligns two islands by
 * centroid, grows their overlap toward each one with Transition, and shifts the combined middle
 * mask halfway. Results are ORed into the volume, so set voxels are never cleared; one overload
 * uses raw bytes behind a vtkImageData scalar pointer, the other Image4DBool's slice methods per
 * SizeT index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Kitware.VTK;
using Mice.Nodes;

namespace Mice.Types
{
    /// <summary>
    /// Holds only static helpers; masks are bool[,] arrays the size of one slice, indexed by the
    /// plane's first in-plane axis, then its second.
    /// </summary>
    static class Image4DProcessor
    {
        /// <summary>
        /// Works in place on a volume whose scalars are read and written as one byte per voxel, any
        /// non-zero byte counting as set; node, when given, gets one progress step per slice the
        /// gap search advances over.
        /// </summary>
        public static void MorphologicalContourInterpolation(vtkImageData image, Image4D.ImagePlane plane, Node node = null)
        {
            int[] diim = image.GetDimensions();
            int sizeX = diim[0];
            int sizeY = diim[1];
            int sizeZ = diim[2];

            //Check if is empty
            int sizeT = 0;
            // sizeT is the number of slices along the plane's normal: Z for XY, Y for XZ, X for
            // YZ; an unmatched plane leaves it 0 and nothing is done.
            switch (plane)
            {
                case Image4D.ImagePlane.XY: 
                    sizeT = diim[2];  
                    break;
                case Image4D.ImagePlane.XZ: 
                    sizeT = diim[1];
                    break;
                case Image4D.ImagePlane.YZ: 
                    sizeT = diim[0];
                    break;
            }

            // Every later read and write indexes this pointer directly in bytes.
            IntPtr framePointer = image.GetScalarPointer();
            // Emptiness is computed once up front and never updated, so slices filled later are
            // not treated as new region boundaries.
            bool[] slicesNotEmpty = new bool[sizeT];
            for (int t = 0; t < sizeT; t++)
            {
                slicesNotEmpty[t] = !IsEmpty(framePointer, t, plane, sizeX, sizeY, sizeZ);
            }
            if (node != null)
                node.SetMaxProgressSteps(sizeT);
            // Stops at sizeT - 1 because the test reads t + 1. A region only starts at a set slice
            // followed by an empty one, so empty slices before the first set slice are never
            // filled.
            for (int t = 0; t < sizeT - 1; t++)
            {
                //Start of region
                if (slicesNotEmpty[t] && !slicesNotEmpty[t + 1])
                {
                    int startSlice = t;
                    // t now points at the first empty slice of the gap.
                    t++;
                    if (node != null) node.ProgressStep();
                    //Find end of region
                    while(t < sizeT)
                    {
                        if (slicesNotEmpty[t])
                        {
                            //End of region
                            int endSlice = t;
                            bool[,] a = GetSlice(framePointer, startSlice, plane, sizeX, sizeY, sizeZ);
                            bool[,] b = GetSlice(framePointer, endSlice, plane, sizeX, sizeY, sizeZ);
                            // Count of empty slices strictly between the two ends, e.g. start 3
                            // and end 7 give 3.
                            int numslices = endSlice - startSlice - 1;

                            //Get islands
                            var ai = GetIslands(a);
                            var bi = GetIslands(b);

                            //Get steps for interpolation
                            int numSteps = 0;
                            int steps = 0;
                            // Finds the smallest steps with 2^steps + 1 >= numslices + 2, the
                            // masks needed to cover both ends and the gap. numslices 3 ends at
                            // steps 2 (5 masks); numslices 4 needs steps 3 (9 masks).
                            while (numSteps < numslices + 2)
                            {
                                steps++;
                                numSteps = (int)(Math.Pow(2, steps) + 1);
                            }

                            // Every island of the start slice is paired with every island of the
                            // end slice, and every pair's result is ORed into the same gap.
                            foreach (var r in ai)
                            {
                                // Pairs run concurrently into one buffer; each write only sets a
                                // byte to 1, so the results add up as a union.
                                Parallel.ForEach(bi, (rr, state) => {
                                    var subimages = new List<bool[,]>();

                                    int cs = 0;
                                    subimages.Add(Clone(r));
                                    subimages.Add(Clone(rr));

                                    // Each pass puts an Interpolate result between every adjacent
                                    // pair, growing the list 2, 3, 5, 9 to 2^steps + 1 masks; the
                                    // first and last entries stay the clones of the two islands.
                                    while (cs < steps)
                                    {
                                        var newsubimage = new List<bool[,]>();
                                        newsubimage.Add(subimages[0]);
                                        //Add interpolated
                                        for (int s = 0; s < subimages.Count - 1; s++)
                                        {
                                            newsubimage.Add(Interpolate(subimages[s], subimages[s + 1]));
                                            newsubimage.Add(subimages[s + 1]);
                                        }

                                        subimages = newsubimage;
                                        cs++;
                                    }

                                    //Resample to the number of slices

                                    double offset = (numslices + 2) / (double)subimages.Count;
                                    
                                    // Resampling steps through the masks with stride (numslices +
                                    // 2) / count and writes a mask only when the floored position
                                    // reaches a new slice. With numslices 4 and 9 masks the stride
                                    // is 6/9, floors run 0,0,1,2,2,3,4,4,5, so masks 0,2,3,5,6,8
                                    // go to offsets 0 to 5; offsets 0 and 5 are the end slices,
                                    // which get their own island ORed back.
                                    double cr = 0;
                                    int prev = -1;

                                    for (int p = 0; p < subimages.Count; p++)
                                    {
                                        int slice = (int)Math.Floor(cr);
                                        if (slice != prev)
                                        {
                                            prev = slice;
                                            int rslice = slice + startSlice;
                                            UnionSlice(framePointer, rslice, subimages[p], plane, sizeX, sizeY, sizeZ);
                                        }
                                        cr += offset;
                                    }

                                    return;
                                }); //Parallel
                            }

                            // Step back so the for loop's increment lands on endSlice again,
                            // letting that slice start the next region.
                            t--;
                            break;
                        }
                        t++;
                        if (node != null) node.ProgressStep();
                    }
                }
            }
        }

        /// <summary>
        /// ORs a mask into one slice of the byte buffer: set cells write 1 and clear cells leave
        /// the voxel as it was. The mask is indexed [x,y], [x,z] or [y,z] and must cover the
        /// slice's two extents.
        /// </summary>
        public static void UnionSlice(IntPtr framePointer, int slice, bool[,] data, Image4D.ImagePlane plane, int SizeX, int SizeY, int SizeZ)
        {
            int countXY = SizeX * SizeY;

            switch (plane)
            {
                case Image4D.ImagePlane.XY:
                    
                    for (int x = 0; x < SizeX; x++)
                    {
                        for (int y = 0; y < SizeY; y++)
                        {
                            if (data[x, y])
                            {
                                SetVoxelAsByte(framePointer, x, y, slice, 1, SizeX, countXY);
                            }
                        }
                    }
                    break;
                case Image4D.ImagePlane.XZ:
                    
                    for (int x = 0; x < SizeX; x++)
                    {
                        for (int z = 0; z < SizeZ; z++)
                        {
                            if (data[x, z])
                            {
                                SetVoxelAsByte(framePointer, x, slice, z, 1, SizeX, countXY);
                            }
                        }
                    }

                    break;
                case Image4D.ImagePlane.YZ:
                    
                    for (int y = 0; y < SizeY; y++)
                    {
                        for (int z = 0; z < SizeZ; z++)
                        {
                            if (data[y, z])
                            {
                                SetVoxelAsByte(framePointer, slice, y, z, 1, SizeX, countXY);
                            }
                        }
                    }

                    break;
                default:
                    throw new Exception("Unknown image plane.");
            }
        }

        //image is 3D
        public static bool[,] GetSlice(IntPtr framePointer, int slice, Image4D.ImagePlane plane, int SizeX, int SizeY, int SizeZ)
        {
            // Copies one slice into a new mask sized to the plane's two in-plane extents; an
            // unrecognised plane falls through to the exception.
            int countXY = SizeX * SizeY;

            switch (plane)
            {
                case Image4D.ImagePlane.XY:
                    bool[,] rxy = new bool[SizeX, SizeY];
                    for (int x = 0; x < SizeX; x++)
                    {
                        for (int y = 0; y < SizeY; y++)
                        {
                            rxy[x, y] = GetVoxelBool(framePointer, x, y, slice, SizeX, countXY);
                        }
                    }
                    return rxy;
                case Image4D.ImagePlane.XZ:
                    bool[,] rxz = new bool[SizeX, SizeZ];
                    for (int x = 0; x < SizeX; x++)
                    {
                        for (int z = 0; z < SizeZ; z++)
                        {
                            rxz[x, z] = GetVoxelBool(framePointer, x, slice, z, SizeX, countXY);
                        }
                    }
                    return rxz;
                case Image4D.ImagePlane.YZ:
                    bool[,] ryz = new bool[SizeY, SizeZ];
                    for (int y = 0; y < SizeY; y++)
                    {
                        for (int z = 0; z < SizeZ; z++)
                        {
                            ryz[y, z] = GetVoxelBool(framePointer, slice, y, z, SizeX, countXY);
                        }
                    }
                    return ryz;
            }
            throw new Exception("Unknown image plane.");
        }

        /// <summary>
        /// Byte offset x + y*sizeX + z*countXY assumes one byte per voxel with X varying fastest,
        /// then Y, then Z; for a 10 by 20 slice, voxel (2,3,4) is at 2 + 30 + 800 = 832.
        /// </summary>
        public static void SetVoxelAsByte(IntPtr framePointer, int x, int y, int z, byte b, int sizeX, int countXY)
        {
            System.Runtime.InteropServices.Marshal.WriteByte(framePointer, x + y * sizeX + z * countXY, b);
        }

        /// <summary>
        /// Same layout as SetVoxelAsByte; any non-zero byte counts as set.
        /// </summary>
        public static bool GetVoxelBool(IntPtr framePointer, int x, int y, int z, int sizeX, int countXY)
        {
            return System.Runtime.InteropServices.Marshal.ReadByte(framePointer, x + y * sizeX + z * countXY) > 0;
        }

        /// <summary>
        /// Returns false at the first set voxel found, and reports an unrecognised plane as empty.
        /// </summary>
        private static bool IsEmpty(IntPtr framePointer, int slice, Image4D.ImagePlane plane, int sx, int sy, int sz)
        {
            int countXY = sx * sy;

            switch (plane)
            {
                case Image4D.ImagePlane.XY:
                    
                    for (int x = 0; x < sx; x++)
                    {
                        for (int y = 0; y < sy; y++)
                        {
                            if (GetVoxelBool(framePointer, x, y, slice, sx, countXY))
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                case Image4D.ImagePlane.XZ:

                    for (int x = 0; x < sx; x++)
                    {
                        for (int z = 0; z < sz; z++)
                        {
                            if (GetVoxelBool(framePointer, x, slice, z, sx, countXY))
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                case Image4D.ImagePlane.YZ:
                    
                    for (int y = 0; y < sy; y++)
                    {
                        for (int z = 0; z < sz; z++)
                        {
                            if (GetVoxelBool(framePointer, slice, y, z, sx, countXY))
                            {
                                return false;
                            }
                        }
                    }

                    return true;
            }

            return true;
        }

        /// <summary>
        /// Runs the same gap filling over an Image4DBool, once for each index c from 0 to
        /// image.SizeT - 1; the progress maximum is sizeC * sizeT, though steps are only taken
        /// while searching gaps.
        /// </summary>
        public static void MorphologicalContourInterpolation(Image4DBool image, Image4D.ImagePlane plane, Node node = null)
        {
            int sizeT = 0;
            // sizeC takes the image's SizeT, while sizeT here is the slice count along the plane's
            // normal.
            int sizeC = image.SizeT;
            switch (plane)
            {
                case Image4D.ImagePlane.XY:
                    sizeT = image.SizeZ;
                    break;
                case Image4D.ImagePlane.XZ:
                    sizeT = image.SizeY;
                    break;
                case Image4D.ImagePlane.YZ:
                    sizeT = image.SizeX;
                    break;
            }

            // Shared across c; every entry is overwritten at the start of each pass.
            bool[] slicesNotEmpty = new bool[sizeT];

            if (node != null)
                node.SetMaxProgressSteps(sizeC * sizeT);

            for (int c = 0; c < sizeC; c++)
            {
                for (int t = 0; t < sizeT; t++)
                {
                    slicesNotEmpty[t] = !image.IsEmpty(t, c, plane);
                }
                // Region search matches the vtkImageData overload: a set slice followed by an
                // empty one starts a gap, and the t-- below lets endSlice begin the next one.
                for (int t = 0; t < sizeT - 1; t++)
                {
                    //Start of region
                    if (slicesNotEmpty[t] && !slicesNotEmpty[t + 1])
                    {
                        int startSlice = t;
                        t++;
                        if (node != null) node.ProgressStep();
                        //Find end of region
                        while (t < sizeT)
                        {
                            if (slicesNotEmpty[t])
                            {
                                //End of region
                                int endSlice = t;
                                bool[,] a = image.GetSlice(startSlice, c, plane);
                                bool[,] b = image.GetSlice(endSlice, c, plane);
                                int numslices = endSlice - startSlice - 1;

                                //Get islands
                                var ai = GetIslands(a);
                                var bi = GetIslands(b);

                                //Get steps for interpolation
                                int numSteps = 0;
                                int steps = 0;
                                while (numSteps < numslices + 2)
                                {
                                    steps++;
                                    numSteps = (int)(Math.Pow(2, steps) + 1);
                                }

                                //Foreach island
                                foreach (var r in ai)
                                {
                                    //Process island given islands from slices
                                    Parallel.ForEach(bi, (r2, state) =>
                                    {
                                        var subimages = new List<bool[,]>();

                                        int cs = 0;
                                        subimages.Add(Clone(r));
                                        subimages.Add(Clone(r2));

                                        //Do n steps of interpolation. There are 2^n-1 slices 
                                        while (cs < steps)
                                        {
                                            // After n passes the list holds 2^n + 1 masks,
                                            // counting both islands.
                                            var newsubimage = new List<bool[,]>();
                                            newsubimage.Add(subimages[0]);
                                            //Add interpolated
                                            for (int s = 0; s < subimages.Count - 1; s++)
                                            {
                                                newsubimage.Add(Interpolate(subimages[s], subimages[s + 1]));
                                                newsubimage.Add(subimages[s + 1]);
                                            }

                                            subimages = newsubimage;
                                            cs++;
                                        }

                                        //Resample to the number of slices
                                        double offset = (numslices + 2) / (double)subimages.Count;
                                        double cr = 0;
                                        int prev = -1;
                                        for (int p = 0; p < subimages.Count; p++)
                                        {
                                            int slice = (int)Math.Floor(cr);
                                            if (slice != prev)
                                            {
                                                prev = slice;
                                                int rslice = slice + startSlice;

                                                // Several pairs call this concurrently for the same
                                                // c and gap.
                                                image.UnionSlice(rslice, c, subimages[p], plane);
                                            }
                                            cr += offset;
                                        }

                                        return;
                                    }); //Parallel
                                }

                                t--;
                                break;
                            }
                            t++;
                            if (node != null) node.ProgressStep();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one in-between mask for two islands of equal array size by aligning their
        /// centroids, growing their overlap toward each island, pairing the two growth sequences,
        /// taking the middle entry and moving it halfway between the original positions.
        /// </summary>
        static bool[,] Interpolate(bool[,] island1, bool[,] island2)
        {
            //Get centroids
            var centroid1 = GetCentroid(island1, out int count1);
            var centroid2 = GetCentroid(island2, out int count2);

            //Get smallest offset
            int offsetx = centroid1[0] - centroid2[0];
            int offsety = centroid1[1] - centroid2[1];
            int cx = -(offsetx / 2);
            int cy = -(offsety / 2);

            //Check for cropped

            bool[,] smallest = island1;
            var bic1 = Offset(offsetx, offsety, island2, out bool cropped);
            // If aligning island2 pushed pixels off the mask, the roles swap: island1 is moved
            // onto island2's centroid, island2 becomes the anchor, and the halfway shift is
            // flipped; the cropped flag from this second move is not acted on.
            if (cropped)
            {
                smallest = island2;

                int offsetx2 = centroid2[0] - centroid1[0];
                int offsety2 = centroid2[1] - centroid1[1];
                cx = -(offsetx2 / 2);
                cy = -(offsety2 / 2);
                bic1 = Offset(offsetx2, offsety2, island1, out cropped);
            }

            //Then get intersection
            var intersection = And(smallest, bic1);

            //Transition between the current result and the target
            var r1 = Transition(intersection, smallest);

            //Transition between the current result and the target
            var r2 = Transition(intersection, bic1);

            //Combine both transitions
            bool[,] finalres = new bool[1,1];
            int count = 0;
            // r1 grows from the overlap to the anchored island, r2 from the overlap to the moved
            // one. The longer list keeps its length and its entries are ORed with the other's in
            // reverse, so one growth's start meets the other's end. The middle index is Count/2 by
            // integer division before Math.Round: 7 and 6 entries both give index 3.
            if (r1.Count > r2.Count)
            {
                for (int i = 0; i < r2.Count; i++)
                {
                    r1[r1.Count - 1 - i] = Or(r1[r1.Count - 1 - i], r2[i], out count);
                }
                finalres = r1[(int)Math.Round((double)(r1.Count / 2))];
            }
            else if (r2.Count >= r1.Count)
            {
                for (int i = 0; i < r1.Count; i++)
                {
                    r2[i] = Or(r2[i], r1[r1.Count - 1 - i], out count);
                }
                finalres = r2[(int)Math.Round((double)(r2.Count / 2))];
            }

            // Moves the chosen mask halfway between the two centroids; pixels pushed outside are
            // dropped.
            return Offset(cx, cy, finalres, out cropped);
        }

        /// <summary>
        /// Returns the stages of an 8-connected breadth-first growth from intersection into goal.
        /// Entries 0 and 1 both equal intersection, since the first wave only re-sets its own
        /// pixels; each later entry adds one more ring of reachable goal pixels. Goal pixels not
        /// connected to intersection are never added, and an empty intersection gives two empty
        /// entries.
        /// </summary>
        static List<bool[,]> Transition(bool[,] intersection, bool[,] goal)
        {
            List<bool[,]> transition = new List<bool[,]>();
            // Records every neighbour already tested, in goal or not, so no pixel is queued twice
            // or tested again in a later wave.
            var marked = CloneEmpty(intersection);

            transition.Add(Clone(intersection));
            int sX = goal.GetLength(0);
            int sY = goal.GetLength(1);
            bool done = false;
            Queue<int[]> tempqueue = new Queue<int[]>();
            for (int x = 0; x < sX; x++)
            {
                for (int y = 0; y < sY; y++)
                {
                    if (intersection[x, y])
                    {
                        tempqueue.Enqueue(new int[] { x, y });
                    }
                }
            }
            while (!done)
            {
                // Each wave edits a copy of the last stage, so earlier entries stay unchanged.
                var current = Clone(transition[transition.Count - 1]);

                Queue<int[]> newqueue = new Queue<int[]>();

                while (tempqueue.Count > 0)
                {
                    var point = tempqueue.Dequeue();
                    var x = point[0];
                    var y = point[1];

                    int xplus = x + 1;
                    int yplus = y + 1;

                    int xnegative = x - 1;
                    int ynegative = y - 1;
                    // Points queued in the previous wave become set only now, so each stage trails
                    // the queue by one ring.
                    current[x, y] = true;
                    CheckAdd2(xplus, y, sX, sY, current, marked, goal, newqueue);
                    CheckAdd2(xnegative, y, sX, sY, current, marked, goal, newqueue);

                    CheckAdd2(x, yplus, sX, sY, current, marked, goal, newqueue);
                    CheckAdd2(xplus, yplus, sX, sY, current, marked, goal, newqueue);
                    CheckAdd2(xnegative, yplus, sX, sY, current, marked, goal, newqueue);

                    CheckAdd2(x, ynegative, sX, sY, current, marked, goal, newqueue);
                    CheckAdd2(xplus, ynegative, sX, sY, current, marked, goal, newqueue);
                    CheckAdd2(xnegative, ynegative, sX, sY, current, marked, goal, newqueue);
                }
                tempqueue = newqueue;
                transition.Add(current);
                done = tempqueue.Count == 0;
            }

            return transition;
        }

        /// <summary>
        /// Copies every cell into a new array of the same dimensions, so edits to one never reach
        /// the other.
        /// </summary>
        static bool[,] Clone(bool[,] a)
        {
            var res = CloneEmpty(a);

            for (int x = 0; x < a.GetLength(0); x++)
            {
                for (int y = 0; y < a.GetLength(1); y++)
                {
                    res[x, y] = a[x, y];
                }
            }

            return res;
        }

        /// <summary>
        /// Number of set cells.
        /// </summary>
        static int Count(bool[,] a)
        {
            int count = 0;

            for (int x = 0; x < a.GetLength(0); x++)
            {
                for (int y = 0; y < a.GetLength(1); y++)
                {
                    if (a[x, y])
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Moves every set pixel by (ox, oy) into a new mask of the same size; pixels landing
        /// outside are dropped and reported through cropped, e.g. x 8 moved by 3 in width 10.
        /// </summary>
        static bool[,] Offset(int ox, int oy, bool[,] a, out bool cropped)
        {
            var res = CloneEmpty(a);
            int sizeX = a.GetLength(0);
            int sizeY = a.GetLength(1);
            cropped = false;
            for (int x = 0; x < a.GetLength(0); x++)
            {
                for (int y = 0; y < a.GetLength(1); y++)
                {
                    if (a[x,y])
                    {
                        int nx = x + ox;
                        int ny = y + oy;
                        if (nx >= 0 && nx < sizeX && ny >= 0 && ny < sizeY)
                        {
                            res[nx, ny] = true;
                        } else
                        {
                            cropped = true;
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the integer mean coordinate and how many pixels were set. An empty mask makes
        /// count zero and gives a centroid of (0, 0). Islands from GetIslands always
        /// hold at least one pixel.
        /// </summary>
        static int[] GetCentroid(bool[,] a, out int count) {
            int centroidx = 0;
            int centroidy = 0;
            count = 0;
            for (int x = 0; x < a.GetLength(0); x++)
            {
                for (int y = 0; y < a.GetLength(1); y++)
                {
                    if (a[x, y])
                    {
                        centroidx += x;
                        centroidy += y;
                        count++;
                    }
                }
            }
            // Integer division truncates, so set pixels at x 1 and 2 give centroid x 1.
            centroidx = count > 0 ? centroidx / count : 0;
            centroidy = count > 0 ? centroidy / count : 0;

            return new int[] { centroidx, centroidy};
        }

        //Gets the islands on the image
        static List<bool[,]> GetIslands(bool[,] a)
        {
            // Scans x then y; each set pixel not yet claimed seeds a fill, giving one full-size
            // mask per 8-connected component in order of its first pixel. An empty input gives an
            // empty list, and then the gap loops write nothing.
            var res = new List<bool[,]>();
            var processed = CloneEmpty(a);
            for (int x = 0; x < a.GetLength(0); x++)
            {
                for (int y = 0; y < a.GetLength(1); y++)
                {
                    if (a[x,y] && !processed[x,y])
                    {
                        var current = GetIsland(a, x, y, processed);
                        res.Add(current);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Breadth-first fill from the seed over set pixels of a into a new full-size mask, marking
        /// pixels in the shared processed array so GetIslands does not seed them again.
        /// </summary>
        static bool[,] GetIsland(bool[,] a, int startX, int startY, bool[,] processed)
        {
            var res = CloneEmpty(a);
            Queue<int[]> tempqueue = new Queue<int[]>();
            tempqueue.Enqueue(new int[] { startX, startY });
            int sX = a.GetLength(0);
            int sY = a.GetLength(1);

            if (tempqueue.Count > 0)
            {
                //There is a shape
                while (tempqueue.Count > 0)
                {
                    var point = tempqueue.Dequeue();
                    var x = point[0];
                    var y = point[1];

                    int xplus = x + 1;
                    int yplus = y + 1;

                    int xnegative = x - 1;
                    int ynegative = y - 1;

                    // The seed is not marked when first queued; the CheckAdd on (x, y) marks it
                    // and queues it once more, which only repeats its neighbour checks.
                    res[x, y] = true;

                    //Check the 8 neightbours and add to the queue if in the shape and is not processed yet
                    CheckAdd(x, y, sX, sY, a, processed, tempqueue);
                    CheckAdd(xplus, y, sX, sY, a, processed, tempqueue);
                    CheckAdd(xnegative, y, sX, sY, a, processed, tempqueue);

                    CheckAdd(x, yplus, sX, sY, a, processed, tempqueue);
                    CheckAdd(xplus, yplus, sX, sY, a, processed, tempqueue);
                    CheckAdd(xnegative, yplus, sX, sY, a, processed, tempqueue);

                    CheckAdd(x, ynegative, sX, sY, a, processed, tempqueue);
                    CheckAdd(xplus, ynegative, sX, sY, a, processed, tempqueue);
                    CheckAdd(xnegative, ynegative, sX, sY, a, processed, tempqueue);
                }
            }

            return res;
        }

        /// <summary>
        /// Queues a neighbour only if it is inside the mask, set in image and not yet processed,
        /// marking it at once so it cannot be queued again.
        /// </summary>
        static void CheckAdd(int x, int y, int sX, int sY, bool[,] image, bool[,] processedImage, Queue<int[]> queue)
        {
            if ( x >= 0 && x < sX && y >= 0 && y < sY && image[x,y] && !processedImage[x, y])
            {
                processedImage[x, y] = true;
                queue.Enqueue(new int[] { x, y });
            }
        }

        /// <summary>
        /// A neighbour inside the mask and not yet set in the current stage is marked whether or
        /// not it lies in constraintImage, and queued only if it does.
        /// </summary>
        static void CheckAdd2(int x, int y, int sX, int sY, bool[,] image, bool[,] processedImage, bool[,] constraintImage, Queue<int[]> queue)
        {
            if (x >= 0 && x < sX && y >= 0 && y < sY && !image[x, y] && !processedImage[x, y])
            {
                processedImage[x, y] = true;
                if (constraintImage[x,y])
                    queue.Enqueue(new int[] { x, y });
            }
        }

        /// <summary>
        /// Returns true at the first cell set in both; b is indexed with a's dimensions, so it must
        /// be at least as large.
        /// </summary>
        static bool Intersects(bool[,] a, bool[,] b)
        {
            CloneEmpty(a);
            for (int x = 0; x < a.GetLength(0); x++)
            {
                for (int y = 0; y < a.GetLength(1); y++)
                {
                    if (a[x,y] && b[x,y])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Cell-wise AND into a new mask shaped like a; b must be at least as large.
        /// </summary>
        static bool[,] And(bool[,] a, bool[,] b)
        {
            var res = CloneEmpty(a);

            for (int x = 0; x < a.GetLength(0); x++)
            {
                for (int y = 0; y < a.GetLength(1); y++)
                {
                    if ((a[x,y] && b[x,y]))
                    {
                        res[x, y] = true;
                    }
                }
            }

            return res;
        }
        
        /// <summary>
        /// Cell-wise OR into a new mask shaped like a, with count set to the number of set cells in
        /// the result.
        /// </summary>
        static bool[,] Or(bool[,] a, bool[,] b, out int count)
        {
            var res = CloneEmpty(a);
            count = 0;
            for (int x = 0; x < a.GetLength(0); x++)
            {
                for (int y = 0; y < a.GetLength(1); y++)
                {
                    res[x, y] = (a[x, y] || b[x, y]);
                    if (res[x,y])
                    {
                        count++;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// New all-false array with the same dimensions.
        /// </summary>
        static bool[,] CloneEmpty(bool[,] a)
        {
            return new bool[a.GetLength(0), a.GetLength(1)];
        }
    }
}
