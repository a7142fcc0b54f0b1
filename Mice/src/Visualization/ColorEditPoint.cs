using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Mice.Visualization
{
    /// <summary>
    /// Colormap point.
    /// </summary>
    internal class ColorEditPoint : IDisposable
    {
        /// <summary>
        /// The real position.
        /// </summary>
        public Point RealPosition;

        /// <summary>
        /// The selected.
        /// </summary>
        public bool Selected;

        /// <summary>
        /// The image.
        /// </summary>
        public Bitmap Image;

        /// <summary>
        /// The selected image.
        /// </summary>
        public Bitmap SelectedImage;

        /// <summary>
        /// The moving image.
        /// </summary>
        public Bitmap MovingImage;

        /// <summary>
        /// The scale x.
        /// </summary>
        public float ScaleX;

        /// <summary>
        /// The scale y.
        /// </summary>
        public float ScaleY;

        // Relative position, clamped to [0, 1]
        private float position;

        // Color of the point
        private Color pointColor;

        /// <summary>
        /// The position, between 0 and 1.
        /// </summary>
        public float Position
        {
            // Reads return the clamped value, never the raw one passed to the setter.
            get { return position; }
            set
            {
                // Values outside 0..1 are clamped to the ends. NaN fails both tests and is stored
                // unchanged.
                value = value > 1f ? 1f : value;
                value = value < 0f ? 0f : value;
                position = value;
            }
        }

        /// <summary>
        /// The color. Setting it regenerates the bitmaps.
        /// </summary>
        public Color PointColor
        {
            get { return pointColor; }
            set
            {
                pointColor = value;
                GenerateBitmap();
            }
        }

        /// <summary>
        /// Initializes a new instance of the ColorEditPoint class.
        /// </summary>
        /// <param name="x">The position.</param>
        /// <param name="color">The color.</param>
        public ColorEditPoint(float x, Color color)
        {
            // The colour is set through the property, so the bitmaps are generated here once. The
            // explicit GenerateBitmap call below then builds them a second time.
            PointColor = color;
            Position = x;
            GenerateBitmap();
            Selected = false;
        }

        /// <summary>
        /// Disposes.
        /// </summary>
        public void Dispose()
        {
            if (Image != null)
                Image.Dispose();

            if (SelectedImage != null)
                SelectedImage.Dispose();

            if (MovingImage != null)
                MovingImage.Dispose();
        }

        /// <summary>
        /// Generates the bitmap.
        /// </summary>
        public void GenerateBitmap()
        {
            // Outline color, darker for bright colors and lighter for dark ones
            Color outlineColor = pointColor;
            // The outline is shifted 50 per channel away from the fill so it stays visible on
            // either extreme. For example, white gets a (205,205,205) outline and black gets
            // (50,50,50).
            int offset = 50;
            if (pointColor.GetBrightness() > 0.5f)
            {
                outlineColor = Color.FromArgb(Math.Max(outlineColor.R - offset, 0), Math.Max(outlineColor.G - offset, 0), Math.Max(outlineColor.B - offset, 0));
            }
            else
            {
                outlineColor = Color.FromArgb(Math.Min(outlineColor.R + offset, 255), Math.Min(outlineColor.G + offset, 255), Math.Min(outlineColor.B + offset, 255));
            }

            // Normal image
            Image = new Bitmap(12, 12, PixelFormat.Format32bppPArgb);
            using (Graphics imgGraph = Graphics.FromImage(Image))
            {
                imgGraph.SmoothingMode = SmoothingMode.AntiAlias;
                imgGraph.Clear(Color.Transparent);
                imgGraph.FillEllipse(new SolidBrush(pointColor), 0, 0, 10, 10);
                imgGraph.DrawEllipse(new Pen(outlineColor), 0, 0, 10, 10);
            }

            // Image for selected points
            SelectedImage = new Bitmap(18, 18, PixelFormat.Format32bppPArgb);
            using (Graphics imgGraph = Graphics.FromImage(SelectedImage))
            {
                imgGraph.SmoothingMode = SmoothingMode.AntiAlias;
                imgGraph.Clear(Color.Transparent);
                imgGraph.FillEllipse(new SolidBrush(Color.FromArgb(128, 0, 0, 0)), 0, 0, 16, 16);
            }

            // Image for moving points
            MovingImage = new Bitmap(18, 18, PixelFormat.Format32bppPArgb);
            using (Graphics imgGraph = Graphics.FromImage(MovingImage))
            {
                imgGraph.SmoothingMode = SmoothingMode.AntiAlias;
                imgGraph.Clear(Color.Transparent);
                imgGraph.FillEllipse(new SolidBrush(Color.FromArgb(128, 255, 255, 255)), 0, 0, 16, 16);
            }
        }
    }
}
