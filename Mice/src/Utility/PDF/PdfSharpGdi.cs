// What the GDI build of PDFsharp gave and the PDFsharp 6 package lacks: images from System.Drawing, and fonts found on Linux.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace Mice.Utility.PDF
{
    static class PdfSharpGdi
    {
        extension(XImage)
        {
            /// <summary>The image handed to PDFsharp as PNG.</summary>
            public static XImage FromGdiPlusImage(Image image)
            {
                var png = new MemoryStream();
                image.Save(png, ImageFormat.Png);
                png.Position = 0;
                return XImage.FromStream(png);
            }
        }
    }

    /// <summary>
    /// Every family resolves to a sans-serif face: Arial's metric twin Liberation Sans (Debian's fonts-liberation),
    /// else DejaVu Sans, else Windows' own Arial.
    /// </summary>
    class SansFontResolver : IFontResolver
    {
        static readonly string[][] Faces =
        {
            new[] { "LiberationSans-Regular.ttf", "DejaVuSans.ttf", "arial.ttf" },
            new[] { "LiberationSans-Bold.ttf", "DejaVuSans-Bold.ttf", "arialbd.ttf" },
            new[] { "LiberationSans-Italic.ttf", "DejaVuSans-Oblique.ttf", "ariali.ttf" },
            new[] { "LiberationSans-BoldItalic.ttf", "DejaVuSans-BoldOblique.ttf", "arialbi.ttf" },
        };

        // Each folder holds the faces of its column above.
        static readonly string[] Folders =
        {
            "/usr/share/fonts/truetype/liberation", "/usr/share/fonts/truetype/dejavu",
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts),
        };

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new FontResolverInfo(((isBold ? 1 : 0) + (isItalic ? 2 : 0)).ToString());

        public byte[] GetFont(string faceName)
        {
            var file = Faces[int.Parse(faceName)].Zip(Folders, (name, folder) => Path.Combine(folder, name)).FirstOrDefault(File.Exists);
            if (file == null)
                throw new FileNotFoundException("No sans-serif font found; install fonts-liberation.");
            return File.ReadAllBytes(file);
        }
    }
}
