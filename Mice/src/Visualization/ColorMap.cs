/*
 * Wraps a VTK color transfer function with a display name and a small preview bitmap, and supplies
 * a fixed set of named maps whose nodes all lie between 0 and 1. Maps are looked up through
 * ColorMapEnum, moved onto a data range with GetFunction or GetMap, and saved as XML whose text
 * form passes through the Base64Encode and Base64Decode extensions. Every method that reads nodes
 * copies the function's raw data pointer into a double array laid out as X, R, G, B per node, so
 * the array length is always the node count times four. Each constructor gives the map its own
 * function object and renders Preview once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Kitware.VTK;
using Mice.Utility;

namespace Mice.Visualization
{
  /// <summary>
  /// The attribute attaches ColorMapConverter, so component-model tools convert maps through that
  /// converter rather than through default reflection.
  /// </summary>
  [System.ComponentModel.TypeConverter(typeof(ColorMapConverter))]
  internal class ColorMap : ICloneable
  {
    public string Name { get; set; }
    public vtkColorTransferFunction Function { get; set; }
    /// <summary>
    /// Rendered once, at 120 by 20, by the constructors; assigning a new Function afterwards does
    /// not redraw it.
    /// </summary>
    public Bitmap Preview { get; set; }

    public ColorMap(string name, vtkColorTransferFunction function)
    {
      // A fresh function receives a DeepCopy of the argument, so this map never shares nodes with
      // the caller's function, and Clone returns a fully independent map.
      Function = new vtkColorTransferFunction();
      Name = name;
      Function.DeepCopy(function);
      Preview = GenerateBitmap(120, 20);
    }

    /// <summary>
    /// Goes through the constructor, so the clone gets its own deep-copied function and a newly
    /// rendered preview.
    /// </summary>
    public object Clone() => new ColorMap(Name, Function);

    public ColorMap(string s)
    {
      // Parses the text into a temporary map, then shallow-copies that map's function into a fresh
      // one; the temporary map's preview is rendered and then dropped.
      var v = FromString(s);
      Name = v.Name;
      Function = new vtkColorTransferFunction();
      Function.ShallowCopy(v.Function);
      Preview = GenerateBitmap(120, 20);
    }

    #region Pre-defined colormaps

    public static ColorMap Magma
    {
      get
      {
        // Each predefined getter builds a new function and a new map on every access, so callers
        // never share an instance; use GetFunction to move the 0 to 1 nodes onto a data range.
        var f = vtkColorTransferFunction.New();
        f.AddRGBPoint(0.000000, 0.001462, 0.000466, 0.013866);
        f.AddRGBPoint(0.125000, 0.112445, 0.065347, 0.275597);
        f.AddRGBPoint(0.250000, 0.315086, 0.071193, 0.484832);
        f.AddRGBPoint(0.375000, 0.510505, 0.147346, 0.507707);
        f.AddRGBPoint(0.500000, 0.713175, 0.213890, 0.476246);
        f.AddRGBPoint(0.625000, 0.901326, 0.316489, 0.389949);
        f.AddRGBPoint(0.750000, 0.985945, 0.530006, 0.380081);
        f.AddRGBPoint(0.875000, 0.997004, 0.763297, 0.529580);
        f.AddRGBPoint(1.000000, 0.987053, 0.991438, 0.749504);
        return new ColorMap("Magma", f);
      }
    }

    /// <summary>
    /// Each child of Points becomes one node, with X, R, G and B parsed in the invariant culture so
    /// a period is expected as the decimal mark in any locale. Clamping is always switched on,
    /// because the XML does not store it. If Name, Points or a coordinate element is absent,
    /// reading its Value throws a NullReferenceException.
    /// </summary>
    internal static ColorMap FromXML(XElement xElement)
    {
      var f = vtkColorTransferFunction.New();
      f.ClampingOn();
      foreach (var e in xElement.Element("Points").Elements())
      {
        f.AddRGBPoint(double.Parse(e.Element("X").Value, CultureInfo.InvariantCulture), double.Parse(e.Element("R").Value, CultureInfo.InvariantCulture), double.Parse(e.Element("G").Value, CultureInfo.InvariantCulture), double.Parse(e.Element("B").Value, CultureInfo.InvariantCulture));
      }
      return new ColorMap(xElement.Element("Name").Value, f);
    }

    internal XElement ToXML()
    {
      var xRoot = new XElement
        ("ColorMap", new XElement("Name", Name));
      var xPoints = new XElement("Points");
      // GetSize is the node count; the data pointer holds four doubles per node, so count * 4
      // values are copied. With no nodes, an empty Points element is still written.
      var count = Function.GetSize();
      if (count > 0)
      {
        var data = new double[count * 4];
        Marshal.Copy(Function.GetDataPointer(), data, 0, data.Length);
        for (var i = 0; i < data.Length; i += 4)
        {
          // XElement formats double content through XmlConvert, which ignores the current culture,
          // so the output matches the invariant parsing in FromXML.
          xPoints.Add(
            new XElement("Point", 
              new XElement("X", data[i]), 
              new XElement("R", data[i+1]),
              new XElement("G", data[i+2]),
              new XElement("B", data[i+3])
              ));
        }
      }
      xRoot.Add(xPoints);
      return xRoot;
    }

    public static ColorMap Inferno
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.AddRGBPoint(0.000000, 0.001462, 0.000466, 0.013866);
        f.AddRGBPoint(0.125000, 0.128488, 0.047323, 0.289643);
        f.AddRGBPoint(0.250000, 0.339930, 0.061759, 0.429200);
        f.AddRGBPoint(0.375000, 0.538581, 0.133906, 0.415702);
        f.AddRGBPoint(0.500000, 0.732796, 0.214333, 0.332053);
        f.AddRGBPoint(0.625000, 0.891828, 0.349998, 0.196522);
        f.AddRGBPoint(0.750000, 0.977424, 0.552621, 0.038021);
        f.AddRGBPoint(0.875000, 0.975924, 0.790939, 0.197307);
        f.AddRGBPoint(1.000000, 0.988362, 0.998364, 0.644924);
        return new ColorMap("Inferno", f);
      }
    }

    public static ColorMap Viridis
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.AddRGBPoint(0.000000, 0.267004, 0.004874, 0.329415);
        f.AddRGBPoint(0.125000, 0.278919, 0.174879, 0.482972);
        f.AddRGBPoint(0.250000, 0.230223, 0.321298, 0.545488);
        f.AddRGBPoint(0.375000, 0.173302, 0.447386, 0.557850);
        f.AddRGBPoint(0.500000, 0.128149, 0.565107, 0.550893);
        f.AddRGBPoint(0.625000, 0.155378, 0.681539, 0.503240);
        f.AddRGBPoint(0.750000, 0.362859, 0.786695, 0.386589);
        f.AddRGBPoint(0.875000, 0.669358, 0.862217, 0.195444);
        f.AddRGBPoint(1.000000, 0.993248, 0.906157, 0.143936);
        return new ColorMap("Viridis", f);
      }
    }

    public static ColorMap Plasma
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.AddRGBPoint(0.000000, 0.050383, 0.029803, 0.527975);
        f.AddRGBPoint(0.125000, 0.299058, 0.009642, 0.631357);
        f.AddRGBPoint(0.250000, 0.493422, 0.011524, 0.658032);
        f.AddRGBPoint(0.375000, 0.663346, 0.136907, 0.586853);
        f.AddRGBPoint(0.500000, 0.796383, 0.277984, 0.471328);
        f.AddRGBPoint(0.625000, 0.900043, 0.422153, 0.361787);
        f.AddRGBPoint(0.750000, 0.972230, 0.581726, 0.254083);
        f.AddRGBPoint(0.875000, 0.993426, 0.766276, 0.156631);
        f.AddRGBPoint(1.000000, 0.940015, 0.975158, 0.131326);
        return new ColorMap("Plasma", f);
      }
    }

    public static ColorMap GE
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0, 0);
        f.AddRGBPoint(0.25, 0, 0.5, 0.5);
        f.AddRGBPoint(0.5, 1, 0, 0.5);
        f.AddRGBPoint(0.75, 1, 0.5, 0);
        f.AddRGBPoint(1, 1, 1, 1);
        return new ColorMap("GE", f);
      }
    }

    public static ColorMap Gray
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0, 0);
        f.AddRGBPoint(1, 1, 1, 1);
        return new ColorMap("Gray", f);
      }
    }

    public static ColorMap InverseGray
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 1, 1, 1);
        f.AddRGBPoint(1, 0, 0, 0);
        return new ColorMap("InverseGray", f);
      }
    }

    public static ColorMap Moreland
    {
      get 
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0.0, 0.230, 0.299, 0.754);
        f.AddRGBPoint(0.5, 0.865, 0.865, 0.865);
        f.AddRGBPoint(1.0, 0.706, 0.016, 0.150);
        return new ColorMap("Moreland", f);
      }
    }

    public static ColorMap DivergingBlueRed
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0.23, 0.299, 0.754);
        f.AddRGBPoint(0.5, 0, 0, 0);
        f.AddRGBPoint(1, 0.706, 0.016, 0.15);
        return new ColorMap("DivergingBlueRed", f);
      }
    }

    public static ColorMap DivergingRedGreen
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0.706, 0.016, 0.15);
        f.AddRGBPoint(0.5, 0, 0, 0);
        f.AddRGBPoint(1, 0.016, 0.706, 0.15);
        return new ColorMap("DivergingRedGreen", f);
      }
    }

    public static ColorMap BlackBody
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0, 0);
        f.AddRGBPoint(0.333, 1, 0, 0);
        f.AddRGBPoint(0.666, 1, 1, 0);
        f.AddRGBPoint(1, 1, 1, 1);
        return new ColorMap("BlackBody", f);
      }
    }

    public static ColorMap Jet
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0, 0.5);
        f.AddRGBPoint(0.125, 0, 0, 1);
        f.AddRGBPoint(0.25, 0, 0.5, 1);
        f.AddRGBPoint(0.375, 0, 1, 1);
        f.AddRGBPoint(0.5, 0.5, 1, 0.5);
        f.AddRGBPoint(0.625, 1, 1, 0);
        f.AddRGBPoint(0.75, 1, 0.5, 0);
        f.AddRGBPoint(0.875, 1, 0, 0);
        f.AddRGBPoint(1, 0.5, 0, 0);
        return new ColorMap("Jet", f);
      }
    }

    public static ColorMap Summer
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0.5, 0.4);
        f.AddRGBPoint(1, 1, 1, 0.4);
        return new ColorMap("Summer", f);
      }
    }

    public static ColorMap Bone
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0, 0.052);
        f.AddRGBPoint(0.25, 0.2083, 0.2083, 0.2917);
        f.AddRGBPoint(0.5, 0.4306, 0.4722, 0.5556);
        f.AddRGBPoint(0.75, 0.6528, 0.7778, 0.7778);
        f.AddRGBPoint(1, 1, 1, 1);
        return new ColorMap("Bone", f);
      }
    }

    public static ColorMap Pink
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0.1179, 0, 0);
        f.AddRGBPoint(0.25, 0.6172, 0.3984, 0.3984);
        f.AddRGBPoint(0.5, 0.8133, 0.6627, 0.5727);
        f.AddRGBPoint(0.75, 0.9114, 0.9114, 0.7052);
        f.AddRGBPoint(1, 1, 1, 1);
        return new ColorMap("Pink", f);
      }
    }

    public static ColorMap Spring
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 1, 0, 1);
        f.AddRGBPoint(1, 1, 1, 0);
        return new ColorMap("Spring", f);
      }
    }

    public static ColorMap Cool
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 1, 1);
        f.AddRGBPoint(1, 1, 0, 1);
        return new ColorMap("Cool", f);
      }
    }

    public static ColorMap Cividis
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0.0000, 0,0.1262,0.3015);
        f.AddRGBPoint(0.0784, 0,0.1817,0.4347);
        f.AddRGBPoint(0.1176, 0,0.2073,0.4329);
        f.AddRGBPoint(0.1451, 0.0932,0.2272,0.4280);
        f.AddRGBPoint(0.1725, 0.1500,0.2470,0.4241);
        f.AddRGBPoint(0.2431, 0.2466,0.2976,0.4200);
        f.AddRGBPoint(0.3255, 0.3323,0.3565,0.4259);
        f.AddRGBPoint(0.4824, 0.4722,0.4709,0.4665);
        f.AddRGBPoint(0.5490, 0.5349,0.5216,0.4738);
        f.AddRGBPoint(0.6078, 0.5931,0.5678,0.4701);
        f.AddRGBPoint(0.7333, 0.7225,0.6710,0.4409);
        f.AddRGBPoint(0.8510, 0.8505,0.7745,0.3843);
        f.AddRGBPoint(0.9333, 0.9444,0.8518,0.3195);
        f.AddRGBPoint(0.9804, 1,0.8979,0.2655);
        f.AddRGBPoint(0.9882, 1,0.9057,0.2593);
        f.AddRGBPoint(1.0000, 1,0.9169,0.2731);
        return new ColorMap("Cividis", f);
      }
    }

    public static ColorMap Winter
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0, 1);
        f.AddRGBPoint(1, 0, 1, 0.5);
        return new ColorMap("Winter", f);
      }
    }

    public static ColorMap Copper
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0, 0);
        f.AddRGBPoint(1, 1, 0.7812, 0.4975);
        return new ColorMap("Copper", f);
      }
    }

    public static ColorMap Sokoloff
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.AddRGBPoint(0, 0.0, 0.0, 0.0);
        f.AddRGBPoint(0.015686, 0.25098, 0.0, 0.43922);
        f.AddRGBPoint(0.094118, 0.25098, 0.0, 0.87843);
        f.AddRGBPoint(0.14118, 0.0, 0.31373, 0.94118);
        f.AddRGBPoint(0.25098, 0.0, 0.94118, 0.94118);
        f.AddRGBPoint(0.40784, 0.37647, 0.94118, 0.0);
        f.AddRGBPoint(0.51765, 0.94118, 0.94118, 0.0);
        f.AddRGBPoint(0.83137, 0.94118, 0.12549, 0.0);
        f.AddRGBPoint(0.89412, 0.94118, 0.0, 0.62745);
        f.AddRGBPoint(1.0, 1.0, 1.0, 1.0);
        return new ColorMap("Sokoloff", f);
      }
    }

    public static ColorMap Dose
    {
      get
      {
        var f = vtkColorTransferFunction.New();
        f.ClampingOn();
        f.AddRGBPoint(0, 0, 0, 0);
        f.AddRGBPoint(0.286,0,0.396,0.396);
        f.AddRGBPoint(0.476,0,0.286,0);
        f.AddRGBPoint(0.762,0,0.737,0);
        f.AddRGBPoint(0.857,1,1,0);
        f.AddRGBPoint(0.905,1,0.549,0);
        f.AddRGBPoint(0.952,0.612,0.004,0);
        f.AddRGBPoint(1,1,0.012,0.545);
        return new ColorMap("Dose", f);
      }
    }

    #endregion

    /// <summary>
    /// Has one member per predefined map; GetMap needs a case for each member, and GetAll returns
    /// the maps in this declaration order.
    /// </summary>
    public enum ColorMapEnum
    {
      BlackBody,
      Bone,
      Cividis,
      Cool,
      Copper,
      DivergingBlueRed,
      DivergingRedGreen,
      Dose,
      GE,
      Gray,
      InverseGray,
      Inferno,
      Jet,
      Magma,
      Moreland,
      Pink,
      Plasma,
      Sokoloff,
      Spring,
      Summer,
      Viridis,
      Winter
    }

    public static List<ColorMap> GetAll()
    {
      var allMaps = new List<ColorMap>();
      // Enum.GetValues returns the members sorted by underlying value, which here is declaration
      // order, and each one builds a new map.
      foreach (ColorMapEnum map in ((ColorMapEnum[])Enum.GetValues(typeof(ColorMapEnum))).ToList())
      {
        allMaps.Add(GetMap(map));
      }
      return allMaps;
    }

    public static ColorMap GetMap(ColorMapEnum map)
    {
      switch (map)
      {
        case ColorMapEnum.BlackBody:
          return BlackBody;
        case ColorMapEnum.Bone:
          return Bone;
        case ColorMapEnum.Cividis:
          return Cividis;
        case ColorMapEnum.Cool:
          return Cool;
        case ColorMapEnum.Copper:
          return Copper;
        case ColorMapEnum.DivergingBlueRed:
          return DivergingBlueRed;
        case ColorMapEnum.DivergingRedGreen:
          return DivergingRedGreen;
        case ColorMapEnum.Dose:
          return Dose;
        case ColorMapEnum.GE:
          return GE;
        case ColorMapEnum.Gray:
          return Gray;
        case ColorMapEnum.InverseGray:
          return InverseGray;
        case ColorMapEnum.Inferno:
          return Inferno;
        case ColorMapEnum.Jet:
          return Jet;
        case ColorMapEnum.Magma:
          return Magma;
        case ColorMapEnum.Moreland:
          return Moreland;
        case ColorMapEnum.Pink:
          return Pink;
        case ColorMapEnum.Plasma:
          return Plasma;
        case ColorMapEnum.Sokoloff:
          return Sokoloff;
        case ColorMapEnum.Spring:
          return Spring;
        case ColorMapEnum.Summer:
          return Summer;
        case ColorMapEnum.Viridis:
          return Viridis;
        case ColorMapEnum.Winter:
          return Winter;
      }
      // Reached only for a value outside the declared members, for example an integer cast to
      // ColorMapEnum.
      throw new Exception("Unknown colormap.");
    }

    public ColorMap GetMap(double min, double max)
    {
      // The rescaled function is deep-copied again by the constructor, and the result gets its own
      // preview drawn across the new range.
      var clone = new ColorMap(Name, GetFunction(min, max));
      return clone;
    }

      /// <summary>
      /// Create a new color map with a new min-max range
      /// </summary>
      /// <param name="min">The new minimum value of the color map.</param>
      /// <param name="max">The new maximum value of the color map.</param>
    public vtkColorTransferFunction GetFunction(double min, double max)
    {
      var cmap = vtkColorTransferFunction.New();
      // With duplicates off, adding a node at an X that already exists replaces the old node
      // instead of adding a second one.
      cmap.AllowDuplicateScalarsOff();
      // d is the width of the target range; when it is zero or negative, the single-node branches
      // below are used.
      var d = max - min;
      var data = new double[Function.GetSize() * 4];
      Marshal.Copy(Function.GetDataPointer(), data, 0, data.Length);
      // GetRange gives the X of the first and last node, which is the source domain that gets
      // stretched onto min to max.
      var range = Function.GetRange();
      // old min and max range
      var span = range[1] - range[0];

      // full range (0-1)
      if (span == 1.0)
      {
        // The source span is exactly 1 here, so dividing by it is skipped.
        if (d > 0)
        {
          for (var i = 0; i < data.Length; i += 4)
          {
            // Example: source range 0 to 1, min 10 and max 20 give d = 10, so a node at 0.25 moves
            // to 10 + 0.25 * 10 = 12.5.
            cmap.AddRGBPoint(min + ((data[i] - range[0])*d), data[i + 1], data[i + 2], data[i + 3]);
          }
        }
        else
        {
          // When max is not above min, only the first node is kept. Because that node sits at
          // range[0], it lands at min, giving a function with one color.
          cmap.AddRGBPoint(min + ((data[0] - range[0]) * d), data[1], data[2], data[3]);
        }
        return cmap;
      }
      
      if (d > 0)
      {
        for (var i = 0; i < data.Length; i += 4)
        {
          // Each node is first normalized by the source span. Example: source range 2 to 6 (span
          // 4), min 0 and max 100: a node at 3 maps to (1 / 4) * 100 = 25 and a node at 6 maps to
          // 100.
          cmap.AddRGBPoint(min + (((data[i] - range[0]) / span) * d), data[i + 1], data[i + 2], data[i + 3]);
        }
      }
      else
      {
        // Same single-node result as the unit-span case: the first node lands at min.
        cmap.AddRGBPoint(min + (((data[0] - range[0])/span)*d), data[1], data[2], data[3]);
      }
      return cmap;
    }

    /// <summary>
    /// Draws the map from left to right across width pixels. Node X values are normalized between
    /// the first and last node, each pair of neighbouring nodes fills the columns between them with
    /// a linear gradient, and a vertical line in the left node's color marks each node's column
    /// except the last.
    /// </summary>
    public Bitmap GenerateBitmap(int width, int height)
    {
      var result = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
      var bgPoint2 = new Point(100, 0);
      var brush = new LinearGradientBrush(new Point(0, 0), bgPoint2, Color.Black, Color.Black);
      var pointerData = Function.GetDataPointer();
      var data = new double[Function.GetSize() * 4];
      Marshal.Copy(pointerData, data, 0, data.Length);

      var min = data[0];
      // max holds the distance from the first node to the last, not the last X itself, so (x -
      // min) / max runs from 0 to 1.
      var max = data[data.Length - 4] - min;
      using (var g = Graphics.FromImage(result))
      {
        for (var i = 0; i < data.Length - 4; i += 4)
        {
          // Example: width 120 with nodes at 0, 0.5 and 1 gives columns 0, 60 and 120; the last
          // column is past the bitmap edge, so the final gradient ends at the right border.
          var p1 = new Point((int)Math.Round((data[i] - min) / max * width), 0);
          var p2 = new Point((int)Math.Round((data[i + 4] - min) / max * width), 0);
          // Each channel is scaled by 255 and truncated, so 0.5 becomes 127 and 1.0 becomes 255.
          var c1 = Color.FromArgb((int)(data[i + 1] * 255), (int)(data[i + 2] * 255), (int)(data[i + 3] * 255));
          var c2 = Color.FromArgb((int)(data[i + 5] * 255), (int)(data[i + 6] * 255), (int)(data[i + 7] * 255));
          // Neighbouring nodes that round to the same column get no gradient, which avoids a
          // zero-width rectangle; only the line below is drawn for them.
          if (p1.X != p2.X)
          {
            var bgRect = new Rectangle(p1, new Size(p2.X - p1.X, height));
            brush = new LinearGradientBrush(p1, p2, c1, c2);
            g.FillRectangle(brush, bgRect);
          }
          // Runs for every node except the last, so each node's column shows its exact color even
          // where gradients meet or were skipped.
          g.DrawLine(new Pen(c1), p1.X, 0, p1.X, height);
        }
      }
      return result;
    }

    /// <summary>
    /// The text form is the XML string passed through the Base64Encode extension; FromString
    /// reverses it with Base64Decode and FromXML. A round trip keeps the name and the nodes, but
    /// clamping always comes back on.
    /// </summary>
    public override string ToString() => ToXML().ToString().Base64Encode();

    public static ColorMap FromString(string s) => FromXML(XElement.Parse(s.Base64Decode()));
  }
}
