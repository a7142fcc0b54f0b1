using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mice.Controls
{
    /// <summary>
    /// TreeList variant that suppresses the node drag image.
    /// </summary>
    class TreeListSpecial : TreeList
    {
        public TreeListSpecial()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base method is not called, so the image index is always forced to -1 and no drag
        /// icon is shown.
        /// </summary>
        protected override void RaiseCalcNodeDragImageIndex(DevExpress.XtraTreeList.CalcNodeDragImageIndexEventArgs e)
        {
            e.ImageIndex = -1;
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
