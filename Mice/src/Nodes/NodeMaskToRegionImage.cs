/*
 * Labels the connected regions of a boolean mask, frame by frame, writing region numbers 1, 2, 3
 * and so on into a float image of the same shape. Evaluate scans voxels in x, then y, then z
 * order, and each true voxel not yet visited starts a new label and a breadth-first flood fill.
 * The mask, the visited image and the queue are fields shared by Evaluate, Search and CheckAdd, so
 * Evaluate must set them before the other two run. Neighbours are the 6 face-adjacent voxels, or
 * all 26 surrounding voxels when DC is set.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Node converting a mask to a label map where each connected region gets its own label.
    /// </summary>
    class NodeMaskToRegionImage : Node
    {
        #region Private members
        /// <summary>
        /// Input image in binary format
        /// </summary>
        private Image4DBool mask;

        /// <summary>
        /// True if the voxels has been labelled already
        /// </summary>
        private Image4DBool processedImage;

        /// <summary>
        /// Queue with voxels waiting to be labelled
        /// </summary>
        private Queue<Vector3> queue;

        /// <summary>
        /// Backing field for DC; Search reads it to decide whether to add the 20 edge and corner
        /// neighbours.
        /// </summary>
        private bool dc;
        #endregion

        #region Properties
        [DisplayName("Diagonal Connections"), Category("Label Map Image"), Browsable(true),
        Description("If TRUE, diagonal voxels will be considered neighbours when regions are segmented.")]
        public bool DC
        {
            get { return this.dc; }
            set
            {
                this.dc = value;
                this.Invalidate();
            }
        }
        #endregion

        public NodeMaskToRegionImage()
        {
            this.Name = "Mask To Label Map";
            this.NodeVersion = "0.1";
            this.ToolTip = "Converts a mask to an image where all disconnected regions in the mask are assigned different intensities.";
            this.AddOutput<Image4DFloat>("Image");
            this.AddInput<Image4DBool>("Mask");
            this.NodeType = Node.NodeTypes.Micro;
            this.MicroIcon = "microRightArrowBitmap";
        }

        public override void Evaluate()
        {
            this.mask = this.Inputs["Mask"].GetValue<Image4DBool>();
            // Voxels are marked when they are enqueued, not when they are labelled, so no voxel
            // can enter the queue twice.
            this.processedImage = this.mask.CloneEmpty();
            Image4DFloat image = Image4DFloat.CloneEmpty(this.mask);

            for (int frame = 0; frame < this.mask.SizeT; frame++)
            {
                this.queue = new Queue<Vector3>();

                // Labels restart at 1 in every frame, so the same number in two frames can belong
                // to unrelated regions.
                int label = 0;
                for (int x = 0; x < this.mask.SizeX; x++)
                {
                    for (int y = 0; y < this.mask.SizeY; y++)
                    {
                        for (int z = 0; z < this.mask.SizeZ; z++)
                        {
                            if (this.mask[x, y, z, frame] && !this.processedImage[x, y, z, frame])
                            {
                                label++;
                                this.queue.Enqueue(new Vector3(x, y, z));
                                // The seed is marked before Search so that its neighbours cannot
                                // enqueue it again.
                                this.processedImage[x, y, z, frame] = true;
                                this.Search(image, label, frame);
                            }
                        }
                    }
                }
            }

            this.Outputs["Image"].SetValue(image);
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Drains the queue, giving each dequeued voxel the label and enqueuing its unvisited
        /// masked neighbours. The queue is empty after the loop, so the trailing recursive call
        /// returns at once, and the recursion only ever goes one level deep.
        /// </summary>
        public void Search(Image4DFloat image, int label, int frame)
        {
            if (this.queue.Count > 0)
            {
                while (this.queue.Count > 0)
                {
                    var v = this.queue.Dequeue();
                    // Coordinates are stored as doubles in Vector3, and casting whole-number grid
                    // indices back to int is exact.
                    int x1 = (int)v[0];
                    int y1 = (int)v[1];
                    int z1 = (int)v[2];
                    image[x1, y1, z1, frame] = label;
                    this.CheckAdd(x1 - 1, y1, z1, frame);
                    this.CheckAdd(x1 + 1, y1, z1, frame);
                    this.CheckAdd(x1, y1 + 1, z1, frame);
                    this.CheckAdd(x1, y1 - 1, z1, frame);
                    this.CheckAdd(x1, y1, z1 + 1, frame);
                    this.CheckAdd(x1, y1, z1 - 1, frame);

                    // The 20 extra neighbours are the 12 edge-sharing and 8 corner-sharing voxels.
                    if (this.dc)
                    {
                        this.CheckAdd(x1 + 1, y1 - 1, z1, frame);
                        this.CheckAdd(x1 + 1, y1 + 1, z1, frame);
                        this.CheckAdd(x1 - 1, y1 - 1, z1, frame);
                        this.CheckAdd(x1 - 1, y1 + 1, z1, frame);

                        this.CheckAdd(x1, y1 + 1, z1 + 1, frame);
                        this.CheckAdd(x1, y1 + 1, z1 - 1, frame);
                        this.CheckAdd(x1, y1 - 1, z1 + 1, frame);
                        this.CheckAdd(x1, y1 - 1, z1 - 1, frame);

                        this.CheckAdd(x1 + 1, y1, z1 + 1, frame);
                        this.CheckAdd(x1 + 1, y1, z1 - 1, frame);
                        this.CheckAdd(x1 - 1, y1, z1 + 1, frame);
                        this.CheckAdd(x1 - 1, y1, z1 - 1, frame);

                        this.CheckAdd(x1 + 1, y1 + 1, z1 + 1, frame);
                        this.CheckAdd(x1 + 1, y1 + 1, z1 - 1, frame);
                        this.CheckAdd(x1 + 1, y1 - 1, z1 + 1, frame);
                        this.CheckAdd(x1 - 1, y1 + 1, z1 + 1, frame);
                        this.CheckAdd(x1 + 1, y1 - 1, z1 - 1, frame);
                        this.CheckAdd(x1 - 1, y1 - 1, z1 + 1, frame);
                        this.CheckAdd(x1 - 1, y1 + 1, z1 - 1, frame);
                        this.CheckAdd(x1 - 1, y1 - 1, z1 - 1, frame);
                    }
                }
                this.Search(image, label, frame);
            }
        }

        public void CheckAdd(int x, int y, int z, int t)
        {
            // Bounds are tested before the mask is read, so out-of-grid neighbours are never
            // indexed. The frame t is not checked and must come from a valid frame.
            if (x >= 0 && x < this.mask.SizeX &&
                y >= 0 && y < this.mask.SizeY &&
                z >= 0 && z < this.mask.SizeZ &&
                this.mask[x, y, z, t] && !this.processedImage[x, y, z, t])
            {
                this.processedImage[x, y, z, t] = true;
                this.queue.Enqueue(new Vector3(x, y, z));
            }
        }
    }
}
