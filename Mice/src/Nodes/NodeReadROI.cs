/*
 * Imports region-of-interest annotations from a .ndpa XML file into an RTStructCollection on the
 * "Struct" output. Each top-level XML element becomes one RTStruct named from its title element
 * and numbered in document order from 0. Its point list is turned into a single closed polygon at
 * contour 0. Coordinates are scaled to millimetres according to the element's coordformat, and z
 * is always 0. Any other file extension, or an unknown coordformat, raises an exception before an
 * output is set.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Mice.Nodes
{
    class NodeReadROI : Node
    {
        #region Public properties

        [Category("ROI Reader"), Browsable(true), ReadOnly(false)]
        public FileString File
        {
            get
            {
                // The stored path is converted to FileString so the property grid can show it as a
                // file selection.
                return (FileString)@file;
            }
            set
            {
                @file = (string)value;
                // Redraw runs on every path change so the node's appearance is refreshed, followed
                // by Invalidate to request re-evaluation.
                Redraw();
                Invalidate();
            }
        }
        #endregion

        #region Private fields
        private string @file; 
        #endregion

        #region Constructor and initialization
        public NodeReadROI() : base()
        {
            Name = "ROI";
            AllowInMenu = false;
            NodeVersion = "0.1";
            NodeType = (Node.NodeTypes.Import);
            FillColor = Color.FromArgb(78, 94, 53);
            AddOutput<RTStructCollection>("Struct");
            Redraw();
        }
        #endregion

        #region Read+Execute
        public override void Evaluate()
        {
            var fileI = new FileInfo(@file);
            var rois = new RTStructCollection();

            // The extension check ignores case, so ".NDPA" is accepted too.
            if (fileI.Name.ToLower().EndsWith(".ndpa"))
            {
                var xmlRoot = XElement.Load(fileI.FullName);
                int i = 0;
                foreach (var xmlROI in xmlRoot.Elements())
                {
                    var roi = new RTStruct();
                    roi.ROIName = xmlROI.Element("title").Value;
                    // ROI numbers follow element order: the first element gets 0, the second 1,
                    // and so on.
                    roi.ROINumber = i;
                    roi.InterpretedType = ROIInterpretedType.NONE;

                    // Factors convert to millimetres. For example, x = 2500000 nanometers becomes
                    // 2500000 * 0.000001 = 2.5.
                    double factor = 1;
                    string format = xmlROI.Element("coordformat").Value;
                    switch (format)
                    {
                        case "nanometers":
                            factor = 0.000001;
                            break;
                        case "micrometers":
                            factor = 0.001;
                            break;
                        case "millimeters":
                            factor = 1;
                            break;
                        default:
                            throw new Exception("unknown coordformat: " + format);
                    }

                    List<Vector3> verts = new List<Vector3>();
                    foreach (var xmlPoint in xmlROI.Element("annotation").Element("pointlist").Elements())
                    {
                        // NumberStyles.Any with the invariant culture parses '.' as the decimal
                        // separator whatever the system locale.
                        double x = double.Parse(xmlPoint.Element("x").Value, NumberStyles.Any, CultureInfo.InvariantCulture) * factor;
                        double y = double.Parse(xmlPoint.Element("y").Value, NumberStyles.Any, CultureInfo.InvariantCulture) * factor;
                        // The annotations are planar, so every vertex lies at z = 0.
                        double z = 0;

                        verts.Add(new Vector3(x, y, z));
                    }
                    // Passing true builds a closed polygon from the points in file order.
                    RTStructPolygon p = new RTStructPolygon(verts, true);
                    roi.AddContour(p, 0);
                    roi.Initialize();
                    rois.RTStructs.Add(roi);
                    i++;
                }

            }
            else
                throw new Exception("File format of selected file is not supported.");
                
            // Reached only after every element was parsed, so a failure on any ROI leaves the
            // output unset.
            Outputs["Struct"].SetValue(rois);
            SetAllOutputsReady();
        }
        #endregion
    }
}
