/*
 * Wraps mask interpolation as a graph node: evaluation clones the incoming boolean 4D mask and
 * hands the clone to Image4DProcessor.MorphologicalContourInterpolation. That routine fills the
 * empty slices along the axis normal to the chosen slice plane, and the filled clone is published
 * as Result. Changing the orientation invalidates the node, so the next evaluation reruns with the
 * new plane.
 */
using System.ComponentModel;
using Mice.LinearAlgebra;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Performs interpolation of masks.
    /// </summary>
    class NodeMaskInterpolate : Node
    {
        /// <summary>
        /// slice orient.
        /// </summary>
        private Image4D.ImagePlane sliceOrient;

        /// <summary>
        /// Set slice orientation.
        /// </summary>
        [DisplayName("Orientation")]
        [Category("Interpolate Between Slices")]
        [Browsable(true)]
        [Description("Specifies the orientation of slices. E.g. if slice orientation is XY, slice interpolation will be in the z-direction.")]
        public Image4D.ImagePlane SliceOrient
        {
            get { return sliceOrient; }
            set
            {
                sliceOrient = value;
                // Only marks the node stale; the new plane is used at the next Evaluate, not here.
                Invalidate();
            }
        }

        /// <summary>
        /// Default node constructor
        /// </summary>
        public NodeMaskInterpolate()
        {
            Name = "Interpolate";
            Description = "Contour Interpolation";
            ToolTip = "Generates interpolated contours in empty slices in the specified slice orientation.";
            AllowInMenu = true;

            AddOutput<Types.Image4DBool>("Result");
            AddInput<Types.Image4DBool>("Mask");

            NodeVersion = "0.1";
        }

        #region Evaluate_Function
        /// <summary>
        /// Evaluation function for the node
        /// </summary>
        public override void Evaluate()
        {
            // The clone is passed to the interpolation routine and then output without using any
            // return value, so the routine fills it in place; cloning keeps the upstream mask
            // unchanged.
            Image4DBool output = Inputs["Mask"].GetValue<Types.Image4DBool>().Clone();
            Mice.Types.Image4DProcessor.MorphologicalContourInterpolation(output, sliceOrient, this);

            Outputs["Result"].SetValue(output);
            SetAllOutputsReady();
        }
        #endregion Evaluate_Function
    }
}
