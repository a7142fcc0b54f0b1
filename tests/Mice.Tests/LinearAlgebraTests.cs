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
	}
}
