using DevExpress.XtraEditors;

namespace Mice.Controls
{
    // <summary>
    // Class GenerateProcessFilesControl.
    // Implements the <see cref="DevExpress.XtraEditors.XtraUserControl" />
    // </summary>
    // <seealso cref="DevExpress.XtraEditors.XtraUserControl" />
    /// <inheritdoc cref="DevExpress.XtraEditors.XtraUserControl" />
    internal partial class GenerateProcessFilesControl : XtraUserControl
    {
        /// <summary>
        /// Shows only an empty control.
        /// </summary>
        public GenerateProcessFilesControl()
        {
            InitializeComponent();
        }
    }
}
