using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Mice.Properties
{
    /// <summary>
    /// Typed access to Resources.resx in the style of a generated Resources.Designer.cs. The texts
    /// come from the files under Properties/Resources; the images the code names are not part of
    /// the sources, so the resource manager hands out blank bitmaps of their usual size instead.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new PlaceholderImageResourceManager("Mice.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string NodeMarkdownTemplate => ResourceManager.GetString("NodeMarkdownTemplate", resourceCulture);
        internal static string Node => ResourceManager.GetString("Node", resourceCulture);
        internal static string NodeIO => ResourceManager.GetString("NodeIO", resourceCulture);
        internal static string NodeCollection => ResourceManager.GetString("NodeCollection", resourceCulture);
        internal static string MiceProcess => ResourceManager.GetString("MiceProcess", resourceCulture);
        internal static string NodeTemplate => ResourceManager.GetString("NodeTemplate", resourceCulture);
        internal static string matlabPluginHeader => ResourceManager.GetString("matlabPluginHeader", resourceCulture);
        internal static string pythonPluginHeader => ResourceManager.GetString("pythonPluginHeader", resourceCulture);
        internal static string B_tensor_subset => ResourceManager.GetString("B_tensor_subset", resourceCulture);
        internal static string DTD_analysis => ResourceManager.GetString("DTD_analysis", resourceCulture);
        internal static string DTD_Fraction_map => ResourceManager.GetString("DTD_Fraction_map", resourceCulture);
        internal static string DTD_Signal_Generation => ResourceManager.GetString("DTD_Signal_Generation", resourceCulture);
        internal static string DTI_Estimator => ResourceManager.GetString("DTI_Estimator", resourceCulture);
        internal static string DTI_Forward_Model => ResourceManager.GetString("DTI_Forward_Model", resourceCulture);
        internal static string Diff__Environment_Bin__Ddelta2_ => ResourceManager.GetString("Diff__Environment_Bin__Ddelta2_", resourceCulture);
        internal static string Diff__Environment_Bin__Ddelta_ => ResourceManager.GetString("Diff__Environment_Bin__Ddelta_", resourceCulture);
        internal static string Diff__Environment_Bin__Dratio_ => ResourceManager.GetString("Diff__Environment_Bin__Dratio_", resourceCulture);
        internal static string Export_xps => ResourceManager.GetString("Export_xps", resourceCulture);
        internal static string Gibbs => ResourceManager.GetString("Gibbs", resourceCulture);
        internal static string MP_PCA => ResourceManager.GetString("MP_PCA", resourceCulture);
        internal static string Merge_xps => ResourceManager.GetString("Merge_xps", resourceCulture);
        internal static string QTI_Estimator => ResourceManager.GetString("QTI_Estimator", resourceCulture);
        internal static string Rotate_b_tensor => ResourceManager.GetString("Rotate_b_tensor", resourceCulture);
        internal static string Sort_MDD => ResourceManager.GetString("Sort_MDD", resourceCulture);
        internal static string Statistical_Descriptors => ResourceManager.GetString("Statistical_Descriptors", resourceCulture);
        internal static string xps_from_bval_bvec => ResourceManager.GetString("xps_from_bval_bvec", resourceCulture);
        internal static string xps_reader => ResourceManager.GetString("xps_reader", resourceCulture);

        internal static Bitmap additem_16x16 => (Bitmap)ResourceManager.GetObject("additem_16x16", resourceCulture);
        internal static Bitmap additem_32x32 => (Bitmap)ResourceManager.GetObject("additem_32x32", resourceCulture);
        internal static Bitmap bug => (Bitmap)ResourceManager.GetObject("bug", resourceCulture);
        internal static Bitmap camera => (Bitmap)ResourceManager.GetObject("camera", resourceCulture);
        internal static Bitmap customization_16x16 => (Bitmap)ResourceManager.GetObject("customization_16x16", resourceCulture);
        internal static Bitmap customization_32x32 => (Bitmap)ResourceManager.GetObject("customization_32x32", resourceCulture);
        internal static Bitmap dViewerS6Logo => (Bitmap)ResourceManager.GetObject("dViewerS6Logo", resourceCulture);
        internal static Bitmap Expand => (Bitmap)ResourceManager.GetObject("Expand", resourceCulture);
        internal static Bitmap exporttocsv_16x16 => (Bitmap)ResourceManager.GetObject("exporttocsv_16x16", resourceCulture);
        internal static Bitmap exporttopdf_16x16 => (Bitmap)ResourceManager.GetObject("exporttopdf_16x16", resourceCulture);
        internal static Bitmap exporttoxls_16x16 => (Bitmap)ResourceManager.GetObject("exporttoxls_16x16", resourceCulture);
        internal static Bitmap info => (Bitmap)ResourceManager.GetObject("info", resourceCulture);
        internal static Bitmap insertimage_16x16 => (Bitmap)ResourceManager.GetObject("insertimage_16x16", resourceCulture);
        internal static Bitmap insertimage_32x32 => (Bitmap)ResourceManager.GetObject("insertimage_32x32", resourceCulture);
        internal static Bitmap open_16x161 => (Bitmap)ResourceManager.GetObject("open_16x161", resourceCulture);
        internal static Bitmap open_32x32 => (Bitmap)ResourceManager.GetObject("open_32x32", resourceCulture);
        internal static Bitmap padlock => (Bitmap)ResourceManager.GetObject("padlock", resourceCulture);
        internal static Bitmap paste_16x16 => (Bitmap)ResourceManager.GetObject("paste_16x16", resourceCulture);
        internal static Bitmap paste_16x161 => (Bitmap)ResourceManager.GetObject("paste_16x161", resourceCulture);
        internal static Bitmap paste_32x32 => (Bitmap)ResourceManager.GetObject("paste_32x32", resourceCulture);
        internal static Bitmap pluginlight => (Bitmap)ResourceManager.GetObject("pluginlight", resourceCulture);
        internal static Bitmap pluginshadow => (Bitmap)ResourceManager.GetObject("pluginshadow", resourceCulture);
        internal static Bitmap saveall_16x16 => (Bitmap)ResourceManager.GetObject("saveall_16x16", resourceCulture);
        internal static Bitmap saveall_32x32 => (Bitmap)ResourceManager.GetObject("saveall_32x32", resourceCulture);
        internal static Bitmap sendbackward_16x16 => (Bitmap)ResourceManager.GetObject("sendbackward_16x16", resourceCulture);
        internal static Bitmap show_16x16 => (Bitmap)ResourceManager.GetObject("show_16x16", resourceCulture);
        internal static Bitmap show_32x32 => (Bitmap)ResourceManager.GetObject("show_32x32", resourceCulture);
        internal static Bitmap summary_16x16 => (Bitmap)ResourceManager.GetObject("summary_16x16", resourceCulture);
        internal static Bitmap summary_32x32 => (Bitmap)ResourceManager.GetObject("summary_32x32", resourceCulture);
    }

    /// <summary>
    /// Blank, transparent placeholders for the images named by the code: toolbar icons 16 or 32
    /// pixels square as their names say, and the icons of the 30 x 30 micro nodes.
    /// </summary>
    internal class PlaceholderImageResourceManager : ResourceManager
    {
        private static readonly Dictionary<string, int> imageSizes = new Dictionary<string, int>
        {
            ["additem_16x16"] = 16,
            ["additem_32x32"] = 32,
            ["bug"] = 16,
            ["camera"] = 16,
            ["customization_16x16"] = 16,
            ["customization_32x32"] = 32,
            ["dViewerS6Logo"] = 32,
            ["Expand"] = 16,
            ["exporttocsv_16x16"] = 16,
            ["exporttopdf_16x16"] = 16,
            ["exporttoxls_16x16"] = 16,
            ["info"] = 16,
            ["insertimage_16x16"] = 16,
            ["insertimage_32x32"] = 32,
            ["open_16x161"] = 16,
            ["open_32x32"] = 32,
            ["padlock"] = 16,
            ["paste_16x16"] = 16,
            ["paste_16x161"] = 16,
            ["paste_32x32"] = 32,
            ["pluginlight"] = 16,
            ["pluginshadow"] = 16,
            ["saveall_16x16"] = 16,
            ["saveall_32x32"] = 32,
            ["sendbackward_16x16"] = 16,
            ["show_16x16"] = 16,
            ["show_32x32"] = 32,
            ["summary_16x16"] = 16,
            ["summary_32x32"] = 32,
            ["microAbsBitmap"] = 30,
            ["microAndBitmap"] = 30,
            ["microCeilBitmap"] = 30,
            ["microCrossBitmap"] = 30,
            ["microDivBitmap"] = 30,
            ["microDotProduct"] = 30,
            ["microFloorBitmap"] = 30,
            ["microJacobian"] = 30,
            ["microMinusBitmap"] = 30,
            ["microMultiBitmap"] = 30,
            ["microNotBitmap"] = 30,
            ["microOrBitmap"] = 30,
            ["microPlusBitmap"] = 30,
            ["microRaiseToBitmap"] = 30,
            ["microRightArrowBitmap"] = 30,
            ["microRoundBitmap"] = 30,
            ["microSquareRootBitmap"] = 30,
            ["microUnitVectorBitmap"] = 30,
            ["microXorBitmap"] = 30,
        };

        public PlaceholderImageResourceManager(string baseName, System.Reflection.Assembly assembly) : base(baseName, assembly)
        {
        }

        public override object GetObject(string name)
        {
            return GetObject(name, null);
        }

        public override object GetObject(string name, CultureInfo culture)
        {
            int size;
            if (name != null && imageSizes.TryGetValue(name, out size))
            {
                return new Bitmap(size, size);
            }
            return base.GetObject(name, culture);
        }
    }
}
