/*
 * Shows six viewport cells in a grid of three columns and two rows, indexed 0 to 2 along the top
 * row and 3 to 5 along the bottom, and lets the user choose which cells are active and which one
 * is selected. GeneratePoints turns normalized coordinates into pixel cell rectangles,
 * GenerateBitmaps draws the grid into a cached background, and OnPaint overlays fills for active
 * and highlighted cells and a dot on the selected cell. Mouse movement and drag-over set the
 * highlight flags, and mouse down acts on the highlighted cell: the right button toggles it active
 * and the left button selects it. SelectViewport keeps the flag arrays and SelectedViewport in
 * step, and the two events announce changes.
 */
using System;
using System.Linq;
using System.Drawing;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Mice.Visualization
{
    class ViewPortSelector : XtraUserControl
    {

        private Pen linePen;
        private int widthMargin;
        private int heightMargin;
        private Point[] topPoints;
        private Point[] bottomPoints;
        private Point[] middlePoints;
        private Point oldMousePosition;
        private Bitmap background;
        private Font titleFont = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Pixel);
        private Pen minorTickLinePen = new Pen(Color.FromArgb(50, 50, 50));
        private Pen majorTickLinePen = new Pen(Color.FromArgb(70, 70, 70));
        private SolidBrush textBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
        private Color lineColor = Color.White;

        /// <summary>
        /// Translucent white over active cells, translucent blue over highlighted cells, and solid
        /// white for the selection dot.
        /// </summary>
        private SolidBrush backColor = new SolidBrush(Color.FromArgb(37, 37, 38));
        private SolidBrush activeColor = new SolidBrush(Color.FromArgb(20, 255, 255, 255));
        private SolidBrush highlightedColor = new SolidBrush(Color.FromArgb(80, 0, 122, 204));
        private SolidBrush selectedColor = new SolidBrush(Color.White);

        /// <summary>
        /// Rectangle positions of viewports
        /// </summary>
        private Rectangle[] viewPortRectangles = new Rectangle[6];

        /// <summary>
        /// Active viewport flags
        /// </summary>
        public bool[] ViewPortActive = new bool[6];

        /// <summary>
        /// Selected viewport flags
        /// </summary>
        public bool[] ViewPortSelected = new bool[6];

        /// <summary>
        /// Highlight viewport flags
        /// </summary>
        private bool[] viewPortHighlighted = new bool[6];

        /// <summary>
        /// Index of the cell last under the pointer during a drag; it keeps its value after the
        /// drag leaves the cells.
        /// </summary>
        public int LastDragOverViewport = 0;

        /// <summary>
        /// Index of the selected cell; starts at 0 to match ViewPortSelected[0], which the
        /// constructor sets.
        /// </summary>
        public int SelectedViewport;

        /// <summary>
        /// While true, OnPaint draws nothing; it is set only while GenerateBitmaps runs.
        /// </summary>
        private Boolean lockDrawing;

        private string title;

        private System.ComponentModel.IContainer components;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                // The title is drawn into the background bitmap, so the bitmap must be rebuilt.
                GenerateBitmaps();
                this.Refresh();
            }
        }

        /* Public viewport properties and functions */

        public delegate void ChangedEventHandler(object sender, System.EventArgs e);

        /// <summary>
        /// ActiveViewportsChanged follows a right-click toggle; SelectedViewportsChanged follows a
        /// selection change made through SelectViewport with doEvent true.
        /// </summary>
        public event ChangedEventHandler ActiveViewportsChanged;
        public event ChangedEventHandler SelectedViewportsChanged;

        public ViewPortSelector()
        {
            InitializeComponent();

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();

            widthMargin = 10;
            heightMargin = 20;

            GenerateBitmaps();

            linePen = new Pen(lineColor, 2);

            // All cells start active except 2 and 5, the right-hand column.
            for (int i = 0; i < 6; i++)
            {
                ViewPortActive[i] = true;
            }

            //Set others inactive
            ViewPortActive[2] = false;
            ViewPortActive[5] = false;

            ViewPortSelected[0] = true;

            lockDrawing = false;
        }

        /// <summary>
        /// Calculate physical position of all viewport selection boxes.
        /// </summary>
        private void GeneratePoints()
        {
            topPoints = new Point[4];
            bottomPoints = new Point[4];
            middlePoints = new Point[2];
            Size boxSize;

            // Four column boundaries at X 0, 1/3, 2/3 and 1; the two rows split at Y 0.5.
            for (int i = 0; i < 4; i++)
            {
                topPoints[i] = TransformPoint(new PointF((float)i * (1.0f / 3.0f), 1f));
                bottomPoints[i] = TransformPoint(new PointF((float)i * (1.0f / 3.0f), 0f));
            }

            middlePoints[0] = TransformPoint(new PointF(0, 0.5f));
            middlePoints[1] = TransformPoint(new PointF(1, 0.5f));

            //Generate selection rectangles
            boxSize = new Size(topPoints[1].X - topPoints[0].X, middlePoints[0].Y - topPoints[0].Y);

            // Each box is one column wide and runs from the top edge down to the middle line. For
            // a 149-pixel-tall client area the top is at Y 20 and the middle at the ceiling of
            // 74.5, which is 75, so the boxes are 55 pixels tall.
            for (int i = 0; i < 3; i++)
            {
                viewPortRectangles[i] = new Rectangle(topPoints[i], boxSize);
                // Rectangle is a struct, so this copies the top box, and changing the copy's Y
                // leaves the top box unchanged.
                viewPortRectangles[3 + i] = viewPortRectangles[i];
                viewPortRectangles[3 + i].Y = middlePoints[0].Y;
            }
        }

        /// <summary>
        /// Select a specific active viewport that is not currently selected.
        /// </summary>
        /// <param name="viewport">Viewport to select (0-5)</param>
        public void SelectViewport(int viewport, bool doEvent = true)
        {
            //Skip if not active
            if (!ViewPortActive[viewport])
                return;

            //Skip if already selected
            if (!ViewPortSelected[viewport])
            {
                // The previous flag is cleared before the new one is set, keeping exactly the flag
                // at SelectedViewport set. An index outside 0..5 throws IndexOutOfRangeException
                // on the first array access.
                ViewPortSelected[this.SelectedViewport] = false;
                this.SelectedViewport = viewport;
                ViewPortSelected[viewport] = true;
                this.Refresh();

                // With doEvent false, callers can change the selection without raising
                // SelectedViewportsChanged.
                if (doEvent && SelectedViewportsChanged != null)
                {
                    //Fire event
                    this.SelectedViewportsChanged(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Draw all lines Onto bitmap so that they must not be redrawn
        /// when point is selected. 
        /// </summary>
        private void GenerateBitmaps()
        {
            lockDrawing = true;

            // Skipped while the control has no size; the cell rectangles then keep their last
            // values.
            if (this.Width > 0 && this.Height > 0)
            {
                //Calculate physical positions of points
                GeneratePoints();

                //Generate background
                background = new Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                //Draw graphic onto bitmap
                using (Graphics g = Graphics.FromImage(background))
                {
                    g.DrawString(this.Title, titleFont, textBrush, widthMargin, 3);

                    //Erase unused area so it does not look faded
                    g.FillRectangle(backColor, topPoints[0].X, topPoints[0].Y, this.Width - widthMargin * 2, this.Height - heightMargin * 2);
                    // A frame around the whole plot area, then two column lines and one row line,
                    // divides it into six cells.
                    g.DrawRectangle(majorTickLinePen, topPoints[0].X, topPoints[0].Y, this.Width - widthMargin * 2, this.Height - heightMargin * 2);

                    //Draw column lines
                    g.DrawLine(majorTickLinePen, topPoints[1], bottomPoints[1]);
                    g.DrawLine(majorTickLinePen, topPoints[2], bottomPoints[2]);

                    //Draw row line
                    g.DrawLine(majorTickLinePen, middlePoints[0], middlePoints[1]);
                }
            }

            lockDrawing = false;
        }

        /// <summary>
        /// Allow for highlighting of viewport from outside function.
        /// </summary>
        /// <param name="number">The viewport ID to highlight</param>
        public void HighlightViewport(int number)
        {
            // The highlight stays until the mouse moves, leaves the control, or ClearHighlight is
            // called.
            viewPortHighlighted[number] = true;
            this.Refresh();
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            // Every cell's highlight flag is recomputed on each move, so the highlight follows the
            // pointer.
            oldMousePosition = e.Location;

            //check if in selection area
            for (int i = 0; i < 6; i++)
            {
                if (viewPortRectangles[i].Contains(e.Location))
                {
                    viewPortHighlighted[i] = true;
                }
                else
                {
                    viewPortHighlighted[i] = false;
                }
            }

            this.Refresh();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            for (int i = 0; i < 6; i++)
            {
                viewPortHighlighted[i] = false;
            }

            this.Refresh();
        }

        /// <summary>
        /// Draw highlight when dragrand dropping files
        /// </summary>
        /// <param name="drgevent"></param>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);

            // DragEventArgs gives screen coordinates, so they are converted to client coordinates
            // before hit testing.
            Point pos = this.PointToClient(new Point(drgevent.X, drgevent.Y));

            //check if in selection area
            for (int i = 0; i < 6; i++)
            {
                if (viewPortRectangles[i].Contains(pos))
                {
                    viewPortHighlighted[i] = true;
                    // Remembers the cell under the drag so a drop handler can read it after the
                    // drag.
                    LastDragOverViewport = i;
                }
                else
                {
                    viewPortHighlighted[i] = false;
                }
            }

            this.Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            //Enable/disable viewports
            if (e.Button == MouseButtons.Right)
            {
                // The right button toggles the active flag of the highlighted cell, but never
                // switches off the last active one: Count over the flags counts the true ones, so
                // with only cell 4 active a right-click on it breaks out unchanged.
                for (int i = 0; i < 6; i++)
                {
                    if (viewPortHighlighted[i])
                    {
                        //If last switch on, leave active
                        if (ViewPortActive[i] && ViewPortActive.Count(element => element) <= 1)
                            break;

                        // Switching a cell back on does not select it.
                        this.ViewPortActive[i] = !this.ViewPortActive[i];

                        // If the selected cell was switched off, selection moves to the
                        // lowest-index active cell through SelectViewport, which raises
                        // SelectedViewportsChanged before ActiveViewportsChanged below.
                        if (ViewPortSelected[i] && !ViewPortActive[i])
                        {
                            //Set another view as selected if can
                            for (int j = 0; j < 6; j++)
                            {
                                if (ViewPortActive[j])
                                {
                                    SelectViewport(j);
                                    break;
                                }
                            }
                        }

                        this.Refresh();

                        if (ActiveViewportsChanged != null)
                        {
                            ActiveViewportsChanged(this, EventArgs.Empty);
                        }
                        // Only the first highlighted cell is acted on.
                        break;
                    }
                }
            }
            //Select viewport
            else if (e.Button == MouseButtons.Left)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (viewPortHighlighted[i])
                    {
                        // SelectViewport ignores cells that are inactive or already selected.
                        SelectViewport(i);
                        break;
                    }
                }
            }

            this.Refresh();
        }

        protected override void OnResize(System.EventArgs e)
        {
            // The background is rebuilt at the new size, which also recomputes the cell
            // rectangles.
            this.GenerateBitmaps();
            this.Refresh();
            base.OnResize(e);
        }

        public void ClearHighlight()
        {
            for (int i = 0; i < 6; i++)
            {
                viewPortHighlighted[i] = false;
            }

            this.Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!lockDrawing)
            {
                e.Graphics.DrawImageUnscaled(background, 0, 0);

                //Draw viewport selection
                for (int i = 0; i < 6; i++)
                {
                    //Draw active
                    if (ViewPortActive[i])
                    {
                        // The highlight fill is drawn over the active fill, so a highlighted
                        // active cell shows both.
                        e.Graphics.FillRectangle(activeColor, viewPortRectangles[i]);
                    }

                    if (viewPortHighlighted[i])
                    {
                        e.Graphics.FillRectangle(highlightedColor, viewPortRectangles[i]);
                    }
                }

                //Draw selection
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // The dot is 12 by 12 pixels, offset 6 left and 5 up from the cell centre;
                // antialiasing is on only for this ellipse.
                e.Graphics.FillEllipse(
                    selectedColor,
                    viewPortRectangles[SelectedViewport].X + (viewPortRectangles[SelectedViewport].Width / 2) - 6,
                    viewPortRectangles[SelectedViewport].Y + (viewPortRectangles[SelectedViewport].Height / 2) - 5,
                    12,
                    12);

                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            }
        }

        /// <summary>
        /// Transform from 0-1 value to proper window position.
        /// </summary>
        /// <param name="point">Window space point</param>
        /// <returns>Runtime pixel position</returns>
        private Point TransformPoint(PointF point)
        {
            // Ceiling rounds fractional pixels up, and no 0.95 factor is applied as in PlotEdit: Y
            // 0.5 in a 149-pixel-tall area gives 74.5, which becomes 75.
            return new Point(
                (int)Math.Ceiling(this.ClientRectangle.X + widthMargin + point.X * (this.ClientRectangle.Width - widthMargin * 2)),
                (int)Math.Ceiling(this.ClientRectangle.Bottom - heightMargin - (point.Y * (this.ClientRectangle.Height - heightMargin * 2))));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
