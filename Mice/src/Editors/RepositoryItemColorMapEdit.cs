/*
 * Defines an editor that shows a ColorMap value as a generated colour bitmap and edits it in a
 * modal dialog. The repository item registers the editor name with the control, view info and
 * painter types, and both static constructors run that registration. A click inside the content
 * area opens ColorMapEditForm on the current map and stores the form's map back as EditValue. The
 * painter clears the bounds and draws the map's bitmap at the content rectangle's size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using Mice.Visualization;

namespace Mice.Editors
{
    [UserRepositoryItem("RegisterColorMapEdit")]
    internal class RepositoryItemColorMapEdit : RepositoryItem
    {
        public const string CustomEditName = "ColorMapEdit";

        static RepositoryItemColorMapEdit()
        {
            RegisterColorMapEdit();
        }

        public RepositoryItemColorMapEdit() { }

        public override string EditorTypeName
        {
            get { return CustomEditName; }
        }

        public static void RegisterColorMapEdit()
        {
            Image img = null;
            EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(CustomEditName, typeof(ColorMapEdit),
                typeof(RepositoryItemColorMapEdit), typeof(ColorMapEditViewInfo),
                new ColorMapEditPainter(), true, img));
        }

        /// <summary>
        /// Batches the copied settings between BeginUpdate and EndUpdate; the finally block makes
        /// sure the update always ends.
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
    internal class ColorMapEdit : BaseEdit
    {
        static ColorMapEdit()
        {
            RepositoryItemColorMapEdit.RegisterColorMapEdit();
        }

        public ColorMapEdit() { }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemColorMapEdit Properties
        {
            get { return base.Properties as RepositoryItemColorMapEdit; }
        }

        public override string EditorTypeName
        {
            get { return RepositoryItemColorMapEdit.CustomEditName; }
        }

        /// <summary>
        /// Mouse down event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The exact-type check means neither a null value nor a value of a type derived from
            // ColorMap opens the dialog.
            if (ViewInfo.ContentRect.Contains(e.Location) && EditValue != null && EditValue.GetType() == typeof(ColorMap))
            {
                Forms.ColorMapEditForm cmap = new Forms.ColorMapEditForm();
                cmap.SetMap(EditValue as ColorMap);

                cmap.ShowDialog();

                // The form's Map is assigned once ShowDialog returns, however the dialog was
                // closed.
                EditValue = cmap.Map;

                return;
            }
        }
    }

    internal class ColorMapEditViewInfo : BaseEditViewInfo
    {
        public ColorMapEditViewInfo(RepositoryItem item) : base(item) { }
    }

    internal class ColorMapEditPainter : BaseEditPainter
    {
        public ColorMapEditPainter() { }

        public override void Draw(ControlGraphicsInfoArgs info)
        {
            ColorMapEditViewInfo vi = info.ViewInfo as ColorMapEditViewInfo;
            // Fills the editor bounds with the background colour first, so nothing painted before
            // remains underneath the map.
            using (SolidBrush brush = new SolidBrush(vi.Appearance.BackColor))
                info.PaintArgs.Graphics.FillRectangle(brush, vi.Bounds);
            // With no ColorMap value, only the background fill remains. Otherwise a bitmap exactly
            // ContentRect's size is generated, drawn unscaled at its top-left corner and disposed
            // by the using block.
            ColorMap map = vi.EditValue as ColorMap;
            if (map != null)
                using (Image bmp = map.GenerateBitmap(vi.ContentRect.Width,vi.ContentRect.Height))
                    info.PaintArgs.Graphics.DrawImageUnscaled(bmp, vi.ContentRect.X, vi.ContentRect.Y);
        }
    }
}
