/*
 * Fills in voxels marked dead in a boolean mask, working in repeated passes. Each pass scans the
 * whole 3D volume. Every dead voxel with at least one live neighbour among its 26 neighbours is
 * recorded with the mean of those neighbours. The mean values are written, and the voxels are
 * marked live, only after the scan ends. Voxels with no live neighbour wait for a later pass, so
 * holes fill from their edges inward. The loop ends on the first pass that finds no dead voxel.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mice.Nodes
{
    class NodeDeadVoxelCorrection : Node
    {
        public NodeDeadVoxelCorrection()
        {
            Name = "DVC";
            Description = "Dead Voxel Correction";
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");
            AddInput<Image4DBool>("Dead Voxels");
            NodeVersion = "0.1";
            AllowInMenu = false;
        }

        public override void Evaluate()
        {
            // Both inputs are cloned, so the in-place repair never changes the upstream node's
            // data.
            Image4DFloat img = Inputs["Image"].GetValue<Image4DFloat>().Clone();
            Image4DBool badPixels = Inputs["Dead Voxels"].GetValue<Image4DBool>().Clone();
            // Only the 3D sizes are compared, since the loops index the mask and image by x, y and
            // z alone.
            if (!img.IsSizeCompatible3D(badPixels))
                throw new Exception("Matrix sizes not compatible.");
            bool complete = false;
            while (!complete)
            {
                // The dictionary holds the replacements found in this pass. Each key is a new
                // array, so every dead voxel gets its own entry.
                Dictionary<int[], double> origins = new Dictionary<int[], double>();
                // mz counts the dead voxels found in this pass, including those that stay
                // unresolved.
                int mz = 0;
                for (int x = 0; x < badPixels.SizeX; x++)
                    for (int y = 0; y < badPixels.SizeY; y++)
                        for (int z = 0; z < badPixels.SizeZ; z++)
                        {
                            if (badPixels[x, y, z])
                            {
                                mz++;
                                List<double> tot = new List<double>();
                                int xn = x + 1;
                                int yn = y + 1;
                                int zn = z + 1;
                                int xp = x - 1;
                                int yp = y - 1;
                                int zp = z - 1;
                                // The checks cover 6 face, 12 edge and 8 corner neighbours.
                                // CheckAdd rejects out-of-bounds positions and positions still
                                // marked dead.
                                if (CheckAdd(xp, y, z, badPixels))
                                    tot.Add(img[xp, y, z]);
                                if (CheckAdd(xn, y, z, badPixels))
                                    tot.Add(img[xn, y, z]);
                                if (CheckAdd(x, yn, z, badPixels))
                                    tot.Add(img[x, yn, z]);
                                if (CheckAdd(x, yp, z, badPixels))
                                    tot.Add(img[x, yp, z]);
                                if (CheckAdd(x, y, zn, badPixels))
                                    tot.Add(img[x, y, zn]);
                                if (CheckAdd(x, y, zp, badPixels))
                                    tot.Add(img[x, y, zp]);
                                if (CheckAdd(xn, yp, z, badPixels))
                                    tot.Add(img[xn, yp, z]);
                                if (CheckAdd(xn, yn, z, badPixels))
                                    tot.Add(img[xn, yn, z]);
                                if (CheckAdd(xp, yp, z, badPixels))
                                    tot.Add(img[xp, yp, z]);
                                if (CheckAdd(xp, yn, z, badPixels))
                                    tot.Add(img[xp, yn, z]);
                                if (CheckAdd(x, yn, zn, badPixels))
                                   tot.Add(img[x, yn, zn]);
                                if (CheckAdd(x, yn, zp, badPixels))
                                    tot.Add(img[x, yn, zp]);
                                if (CheckAdd(x, yp, zn, badPixels))
                                    tot.Add(img[x, yp, zn]);
                                if (CheckAdd(x, yp, zp, badPixels))
                                    tot.Add(img[x, yp, zp]);
                                if (CheckAdd(xn, y, zn, badPixels))
                                    tot.Add(img[xn, y, zn]);
                                if (CheckAdd(xn, y, zp, badPixels))
                                    tot.Add(img[xn, y, zp]);
                                if (CheckAdd(xp, y, zn, badPixels))
                                    tot.Add(img[xp, y, zn]);
                                if (CheckAdd(xp, y, zp, badPixels))
                                    tot.Add(img[xp, y, zp]);
                                if (CheckAdd(xn, yn, zn, badPixels))
                                    tot.Add(img[xn, yn, zn]);
                                if (CheckAdd(xn, yn, zp, badPixels))
                                    tot.Add(img[xn, yn, zp]);
                                if (CheckAdd(xn, yp, zn, badPixels))
                                    tot.Add(img[xn, yp, zn]);
                                if (CheckAdd(xp, yn, zn, badPixels))
                                    tot.Add(img[xp, yn, zn]);
                                if (CheckAdd(xn, yp, zp, badPixels))
                                    tot.Add(img[xn, yp, zp]);
                                if (CheckAdd(xp, yp, zn, badPixels))
                                    tot.Add(img[xp, yp, zn]);
                                if (CheckAdd(xp, yn, zp, badPixels))
                                    tot.Add(img[xp, yn, zp]);
                                if (CheckAdd(xp, yp, zp, badPixels))
                                    tot.Add(img[xp, yp, zp]);
                                // For example, live neighbours with values 2, 4 and 6 give 4. A
                                // dead voxel with no live neighbour is left for the next pass.
                                if (tot.Count > 0)
                                    origins.Add(new int[] { x, y, z }, tot.Sum() / tot.Count);
                            }
                        }
                // The writes happen after the scan, so values filled in this pass never feed other
                // averages in the same pass. The result therefore does not depend on scan order.
                foreach (KeyValuePair<int[],double> kvp in origins)
                {
                    badPixels[kvp.Key[0], kvp.Key[1], kvp.Key[2]] = false;
                    img[kvp.Key[0], kvp.Key[1], kvp.Key[2]] = (float)kvp.Value;
                }
                // A volume where every voxel is dead has nothing to average from, so processing
                // stops with an error.
                if (mz == img.Count)
                    throw new Exception("All pixels cant be dead.");
                // The loop ends only on a pass that saw no dead voxels at all. Any pass that
                // filled something runs again.
                complete = mz == 0;
            }
            Outputs["Out"].SetValue(img);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Returns true only for an in-bounds position whose mask value is false, meaning a live
        /// voxel whose value may be averaged.
        /// </summary>
        public bool CheckAdd(int x, int y, int z, Image4DBool processedImage)
        {
            return x >= 0 && x < processedImage.SizeX
                && y >= 0 && y < processedImage.SizeY
                && z >= 0 && z < processedImage.SizeZ
                && !processedImage[x,y,z];
        }

    }
}
