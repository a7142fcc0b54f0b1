using System;
using Mice.Nodes;
using Mice.Types;

namespace Mice.Tests.Nodes2
{
	// Joins nodes the way the canvas does (Node.DoConnection) and hands values in from an upstream output.
	static class Net
	{
		public static void Feed(Node node, string input, object value)
		{
			NodeIO source = new NodeIO("Out", value.GetType(), new NodeDummy(), 1, 1, false);
			source.SetValue(value);
			source.SetReady();
			node.DoConnection(source, node.Inputs[input]);
		}

		public static void Link(Node from, string output, Node to, string input)
		{
			to.DoConnection(from.Outputs[output], to.Inputs[input]);
		}

		public static T Out<T>(Node node, string output)
		{
			return node.Outputs[output].GetValue<T>();
		}

		public static Image4DFloat Image(int sx, int sy, int sz, int st, Func<int, int, int, int, float> f)
		{
			Image4DFloat image = Image4DFloat.CreateEmpty("img", sx, sy, sz, st);
			for (int t = 0; t < st; t++)
				for (int z = 0; z < sz; z++)
					for (int y = 0; y < sy; y++)
						for (int x = 0; x < sx; x++)
							image[x, y, z, t] = f(x, y, z, t);
			return image;
		}

		public static T Also<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}

		public static Image4DBool Mask(Image4D like, Func<int, int, int, bool> f)
		{
			Image4DBool mask = Image4DBool.CloneEmpty3D(like);
			for (int z = 0; z < like.SizeZ; z++)
				for (int y = 0; y < like.SizeY; y++)
					for (int x = 0; x < like.SizeX; x++)
						mask[x, y, z] = f(x, y, z);
			return mask;
		}
	}
}
