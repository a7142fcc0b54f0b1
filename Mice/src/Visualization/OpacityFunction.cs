/*
 * Holds an ordered list of (value, opacity) points plus an overall opacity factor, and converts
 * them into other forms. GetTransferFunction rescales the point X values onto a given value
 * window. GetPiecewiseFunction hands the points to VTK with each Y multiplied by OverAllOpacity.
 * ToXML and FromXML, wrapped by the Base64 ToString and FromString pair, round-trip the same data.
 * Points keep insertion order, and nothing sorts them or removes duplicates.
 */
using System;
using Kitware.VTK;
using System.ComponentModel;
using Mice.Utility;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;
using System.Collections.Generic;
using Mice.Types;

namespace Mice.Visualization
{
    [TypeConverter(typeof(Mice.Visualization.OpacityFunctionConverter))]
    class OpacityFunction : ICloneable
    {
        public List<PointF> Points { get; internal set; }
        public float OverAllOpacity { get; set; }

        /// <summary>
        /// Two-point ramp from opacity 0 at X 0 to opacity 1 at X 1. GetTransferFunction rescales
        /// by the points' own X range, so this ramp stretches over whatever window it is later
        /// given.
        /// </summary>
        public static OpacityFunction Linear()
        {
            return new OpacityFunction(new PointF(0.0f, 0.0f), new PointF(1.0f, 1.0f));
        }

        public OpacityFunction()
        {
            Points = new List<PointF>();
            OverAllOpacity = 1.0f;
        }

        public OpacityFunction(params PointF[] points)
        {
            Points = new List<PointF>();
            OverAllOpacity = 1.0f;
            this.Add(points);
        }

        /// <summary>
        /// Linearly maps the points' X range onto [minValue, maxValue] and keeps each Y unchanged.
        /// For example, points at X 0, 0.5 and 1 with a window of 100 to 300 give X values of 100,
        /// 200 and 300. The X range comes from the points themselves, so only their relative
        /// spacing matters.
        /// </summary>
        public OpacityFunction GetTransferFunction(float minValue, float maxValue)
        {
            var function = new OpacityFunction();
        
            double rangeDistance = maxValue - minValue;

            // Starting from opposite extremes lets the first point set both bounds. With no points
            // the bounds stay at these extremes, and the check below then turns them into a zero
            // correction.
            double maxRange = double.MinValue;
            double minRange = double.MaxValue;
            foreach (PointF point in this.Points)
            {
                if (point.X > maxRange)
                {
                    maxRange = point.X;
                }

                if (point.X < minRange)
                {
                    minRange = point.X;
                }
            }

            // If every point has the same X, or there are no points, the correction is zero and
            // every point maps to minValue.
            double distanceCorrection = maxRange > minRange ? 1.0 / (maxRange - minRange) : 0.0;

            for (int i = 0; i < this.Points.Count; i++)
            {
                float x = (float)(((this.Points[i].X - minRange) * distanceCorrection) * rangeDistance + minValue );
                float y = this.Points[i].Y;
                function.Add(new PointF(x, y));
            }

            // OverAllOpacity is carried over unchanged; it is applied only when
            // GetPiecewiseFunction builds the VTK function.
            function.OverAllOpacity = this.OverAllOpacity;
            
            return function;
        }

        public OpacityFunction(List<PointF> points)
        {
            Points = new List<PointF>();
            OverAllOpacity = 1.0f;
            this.Add(points);
        }

        /// <summary>
        /// Decodes the Base64 XML text that ToString produces, and adopts the parsed instance's
        /// point list directly.
        /// </summary>
        public OpacityFunction(string s)
        {
            OpacityFunction function = OpacityFunction.FromString(s);
            Points = function.Points;
            OverAllOpacity = function.OverAllOpacity;
        }

        public override string ToString()
        {
            return StringHelper.Base64Encode(this.ToXML().ToString());
        }
        
        /// <summary>
        /// Builds an OpacityFunction element holding OverAllOpacity and a Points element, with one
        /// Point child per entry in list order. FromXML reads exactly this layout.
        /// </summary>
        internal object ToXML()
        {
            XElement root = new XElement("OpacityFunction",
                new XElement("OverAllOpacity", this.OverAllOpacity));

            XElement points = new XElement("Points");

            foreach (PointF p in Points)
            {
                points.Add(new XElement("Point",
                    new XElement("X", p.X),
                    new XElement("Y", p.Y)));
            }

            root.Add(points);

            return root;
        }

        /// <summary>
        /// Both the OverAllOpacity and Points elements must be present, otherwise reading Value on
        /// a missing element throws. Numbers are parsed with the invariant culture to match how
        /// XElement writes floats.
        /// </summary>
        internal static OpacityFunction FromXML(XElement xElement)
        {
            OpacityFunction function = new OpacityFunction();
            function.OverAllOpacity = float.Parse(xElement.Element("OverAllOpacity").Value, CultureInfo.InvariantCulture);

            foreach (XElement pointElement in xElement.Element("Points").Elements())
            {
                function.Add(new PointF(float.Parse(pointElement.Element("X").Value, CultureInfo.InvariantCulture),
                    float.Parse(pointElement.Element("Y").Value, CultureInfo.InvariantCulture)));
            }

            return function;
        }

        public static OpacityFunction FromString(string s)
        {
            return OpacityFunction.FromXML(XElement.Parse(StringHelper.Base64Decode(s)));
        }

        public void Add(PointF point)
        {
            this.Points.Add(point);
        }

        public void Add(PointF[] points)
        {
            foreach (PointF p in points)
            {
                this.Points.Add(p);
            }
        }

        public void Add(List<PointF> points)
        {
            foreach (PointF p in points)
            {
                this.Points.Add(p);
            }
        }

        /// <summary>
        /// Each point's opacity is scaled by OverAllOpacity; for example, Y 0.5 with OverAllOpacity
        /// 0.8 becomes 0.4. Each call creates a new VTK object.
        /// </summary>
        public vtkPiecewiseFunction GetPiecewiseFunction()
        {
            vtkPiecewiseFunction piecewiseFunction = vtkPiecewiseFunction.New();
            foreach(PointF p in Points)
            {
                piecewiseFunction.AddPoint(p.X, p.Y * OverAllOpacity);
            }
            
            return piecewiseFunction;
        }

        /// <summary>
        /// The list constructor copies the entries into a new list, so changing the clone's points
        /// leaves this instance untouched.
        /// </summary>
        public object Clone()
        {
            return new OpacityFunction(this.Points) 
                { 
                    OverAllOpacity = OverAllOpacity 
                };
        }
    }
}
