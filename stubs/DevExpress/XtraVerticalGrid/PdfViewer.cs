// Stand-in for DevExpress WinForms controls: namespaces of the PDF viewer, which the program only imports.
// The nested namespace brings DevExpress.XtraPdfViewer along.
namespace DevExpress.XtraPdfViewer.Dialogs.Print
{
    /// <summary>Only imported by the program.</summary>
    public static class StandInNamespaceMarker { }
}
