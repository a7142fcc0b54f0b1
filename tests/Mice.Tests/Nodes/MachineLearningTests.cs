using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Mice.Nodes;
using Mice.Types;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// An ONNX model applied slice by slice (ONNX Runtime), and training data written to SQLite.
	// TensorFlow graphs are not supported here.
	public class MachineLearningTests
	{
		// Protocol buffer fields, enough to write a small ONNX model.
		static byte[] Varint(long v)
		{
			List<byte> b = new List<byte>();
			do { b.Add((byte)((v & 0x7f) | (v > 0x7f ? 0x80 : 0))); v >>= 7; } while (v > 0);
			return b.ToArray();
		}
		static byte[] F(int field, long value) => Varint(field << 3).Concat(Varint(value)).ToArray();
		static byte[] F(int field, params byte[][] parts)
		{
			byte[] payload = parts.SelectMany(p => p).ToArray();
			return Varint((field << 3) | 2).Concat(Varint(payload.Length)).Concat(payload).ToArray();
		}
		static byte[] S(string s) => Encoding.UTF8.GetBytes(s);
		static byte[] Tensor(string name, params long[] dims) =>
			F(1, S(name)).Concat(F(2, F(1, F(1, 1), F(2, dims.Select(d => F(1, F(1, d))).ToArray())))).ToArray();

		// y = x * c with x, y float [1, height 3, width 4, channels 2] and c = [2, 10] per channel.
		static string WriteModel(string file, string op)
		{
			byte[] c = F(1, 2).Concat(F(2, 1)).Concat(F(8, S("c"))).Concat(F(9, new[] { 2f, 10f }.SelectMany(BitConverter.GetBytes).ToArray())).ToArray();
			byte[] node = F(1, S("x")).Concat(F(1, S("c"))).Concat(F(2, S("y"))).Concat(F(4, S(op))).ToArray();
			byte[] graph = F(1, node).Concat(F(2, S("g"))).Concat(F(5, c)).Concat(F(11, Tensor("x", 1, 3, 4, 2))).Concat(F(12, Tensor("y", 1, 3, 4, 2))).ToArray();
			File.WriteAllBytes(file, F(1, 7).Concat(F(8, F(2, 13))).Concat(F(7, graph)).ToArray());
			return file;
		}

		// What choosing the model file in the node's dialog does.
		static NodeONNXModel OnnxNode(string file)
		{
			NodeONNXModel node = new NodeONNXModel() { ModelPath = file };
			Kit.Call(node, "UpdateIO");
			return node;
		}

		[Fact]
		public void OnnxModelScoresEachSliceAndTrainingDataGoesToSqlite()
		{
			string dir = Kit.TempFolder();
			try
			{
				NodeONNXModel onnx = OnnxNode(WriteModel(Path.Combine(dir, "scale.onnx"), "Mul"));
				Assert.Equal(new[] { "Input 1 [4x3]", "Input 2 [4x3]" }, onnx.Inputs.Keys);
				Assert.Equal(new[] { "Output 1", "Output 2" }, onnx.Outputs.Keys);
				Image4DFloat first = Image(4, 3, 2, 2, (x, y, z, t) => x + 10 * y + 100 * z + 1000 * t);
				Feed(onnx, "Input 1 [4x3]", first);
				Feed(onnx, "Input 2 [4x3]", Image(4, 3, 2, 2, (x, y, z, t) => -x));
				onnx.Evaluate();
				Image4DFloat out1 = Out<Image4DFloat>(onnx, "Output 1"), out2 = Out<Image4DFloat>(onnx, "Output 2");
				Assert.Equal(2 * first[3, 2, 1, 1], out1[3, 2, 1, 1]);
				Assert.Equal(2 * first[1, 0, 0, 0], out1[1, 0, 0, 0]);
				Assert.Equal(-30, out2[3, 1, 1, 1]);

				// Inputs and targets as rows of the "Data" table: one per slice, floats as blobs.
				string db = Path.Combine(dir, "training.sqlite");
				NodeSQLiteExport export = new NodeSQLiteExport() { Filename = db, DBDescription = "case 1", NumImages = 1, NumNum = 1 };
				Feed(export, "Inputs", first);
				Link(onnx, "Output 1", export, "Target A");
				Feed(export, "Target B", 42.0);
				export.Evaluate();
				using (SQLiteConnection connection = new SQLiteConnection("Data Source = " + db + "; Version = 3;"))
				{
					connection.Open();
					SQLiteCommand rows = new SQLiteCommand("SELECT Name, Type, Width, Height, Z, T, Description, Data FROM Data ORDER BY ID", connection);
					List<object[]> read = new List<object[]>();
					using (SQLiteDataReader reader = rows.ExecuteReader())
						while (reader.Read())
							read.Add(Enumerable.Range(0, 8).Select(reader.GetValue).ToArray());
					Assert.Equal(9, read.Count);
					Assert.Equal(new object[] { "CH0", "input", 4L, 3L, 1L, 1L, "case 1" }, read[3].Take(7));
					float[] slice = new float[12];
					Buffer.BlockCopy((byte[])read[3][7], 0, slice, 0, 48);
					Assert.Equal(first[2, 1, 1, 1], slice[6]);
					Assert.Equal(new object[] { "Target A", "output" }, read[7].Take(2));
					Assert.Equal(new object[] { "Target B", "output" }, read[8].Take(2));
					Assert.Equal(42.0, BitConverter.ToDouble((byte[])read[8][7], 0));
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void OnnxNodeRefusesWrongSizesAndAChangedModel()
		{
			string dir = Kit.TempFolder();
			try
			{
				string model = WriteModel(Path.Combine(dir, "m.onnx"), "Add");
				NodeONNXModel onnx = OnnxNode(model);
				Feed(onnx, "Input 1 [4x3]", Image(3, 4, 1, 1, (x, y, z, t) => 0));
				Feed(onnx, "Input 2 [4x3]", Image(4, 3, 1, 1, (x, y, z, t) => 1));
				Assert.Contains("Wrong size of input 1 [X:3 Y:4] should be [X:4 Y:3]", Assert.Throws<Exception>(() => onnx.Evaluate()).Message);
				// The file now holds a model with other inputs than the node was built for.
				File.WriteAllBytes(model, F(1, 7).Concat(F(8, F(2, 13))).Concat(F(7, F(1, F(1, S("x")).Concat(F(2, S("y"))).Concat(F(4, S("Relu"))).ToArray()), F(11, Tensor("x", 1, 3, 4, 1)), F(12, Tensor("y", 1, 3, 4, 1)))).ToArray());
				Assert.Contains("does not match inputs/outputs", Assert.Throws<Exception>(() => onnx.Evaluate()).Message);

				NodeSQLiteExport export = new NodeSQLiteExport() { Filename = Path.Combine(dir, "missing", "db.sqlite") };
				Feed(export, "Inputs", Image(2, 2, 1, 1, (x, y, z, t) => 1));
				Assert.Contains("Could not create database", Assert.Throws<Exception>(() => export.Evaluate()).Message);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
