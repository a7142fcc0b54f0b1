/*
 * Defines an editor whose click opens a modal editing form chosen by the runtime type of its
 * value. Registration ties the name CustomButtonEdit to the control, view info and painter, and
 * runs from both static constructors. A mouse-down in a strip at the left edge checks EditValue's
 * exact type against five types and opens the matching form. Each form receives the editor itself
 * and a null node.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using Mice.Nodes;
using Mice.Types;

namespace Mice.Editors
{
    [UserRepositoryItem("RegisterCustomButtonEdit")]
    internal class RepositoryItemCustomButtonEdit : RepositoryItem
    {
        public const string CustomEditName = "CustomButtonEdit";

        static RepositoryItemCustomButtonEdit()
        {
            RegisterCustomButtonEdit();
        }

        public RepositoryItemCustomButtonEdit() { }

        public override string EditorTypeName
        {
            get { return CustomEditName; }
        }

        public static void RegisterCustomButtonEdit()
        {
            Image img = null;
            EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(CustomEditName, typeof(CustomButtonEdit),
                typeof(RepositoryItemCustomButtonEdit), typeof(CustomButtonEditViewInfo),
                new CustomButtonEditPainter(), true, img));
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
    internal class CustomButtonEdit : BaseEdit
    {
        static CustomButtonEdit()
        {
            RepositoryItemCustomButtonEdit.RegisterCustomButtonEdit();
        }

        public CustomButtonEdit() { }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public new RepositoryItemCustomButtonEdit Properties
        {
            get { return base.Properties as RepositoryItemCustomButtonEdit; }
        }

        public override string EditorTypeName
        {
            get { return RepositoryItemCustomButtonEdit.CustomEditName; }
        }

        /// <summary>
        /// Mouse down event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The strip is three editor heights wide and one height tall. With Height 20, clicks
            // with X below 60 and Y below 20 qualify.
            if (e.Location.X < this.Height * 3)
            {
                if (e.Location.Y < this.Height)
                {
                    // A null value has no type to dispatch on, so the click does nothing.
                    if (EditValue == null)
                        return;
                    // Types are compared with ==, so only exact matches open a form. A value of
                    // any other type, a subclass included, falls through and no form opens.
                    Type type = EditValue.GetType();

                    if (type == typeof(ElastixString))
                    {
                        // Every form receives this editor as its first argument. Casting null to a
                        // node type picks which constructor overload is called. Each branch
                        // returns after its dialog closes, so at most one form opens per click.
                        Forms.ElastixEditorForm registerForm = new Forms.ElastixEditorForm(this, (NodeElastixProcessor)null);
                        registerForm.ShowDialog();
                        return;
                    }

                    if (type == typeof(MatlabString))
                    {
                        Forms.MatlabEditorForm registerForm = new Forms.MatlabEditorForm(this, null);
                        registerForm.ShowDialog();
                        return;
                    }

                    if (type == typeof(PythonString))
                    {
                        Forms.PythonEditorForm registerForm = new Forms.PythonEditorForm(this, (NodePythonProcessor)null);
                        registerForm.ShowDialog();
                        return;
                    }

                    if (type == typeof(DataTableString))
                    {
                        Forms.TissueParametersEditorForm registerForm = new Forms.TissueParametersEditorForm(this, (NodePhantomBrainwebMR)null);
                        registerForm.ShowDialog();
                        return;
                    }

                    if (type == typeof(StringMappingTable))
                    {
                        Forms.StructNameMapperEditorForm registerForm = new Forms.StructNameMapperEditorForm(this, null);
                        registerForm.ShowDialog();
                        return;
                    }
                }
            }
        }
    }
}
