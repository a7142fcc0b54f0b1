/*
 * Turns a flat table of contour points into a collection of structures by grouping rows three
 * levels deep: by the ID column into structures, by Contour into slices, and by Polygon into point
 * lists. Each structure takes its name, number and type from its first row. Every polygon is added
 * to its structure under the slice number of its contour group, and the finished collection is set
 * on the Structure output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Mice.Types;
using Mice.Utility.UI;
using Mice.LinearAlgebra;

namespace Mice.Nodes
{
    internal class NodeDataToStruct : Node
    {
        public NodeDataToStruct()
        {
            Name = "Structure";
            ToolTip = "Converts connected structure point data into structures.";
            AddOutput<RTStructCollection>("Structure");
            AddInput<DataCollection>("Points");
            NodeVersion = "1.0";
        }

        public override void Evaluate()
        {
            var pData = Inputs["Points"].GetValue<DataCollection>();
            var sets = new RTStructCollection();

            var structures = new Dictionary<string, List<DataRow>>();
            // Rows that share an ID string form one structure, and an empty table gives an empty
            // collection.
            foreach (DataRow row in pData.Data.Rows) {
                if (!structures.ContainsKey(row["ID"].ToString())) {
                    structures.Add(row["ID"].ToString(), new List<DataRow>());
                }
                structures[row["ID"].ToString()].Add(row);
            }
            foreach (var s in structures) {
                var structData = s.Value;
                var def = ROIInterpretedType.NONE;
                // Enum.TryParse does not throw on unknown text, so an unrecognised Type value does
                // not stop the structure from being built.
                Enum.TryParse(structData[0]["Type"].ToString().Trim(), out def);

                // Each list in the dictionary holds at least one row, so index 0 always exists.
                // Number must parse as an integer, or int.Parse throws.
                var structure = new RTStruct(structData[0]["Name"].ToString(), int.Parse(structData[0]["Number"].ToString().Trim()), def);

                // CONTOUR GROUPS
                var group = new Dictionary<string, List<DataRow>>();
                foreach (DataRow row in structData) {
                    if (!group.ContainsKey(row["Contour"].ToString())) {
                        group.Add(row["Contour"].ToString(), new List<DataRow>());
                    }
                    group[row["Contour"].ToString()].Add(row);
                }
                // Slice numbers start at 1 and advance once per distinct Contour value, so Contour
                // values "a" and "b" give slices 1 and 2, and all polygons within one contour
                // share its slice.
                int slice = 1;
                foreach (var g in group) {
                    var contourData = g.Value;

                    var polygons = new Dictionary<int, List<DataRow>>();
                    foreach (DataRow row in contourData) {
                        // Polygon must be an integer, and the points of one polygon keep their
                        // table row order.
                        int polygonIndex = int.Parse(row["Polygon"].ToString());
                        if (!polygons.ContainsKey(polygonIndex)) {
                            polygons.Add(polygonIndex, new List<DataRow>());
                        }
                        polygons[polygonIndex].Add(row);
                    }
                    // Handle polygons
                    foreach (var p in polygons) {
                        var points = new List<Vector3>();
                        foreach (DataRow pRow in p.Value) {
                            points.Add(new Vector3(double.Parse(pRow["X"].ToString()), double.Parse(pRow["Y"].ToString()), double.Parse(pRow["Z"].ToString())));
                        }
                        structure.AddContour(new RTStructPolygon(points, true), slice);
                    }
                    slice++;
                }

                sets.RTStructs.Add(structure);
                // Initialize runs only after every contour of this structure has been added.
                structure.Initialize();
            }

            Outputs["Structure"].SetValue(sets);

            SetAllOutputsReady();
        }
    }
}
