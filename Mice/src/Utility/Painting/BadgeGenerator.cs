/*
 * Draws small rounded labels with uppercase text and joins one label per licensed feature into a
 * single strip bitmap. GenerateLicenseBadges asks LicenseManager for the features, picks each
 * feature's colour from LicenseColors or a fixed fallback, renders each label with GenerateBadge,
 * and copies the labels left to right with a 4-pixel gap. GenerateBadge measures the text on a
 * scratch bitmap and sizes the label from that. It then fills a rounded outline through
 * DrawRoundedRectangle, with a border darkened by Luminosity, and draws the text twice to give it
 * a drop shadow.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Rennovia.Licensing;

namespace Mice.Utility.Painting
{
    /// <summary>
    /// Generates "Badges".
    /// </summary>
    static class BadgeGenerator
    {
        static Font nodeFontTitle = new Font("Arial", 11, FontStyle.Bold, GraphicsUnit.Pixel);
        static Font nodeFontMicroTitle = new Font("Arial Unicode MS", 11, FontStyle.Bold, GraphicsUnit.Pixel);
        static Font nodeFontError = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Pixel);
        static Font nodeFontRuntime = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Pixel);
        static Font nodeFontDescription = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Pixel);
        static Font nodeIoFontTitle = new Font("Franklin Gothic", 9, FontStyle.Regular, GraphicsUnit.Pixel);
        static Font nodeValueFont = new Font("Arial Unicode MS", 9, FontStyle.Regular, GraphicsUnit.Pixel);

        static SolidBrush nodeTextBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
        static SolidBrush nodeTextBrushError = new SolidBrush(Color.FromArgb(245, 80, 130));
        /// <summary>
        /// Black at alpha 150 of 255, drawn under the main text as its shadow.
        /// </summary>
        static SolidBrush nodeTextBrushShadow = new SolidBrush(Color.FromArgb(150, 0, 0, 0));

        /// <summary>
        /// Features missing from this map get the fixed fallback colour chosen in
        /// GenerateLicenseBadges.
        /// </summary>
        static Dictionary<LicenseManager.LicenseFeature, Color> LicenseColors = new Dictionary<LicenseManager.LicenseFeature, Color> {
            { LicenseManager.LicenseFeature.Architect, Color.CornflowerBlue },
            { LicenseManager.LicenseFeature.Mission, Color.Crimson },
            { LicenseManager.LicenseFeature.Publisher, Color.FromArgb(0, 0xa2, 0x4e) },
            { LicenseManager.LicenseFeature.Streamer, Color.FromArgb(0xfe, 0x75, 0x03) },
            { LicenseManager.LicenseFeature.Recorder, Color.FromArgb(0xfe, 0x89, 0x03) }
        };

        /// <summary>
        /// Returns one bitmap with the badges in the order GetFeatures yields them, top-aligned, as
        /// tall as the tallest badge.
        /// </summary>
        public static Bitmap GenerateLicenseBadges() {
            var badges = new List<Bitmap>();
            int width = 0, height = 0, padding = 4;

            foreach (var feature in LicenseManager.GetFeatures()) {
                var color = LicenseColors.ContainsKey(feature) ? LicenseColors[feature] : Color.FromArgb(84, 109, 96);
                // The 9 is the font size in pixels that GenerateBadge uses for the text.
                Bitmap badge = BadgeGenerator.GenerateBadge(feature.ToString(), 9, color);
                width += badge.Width + padding;
                if (height < badge.Height) height = badge.Height;
                badges.Add(badge);
            }
            // Removes the gap counted after the last badge, so 3 badges of width 50 give 3*54 - 4
            // = 158. With no features the bitmap is one empty pixel.
            width -= padding;

            // Max keeps each side at least 1 pixel, because with no features width has dropped to
            // -4.
            Bitmap newBitmap = new Bitmap(System.Math.Max(1, width), System.Math.Max(1, height), PixelFormat.Format32bppPArgb);

            int i = 0;
            using (Graphics g = Graphics.FromImage(newBitmap)) {
                foreach (Bitmap badge in badges) {
                    // i advances by the same width plus padding that was summed above, so the last
                    // badge ends exactly at the right edge.
                    g.DrawImageUnscaled(badge, i, 0);
                    i += badge.Width + padding;
                }
            }

            return newBitmap;
        }

        /// <summary>
        /// Renders the text uppercased in bold Verdana at size pixels on a rounded badge of
        /// backColor. The badge is 1.2 times the measured text width and 1.3 times its height, so
        /// text measuring 40x11 gives a 48x14 bitmap.
        /// </summary>
        public static Bitmap GenerateBadge(string text, int size, Color backColor)
        {
            Font fnt = new Font("Verdana", size, FontStyle.Bold, GraphicsUnit.Pixel);
            text = text.ToUpper();

            // First, determine how big the image has to be.
            using (Graphics g = Graphics.FromImage(new Bitmap(10, 10, PixelFormat.Format32bppPArgb))) {
                SizeF sz = g.MeasureString(text, fnt);
                Bitmap newBitmap = new Bitmap((int)System.Math.Round(sz.Width * 1.2 ), (int)System.Math.Round(sz.Height * 1.3 ), PixelFormat.Format32bppPArgb);
                Pen drawPen = new Pen(Luminosity(0.8, backColor));

                using (Graphics g2 = Graphics.FromImage(newBitmap)) {
                    // The measured text height is passed as CornerRadius, which
                    // DrawRoundedRectangle uses as the box size of each corner arc, so the ends
                    // come out nearly round.
                    DrawRoundedRectangle(g2, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height), (int)System.Math.Round(sz.Height), drawPen, backColor);
                    // The shadow is drawn first, one pixel right of the centred position; the main
                    // text then goes one pixel up, so the shadow shows below and to the right.
                    g2.DrawString(text, fnt, nodeTextBrushShadow, (int)System.Math.Round((newBitmap.Width - sz.Width) / 2.0) + 1, (int)System.Math.Round((newBitmap.Height - sz.Height) / 2.0));
                    g2.DrawString(text, fnt, nodeTextBrush, (int)System.Math.Round((newBitmap.Width - sz.Width) / 2.0), (int)System.Math.Round((newBitmap.Height - sz.Height) / 2.0) - 1);
                }

                return newBitmap;
            }
        }

        /// <summary>
        /// Scales each RGB channel by factor, truncates, clamps to 0..255 and keeps alpha; with
        /// 0.8, (100,149,237) becomes (80,119,189).
        /// </summary>
        static Color Luminosity(double factor, Color c)
        {
            int newR = (int)(c.R * factor), newG = (int)(c.G * factor), newB = (int)(c.B * factor);
            newR = newR > 255 ? 255 : newR;
            newG = newG > 255 ? 255 : newG;
            newB = newB > 255 ? 255 : newB;
            newR = newR < 0 ? 0 : newR;
            newG = newG < 0 ? 0 : newG;
            newB = newB < 0 ? 0 : newB;
            return Color.FromArgb((int)c.A, newR, newG, newB);
        }

        /// <summary>
        /// Builds a closed path of four quarter arcs, each in a CornerRadius-sized square at one
        /// corner of Bounds, then fills it with FillColor and strokes it with DrawPen. It also sets
        /// round caps on DrawPen and leaves smoothing off on g.
        /// </summary>
        static void DrawRoundedRectangle(Graphics g, Rectangle Bounds, int CornerRadius, Pen DrawPen, Color FillColor)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;

            int strokeOffset = System.Convert.ToInt32(System.Math.Ceiling(DrawPen.Width));
            // Shrinks by the pen width on each side, then the next lines move the origin up and
            // left by one and widen by one. For 48x14 bounds and a 1-pixel pen: (1,1,46,12), then
            // (0,0,47,13).
            Bounds = Rectangle.Inflate(Bounds, -strokeOffset, -strokeOffset);

            Bounds.X -= 1;
            Bounds.Y -= 1;
            Bounds.Width += 1;
            Bounds.Height += 1;

            DrawPen.EndCap = DrawPen.StartCap = LineCap.Round;

            GraphicsPath gfxPath = new GraphicsPath();
            // Arcs go top-left (starting at 180 degrees), top-right, bottom-right, bottom-left;
            // the path joins consecutive arcs with straight lines, and CloseAllFigures joins the
            // last to the first.
            gfxPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gfxPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            gfxPath.CloseAllFigures();

            g.FillPath(new SolidBrush(FillColor), gfxPath);
            g.DrawPath(DrawPen, gfxPath);

            gfxPath.Dispose();
            // Resets smoothing so later drawing on the same Graphics is not antialiased.
            g.SmoothingMode = SmoothingMode.None;
        }
    }
}
