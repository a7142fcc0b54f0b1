/*
 * Defines a button editor that works as a round check toggle whose value is the string "true" or
 * "false". The repository item registers the editor name with the control, view info and painter
 * types, and both static constructors run that registration. A mouse-down in a square at the left
 * edge flips EditValue. The painter draws a circle in place of the text and fills it when the
 * displayed text reads true in any case.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace Mice.Editors
{
    [UserRepositoryItem("RegisterCheckButtonEdit")]
    internal class RepositoryItemCheckButtonEdit : RepositoryItemButtonEdit
    {
        public const string CustomEditName = "CheckButtonEdit";

        static RepositoryItemCheckButtonEdit()
        {
            RegisterCheckButtonEdit();
        }

        public RepositoryItemCheckButtonEdit() { }

        public override string EditorTypeName
        {
            get { return CustomEditName; }
        }

        /// <summary>
        /// Adds the entry that lets the editor framework create CheckButtonEdit, its view info and
        /// one shared painter from CustomEditName; the image passed is null.
        /// </summary>
        public static void RegisterCheckButtonEdit()
        {
            Image img = null;
            EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(CustomEditName, typeof(CheckButtonEdit),
                typeof(RepositoryItemCheckButtonEdit), typeof(CheckButtonEditViewInfo),
                new CheckButtonEditPainter(), true, img));
        }

        /// <summary>
        /// BeginUpdate and EndUpdate batch the copied settings into one update, and the finally
        /// block ends the update even if copying throws.
        /// </summary>
        public override void Assign(RepositoryItem item)
        {
            BeginUpdate();
            try
            {
                base.Assign(item);
            }
            finally
            {
                EndUpdate();
            }
        }
    }

    [ToolboxItem(true)]
    internal class CheckButtonEdit : ButtonEdit
    {
        static CheckButtonEdit()
        {
            RepositoryItemCheckButtonEdit.RegisterCheckButtonEdit();
        }

        public CheckButtonEdit() { }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemCheckButtonEdit Properties
        {
            get { return base.Properties as RepositoryItemCheckButtonEdit; }
        }

        public override string EditorTypeName
        {
            get { return RepositoryItemCheckButtonEdit.CustomEditName; }
        }

        /// <summary>
        /// Mouse down event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The hot zone is a square of side Height at the top-left. With Height 20, a click at
            // (15, 5) toggles, while one at (25, 5) only reaches the base handler.
            if (e.Location.X < this.Height)
            {
                if (e.Location.Y < this.Height)
                {
                    // Text equal to "true" in any case becomes "false". Null or any other text,
                    // including "false", becomes "true".
                    if (EditValue != null && EditValue.ToString().ToLower().Equals("true"))
                    {
                        EditValue = "false";
                    }
                    else
                    {
                        EditValue = "true";
                    }
                }
            }
            base.OnMouseDown(e);
        }
    }

    internal class CheckButtonEditViewInfo : ButtonEditViewInfo
    {
        public CheckButtonEditViewInfo(RepositoryItem item) : base(item) { }
    }

    internal class CheckButtonEditPainter : ButtonEditPainter
    {
        private Brush TrueBrush = new SolidBrush(Color.GreenYellow);

        public CheckButtonEditPainter() { }

        /// <summary>
        /// Saves the smoothing mode first and restores it at the end, so later drawing on the
        /// shared Graphics keeps its setting.
        /// </summary>
        protected override void DrawString(ControlGraphicsInfoArgs info, Rectangle bounds, string text, AppearanceObject appearance)
        {
            SmoothingMode smoothing = info.PaintArgs.Graphics.SmoothingMode;
            info.PaintArgs.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            // Alpha 15 out of 255 gives only a faint tint of the fore colour. The circle sits one
            // pixel in from the top edge.
            info.PaintArgs.Graphics.FillEllipse(new SolidBrush(Color.FromArgb(15, appearance.ForeColor.R, appearance.ForeColor.G, appearance.ForeColor.B)),
                bounds.X, bounds.Y+1, bounds.Height-2, bounds.Height-2);

            info.PaintArgs.Graphics.DrawEllipse(new Pen(appearance.ForeColor),
                bounds.X, bounds.Y+1, bounds.Height - 2, bounds.Height - 2);

            // With bounds.Height 20, the outline is 18 pixels wide at (X, Y+1) and the dot is 14
            // pixels at (X+2, Y+3), leaving a 2-pixel ring.
            if (info.ViewInfo.DisplayText.ToLower().Equals("true"))
            {
                info.PaintArgs.Graphics.FillEllipse(new SolidBrush(appearance.ForeColor),
                bounds.X + 2, bounds.Y + 3, bounds.Height - 6, bounds.Height - 6);
            }

            info.PaintArgs.Graphics.SmoothingMode = smoothing;
        }
    }
}
