/*
 * Packs a boolean voxel mask into a Base64 string and rebuilds it. Compress finds the bounding box
 * of set voxels, and CompressMask splits it into boxes whose voxels are all set. OptimizeBoxes
 * then repeatedly joins abutting boxes, and any set voxel left uncovered is kept as a single
 * coordinate. The image's geometry header, the box coordinates as six ushort columns and the
 * single voxels as three columns are written with a BinaryWriter, Deflate-compressed and
 * Base64-encoded. Deompress undoes Base64 and Deflate, and Read parses the same layout, validates
 * counts and coordinates against the header sizes, then repaints the mask with DrawBoxes and the
 * single voxels. WriteHeader and Read must keep exactly the same field order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Mice.Types;
using System.Linq;

namespace Mice.Core.Types
{
    static class ImageCompressor
    {
        public static string Compress(Mice.Types.Image4DBool mask)
        {
            // Blank canvas with mask's geometry; the final boxes are painted into it later so the
            // set voxels they miss can be found.
            Mice.Types.Image4DBool decompMask = Mice.Types.Image4DBool.CloneEmpty3D(mask);
            byte[] data = new byte[1];
            // Fed every set voxel through ProcessPoint below; it is the region CompressMask starts
            // from and the region rescanned for uncovered voxels.
            BoundingBox startBox = new BoundingBox();

            // Counts all set voxels; zero means nothing to encode, so the box and single lists
            // stay empty and only the header, with both counts 0, is written.
            int numVoxels = 0;
            for (int x = 0; x < mask.SizeX; x++)
            {
                for (int y = 0; y < mask.SizeY; y++)
                {
                    for (int z = 0; z < mask.SizeZ; z++)
                    {
                        if (mask[x, y, z] == true)
                        {
                            startBox.ProcessPoint(x, y, z);
                            numVoxels++;
                        }
                    }
                }
            }
            List<BoundingBox> compressedMask = new List<BoundingBox>();
            List<BoundingBox> optimizedMask = new List<BoundingBox>();
            // Parallel lists: index i across the three gives the coordinates of one set voxel that
            // no box covers.
            List<ushort> singleX = new List<ushort>();
            List<ushort> singleY = new List<ushort>();
            List<ushort> singleZ = new List<ushort>();

            if (numVoxels > 0)
            {
                // Yields boxes that each contain only set voxels.
                compressedMask = CompressMask(startBox, mask);
                optimizedMask = OptimizeBoxes(compressedMask);

                // Merge again only while a pass lowers the box count. A pass never returns more
                // boxes than it got, since each group yields at most as many boxes as it holds, so
                // the loop ends once a pass leaves the count unchanged. Example: 40 boxes become
                // 25, then 22, then 22, and the loop stops.
                if (compressedMask.Count > optimizedMask.Count)
                {
                    int curCount = compressedMask.Count;
                    int newCount = optimizedMask.Count;
                    while (newCount < curCount)
                    {
                        curCount = newCount;
                        optimizedMask = OptimizeBoxes(optimizedMask);
                        newCount = optimizedMask.Count;
                    }
                }

                // Paint the final boxes so the scan below can see which set voxels they leave out.
                DrawBoxes(decompMask, optimizedMask);
                // Scan only startBox, which holds every set voxel; each set voxel not painted by a
                // box is recorded singly, so the boxes plus the singles reproduce every set voxel.
                for (int x = (int)startBox.XMin; x <= (int)startBox.XMax; x++)
                {
                    for (int y = (int)startBox.YMin; y <= (int)startBox.YMax; y++)
                    {
                        for (int z = (int)startBox.ZMin; z <= (int)startBox.ZMax; z++)
                        {
                            if (mask[x, y, z]==true && decompMask[x,y,z]==false)
                            {
                                singleX.Add((ushort)x);
                                singleY.Add((ushort)y);
                                singleZ.Add((ushort)z);
                            }
                        }
                    }
                }
                // From here compressedMask holds the final merged boxes that get serialized.
                compressedMask = optimizedMask;
            }

            using (MemoryStream binOutput = new MemoryStream())
            {
                // Each dictionary serves as a set of the distinct values that one box coordinate
                // takes, in the order XMax, YMax, ZMax, XMin, YMin, ZMin.
                Dictionary<int, bool> yzSlices = new Dictionary<int, bool>();
                Dictionary<int, bool> xzSlices = new Dictionary<int, bool>();
                Dictionary<int, bool> xySlices = new Dictionary<int, bool>();
                Dictionary<int, bool> zySlices = new Dictionary<int, bool>();
                Dictionary<int, bool> zxSlices = new Dictionary<int, bool>();
                Dictionary<int, bool> yxSlices = new Dictionary<int, bool>();
                foreach (BoundingBox oneBox in compressedMask)
                {
                    if (yzSlices.ContainsKey((int)oneBox.XMax) == false)
                    {
                        yzSlices.Add((int)oneBox.XMax, true);
                    }
                    if (xzSlices.ContainsKey((int)oneBox.YMax) == false)
                    {
                        xzSlices.Add((int)oneBox.YMax, true);
                    }
                    if (xySlices.ContainsKey((int)oneBox.ZMax) == false)
                    {
                        xySlices.Add((int)oneBox.ZMax, true);
                    }
                    if (zySlices.ContainsKey((int)oneBox.XMin) == false)
                    {
                        zySlices.Add((int)oneBox.XMin, true);
                    }
                    if (zxSlices.ContainsKey((int)oneBox.YMin) == false)
                    {
                        zxSlices.Add((int)oneBox.YMin, true);
                    }
                    if (yxSlices.ContainsKey((int)oneBox.ZMin) == false)
                    {
                        yxSlices.Add((int)oneBox.ZMin, true);
                    }
                }

                // Pick the coordinate with the fewest distinct values; strict < keeps the first
                // one on ties, and with no boxes all counts are 0 so index 0 wins. Example: counts
                // {7,3,9,7,3,9} give bestDim 1, sorting by YMax.
                int[] dims = new int[] { yzSlices.Count, xzSlices.Count, xySlices.Count, zySlices.Count, zxSlices.Count, yxSlices.Count };
                int ndims = int.MaxValue;
                int bestDim = -1;
                for (int i = 0; i < 6; i++)
                {
                    if (dims[i] < ndims)
                    {
                        bestDim = i;
                        ndims = dims[i];
                    }
                }

                // Sorting by that coordinate turns its written column into runs of equal values,
                // which Deflate encodes compactly; box order does not affect decoding, since
                // DrawBoxes only sets voxels.
                if (bestDim == 0)
                {
                    compressedMask = compressedMask.OrderBy((val) => val.XMax).ToList();
                }
                if (bestDim == 1)
                {
                    compressedMask = compressedMask.OrderBy((val) => val.YMax).ToList();
                }
                if (bestDim == 2)
                {
                    compressedMask = compressedMask.OrderBy((val) => val.ZMax).ToList();
                }
                if (bestDim == 3)
                {
                    compressedMask = compressedMask.OrderBy((val) => val.XMin).ToList();
                }
                if (bestDim == 4)
                {
                    compressedMask = compressedMask.OrderBy((val) => val.YMin).ToList();
                }
                if (bestDim == 5)
                {
                    compressedMask = compressedMask.OrderBy((val) => val.ZMin).ToList();
                }
                // leaveOpen is true so binOutput stays usable after the writer closes, for the
                // rewind and copy below; no strings are written, so the encoding plays no part.
                using (BinaryWriter bw = new BinaryWriter(binOutput, System.Text.Encoding.Default, true))
                {
                    // The last count is singleX.Count, the number of uncovered voxels, not the
                    // total numVoxels counted above; Read relies on it to size the single-voxel
                    // arrays.
                    WriteHeader(mask, compressedMask.Count, singleX.Count, bw);

                    // Column layout: one coordinate is written for every box before the next
                    // coordinate, six columns of numBoxes ushorts each, in the order Read expects.
                    // Coordinates must lie in 0 to 65535 to fit the 16-bit values.
                    ushort usValue = 0;
                    foreach (BoundingBox oneBox in compressedMask)
                    {
                        usValue = (ushort)(oneBox.XMax);
                        bw.Write((ushort)usValue);
                    }
                    foreach (BoundingBox oneBox in compressedMask)
                    {
                        usValue = (ushort)(oneBox.YMax);
                        bw.Write((ushort)usValue);
                    }
                    foreach (BoundingBox oneBox in compressedMask)
                    {
                        usValue = (ushort)(oneBox.ZMax);
                        bw.Write((ushort)usValue);
                    }
                    foreach (BoundingBox oneBox in compressedMask)
                    {
                        usValue = (ushort)(oneBox.XMin);
                        bw.Write((ushort)usValue);
                    }
                    foreach (BoundingBox oneBox in compressedMask)
                    {
                        usValue = (ushort)(oneBox.YMin);
                        bw.Write((ushort)usValue);
                    }
                    foreach (BoundingBox oneBox in compressedMask)
                    {
                        usValue = (ushort)(oneBox.ZMin);
                        bw.Write((ushort)usValue);
                    }
                    // Then come the uncovered voxels as three ushort columns: all x, then all y,
                    // then all z.
                    foreach (ushort value in singleX)
                    {
                        bw.Write(value);
                    }
                    foreach (ushort value in singleY)
                    {
                        bw.Write(value);
                    }
                    foreach (ushort value in singleZ)
                    {
                        bw.Write(value);
                    }
                    bw.Close();
                }
                using (MemoryStream compOutput = new MemoryStream())
                {
                    using (DeflateStream dfStream = new DeflateStream(compOutput, CompressionMode.Compress, true))
                    {
                        // Rewind before copying, since writing left the position at the end of the
                        // data.
                        binOutput.Position = 0;
                        binOutput.CopyTo(dfStream);
                        // Closing the Deflate stream flushes its final block into compOutput, so
                        // the bytes are taken only after it; leaveOpen keeps compOutput open for
                        // ToArray.
                        dfStream.Close();
                        data = compOutput.ToArray();
                    }
                }

            }

            // Base64 lets the compressed bytes be held in a string; Deompress expects exactly this
            // form.
            return System.Convert.ToBase64String(data);
        }
        /// <summary>
        /// Reverses Compress: Base64-decode, inflate the whole Deflate stream into memory, rewind,
        /// then parse with Read. Malformed Base64 makes FromBase64String throw FormatException, and
        /// inconsistent content makes Read throw InvalidDataException.
        /// </summary>
        public static Mice.Types.Image4DBool Deompress(string binaryString)
        {
            byte[] data = System.Convert.FromBase64String(binaryString);
            Mice.Types.Image4DBool mask = new Image4DBool();

            using (MemoryStream compOutput = new MemoryStream())
            {
                using (MemoryStream compInput = new MemoryStream(data))
                using (DeflateStream dfStream = new DeflateStream(compInput, CompressionMode.Decompress))
                {
                    dfStream.CopyTo(compOutput);
                    // Rewind so Read starts at the version field.
                    compOutput.Position = 0;
                }
                BinaryReader br = new BinaryReader(compOutput);
                mask = Read(br);
                br.Close();
            }

            return mask;
        }

        /// <summary>
        /// Writes a fixed 146-byte header: a ushort version 1, four int sizes, three double voxel
        /// sizes, three double position components, nine double orientation entries, then the int
        /// box and single-voxel counts (2 + 16 + 24 + 24 + 72 + 8 bytes). Read parses these fields
        /// in the same order.
        /// </summary>
        private static void WriteHeader(Image4DBool image, int numBoxes, int numVoxels, BinaryWriter bw)
        {
            bw.Write((ushort)(1));
            bw.Write((int)(image.SizeX));
            bw.Write((int)(image.SizeY));
            bw.Write((int)(image.SizeZ));
            bw.Write((int)(image.SizeT));

            bw.Write((double)(image.VoxelSizeX));
            bw.Write((double)(image.VoxelSizeY));
            bw.Write((double)(image.VoxelSizeZ));

            bw.Write((double)(image.Position[0]));
            bw.Write((double)(image.Position[1]));
            bw.Write((double)(image.Position[2]));


            // Orientation is written column by column: the first index varies fastest, [0,0],
            // [1,0], [2,0], then the next column.
            bw.Write((double)(image.Orientation[0, 0]));
            bw.Write((double)(image.Orientation[1, 0]));
            bw.Write((double)(image.Orientation[2, 0]));

            bw.Write((double)(image.Orientation[0, 1]));
            bw.Write((double)(image.Orientation[1, 1]));
            bw.Write((double)(image.Orientation[2, 1]));

            bw.Write((double)(image.Orientation[0, 2]));
            bw.Write((double)(image.Orientation[1, 2]));
            bw.Write((double)(image.Orientation[2, 2]));
            bw.Write((int)numBoxes);
            bw.Write((int)numVoxels);
        }

        /// <summary>
        /// Parses the layout written by WriteHeader and Compress, checks it before allocating or
        /// drawing, and builds a new image. Any failed check throws InvalidDataException; a stream
        /// that ends early makes BinaryReader throw EndOfStreamException.
        /// </summary>
        private static Image4DBool Read(BinaryReader br)
        {

            ushort maskVersion = br.ReadUInt16();
            int sizeX = br.ReadInt32();
            int sizeY = br.ReadInt32();
            int sizeZ = br.ReadInt32();
            int sizeT = br.ReadInt32();


            double voxSizeX = br.ReadDouble();
            double voxSizeY = br.ReadDouble();
            double voxSizeZ = br.ReadDouble();

            Mice.LinearAlgebra.Vector3 position = new Mice.LinearAlgebra.Vector3();
            position[0] = br.ReadDouble();
            position[1] = br.ReadDouble();
            position[2] = br.ReadDouble();

            Mice.LinearAlgebra.Matrix3 orientation = new Mice.LinearAlgebra.Matrix3();
            orientation[0, 0] = br.ReadDouble();
            orientation[1, 0] = br.ReadDouble();
            orientation[2, 0] = br.ReadDouble();
            orientation[0, 1] = br.ReadDouble();
            orientation[1, 1] = br.ReadDouble();
            orientation[2, 1] = br.ReadDouble();
            orientation[0, 2] = br.ReadDouble();
            orientation[1, 2] = br.ReadDouble();
            orientation[2, 2] = br.ReadDouble();
            int numBoxes = br.ReadInt32();
            int numVoxels = br.ReadInt32();

            // Each box needs 12 bytes (six ushorts) and each single voxel 6 bytes (three ushorts);
            // the products are taken in long so large counts cannot overflow int. Example: 10
            // boxes and 4 voxels need 120 + 24 = 144 bytes after the header. Checking before
            // allocating keeps a bad count from creating huge arrays.
            long remaining = br.BaseStream.Length - br.BaseStream.Position;
            if (sizeX < 0 || sizeY < 0 || sizeZ < 0 || sizeT < 0 || numBoxes < 0 || numVoxels < 0 ||
                (long)numBoxes * 12L + (long)numVoxels * 6L > remaining)
            {
                throw new InvalidDataException("Mask data is malformed.");
            }

            BoundingBox[] boxes = new BoundingBox[numBoxes];
            ushort[] singleX = new ushort[numVoxels];
            ushort[] singleY = new ushort[numVoxels];
            ushort[] singleZ = new ushort[numVoxels];

            // Columns are read in the order Compress wrote them: six box coordinates, each for all
            // boxes, then the x, y and z voxel columns.
            for (int i = 0; i < numBoxes; i++)
            {
                boxes[i] = new BoundingBox();
                boxes[i].XMax = br.ReadUInt16();
            }
            for (int i = 0; i < numBoxes; i++)
            {
                boxes[i].YMax = br.ReadUInt16();
            }
            for (int i = 0; i < numBoxes; i++)
            {
                boxes[i].ZMax = br.ReadUInt16();
            }
            for (int i = 0; i < numBoxes; i++)
            {
                boxes[i].XMin = br.ReadUInt16();
            }
            for (int i = 0; i < numBoxes; i++)
            {
                boxes[i].YMin = br.ReadUInt16();
            }
            for (int i = 0; i < numBoxes; i++)
            {
                boxes[i].ZMin = br.ReadUInt16();
            }
            for (int i = 0; i < numVoxels; i++)
            {
                singleX[i] = br.ReadUInt16();
            }
            for (int i = 0; i < numVoxels; i++)
            {
                singleY[i] = br.ReadUInt16();
            }
            for (int i = 0; i < numVoxels; i++)
            {
                singleZ[i] = br.ReadUInt16();
            }

            // ushort values are never negative, so only the upper bound needs checking; every box
            // coordinate must lie inside the header sizes before anything is drawn.
            for (int i = 0; i < numBoxes; i++)
            {
                if (boxes[i].XMax >= sizeX || boxes[i].YMax >= sizeY || boxes[i].ZMax >= sizeZ ||
                    boxes[i].XMin >= sizeX || boxes[i].YMin >= sizeY || boxes[i].ZMin >= sizeZ)
                {
                    throw new InvalidDataException("Mask data is malformed.");
                }
            }
            // Single voxels get the same bounds check against the header sizes.
            for (int i = 0; i < numVoxels; i++)
            {
                if (singleX[i] >= sizeX || singleY[i] >= sizeY || singleZ[i] >= sizeZ)
                {
                    throw new InvalidDataException("Mask data is malformed.");
                }
            }

            // The new image gets a fresh GUID string as its first argument, plus the header's
            // sizes, voxel sizes, position and orientation.
            Mice.Types.Image4DBool returnImage = Mice.Types.Image4DBool.CreateEmpty(System.Guid.NewGuid().ToString(), sizeX, sizeY, sizeZ, sizeT, voxSizeX, voxSizeY, voxSizeZ,
                position, orientation);

            // Paint the boxes first, then set each single voxel; both only set voxels to true, so
            // order and overlap do not matter.
            DrawBoxes(returnImage, boxes.ToList());

            for (int i = 0; i < numVoxels; i++)
            {
                returnImage[singleX[i], singleY[i], singleZ[i]] = true;
            }
            return returnImage;

        }
        /// <summary>
        /// Sets every voxel inside each box to true, with min and max both inclusive; it never
        /// clears voxels. Example: XMin 2, XMax 4 paints x = 2, 3 and 4. A box whose min exceeds
        /// its max paints nothing.
        /// </summary>
        private static void DrawBoxes(Image4DBool image, List<BoundingBox> boxes)
        {
            foreach (BoundingBox oneBox in boxes)
            {
                for (int x = (int)oneBox.XMin; x <= (int)oneBox.XMax; x++)
                {
                    for (int y = (int)oneBox.YMin; y <= (int)oneBox.YMax; y++)
                    {
                        for (int z = (int)oneBox.ZMin; z <= (int)oneBox.ZMax; z++)
                        {
                            image[x, y, z] = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// One merging pass. Boxes are grouped three ways by the extents they share on two axes, so
        /// boxes in a group have the same cross-section and two that touch along the third axis
        /// join into one full box. Each grouping yields its own merged list, and one of the three
        /// lists is returned.
        /// </summary>
        private static List<BoundingBox> OptimizeBoxes(List<BoundingBox> boxes)
        {
            Dictionary<string, List<BoundingBox>> yzPos = new Dictionary<string, List<BoundingBox>>();
            Dictionary<string, List<BoundingBox>> xzPos = new Dictionary<string, List<BoundingBox>>();
            Dictionary<string, List<BoundingBox>> xyPos = new Dictionary<string, List<BoundingBox>>();

            foreach (BoundingBox bBox in boxes)
            {
                // Keys are the two shared extents joined as text: yzStart holds the Z and Y
                // extents, so its groups merge along X; xzStart merges along Y; xyStart merges
                // along Z. Every box goes into one group of each dictionary.
                string yzStart = "" + bBox.ZMin + "," + bBox.YMin + "," + bBox.ZMax + "," + bBox.YMax;
                string xzStart = "" + bBox.ZMin + "," + bBox.XMin + "," + bBox.ZMax + "," + bBox.XMax;
                string xyStart = "" + bBox.XMin + "," + bBox.YMin + "," + bBox.XMax + "," + bBox.YMax;

                if (yzPos.ContainsKey(yzStart) == false)
                {
                    yzPos.Add(yzStart, new List<BoundingBox>());
                }
                if (xzPos.ContainsKey(xzStart) == false)
                {
                    xzPos.Add(xzStart, new List<BoundingBox>());
                }
                if (xyPos.ContainsKey(xyStart) == false)
                {
                    xyPos.Add(xyStart, new List<BoundingBox>());
                }
                yzPos[yzStart].Add(bBox);
                xzPos[xzStart].Add(bBox);
                xyPos[xyStart].Add(bBox);
            }

            List<BoundingBox> yzBoxes = new List<BoundingBox>();
            List<BoundingBox> xzBoxes = new List<BoundingBox>();
            List<BoundingBox> xyBoxes = new List<BoundingBox>();
            foreach (List<BoundingBox> bBoxes in yzPos.Values)
            {
                // done marks boxes already used as a seed or absorbed, so each box ends up in
                // exactly one output box of this grouping.
                bool[] done = new bool[bBoxes.Count];
                for (int i = 0; i < bBoxes.Count; i++)
                {
                    if (done[i]==false)
                    {
                        done[i] = true;
                        // Grow curBox greedily: each scan takes the first unused box touching
                        // either end, extends that end and restarts; the loop ends after a full
                        // scan finds no neighbour.
                        BoundingBox curBox = bBoxes[i].Clone();
                        bool noMore = false;
                        while (noMore == false)
                        {
                            noMore = true;
                            for (int j = 0; j < bBoxes.Count; j++)
                            {
                                if (done[j] == false)
                                {
                                    // Touching on the max side: 3 + 1 == 4 lets a box spanning x
                                    // 0–3 absorb one spanning x 4–7 and become x 0–7.
                                    if (curBox.XMax + 1 == bBoxes[j].XMin)
                                    {
                                        curBox.XMax = bBoxes[j].XMax;
                                        done[j] = true;
                                        noMore = false;
                                        break;
                                    }
                                    // Touching on the min side: XMin 4 - 1 == 3 lets a box
                                    // spanning x 4–7 absorb one spanning x 0–3.
                                    if (curBox.XMin - 1 == bBoxes[j].XMax)
                                    {
                                        curBox.XMin = bBoxes[j].XMin;
                                        done[j] = true;
                                        noMore = false;
                                        break;
                                    }
                                }
                            }
                        }
                        yzBoxes.Add(curBox);
                    }
                }
            }
            // Same greedy merge as above, along Y for boxes sharing Z and X extents.
            foreach (List<BoundingBox> bBoxes in xzPos.Values)
            {
                bool[] done = new bool[bBoxes.Count];
                for (int i = 0; i < bBoxes.Count; i++)
                {
                    if (done[i] == false)
                    {
                        done[i] = true;
                        BoundingBox curBox = bBoxes[i].Clone();
                        bool noMore = false;
                        while (noMore == false)
                        {
                            noMore = true;
                            for (int j = 0; j < bBoxes.Count; j++)
                            {
                                if (done[j] == false)
                                {
                                    if (curBox.YMax + 1 == bBoxes[j].YMin)
                                    {
                                        curBox.YMax = bBoxes[j].YMax;
                                        done[j] = true;
                                        noMore = false;
                                        break;
                                    }
                                    if (curBox.YMin - 1 == bBoxes[j].YMax)
                                    {
                                        curBox.YMin = bBoxes[j].YMin;
                                        done[j] = true;
                                        noMore = false;
                                        break;
                                    }
                                }
                            }
                        }
                        xzBoxes.Add(curBox);
                    }
                }
            }
            // Same greedy merge, along Z for boxes sharing X and Y extents.
            foreach (List<BoundingBox> bBoxes in xyPos.Values)
            {
                bool[] done = new bool[bBoxes.Count];
                for (int i = 0; i < bBoxes.Count; i++)
                {
                    if (done[i] == false)
                    {
                        done[i] = true;
                        BoundingBox curBox = bBoxes[i].Clone();
                        bool noMore = false;
                        while (noMore == false)
                        {
                            noMore = true;
                            for (int j = 0; j < bBoxes.Count; j++)
                            {
                                if (done[j] == false)
                                {
                                    if (curBox.ZMax + 1 == bBoxes[j].ZMin)
                                    {
                                        curBox.ZMax = bBoxes[j].ZMax;
                                        done[j] = true;
                                        noMore = false;
                                        break;
                                    }
                                    if (curBox.ZMin - 1 == bBoxes[j].ZMax)
                                    {
                                        curBox.ZMin = bBoxes[j].ZMin;
                                        done[j] = true;
                                        noMore = false;
                                        break;
                                    }
                                }
                            }
                        }
                        xyBoxes.Add(curBox);
                    }
                }
            }
            // yz is returned only if it is strictly smaller than both others, then xz likewise;
            // otherwise xy is returned.
            if (yzBoxes.Count < xzBoxes.Count && yzBoxes.Count < xyBoxes.Count)
            {
                return yzBoxes;
            }
            if (xzBoxes.Count < yzBoxes.Count && xzBoxes.Count < xyBoxes.Count)
            {
                return xzBoxes;
            }
            return xyBoxes;
        }

        /// <summary>
        /// Breadth-first split of startBox: each dequeued box is kept if every voxel in it is set,
        /// dropped if none is, and otherwise replaced by the boxes SubdivideInt(5) returns. The
        /// kept boxes contain only set voxels.
        /// </summary>
        private static List<BoundingBox> CompressMask(BoundingBox startBox, Mice.Types.Image4DBool mask)
        {
            List<BoundingBox> compressedMask = new List<BoundingBox>();
            Queue<BoundingBox> q = new Queue<BoundingBox>();
            q.Enqueue(startBox);

            while (q.Count > 0)
            {
                BoundingBox curBox = q.Dequeue();
                // IsSolid goes first; a mixed box runs both scans before it is split.
                if (IsSolid(curBox, mask))
                {
                    compressedMask.Add(curBox);
                }
                else if (IsEmpty(curBox, mask) == false)
                {
                    List<BoundingBox> subBoxes = curBox.SubdivideInt(5);
                    foreach (BoundingBox subBox in subBoxes)
                    {
                        q.Enqueue(subBox);
                    }
                }
            }
            return compressedMask;
        }
        /// <summary>
        /// True when every voxel in the inclusive box is set; stops at the first unset voxel.
        /// </summary>
        static private bool IsSolid(BoundingBox box, Image4DBool mask)
        {
            for (int x = (int)box.XMin; x <= (int)box.XMax; x++)
            {
                for (int y = (int)box.YMin; y <= (int)box.YMax; y++)
                {
                    for (int z = (int)box.ZMin; z <= (int)box.ZMax; z++)
                    {
                        if (mask[x, y, z] == false)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// True when no voxel in the inclusive box is set; stops at the first set voxel.
        /// </summary>
        static private bool IsEmpty(BoundingBox box, Image4DBool mask)
        {
            for (int x = (int)box.XMin; x <= (int)box.XMax; x++)
            {
                for (int y = (int)box.YMin; y <= (int)box.YMax; y++)
                {
                    for (int z = (int)box.ZMin; z <= (int)box.ZMax; z++)
                    {
                        if (mask[x, y, z] == true)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
