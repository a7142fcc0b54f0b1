using System;
using System.Collections.Generic;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;

namespace Mice.Tests
{
	// Joins nodes as canvas links do and builds tiny inputs, for the node tests of every folder.
	static class Rig
	{
		// A value handed to an input through a repeater's output, as an upstream node's link would.
		public static void Feed(Node node, string input, object value)
		{
			var source = new NodeIORepeater(value.GetType());
			source.Outputs["Out"].SetValue(value);
			source.Outputs["Out"].SetReady();
			source.Outputs["Out"].ConnectTo(node.Inputs[input]);
		}

		public static void Link(Node from, string output, Node to, string input)
		{
			from.Outputs[output].ConnectTo(to.Inputs[input]);
		}

		// As the canvas links two ports (or unlinks them, if they are linked).
		public static void Connect(NodeIO output, NodeIO input)
		{
			output.Parent.DoConnection(output, input);
		}

		// Evaluates the nodes upstream first, as the scheduler does, and reads one output of the last.
		public static T Run<T>(string output, params Node[] nodes)
		{
			foreach (Node n in nodes)
				n.Evaluate();
			return Out<T>(nodes[nodes.Length - 1], output);
		}

		public static T Out<T>(Node node, string output)
		{
			return node.Outputs[output].GetValue<T>();
		}

		public static T Also<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}

		// An image of 1 mm voxels at the origin, filled by voxel index.
		public static Image4DFloat Image(int sx, int sy, int sz, int st, Func<int, int, int, int, float> value, string name = "img")
		{
			var image = Image4DFloat.CreateEmpty(name, sx, sy, sz, st, 1, 1, 1, new Vector3(0, 0, 0), Matrix3.Identity);
			for (int t = 0; t < st; t++)
				for (int z = 0; z < sz; z++)
					for (int y = 0; y < sy; y++)
						for (int x = 0; x < sx; x++)
							image[x, y, z, t] = value(x, y, z, t);
			return image;
		}

		public static Image4DBool Mask(int sx, int sy, int sz, int st, Func<int, int, int, int, bool> value, string name = "mask")
		{
			var mask = Image4DBool.CreateEmpty(name, sx, sy, sz, st, 1, 1, 1, new Vector3(0, 0, 0), Matrix3.Identity);
			for (int t = 0; t < st; t++)
				for (int z = 0; z < sz; z++)
					for (int y = 0; y < sy; y++)
						for (int x = 0; x < sx; x++)
							mask[x, y, z, t] = value(x, y, z, t);
			return mask;
		}

		// A one-frame mask on the grid of another image.
		public static Image4DBool Mask(Image4D like, Func<int, int, int, bool> value)
		{
			Image4DBool mask = Image4DBool.CloneEmpty3D(like);
			for (int z = 0; z < like.SizeZ; z++)
				for (int y = 0; y < like.SizeY; y++)
					for (int x = 0; x < like.SizeX; x++)
						mask[x, y, z] = value(x, y, z);
			return mask;
		}

		// One XY slice as rows of '#' and '.', y downwards.
		public static string Rows(Image4DBool mask, int z = 0, int t = 0)
		{
			var rows = new List<string>();
			for (int y = 0; y < mask.SizeY; y++)
			{
				var row = new char[mask.SizeX];
				for (int x = 0; x < mask.SizeX; x++)
					row[x] = mask[x, y, z, t] ? '#' : '.';
				rows.Add(new string(row));
			}
			return string.Join("/", rows);
		}

		public static string Cell(DataCollection table, int row, string column)
		{
			return table.Data.Rows[row][column].ToString();
		}
	}
}
