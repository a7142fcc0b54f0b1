/*
 * Base class for the export nodes. It holds the output directory the subclasses write into. Its
 * constructor sets a default directory, marks the node as an export node and sets its fill colour.
 * Changing the path calls Invalidate so the node is redrawn with the new value.
 */
using Mice.Core.Types;
using Mice.Types;
using Rennovia.Licensing;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace Mice.Nodes
{
    abstract class AbstractNodeExport : Node
    {
        #region Node Properties

        private string outPath;
        [DisplayName("Path")]
        [Category("Export")]
        [Browsable(true)]
        [Description("Set the output directory of the node.<br><br><b>Note:</b> <i>This parameter will be overridden if you use this node for batch calculations.</i>")]
        public PathString OutPath
        {
            get
            {
                return outPath;
            }
            set
            {
                outPath = value;
                // Any assignment, even to the same path, marks the node as changed.
                Invalidate();
            }
        }
        #endregion

        public AbstractNodeExport()
        {
            outPath = "C:\\Mice Export";
            NodeType = NodeTypes.Export;
            FillColor = Color.FromArgb(53, 75, 94);
        }
    }
}
