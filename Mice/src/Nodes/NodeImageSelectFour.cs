/*
 * Forwards a clone of one of four image inputs, "0" to "3", chosen by two boolean inputs read as a
 * 2-bit number.
 */
using System;

using Mice.Types;

namespace Mice.Nodes {
	/// <summary>
	/// Select node object.
	/// </summary>
	class NodeImageSelectFour : Node {
		#region Public Methods
		public NodeImageSelectFour() {
			this.Name = "Select";
			this.AddOutput<Image4DFloat>("Out");
			this.AddInput<Image4DFloat>("0");
			this.AddInput<Image4DFloat>("1");
			this.AddInput<Image4DFloat>("2");
			this.AddInput<Image4DFloat>("3");
			this.AddInput<bool>("Bit 0");
			this.AddInput<bool>("Bit 1");

			this.NodeVersion = "0.1";
		}

		public override void Evaluate() {
			// Bit 0 adds 1 and Bit 1 adds 2. For example, Bit 0 false and Bit 1 true gives key
			// "2", which selects input "2".
			var key = ((Inputs["Bit 0"].GetValue<bool>() ? Convert.ToInt32(Math.Pow(2, 0)) : 0) + (Inputs["Bit 1"].GetValue<bool>() ? Convert.ToInt32(Math.Pow(2, 1)) : 0)).ToString();
			Outputs["Out"].SetValue(Inputs[key].GetValue<Image4DFloat>().Clone());
			this.SetAllOutputsReady();
		}
		#endregion
	}
}
