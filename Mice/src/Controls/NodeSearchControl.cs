/*
 * Shows a fill-docked list box with one item template; nothing here adds items or handles events.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Mice.Utility;

namespace Mice.Controls
{
    public partial class NodeSearchControl : XtraUserControl
    {
        public NodeSearchControl()
        {
            InitializeComponent();
        }
    }
}
