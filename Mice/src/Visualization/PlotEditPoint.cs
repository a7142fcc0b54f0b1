using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Mice.Visualization
{
    /// <summary>
    /// Plotedit point.
    /// </summary>
    internal class PlotEditPoint : IDisposable
    {
        /// <summary>
        /// The position.
        /// </summary>
        public PointF Position;

        /// <summary>
        /// The real position.
        /// </summary>
        public Point RealPosition;

        /// <summary>
        /// Whether or not the point is selected.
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

        /// <summary>
        /// Initializes a new instance of the PlotEditPoint class.
        /// </summary>
        /// <param name="x">The x point.</param>
        /// <param name="y">The y point.</param>
        /// <param name="color">The color.</param>
        public PlotEditPoint(float x, float y, Color color)
        {
            Position = new PointF(x, y);
            GenerateBitmap(color);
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
        /// Generates a bitmap.
        /// </summary>
        /// <param name="color">The color.</param>
        public void GenerateBitmap(Color color)
        {
            // Alpha is dropped so the point is always drawn opaque, whatever the colour passed in.
            Color pointColor = Color.FromArgb(color.R, color.G, color.B);

            // Normal image
            Image = new Bitmap(12, 12, PixelFormat.Format32bppPArgb);
            using (Graphics imgGraph = Graphics.FromImage(Image))
            {
                imgGraph.SmoothingMode = SmoothingMode.AntiAlias;
                imgGraph.Clear(Color.Transparent);
                imgGraph.FillEllipse(new SolidBrush(pointColor), 0, 0, 10, 10);
                // A translucent dark centre and rim are drawn over the fill, so the point reads as
                // a ring in any colour.
                imgGraph.FillEllipse(new SolidBrush(Color.FromArgb(150, 0, 0, 0)), 2, 2, 6, 6);
                imgGraph.DrawEllipse(new Pen(Color.FromArgb(150, 0, 0, 0)), 0, 0, 10, 10);
            }

            // Image for selected points
            SelectedImage = new Bitmap(16, 16, PixelFormat.Format32bppPArgb);
            using (Graphics imgGraph = Graphics.FromImage(SelectedImage))
            {
                imgGraph.SmoothingMode = SmoothingMode.AntiAlias;
                imgGraph.Clear(Color.Transparent);
                imgGraph.FillEllipse(new SolidBrush(Color.Gray), 0, 0, 14, 14);
            }

            // Image for moving points
            MovingImage = new Bitmap(16, 16, PixelFormat.Format32bppPArgb);
            using (Graphics imgGraph = Graphics.FromImage(MovingImage))
            {
                imgGraph.SmoothingMode = SmoothingMode.AntiAlias;
                imgGraph.Clear(Color.Transparent);
                imgGraph.FillEllipse(new SolidBrush(Color.White), 0, 0, 14, 14);
            }
        }
    }
}
