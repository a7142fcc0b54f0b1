/*
 * Removes polygons from every structure whose area meets a chosen comparison against PArea,
 * logging how many were removed. Each structure is cloned and initialized before and after
 * cleaning, and the clones are collected into a new output collection.
 */
using System;
using System.Collections.Generic;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeStructCleaner : Node
    {
        public enum Dividetype
        {
            HigherOrEqual,
            Higher,
            LowerOrEqual,
            Lower,
            Equals
        };

        /// <summary>
        /// The default settings remove polygons smaller than 10 mm².
        /// </summary>
        Single pArea = 10;
        Dividetype cond = Dividetype.Lower;

        [System.ComponentModel.DisplayName("Area (mm²)"),
        System.ComponentModel.Category("Contour Filter"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Area condition for the contour filter.")]
        public Single PArea
        {
            get { return pArea; }
            // The stored threshold is always non-negative; for example, -5 is stored as 5.
            set { pArea = Math.Abs(value); Invalidate(); }
        }

        [System.ComponentModel.DisplayName("Condition"),
        System.ComponentModel.Category("Contour Filter"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("The type of criteria used to match the contours, if the filter finds a matching contour that contour will be removed.")]
        public Dividetype Cond
        {
            get { return cond; }
            set { cond = value; Invalidate(); }
        }

        public NodeStructCleaner()
            : base()
        {
            Name = "Struct Cleaner";
            ToolTip = "Removes contours from structures depending on their area.";

            AddInput<RTStructCollection>("In");
            AddOutput<RTStructCollection>("Out");

            NodeVersion = "0.1";
        }

        public override void Evaluate()
        {
            RTStructCollection structColl = Inputs["In"].GetValue<RTStructCollection>();
            RTStructCollection structCollOut = new RTStructCollection();

            foreach (RTStruct structure in structColl.RTStructs)
            {
                var changedStruct = structure.Clone();
                changedStruct.Initialize();

                Clean(changedStruct);

                changedStruct.Initialize();
                structCollOut.RTStructs.Add(changedStruct);
            }

            Outputs["Out"].SetValue(structCollOut);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Collects matches first and removes them afterwards, because removing from Polygons while
        /// iterating over it with foreach would fail. For example, with Lower and a threshold of
        /// 10, a polygon of area 9.5 is removed and one of area 10 is kept.
        /// </summary>
        void Clean(RTStruct rtstruct)
        {
            List<RTStructPolygon> remove = new List<RTStructPolygon> { };
            int sa = 0;
            foreach (System.Collections.Generic.KeyValuePair<int, RTStructContourSeq> pair in rtstruct.ContourSeqs)
            {
                switch (cond)
                {
                    case Dividetype.Equals:
                        // Equals is an exact floating-point comparison, so it matches only areas
                        // that equal the threshold exactly.
                        foreach (RTStructPolygon rts in pair.Value.Polygons) if (rts.Area == PArea) remove.Add(rts);
                        break;
                    case Dividetype.Higher:
                        foreach (RTStructPolygon rts in pair.Value.Polygons) if (rts.Area > PArea) remove.Add(rts);
                        break;
                    case Dividetype.HigherOrEqual:
                        foreach (RTStructPolygon rts in pair.Value.Polygons) if (rts.Area >= PArea) remove.Add(rts);
                        break;
                    case Dividetype.Lower:
                        foreach (RTStructPolygon rts in pair.Value.Polygons) if (rts.Area < PArea) remove.Add(rts);
                        break;
                    case Dividetype.LowerOrEqual:
                        foreach (RTStructPolygon rts in pair.Value.Polygons) if (rts.Area <= PArea) remove.Add(rts);
                        break;
                }
                foreach (RTStructPolygon rts in remove) pair.Value.Polygons.Remove(rts);
                sa += remove.Count;
                // The list is reused for each contour sequence, so it is cleared after each one;
                // sa keeps the running total for the log message.
                remove.Clear();
            }
            if(sa>0)
                Log("Removed "+sa.ToString()+" contours from structure '"+rtstruct.ROIName+"'");
        }
    }
}
