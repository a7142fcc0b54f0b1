/*
 * Merges the curves of every connected curve collection into one new collection that uses this
 * node's title and axis titles. The inputs' own titles are dropped, and curves are added in input
 * order and then in their order within each collection. Each curve is added through its Clone
 * method rather than as the input's own curve object.
 */
using Mice.Types;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeMergeCurves : Node
    {
        #region Node Properties
        private string title = "Curves";
        [DisplayName("Title")]
        [Category("Merge")]
        [Browsable(true)]
        [Description("This is the title the resulting curve collection.")]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                Invalidate();
            }
        }

        private string xtitle = "X";
        [DisplayName("X-Axis Title")]
        [Category("Merge")]
        [Browsable(true)]
        [Description("This is the title for the X axis in the resulting curve collection.")]
        public string XTitle
        {
            get
            {
                return xtitle;
            }
            set
            {
                xtitle = value;
                Invalidate();
            }
        }

        private string ytitle = "Y";
        [DisplayName("Y-Axis Title")]
        [Category("Merge")]
        [Browsable(true)]
        [Description("This is the title for the Y axis in the resulting curve collection.")]
        public string YTitle
        {
            get
            {
                return ytitle;
            }
            set
            {
                ytitle = value;
                Invalidate();
            }
        }
        #endregion

        public NodeMergeCurves()
        {
            Name = "Merge";
            NodeVersion = "0.1";
            ToolTip = "Merges a number of curves into one curve collection.";
            AddOutput<CurveCollection>("Out");
            AddInputMulti<CurveCollection>("In");
        }

        public override void Evaluate()
        {
            // Axis titles from the inputs are not checked or carried over. The node's XTitle and
            // YTitle apply to every merged curve, even where the inputs used other units.
            CurveCollection merged = new CurveCollection(Title, XTitle, YTitle);

            foreach(CurveCollection coll in Inputs["In"].GetValues<CurveCollection>())
            {
                foreach(Curve curve in coll.Curves)
                {
                    // Duplicate curve titles are kept as they are. Nothing is renamed or removed.
                    merged.Curves.Add(curve.Clone());
                }
            }

            SetRunProgress(100);
            // With no curves on the inputs, the output is an empty collection with the configured
            // titles.
            Outputs["Out"].SetValue(merged);
            SetAllOutputsReady();
        }
    }
}
