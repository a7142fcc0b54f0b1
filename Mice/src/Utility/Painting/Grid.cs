using System;
using System.Drawing;

namespace Mice.Utility.Painting
{
    /// <summary>
    /// Class that helps drawing a grid in a window
    /// </summary>
    internal class Grid : IDisposable
    {
        private readonly int pixelGridSpacing;
        private readonly int majorTickSpacing;
        private Point offset;
        private readonly Pen minorTickLinePen;
        private readonly Pen majorTickLinePen;
        private int numOfVLines;
        private int numOfHLines;
        private int numOfVLinesM;
        private int numOfHLinesM;
        private int numOfVLinesGS;
        private int numOfHLinesGS;
        private int numOfVLinesMGS;
        private int numOfHLinesMGS;
        private int startOffsetX;
        private int startOffsetY;
        private int startOffsetXM;
        private int startOffsetYM;
        private int bottom;
        private int right;

        public bool DrawMinor;

        /// <summary>
        /// Major lines fall on every fourth minor line; gridSpacing must not be zero, since Offset
        /// and Resize divide by it.
        /// </summary>
        public Grid(int gridSpacing)
        {
            // get size
            pixelGridSpacing = gridSpacing;
            majorTickSpacing = gridSpacing * 4;

            // Set offset
            offset = new Point(0, 0);

            // Set pens
            minorTickLinePen = new Pen(Color.FromArgb(40, 40, 40));
            majorTickLinePen = new Pen(Color.FromArgb(50, 50, 50));

            DrawMinor = true;
        }

        /// <summary>
        /// Dispose objects
        /// </summary>
        public void Dispose()
        {
            majorTickLinePen.Dispose();
            minorTickLinePen.Dispose();
        }

        /// <summary>
        /// Set current offset of the grid
        /// </summary>
        /// <param name="x">X Offset</param>
        /// <param name="y">Y Offset</param>
        public void Offset(int x, int y)
        {
            // Add offset
            offset.Offset(-x, -y);

            // Fixed offset calculation for major ticks and regular ticks
            startOffsetX = offset.X % pixelGridSpacing;
            startOffsetY = offset.Y % pixelGridSpacing;
            startOffsetXM = offset.X % majorTickSpacing;
            startOffsetYM = offset.Y % majorTickSpacing;
        }

        /// <summary>
        /// Set current offset
        /// </summary>
        /// <param name="p">Point</param>
        public void Offset(Point p)
        {
            Offset(p.X, p.Y);
        }

        /// <summary>
        /// Resize the grid based on new height, width, bottom and right values
        /// </summary>
        /// <param name="w">Width</param>
        /// <param name="h">Height</param>
        /// <param name="b">Bottom</param>
        /// <param name="r">Right</param>
        public void Resize(int w, int h, int b, int r)
        {
            // Calculate number of vertical and horizontal lines
            numOfVLines = w / pixelGridSpacing + 1;
            numOfHLines = h / pixelGridSpacing + 1;
            numOfVLinesM = w / majorTickSpacing + 1;
            numOfHLinesM = h / majorTickSpacing + 1;
            numOfHLinesGS = numOfHLines * pixelGridSpacing;
            numOfVLinesGS = numOfVLines * pixelGridSpacing;
            numOfVLinesMGS = numOfVLinesM * majorTickSpacing;
            numOfHLinesMGS = numOfHLinesM * majorTickSpacing;
            // Lines are drawn out to the right and bottom values, which may differ from w and h.
            bottom = b;
            right = r;
        }

        /// <summary>
        /// Draw grid in the rectangle given by the last resize
        /// </summary>
        /// <param name="g">Graphics object</param>
        public void Paint(Graphics g)
        {
            int iv;
            int ih;

            //DrawMinorTicks ///////////////////////////////////////////////////
            if (DrawMinor)
            {
                // Draw the vertical lines//////////////////////////////////////
                iv = startOffsetX;
                while (iv < numOfVLinesGS)
                {
                    // Draw the line
                    g.DrawLine(minorTickLinePen, iv, 0, iv, bottom);

                    // Increments iv
                    iv += pixelGridSpacing;
                }


                // Draw horizontal lines////////////////////////////////////////
                ih = startOffsetY;
                while (ih < numOfHLinesGS)
                {
                    // Draw the line
                    g.DrawLine(minorTickLinePen, 0, ih, right, ih);

                    // Increments ih
                    ih += pixelGridSpacing;
                }
            }

            //DrawMajorTicks////////////////////////////////////////////////////

            // Draw the vertical lines//////////////////////////////////////////
            iv = startOffsetXM;
            while (iv < numOfVLinesMGS)
            {
                // Draw the line
                g.DrawLine(majorTickLinePen, iv, 0, iv, bottom);

                // Increments iv
                iv += majorTickSpacing;
            }


            // Draw horizontal lines////////////////////////////////////////////
            ih = startOffsetYM;
            while (ih < numOfHLinesMGS)
            {
                // Draw the line
                g.DrawLine(majorTickLinePen, 0, ih, right, ih);

                // Increments ih
                ih += majorTickSpacing;
            }
        }
    }
}
