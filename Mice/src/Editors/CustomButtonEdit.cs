using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Repository;
using DevExpress.Utils.Paint;
using DevExpress.Utils;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Controls;


 
namespace Mice.Editors
{
    /// <summary>
    /// View info for the custom button editor; it adds nothing to the base and lets the painter
    /// cast the view info it receives.
    /// </summary>
    class CustomButtonEditViewInfo : BaseEditViewInfo
    {
        public CustomButtonEditViewInfo(RepositoryItem item) : base(item) { }
    }
 
    class CustomButtonEditPainter : BaseEditPainter
    {
        public CustomButtonEditPainter()
        {
        }

        /// <summary>
        /// Fills the editor bounds, then draws a grey frame sized from the measured text of "EDIT"
        /// and the label inside it, offset a few pixels from the content rectangle.
        /// </summary>
        public override void Draw(ControlGraphicsInfoArgs info)
        {
            CustomButtonEditViewInfo vi = info.ViewInfo as CustomButtonEditViewInfo;
            using (SolidBrush brush = new SolidBrush(vi.Appearance.BackColor))
                info.PaintArgs.Graphics.FillRectangle(brush, vi.Bounds);
            SizeF sz = info.PaintArgs.Graphics.MeasureString("EDIT", vi.Appearance.Font);
            info.PaintArgs.Graphics.DrawRectangle(new Pen(Color.FromArgb(67, 67, 70)), vi.ContentRect.X + 3, vi.ContentRect.Y, sz.Width + 4, sz.Height - 3);
            info.PaintArgs.Graphics.DrawString("EDIT", vi.Appearance.Font, new SolidBrush(vi.Appearance.ForeColor), vi.ContentRect.X + 5, vi.ContentRect.Y-1);
 
        }
    }
}
