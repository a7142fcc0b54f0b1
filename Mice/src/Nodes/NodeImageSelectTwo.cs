/*
 * Passes on a clone of one of two image inputs, "0" or "1", depending on a boolean input.
 */
using Mice.Types;

namespace Mice.Nodes {
	/// <summary>
	/// Select node object.
	/// </summary>
	class NodeImageSelectTwo : Node {
		#region Public Methods
		public NodeImageSelectTwo() {
			this.Name = "Select";
			this.AddOutput<Image4DFloat>("Out");
			this.AddInput<Image4DFloat>("0");
			this.AddInput<Image4DFloat>("1");
			this.AddInput<bool>("Bit");

			this.NodeVersion = "0.1";
		}

		public override void Evaluate() {
			// True selects input "1" and false selects input "0". Cloning means the output does
			// not share the input's image object.
			Outputs["Out"].SetValue(Inputs["Bit"].GetValue<bool>() ? Inputs["1"].GetValue<Image4DFloat>().Clone() : Inputs["0"].GetValue<Image4DFloat>().Clone());
			this.SetAllOutputsReady();
		}
		#endregion
	}
}
