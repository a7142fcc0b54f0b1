namespace Mice.LinearAlgebra
{
	/// <summary>
	/// Implements an 2D line segment defined as a start point and end point.
	/// </summary>
	class Line2
	{
		public Vector2 Start { get; set; }
		public Vector2 End { get; set; }

		/// <summary>
		/// Initializes an instance of a line segment with both the start and end point set to 0
		/// </summary>
		public Line2()
		{
			Start = new Vector2();
			End = new Vector2();
		}

		/// <summary>
		/// Initializes an instance of a line segment with the start and end point provided.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		public Line2(Vector2 start, Vector2 end)
		{
			// Endpoints are cloned so later changes to the passed vectors do not move this
			// segment.
			Start = start.Clone();
			End = end.Clone();
		}

		public bool Intersects(Line2 line, out Vector2 intersectionPoint)
		{
			intersectionPoint = null;
			Vector2 p = End - Start;
			Vector2 q = line.End - line.Start;

			// Cross product of the two direction vectors; zero means parallel or collinear
			// segments, which are reported as not intersecting even when they overlap.
			double den = p[0] * q[1] - p[1] * q[0];

			if (den == 0)
				return false;

			Vector2 diff = line.Start - Start;

			// u is the fraction along this segment; for example (0,0)-(2,0) crossing (1,-1)-(1,1)
			// gives den 4, u 0.5 and t 0.5.
			double u = (diff[0] * q[1] - diff[1] * q[0]) / den;
			// Endpoints count as hits because 0 and 1 are inside the range.
			if (u < 0 || u > 1)
				return false;

			double t = (diff[0] * p[1] - diff[1] * p[0]) / den;
			if (t < 0 || t > 1)
				return false;

			// The point lies at fraction u along this segment, computed from this segment's start.
			intersectionPoint = Start + u * p;
			return true;
		}

		/// <summary>
		/// Same test without the point, so no result vector is built.
		/// </summary>
		public bool Intersects(Line2 line)
		{
			Vector2 p = End - Start;
			Vector2 q = line.End - line.Start;

			double den = p[0] * q[1] - p[1] * q[0];

			if (den == 0)
				return false;

			Vector2 diff = line.Start - Start;

			double u = (diff[0] * q[1] - diff[1] * q[0]) / den;
			if (u < 0 || u > 1)
				return false;

			double t = (diff[0] * p[1] - diff[1] * p[0]) / den;
			if (t < 0 || t > 1)
				return false;

			return true;
		}

		/// <summary>
		/// Returns the intersection point of the two lines, if they intersects. Returns null if they don't.
		/// </summary>
		public static bool Intersects(Line2 line1, Line2 line2, out Vector2 result)
		{
			result = null;
			if (line1.Intersects(line2, out result))
				return true;

			return false;
		}

		public static bool Intersects(Line2 line1, Line2 line2)
		{
			return line1.Intersects(line2);
		}
	}
}
