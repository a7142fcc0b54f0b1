/*
 * Keeps only the connected regions of a mask that contain at least one seed voxel, working
 * separately on each time frame. Evaluate scans the seed image. For each seed voxel that lies in
 * the mask and has not been visited, it puts the voxel on the shared queue field and calls Search.
 * Search drains the queue breadth-first, marking result voxels and asking CheckAdd to enqueue
 * unvisited mask neighbours. The processed image marks voxels as they are enqueued, so each voxel
 * enters the queue at most once. The DC flag selects 6- or 26-neighbour connectivity.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeMaskSeedReconstruction : Node
    {
        bool dc;
        /// <summary>
        /// Work queue shared by Evaluate, Search and CheckAdd; it holds x, y, z within one frame,
        /// and the frame index is passed separately.
        /// </summary>
        Queue<Vector3> queue;

        /// <summary>
        /// Changing the connectivity invalidates the node so that it is evaluated again.
        /// </summary>
        [DisplayName("Diagonal Connections")]
        [Category("Region Image")]
        [Browsable(true)]
        [Description("If True, diagonal voxels will be considered when the regions are segmented.")]
        public bool DC { get => dc; set { dc = value; Invalidate();} }

        public NodeMaskSeedReconstruction()
        {
            this.Name = "Reconstruction";
            this.Description = "Seed Reconstruction";
            this.ToolTip = "Extracts connected regions in the mask using seeds from the seed image.";
            this.NodeVersion = "0.1";

            this.AddOutput<Image4DBool>("Out");
            this.AddInput<Image4DBool>("Mask");
            this.AddInput<Image4DBool>("Seed");

            // Defaults to diagonal, 26-neighbour connectivity.
            DC = true;
        }

        public override void Evaluate()
        {
            // Get inputs
            Image4DBool input = Inputs["Mask"].GetValue<Image4DBool>();
            Image4DBool inputSeed = Inputs["Seed"].GetValue<Image4DBool>();
            
            // Initialize output using clone empty
            Image4DBool result = input.CloneEmpty("Seed Reconstruction");

            // Initialize processed image to contain info about voxels that have been processed
            Image4DBool processedImage = input.CloneEmpty("Seed Reconstruction");

            // A 4D seed must have the same frame count as the mask, while a single-frame seed is
            // used for every mask frame.
            bool use4Dseed = inputSeed.SizeT > 1;
            if (!input.IsSizeCompatible3D(inputSeed))
            {
                throw new Exception("Image size mismatch.");
            }
            if (use4Dseed)
            {
                if (!input.IsSizeCompatible4D(inputSeed))
                {
                    throw new Exception("To use a 4D seed image it has to have the same number of frames as the mask.");
                }
            }
                
            // A new queue per evaluation; it is empty again after each Search call, because Search
            // runs until the queue is drained.
            queue = new Queue<Vector3>();

            // Iterate the time dimension
            for (int t = 0; t < input.SizeT; t++)
            {
                // Iterate over input image
                for (int x = 0; x < inputSeed.SizeX; x++)
                {
                    for (int y = 0; y < inputSeed.SizeY; y++)
                    {
                        for (int z = 0; z < inputSeed.SizeZ; z++)
                        {
                            // With a single-frame seed, the seed is read through its three-index
                            // accessor whatever t is.
                            if ((!use4Dseed && inputSeed[x, y, z]) || (use4Dseed && inputSeed[x, y, z, t]))
                            {
                                // Seeds outside the mask are ignored. Seeds inside a region
                                // already filled from an earlier seed are skipped, so that region
                                // is not filled twice.
                                if (input[x, y, z, t] && !processedImage[x,y,z,t])
                                {
                                    queue.Enqueue(new Vector3(x, y, z));
                                    processedImage[x, y, z, t] = true;
                                 
                                    Search(input, result, processedImage, t);
                                }
                            }
                        }
                    }
                }
            }

            Outputs["Out"].SetValue(result);

            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Breadth-first fill from whatever is already in the queue; the caller must enqueue the
        /// seed and mark it processed first.
        /// </summary>
        public void Search(Image4DBool image, Image4DBool result, Image4DBool processedImage, int t)
        {
            if (queue.Count > 0)
            {
                while (queue.Count > 0)
                {
                    Vector3 coord = queue.Dequeue();

                    int x = (int)coord[0];
                    int y = (int)coord[1];
                    int z = (int)coord[2];

                    int xp = x + 1;
                    int yp = y + 1;
                    int zp = z + 1;

                    int xm = x - 1;
                    int ym = y - 1;
                    int zm = z - 1;

                    // A voxel is set in the result when it is dequeued; it already passed the mask
                    // test when it was enqueued.
                    result[x, y, z,t] = true;

                    CheckAdd(xm, y, z, t, image, processedImage);
                    CheckAdd(xp, y, z, t, image, processedImage);
                    CheckAdd(x, yp, z, t, image, processedImage);
                    CheckAdd(x, ym, z, t, image, processedImage);
                    CheckAdd(x, y, zp, t, image, processedImage);
                    CheckAdd(x, y, zm, t, image, processedImage);

                    // Besides the 6 face neighbours above, diagonal mode adds 12 edge neighbours
                    // and 8 corner neighbours, giving 26 in total.
                    if (dc)
                    {
                        CheckAdd(xp, ym, z, t, image, processedImage);
                        CheckAdd(xp, yp, z, t, image, processedImage);

                        CheckAdd(xm, ym, z, t, image, processedImage);
                        CheckAdd(xm, yp, z, t, image, processedImage);

                        CheckAdd(x, yp, zp, t, image, processedImage);
                        CheckAdd(x, yp, zm, t, image, processedImage);
                        CheckAdd(x, ym, zp, t, image, processedImage);
                        CheckAdd(x, ym, zm, t, image, processedImage);

                        CheckAdd(xp, y, zp, t, image, processedImage);
                        CheckAdd(xp, y, zm, t, image, processedImage);
                        CheckAdd(xm, y, zp, t, image, processedImage);
                        CheckAdd(xm, y, zm, t, image, processedImage);

                        CheckAdd(xp, yp, zp, t, image, processedImage);
                        CheckAdd(xp, yp, zm, t, image, processedImage);

                        CheckAdd(xp, ym, zp, t, image, processedImage);
                        CheckAdd(xm, yp, zp, t, image, processedImage);

                        CheckAdd(xp, ym, zm, t, image, processedImage);
                        CheckAdd(xm, yp, zm, t, image, processedImage);

                        CheckAdd(xm, ym, zp, t, image, processedImage);
                        CheckAdd(xm, ym, zm, t, image, processedImage);
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range coordinates are skipped, so border voxels need no special case; for x = 0
        /// the neighbour x - 1 = -1 is rejected.
        /// </summary>
        public void CheckAdd(int x, int y, int z, int t, Image4DBool image, Image4DBool processedImage)
        {
            if (x >= 0 && x < image.SizeX && y >= 0 && y < image.SizeY && z >= 0 && z < image.SizeZ)
            {
                if (image[x, y, z, t] && !processedImage[x, y, z, t])
                {
                    // Marking before enqueuing stops the same voxel from being queued again when
                    // another neighbour reaches it.
                    processedImage[x,y,z,t] = true;
                    queue.Enqueue(new Vector3(x, y, z));
                }
            }
        }
    }
}
