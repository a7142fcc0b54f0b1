using Mice.LinearAlgebra;
using Xunit;

namespace Mice.Tests
{
	public class LinearAlgebraTests
	{
		[Fact]
		public void CrossingSegmentsMeetAtTheirCommonPoint()
		{
			var a = new Line2(new Vector2(0, 0), new Vector2(4, 2));
			var b = new Line2(new Vector2(1, 3), new Vector2(3, -1));
			Assert.True(Line2.Intersects(a, b, out Vector2 p));
			Assert.Equal(2, p.X, 10);
			Assert.Equal(1, p.Y, 10);
			Assert.False(a.Intersects(new Line2(new Vector2(5, 0), new Vector2(5, 9))));
		}

		[Fact]
		public void RotationBuiltFromAxesTurnsXIntoTheirCrossProduct()
		{
			// Columns u, v, u×v: a right-handed rotation of 90° about z.
			var u = new Vector3(0, 1, 0);
			var v = new Vector3(-1, 0, 0);
			var rotation = new Matrix3();
			rotation.SetColumn(0, u);
			rotation.SetColumn(1, v);
			rotation.SetColumn(2, u.CrossProduct(v));

			Vector3 turned = rotation * new Vector3(2, 0, 5);
			Assert.True(turned == new Vector3(0, 2, 5));
			Vector3 back = rotation.Inverse() * turned;
			Assert.Equal(0, back.EuclidianDistance(new Vector3(2, 0, 5)), 12);
		}

		[Fact]
		public void RegistrationMatrixAndItsInverseUndoEachOther()
		{
			// A DICOM frame-of-reference matrix, row by row: scale 2 and 90° about z, then a shift.
			var m = new Matrix4(new double[] { 0, -2, 0, 10,   2, 0, 0, 20,   0, 0, 2, 30,   0, 0, 0, 1 });
			Assert.Equal(10, m[3, 0]);
			Assert.Equal(20, m[3, 1]);
			Assert.Equal(30, m[3, 2]);

			Matrix4 inverse = m.InverseAffineTransform();
			var p = new Vector3(1, 2, 3);
			Vector3 q = Apply(m, p);
			Assert.Equal(0, q.EuclidianDistance(new Vector3(6, 22, 36)), 12);
			Assert.Equal(0, Apply(inverse, q).EuclidianDistance(p), 12);
			Assert.True(m.Clone().Equals(m));
			Assert.False(inverse.Equals(m));
		}

		// How NodeRegistrationPreDefined hands the matrix on: [c, r] with the translation in column 3.
		private static Vector3 Apply(Matrix4 m, Vector3 p)
		{
			var result = new Vector3();
			for (int r = 0; r < 3; r++)
				result[r] = m[0, r] * p[0] + m[1, r] * p[1] + m[2, r] * p[2] + m[3, r];
			return result;
		}
	}
}
