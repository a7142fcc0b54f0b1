/*
 * Reads ROI points from an XML key/value file and returns them as a collection holding one
 * structure with one contour.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Mice.Utility.IO.OsiriXROI
{
    internal class OROIParser
    {
        public RTStructCollection GetStruct(string filename) 
        {
            XDocument doc = XDocument.Load(filename);

            List<Vector3> poly = new List<Vector3>();

            foreach (var element in doc.Elements().Elements())
            {
                // Every ROIPoints key among the root's children is used, and the points of all of
                // them go into one polygon.
                if (element.Name == "key" && element.Value == "ROIPoints")
                {
                    foreach (var pElement in element.ElementsAfterSelf().First().Elements())
                    {
                        // Braces are stripped before splitting on commas, so "{1.5, 2}" gives x
                        // 1.5, y 2 and z 0. Entries with any other number of parts are skipped.
                        string[] coord = pElement.Value.ToString().Replace("{", "").Replace("}", "").Split(',');
                        if (coord.Length == 2)
                        {
                            poly.Add(new Vector3(double.Parse(coord[0], CultureInfo.InvariantCulture), double.Parse(coord[1], CultureInfo.InvariantCulture),0));
                        }
                        else if (coord.Length == 3)
                        {
                            poly.Add(new Vector3(double.Parse(coord[0], CultureInfo.InvariantCulture), double.Parse(coord[1], CultureInfo.InvariantCulture), double.Parse(coord[2], CultureInfo.InvariantCulture)));
                        }
                    }
                }
            }

            // One structure is built even when no points were found.
            RTStructCollection structCollection = new RTStructCollection();
            RTStruct roi = new RTStruct("ROIPoints", 1, ROIInterpretedType.NONE);
            roi.AddContour(new RTStructPolygon(poly, true), 0);
            roi.Initialize();
            structCollection.RTStructs.Add(roi);

            return structCollection;
        }
    }
}
