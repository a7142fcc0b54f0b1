using System.Collections.Generic;
using Mice.LinearAlgebra;
using Kitware.VTK;

namespace Mice.Utility;
/// <summary>
/// Helper class used for finding closest/within radius points.
/// Dodgy solution. Use a proper solution if you want something with better performance
/// </summary>
internal class PointLocator
{
	/// <summary>
	/// Index in this list equals the VTK point id, so ids returned by the finders refer back to the
	/// source data set.
	/// </summary>
	private List<Vector3> Points = new List<Vector3>();

	/// <summary>
	/// Appends rather than replaces; calling this twice keeps the earlier points and shifts
	/// nothing, so later ids continue after the first set.
	/// </summary>
	public void SetDataSet(vtkPolyData data)
	{
		for (int n = 0; n < data.GetNumberOfPoints(); n++)
		{
			Points.Add(new Vector3(data.GetPoint(n)));
		}
	}

	public vtkIdList FindPointsWithinRadius(double epsilon, double x, double y, double z)
	{
		vtkIdList ptIds = vtkIdList.New();
		ptIds.Initialize();
		Vector3 pt = new Vector3(x, y, z);
		for (int p = 0; p < Points.Count; p++)
		{
			// Strict less-than: a point exactly epsilon away is not included, and epsilon of zero
			// or below returns an empty list.
			if (pt.EuclidianDistance(Points[p]) < epsilon)
			{
				ptIds.InsertNextId(p);
			}
		}
		return ptIds;
	}

	public int FindClosestPoint(double x, double y, double z)
	{
		Vector3 pt = new Vector3(x, y, z);
		// Squared distances are compared, which keeps the same ordering as true distances without
		// a square root.
		double mindist = double.MaxValue;
		// Stays -1 when no points are loaded.
		int closestIndex = -1;
		for (int p = 0; p < Points.Count; p++)
		{
			double distance = pt.EuclidianDistanceSquared(Points[p]);
			// Strict comparison means ties keep the lowest index.
			if (distance < mindist)
			{
				closestIndex = p;
				mindist = distance;
			}
		}
		return closestIndex;
	}
}
