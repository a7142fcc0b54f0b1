/*
 * Holds titled 2D curves for plotting-style output, together with a node IO descriptor that tags
 * CurveCollection ports with a light gray color and display name. A CurveCollection carries a
 * title, axis titles and a list of curves. Each Curve keeps an ordered list of Vector2 points and
 * can export its X and Y values as parallel arrays, in point order.
 */
using System.Collections.Generic;
using Mice.LinearAlgebra;
using Mice.Nodes;
using System.Drawing;

namespace Mice.Types
{
    class CurveCollectionIODescriptior : NodeIOColorDescriptor
    {
        public CurveCollectionIODescriptior()
        {
            IOColor = Color.LightGray;
            IOType = typeof(CurveCollection);
            Name = "Curve Collection";
        }
    }

    class CurveCollection
    {
        public string Title = "";
        public string XTitle = "";
        public string YTitle = "";
        /// <summary>
        /// Starts empty, and the constructor does not fill it; callers add curves directly to the
        /// public list.
        /// </summary>
        public List<Curve> Curves = new List<Curve>();
        public CurveCollection(string title, string xtitle, string ytitle)
        {
            Title = title;
            XTitle = xtitle;
            YTitle = ytitle;
        }
    }

    class Curve
    {
        public string Title { get; set; }
        public List<Vector2> Points { get; set; }

        public Curve(string title)
        {
            Title = title;
            Points = new List<Vector2>();
        }

        /// <summary>
        /// Pairs values by index up to xValues.Length, so a shorter yValues throws an index error
        /// and extra y values are ignored.
        /// </summary>
        public Curve(string title, double[] xValues, double[] yValues)
        {
            Title = title;
            Points = new List<Vector2>();
            for (int i = 0; i < xValues.Length; i++)
            {
                AddPoint(xValues[i], yValues[i]);
            }
        }

        public void AddPoint(double x, double y)
        {
            Points.Add(new Vector2(x, y));
        }

        public double[] GetYVals()
        {
            double[] yVals = new double[Points.Count];
            for (int i = 0; i < Points.Count; i++)
            {
                yVals[i] = Points[i].Y;
            }
            return yVals;
        }

        public double[] GetXVals()
        {
            double[] xVals = new double[Points.Count];
            for (int i = 0; i < Points.Count; i++)
            {
                xVals[i] = Points[i].X;
            }
            return xVals;
        }

        /// <summary>
        /// Builds a new Vector2 for every point, so changing the clone's point list does not touch
        /// this curve's list.
        /// </summary>
        public Curve Clone()
        {
            Curve c = new Curve(Title);
            foreach (Vector2 v in Points)
            {
                c.AddPoint(v[0], v[1]);
            }
            return c;
        }
    }
}
