// Stand-in for DevExpress WinForms controls: image lists, paint arguments and menu interfaces.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    /// <summary>Images of an ImageCollection; key names set for missing images add blank placeholders.</summary>
    public class ImageCollectionImages : DXCollection<Image>
    {
        readonly ImageCollection owner;

        internal ImageCollectionImages(ImageCollection owner) { this.owner = owner; }

        public void SetKeyName(int index, string name)
        {
            while (Count <= index) Add(new Bitmap(owner.ImageSize.Width, owner.ImageSize.Height));
        }
    }

    /// <summary>Serialized image strip from a .resx file; the resources are not shipped, so it carries nothing.</summary>
    public class ImageCollectionStreamer { }

    public class ImageCollection : Component, ISupportInitialize
    {
        public ImageCollection() { Images = new ImageCollectionImages(this); }
        public ImageCollection(IContainer container) : this() { container?.Add(this); }

        public ImageCollectionImages Images { get; }
        public Size ImageSize { get; set; } = new Size(16, 16);
        public ImageCollectionStreamer ImageStream { get; set; }

        public void AddImage(Image image) { Images.Add(image); }

        public void BeginInit() { }
        public void EndInit() { }

        public void InsertGalleryImage(string name, string resourceName, Image image, int index)
        {
            Images.Insert(Math.Min(index, Images.Count), image ?? new Bitmap(ImageSize.Width, ImageSize.Height));
        }
    }
}

namespace DevExpress.Images
{
    /// <summary>The vendor's built-in image gallery is not shipped: every lookup gives null.</summary>
    public class ImageResourceCache
    {
        public static ImageResourceCache Default { get; } = new ImageResourceCache();
        public System.Drawing.Image GetImage(string name) { return null; }
    }
}

namespace DevExpress.Utils.Drawing
{
    public enum ProgressAnimationMode { Default, Cycle, PingPong }

    public class DXPaintEventArgs
    {
        public DXPaintEventArgs(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
    }
}

namespace DevExpress.Utils.CommonDialogs
{
    public enum FolderBrowserDialogStyle { Default, Compact, Wide }
}

namespace DevExpress.Utils.Menu
{
    /// <summary>Implemented by the bar manager; editors keep it for their context menus.</summary>
    public interface IDXMenuManager { }

    /// <summary>Implemented by popup menus that a DropDownButton opens.</summary>
    public interface IDXDropDownControl
    {
        void Show(IDXMenuManager manager, Control control, Point pos);
    }
}

namespace DevExpress.Utils.Paint { public static class NamespaceMarker { } }
namespace DevExpress.Utils.Extensions { public static class NamespaceMarker { } }
namespace DevExpress.BonusSkins { public static class NamespaceMarker { } }
