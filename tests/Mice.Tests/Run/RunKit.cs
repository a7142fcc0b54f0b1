using Mice.Controls;
using Mice.Nodes;
using Mice.Types;

namespace Mice.Tests.Run
{
	/// <summary>What the run and viewer tests share: canvases holding nodes, nodes run past the licence, images held on outputs.</summary>
	static class RunKit
	{
		public static MiceProcessControl Panel(params Node[] nodes)
		{
			MiceProcessControl panel = new MiceProcessControl();
			foreach (Node n in nodes) panel.Add(n);
			return panel;
		}

		/// <summary>What Node.Run does once the licence lets it through: evaluate, then take the status the outputs give.</summary>
		public static void Eval(params Node[] nodes)
		{
			foreach (Node n in nodes)
			{
				n.Evaluate();
				n.UpdateStatus();
			}
		}

		/// <summary>A node holding an image on its ready output, as a reader leaves it after a run; placed on the canvas first if one is given.</summary>
		public static NodeImageCreate Source(Image4D image, MiceProcessControl panel = null)
		{
			NodeImageCreate node = new NodeImageCreate();
			if (image is Image4DBool) node.IType = Image4D.ImageType.Mask;
			panel?.Add(node);
			node.Outputs["Out"].SetValue(image);
			node.SetAllOutputsReady();
			node.UpdateStatus();
			return node;
		}
	}
}
