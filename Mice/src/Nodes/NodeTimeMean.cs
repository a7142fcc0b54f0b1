using Mice.Types;
using Mice.Utility;

namespace Mice.Nodes
{
    /// <summary>
    /// Returns a new image with scalar values reduced over time.
    /// </summary>
    internal class NodeTimeMean : Node
    {
        /// <summary>
        /// Selects which input and output types the node exposes; changing it rebuilds all inputs
        /// and outputs.
        /// </summary>
        protected internal enum ImageType { Mask, Image, Complex };

        /// <summary>
        /// Get/Set the variable. 
        /// </summary>
        [System.ComponentModel.DisplayName("Image Type")]
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The type of input image.")]
        public ImageType IType
        {
            get
            {
                return this.iType;
            }
            set
            {
                this.iType = value;
                // Invalidate comes before UpdateIO so the node is marked stale before its
                // connections are rebuilt for the new type.
                this.Invalidate();
                this.UpdateIO();
            }
        }

        private ImageType iType = ImageType.Image;

        /// <summary>
        /// Creates a new Merge Frames node with the inputs and outputs of the selected image type.
        /// </summary>
        public NodeTimeMean()
            : base()
        {
            // Set name of the node, this is what will be displayed in the workspace and the menues.
            Name = "Merge Frames";
            // Set tool tip
            ToolTip = "Merges a time series into a single stack by averaging over time, maximum intensity projection of minimum intensity projection.";
            // Add outputs and inputs.
            UpdateIO();
            // Set node version for serialization
            NodeVersion = "0.1";
        }

        /// <summary>
        /// Drops every input and output and recreates them for the current image type, so
        /// connections made under another type are not carried over.
        /// </summary>
        private void UpdateIO()
        {
            // Remove all inputs and output
            this.RemoveAllIO();

            // Add output and inputs specific to the selected image type.
            switch (this.iType)
            {
                case ImageType.Mask:
                    // For masks a minimum over time is an AND and a maximum is an OR, so the
                    // outputs are named after the boolean operations.
                    this.AddOutput<Image4DBool>("AND");
                    this.AddOutput<Image4DBool>("OR");
                    this.AddInput<Image4DBool>("Time Series");
                    break;
                case ImageType.Image:
                    this.AddOutput<Image4DFloat>("Mean");
                    this.AddOutput<Image4DFloat>("MIP");
                    this.AddOutput<Image4DFloat>("MinIP");
                    this.AddInput<Image4DFloat>("Time Series");
                    break;
                case ImageType.Complex:
                    this.AddOutput<Image4DComplex>("Mean");
                    this.AddOutput<Image4DComplex>("MIP");
                    this.AddOutput<Image4DComplex>("MinIP");
                    this.AddInput<Image4DComplex>("Time Series");
                    break;
            }
            // Field inputs are added last and are recreated on every rebuild, since RemoveAllIO
            // also removes them.
            this.AddFieldInputs();
        }

        /// <summary>
        /// Carry out the evaluation procedure specified by this node
        /// </summary>
        public override void Evaluate()
        {
            switch (this.iType)
            {
                // The AND output is the Min projection over time and OR is the Max projection; for
                // example a voxel that is true, false, true over three frames gives AND false and
                // OR true.
                case ImageType.Mask:
                    // Get images from the inputs and set the values of the output. 
                    Image4DBool minMask = NodeProjectionParallel.Projection(this.Inputs["Time Series"].GetValue<Image4DBool>(),
                        Image4D.ImageDimension.T, NodeProjectionParallel.ProjectionType.Min);
                    Image4DBool maxMask = NodeProjectionParallel.Projection(this.Inputs["Time Series"].GetValue<Image4DBool>(),
                        Image4D.ImageDimension.T, NodeProjectionParallel.ProjectionType.Max);

                    // Output names must match those added in UpdateIO for the same image type, or
                    // SetValue looks up a key that does not exist.
                    this.Outputs["AND"].SetValue(minMask);
                    this.Outputs["OR"].SetValue(maxMask);
                    break;
                case ImageType.Image:
                    // Get images from the inputs and set the values of the output. 
                    Image4DFloat meanImage = NodeProjectionParallel.Projection(this.Inputs["Time Series"].GetValue<Image4DFloat>(),
                        Image4D.ImageDimension.T, NodeProjectionParallel.ProjectionType.Average);
                    // Each projection reads the input again; all three work on the same time
                    // series along the T dimension.
                    Image4DFloat maxImage = NodeProjectionParallel.Projection(this.Inputs["Time Series"].GetValue<Image4DFloat>(),
                        Image4D.ImageDimension.T, NodeProjectionParallel.ProjectionType.Max);
                    Image4DFloat minImage = NodeProjectionParallel.Projection(this.Inputs["Time Series"].GetValue<Image4DFloat>(),
                        Image4D.ImageDimension.T, NodeProjectionParallel.ProjectionType.Min);

                    this.Outputs["Mean"].SetValue(meanImage);
                    this.Outputs["MIP"].SetValue(maxImage);
                    this.Outputs["MinIP"].SetValue(minImage);
                    break;
                case ImageType.Complex:
                    // Get images from the inputs and set the values of the output. 
                    Image4DComplex meanCImage = NodeProjectionParallel.Projection(this.Inputs["Time Series"].GetValue<Image4DComplex>(),
                        Image4D.ImageDimension.T, NodeProjectionParallel.ProjectionType.Average);
                    Image4DComplex maxCImage = NodeProjectionParallel.Projection(this.Inputs["Time Series"].GetValue<Image4DComplex>(),
                        Image4D.ImageDimension.T, NodeProjectionParallel.ProjectionType.Max);
                    Image4DComplex minCImage = NodeProjectionParallel.Projection(this.Inputs["Time Series"].GetValue<Image4DComplex>(),
                        Image4D.ImageDimension.T, NodeProjectionParallel.ProjectionType.Min);

                    this.Outputs["Mean"].SetValue(meanCImage);
                    this.Outputs["MIP"].SetValue(maxCImage);
                    this.Outputs["MinIP"].SetValue(minCImage);
                    break;
            }
            // Needed to propagate signals.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Calculates and set output
        /// </summary>
        /// <param name="image"></param>
        private void CalcMean(Image4DBool image)
        {
            // Both results are single-frame clones; they are then filled with the neutral values,
            // true for AND and false for OR, so the first frame decides each voxel.
            Image4DBool min = image.Clone3D();
            Image4DBool max = image.Clone3D();
            this.SetMaxProgressSteps(image.SizeT);
            for (int j = 0; j < image.CountVolume; j++)
            {
                min[j] = true;
                max[j] = false;
            }

            // Calculate AND and OR over time for each pixel
            for (int i = 0; i < image.SizeT; i++)
            {
                // Frame i starts at this flat index; adding j - t gives the same voxel position
                // inside the single-volume results.
                int t = image.GetFirstIndexFrame(i);
                for (int j = t; j < t + image.CountVolume; j++)
                {
                    // Once a voxel is false it stays false, so AND ends true only if the voxel is
                    // true in every frame.
                    if (min[j - t] & !image[j])
                    {
                        min[j - t] = false;
                    }
                    // Once a voxel is true it stays true, so OR ends true if the voxel is true in
                    // any frame.
                    if (!max[j - t] & image[j])
                    {
                        max[j - t] = true;
                    }
                }

                // Report progress
                this.ProgressStep();
            }

            this.Outputs["AND"].SetValue(min);
            this.Outputs["OR"].SetValue(max);
        }
    }
}
