/*
 * Holds the display state of one image view: orientation, slice, frame, intensity window, opacity,
 * interpolation, an OpacityFunction and a ColorMap. GetColorMap and GetOpacityMap stretch the
 * stored maps onto the current WindowMin to WindowMax range, so the window can change without
 * rebuilding the maps. ToXML and FromXML, wrapped by the Base64 ToString and FromString pair,
 * store every property. Clone deep-copies the two maps through their own Clone methods.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel;
using System.Globalization;
using Mice.Types;
using Kitware.VTK;
using System.Drawing;
using Mice.Utility;
using Mice.Controls.Visualization;
using static Mice.Visualization.MiceRenderer;

namespace Mice.Visualization
{
    [TypeConverter(typeof(VisualizationSettingsConverter))]
    class VisualizationSettings : ICloneable
    {
        public ViewportViewMode Orientation { get; set; }
        public int Slice { get; set; }
        public int Frame { get; set; }   
        public double WindowMin { get; set; }
        public double WindowMax { get; set; }   
        public double Opacity { get; set; }
        public RenderItem.SliceInterpolationType Interpolation { get; set; }
        public OpacityFunction OpacityFunction { get; set; }
        public ColorMap ColorMap { get; set; }
        
        /// <summary>
        /// The defaults are an AX view, slice 0, frame 1, full opacity, a window of 0 to 1000,
        /// linear interpolation, a linear opacity ramp and the gray map scaled to 0 to 1000.
        /// </summary>
        public VisualizationSettings()
        {
            this.Orientation = ViewportViewMode.AX;
            this.Slice = 0;
            this.Frame = 1;
            this.Opacity = 1;
            this.WindowMin = 0;
            this.WindowMax = 1000;

            this.OpacityFunction = OpacityFunction.Linear();

            this.ColorMap = Mice.Visualization.ColorMap.Gray.GetMap(0, 1000);
            
            this.Interpolation = RenderItem.SliceInterpolationType.Linear;
        }

        /// <summary>
        /// Returns a new map rescaled to the window rather than the stored one; for example, a
        /// window of 100 to 300 stretches the map over that range.
        /// </summary>
        public ColorMap GetColorMap()
        {
            return this.ColorMap.GetMap(WindowMin, WindowMax);
        }

        /// <summary>
        /// The opacity points' X range is mapped onto the window; for example, the default ramp at
        /// 0 and 1 with a window of 100 to 300 yields points at 100 and 300.
        /// </summary>
        public OpacityFunction GetOpacityMap()
        {
            return this.OpacityFunction.GetTransferFunction((float)WindowMin, (float)WindowMax);
        }

        /// <summary>
        /// Builds settings for a data range, with a black-to-white color function and an opacity
        /// ramp from 0 at min to 1 at max, both in data units. Because GetOpacityMap rescales by
        /// the points' own range, this ramp still follows later window changes. Interpolation keeps
        /// the constructor's default.
        /// </summary>
        public static VisualizationSettings Default(float min, float max)
        {
            var settings = new VisualizationSettings()
            {
                Orientation = ViewportViewMode.AX,
                Frame = 1,
                Slice = 0,
                Opacity = 1.0,
                WindowMax = max,
                WindowMin = min
            };
            vtkColorTransferFunction colors = new vtkColorTransferFunction();
            colors.AddRGBPoint(min, 0.0, 0.0, 0.0);
            colors.AddRGBPoint(max, 1.0, 1.0, 1.0);
            settings.ColorMap = new ColorMap("Gray", colors);

            settings.OpacityFunction = new OpacityFunction();
            settings.OpacityFunction.Add(new PointF(min, 0.0f));
            settings.OpacityFunction.Add(new PointF(max, 1.0f));

            return settings;
        }

        /// <summary>
        /// Uses the image's minimum and maximum values as the window.
        /// </summary>
        public static VisualizationSettings FromImage4D(Image4DFloat image)
        {
            return Default(image.Min(), image.Max());
        }

        public override string ToString()
        {
            return StringHelper.Base64Encode(this.ToXML().ToString());
        }

        public static VisualizationSettings FromString(string s)
        {
            VisualizationSettings visualizationSettings = VisualizationSettings.FromXML(XElement.Parse(StringHelper.Base64Decode(s)));
            return visualizationSettings;
        }

        public object Clone()
        {
            var clone = new VisualizationSettings()
            {
                Orientation = this.Orientation,
                Slice = this.Slice,
                Frame = this.Frame,
                Opacity = this.Opacity,
                WindowMin = this.WindowMin,
                WindowMax = this.WindowMax,
                OpacityFunction = this.OpacityFunction.Clone() as OpacityFunction,
                ColorMap = this.ColorMap.Clone() as ColorMap,
                Interpolation = this.Interpolation
            };
            return clone;
        }

        /// <summary>
        /// Scalar properties are written as child elements and enums by their names, followed by
        /// the color map and opacity function elements. FromXML reads them back by element name, in
        /// any order.
        /// </summary>
        public XElement ToXML()
        {
            XElement root = new XElement("VisualizationSettings",
                new XElement("Slice", this.Slice),
                new XElement("Frame", this.Frame),
                new XElement("Orientation", this.Orientation),
                new XElement("WindowMax", this.WindowMax),
                new XElement("WindowMin", this.WindowMin),
                new XElement("Opacity", this.Opacity),
                new XElement("Interpolation", this.Interpolation));
            root.Add(this.ColorMap.ToXML());
            root.Add(this.OpacityFunction.ToXML());
            return root;
        }

        /// <summary>
        /// Starts from the constructor defaults and overrides only the elements that are present,
        /// so partial XML still loads. Doubles are parsed with the invariant culture, while Slice
        /// and Frame use int.Parse with the current culture. Enums are parsed from their names, and
        /// Enum.Parse throws on an unknown name.
        /// </summary>
        public static VisualizationSettings FromXML(XElement element)
        {
            VisualizationSettings visualizationSettings = new VisualizationSettings();
            
            if (element.Element("WindowMax") != null)
            {
                visualizationSettings.WindowMax = double.Parse(element.Element("WindowMax").Value, CultureInfo.InvariantCulture);
            }
            if (element.Element("WindowMin") != null)
            {
                visualizationSettings.WindowMin = double.Parse(element.Element("WindowMin").Value, CultureInfo.InvariantCulture);
            }

            if (element.Element("Opacity") != null)
            {
                visualizationSettings.Opacity = double.Parse(element.Element("Opacity").Value, CultureInfo.InvariantCulture);
            }

            if (element.Element("Slice") != null)
            {
                visualizationSettings.Slice = int.Parse(element.Element("Slice").Value);
            }

            if (element.Element("Frame") != null)
            {
                visualizationSettings.Frame = int.Parse(element.Element("Frame").Value);
            }

            if (element.Element("ColorMap") != null)
            {
                visualizationSettings.ColorMap = ColorMap.FromXML(element.Element("ColorMap"));
            }

            if (element.Element("OpacityFunction") != null)
            {
                visualizationSettings.OpacityFunction = OpacityFunction.FromXML(element.Element("OpacityFunction"));
            }

            if (element.Element("Interpolation") != null)
            {
                visualizationSettings.Interpolation = (RenderItem.SliceInterpolationType)Enum.Parse(typeof(RenderItem.SliceInterpolationType), element.Element("Interpolation").Value);
            }

            if (element.Element("Orientation") != null)
            {
                visualizationSettings.Orientation = (ViewportViewMode)Enum.Parse(typeof(ViewportViewMode), element.Element("Orientation").Value);
            }

            return visualizationSettings;
        }

    }
}
