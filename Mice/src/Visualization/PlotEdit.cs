/*
 * Edits a piecewise-linear opacity curve made of points whose X runs from 0 to 1 across an
 * intensity range (MinValue to MaxValue) and whose Y is an opacity from 0 to 1, plus a separate
 * handle for overall opacity on a vertical bar at the right. SetTransferFunction normalizes an
 * OpacityFunction into the point list, and GetTransferFunction maps the list back. The mouse
 * handlers select, drag, add and remove points, and each edit goes through Changed, which repaints
 * and raises ValueChanged. GenerateBitmaps draws the grid, title and buttons once into a cached
 * background, and OnPaint draws the curve and point images over it. TransformPoint turns
 * normalized positions into pixels, so pixel positions are recomputed after a resize, and
 * lockDrawing suppresses painting and change events while several steps are under way.
 */
using DevExpress.XtraEditors;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Mice.Visualization
{
    /// <summary>
    /// Represents the operator On a plot which determines an input/output relationship as a series of points.
    /// Provides options to add points accross the plot, remove existing points and adjust the value of each point
    /// within the function space.
    /// </summary>
    internal class PlotEdit : XtraUserControl
    {
        /// <summary>
        /// The point that the add and remove buttons act on and that the mouse drags; null when
        /// nothing is selected.
        /// </summary>
        public PlotEditPoint SelectedPoint;
        /// <summary>
        /// Normalized X and Y of the selected point, updated on mouse down and on each drag step so
        /// StartMove and ValueChanged listeners can read it.
        /// </summary>
        public PointF MoveValue;
        /// <summary>
        /// Points kept in ascending X; dragging never moves the first or last point in X, and the
        /// remove button never removes them.
        /// </summary>
        private List<PlotEditPoint> pointList;
        private Pen linePen;
        /// <summary>
        /// Horizontal and vertical pixel margins between the control edge and the plot area, used
        /// by TransformPoint and the background layout.
        /// </summary>
        private int widthMargin;
        private int heightMargin;
        /// <summary>
        /// Pixel ends of the overall-opacity bar at normalized X 1.05, to the right of the curve
        /// area.
        /// </summary>
        private Point opacityTopPoint;
        private Point opacityBottomPoint;
        /// <summary>
        /// Handle whose Position.Y is the overall opacity; its X stays at 1.05.
        /// </summary>
        private PlotEditPoint opacityHandle;
        /// <summary>
        /// Pixel points at X 0, 0.25, 0.5, 0.75 and 1 along the top (Y 1) and bottom (Y 0) edges,
        /// used for grid lines, button placement and readout text.
        /// </summary>
        private Point[] topPoints;
        private Point[] bottomPoints;
        private Point[] middlePoints;
        /// <summary>
        /// Last mouse position seen by OnMouseMove; each drag step applies the difference from it.
        /// </summary>
        private Point oldMousePosition;
        /// <summary>
        /// Set on mouse down over a point or over the opacity handle, cleared on mouse up; they
        /// choose which drag OnMouseMove performs.
        /// </summary>
        private bool doMove;
        private bool doOpacityMove;
        /// <summary>
        /// Cached grid, title and buttons, copied first on every paint so only the curve and points
        /// are redrawn.
        /// </summary>
        private Bitmap background;
        /// <summary>
        /// Hit areas for the + and - buttons, placed above the top-right corner of the plot by
        /// GeneratePoints.
        /// </summary>
        private Rectangle addButtonRect;
        private Rectangle remButtonRect;
        private Font titleFont = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Pixel);
        private Pen minorTickLinePen = new Pen(Color.FromArgb(50, 50, 50));
        private Pen majorTickLinePen = new Pen(Color.FromArgb(70, 70, 70));
        private SolidBrush textBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
        private Color lineColor = Color.White;
        private Color backColor = Color.FromArgb(37, 37, 38);
        private SolidBrush backColorBrush = new SolidBrush(Color.FromArgb(37, 37, 38));
        /// <summary>
        /// While true, OnPaint draws nothing and Changed neither repaints nor raises ValueChanged.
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

        public Color LineColor
        {
            get { return lineColor; }
            set
            {
                // Alpha is forced to 150 whatever color is given, so the getter returns the
                // translucent version.
                Color newColor = System.Drawing.Color.FromArgb(150, value.R, value.G, value.B);
                // Painting is held off while the pen and every point image are replaced.
                lockDrawing = true;
                linePen = new Pen(newColor, 2);
                lineColor = newColor;
                foreach (PlotEditPoint pep in pointList)
                {
                    // Each point image is regenerated in the new color.
                    pep.GenerateBitmap(lineColor);
                }
                lockDrawing = false;
                this.Refresh();
            }
        }

        /// <summary>
        /// Intensity range that normalized X 0 and 1 map to; defaults to 0 and 1 and is set by
        /// SetTransferFunction or UpdateWindow.
        /// </summary>
        public double MaxValue { get; set; }
        public double MinValue { get; set; }

        public delegate void ChangedEventHandler(object sender, System.EventArgs e);

        /// <summary>
        /// StartMove fires when a point is pressed and EndMove when a drag ends; ValueChanged fires
        /// on every change that passes through Changed.
        /// </summary>
        public event ChangedEventHandler ValueChanged;
        public event ChangedEventHandler StartMove;
        public event ChangedEventHandler EndMove;

        public PlotEdit()
        {
            // The list is created before InitializeComponent, which sets Size and so can raise
            // OnResize, where UpdateAllPositions walks the list; opacityHandle does not exist yet
            // at that point, hence its null check there.
            pointList = new List<PlotEditPoint>();
            InitializeComponent();

            // User painting with double buffering, so OnPaint draws the whole control without a
            // separate background erase.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
            widthMargin = 10;
            heightMargin = 20;

            GenerateBitmaps();

            // The default curve is a straight ramp from (0,0) to (1,1).
            AddPoint(0, 0, lineColor);
            AddPoint(1, 1, lineColor);

            //Create overall opacity handle
            opacityHandle = new PlotEditPoint(1.05f, 1, Color.White);

            linePen = new Pen(lineColor, 2);

            MoveValue = new PointF(0, 0);

            MaxValue = 1.0;
            MinValue = 0.0;

            lockDrawing = false;
        }

        /// <summary>
        /// Set up plot edit to reflect patterns of given function
        /// </summary>
        /// <param name="function">The opacity function to use to update the plot Edit</param>
        public void SetTransferFunction(OpacityFunction function)
        {
            lockDrawing = true;
            pointList.Clear();
            // The range comes from the first and last points, so at least one point is needed and
            // the points are expected in ascending X. Example: X values 10, 50 and 110 give
            // MinValue 10 and a range of 100, so normalized X becomes 0, 0.4 and 1.
            MaxValue = function.Points[function.Points.Count - 1].X;
            MinValue = function.Points[0].X;

            double rng = MaxValue - MinValue;
            // With a single point, or with equal first and last X, normalizing would divide by
            // zero, so a flat pair at opacity 0.5 is used instead.
            if (function.Points.Count > 1 && rng > 0)
            {
                foreach (PointF p in function.Points)
                {
                    AddPoint((float)((p.X - MinValue) / rng), p.Y, lineColor);
                }
            }
            else
            {
                AddPoint(0, 0.5f, lineColor);
                AddPoint(1, 0.5f, lineColor);
            }

            // Only the handle's Y is taken; its pixel position is recomputed at once because
            // OnPaint and hit tests read RealPosition.
            opacityHandle.Position.Y = function.OverAllOpacity;
            opacityHandle.RealPosition = TransformPoint(opacityHandle.Position);

            // The Changed calls made by AddPoint were suppressed, so loading a function raises no
            // ValueChanged; only the repaint below happens.
            lockDrawing = false;
            this.Refresh();
        }

        /// <summary>
        /// Get opacity function without using a data generator.
        /// </summary>
        /// <returns>The opacity function generated from this widget</returns>
        public OpacityFunction GetTransferFunction()
        {
            OpacityFunction function = new OpacityFunction();

            // Reverses the normalization in SetTransferFunction: with MinValue 10 and MaxValue
            // 110, a point at X 0.4 gives 0.4 * 100 + 10 = 50. Y passes through unchanged.
            double rng = MaxValue - MinValue;

            for (int i = 0; i < pointList.Count; i++)
            {
                float x = (float)(((double)pointList[i].Position.X) * rng + MinValue);
                float y = pointList[i].Position.Y;

                function.Add(new PointF(x, y));
            }

            function.OverAllOpacity = opacityHandle.Position.Y;

            return function;
        }

        /// <summary>
        /// Create and add point to edit widget and update position.
        /// </summary>
        /// <param name="x">position path</param>
        /// <param name="y">opacity</param>
        /// <param name="color">point color</param>
        private void AddPoint(float x, float y, Color color)
        {
            PlotEditPoint p = new PlotEditPoint(x, y, color);
            // RealPosition caches the pixel position; ScaleX and ScaleY are reciprocals of the
            // client size less widthMargin and turn mouse pixel differences into normalized
            // differences while dragging.
            p.RealPosition = TransformPoint(p.Position);
            p.ScaleX = 1.0f / (this.ClientRectangle.Width - widthMargin);
            p.ScaleY = 1.0f / (this.ClientRectangle.Height - widthMargin);

            this.pointList.Add(p);
            // Raises ValueChanged unless lockDrawing is set, as it is during SetTransferFunction.
            Changed();
        }

        /// <summary>
        /// Broadcast change
        /// </summary>
        private void Changed()
        {
            // Suppressed entirely while lockDrawing is set, so bulk updates raise no events.
            if (!lockDrawing)
            {
                this.Refresh();
                if (ValueChanged != null)
                {
                    this.ValueChanged(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Create and add point to edit widget at a specific index and update position.
        /// </summary>
        /// <param name="x">position path</param>
        /// <param name="y">opacity</param>
        /// <param name="color">point color</param>
        /// <param name="index">index to add to</param>
        private void AddPointAtIndex(float x, float y, Color color, int index)
        {
            PlotEditPoint p = new PlotEditPoint(x, y, color);
            p.RealPosition = TransformPoint(p.Position);
            p.ScaleX = 1.0f / (this.ClientRectangle.Width - widthMargin);
            p.ScaleY = 1.0f / (this.ClientRectangle.Height - widthMargin);

            // Insert keeps the list sorted only when the neighbours at index - 1 and index bracket
            // x; OnMouseDown passes such an index.
            this.pointList.Insert(index, p);
            Changed();
        }

        /// <summary>
        /// Calculate physical position of all plot points.
        /// </summary>
        private void GeneratePoints()
        {
            // The opacity bar sits at normalized X 1.05, beyond the right end of the curve.
            opacityTopPoint = TransformPoint(new PointF(1.05f, 1f));
            opacityBottomPoint = TransformPoint(new PointF(1.05f, 0f));

            topPoints = new Point[5];
            bottomPoints = new Point[5];
            middlePoints = new Point[2];

            for (int i = 0; i < 5; i++)
            {
                topPoints[i] = TransformPoint(new PointF((float)i * 0.25f, 1f));
                bottomPoints[i] = TransformPoint(new PointF((float)i * 0.25f, 0f));
            }

            middlePoints[0] = TransformPoint(new PointF(0, 0.5f));
            middlePoints[1] = TransformPoint(new PointF(1, 0.5f));

            //Add and Remove buttons
            addButtonRect = new Rectangle(topPoints[4].X - 25, topPoints[4].Y - 18, 10, 10);
            // The + button sits 25 pixels and the - button 10 pixels left of the top-right plot
            // corner, both 18 pixels above it and 10 pixels square.
            remButtonRect = new Rectangle(topPoints[4].X - 10, topPoints[4].Y - 18, 10, 10);
        }

        /// <summary>
        /// Draw all lines Onto bitmap so that they must not be redrawn
        /// when point is selected. 
        /// </summary>
        private void GenerateBitmaps()
        {
            // Painting is held off while the background bitmap is replaced.
            lockDrawing = true;
            if (this.Width > 0 && this.Height > 0)
            {
                GeneratePoints();

                // A new bitmap the size of the whole control is made on each call, so a resize or
                // title change rebuilds it.
                background = new Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                using (Graphics g = Graphics.FromImage(background))
                {
                    g.Clear(backColor);

                    //Add Remove Buttons
                    g.DrawString("+", titleFont, textBrush, addButtonRect.Location.X + 1, addButtonRect.Location.Y);
                    g.DrawString("-", titleFont, textBrush, remButtonRect.Location.X + 2, remButtonRect.Location.Y - 1);
                    g.DrawString(this.Title, titleFont, textBrush, widthMargin, 3);

                    //Erase unused area so it does not look faded
                    g.FillRectangle(backColorBrush, topPoints[0].X, topPoints[0].Y, this.Width - widthMargin * 2, this.Height - heightMargin * 2);

                    //Draw opacity line
                    g.DrawLine(majorTickLinePen, opacityTopPoint, opacityBottomPoint);
                    // Extra lines one pixel to either side make the opacity bar three pixels wide.
                    g.DrawLine(majorTickLinePen, opacityTopPoint.X - 1, opacityTopPoint.Y, opacityBottomPoint.X - 1, opacityBottomPoint.Y);
                    g.DrawLine(majorTickLinePen, opacityTopPoint.X + 1, opacityTopPoint.Y, opacityBottomPoint.X + 1, opacityBottomPoint.Y);
                    g.DrawLine(majorTickLinePen, opacityTopPoint, opacityBottomPoint);

                    //Draw intensity lines
                    g.DrawLine(minorTickLinePen, topPoints[1], bottomPoints[1]);
                    g.DrawLine(minorTickLinePen, topPoints[3], bottomPoints[3]);

                    // Major lines at i 0, 2 and 4, that is X 0, 0.5 and 1; the minor lines above
                    // are at 0.25 and 0.75.
                    for (int i = 0; i < 5; i += 2)
                    {
                        g.DrawLine(majorTickLinePen, topPoints[i], bottomPoints[i]);
                    }

                    //Draw threshold accross
                    g.DrawLine(majorTickLinePen, middlePoints[0], middlePoints[1]);

                    //Draw opacity accross
                    g.DrawLine(majorTickLinePen, topPoints[0], topPoints[4]);
                    g.DrawLine(majorTickLinePen, bottomPoints[0], bottomPoints[4]);

                    //Draw buttons
                    g.DrawRectangle(majorTickLinePen, addButtonRect);
                    g.DrawRectangle(majorTickLinePen, remButtonRect);
                }

                lockDrawing = false;
            }
        }

        /// <summary>
        /// Update physical positions of all points and overall opacity handle.
        /// </summary>
        private void UpdateAllPositions()
        {
            // Positions are stored normalized, so a resize only changes the pixel positions and
            // drag scales.
            if (opacityHandle != null)
            {
                opacityHandle.RealPosition = TransformPoint(opacityHandle.Position);
                opacityHandle.ScaleX = 1.0f / (this.ClientRectangle.Width - widthMargin);
                opacityHandle.ScaleY = 1.0f / (this.ClientRectangle.Height - widthMargin);
            }

            foreach (PlotEditPoint p in pointList)
            {
                p.RealPosition = TransformPoint(p.Position);
                p.ScaleX = 1.0f / (this.ClientRectangle.Width - widthMargin);
                p.ScaleY = 1.0f / (this.ClientRectangle.Height - widthMargin);
            }
        }

        private bool IsHit(Point selectionPoint, Point location)
        {
            // Uses Manhattan distance under 8 pixels: an offset of (3,4) sums to 7 and hits, while
            // (4,4) sums to 8 and misses.
            return Math.Abs(location.X - selectionPoint.X) + Math.Abs(location.Y - selectionPoint.Y) < 8;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (doOpacityMove)
            {
                // Only vertical motion counts; moving the mouse up gives a positive difference
                // because screen Y grows downward, and opacity rises by that difference times
                // ScaleY.
                Point opacityChange = new Point(0, oldMousePosition.Y - e.Location.Y);
                float newOpacity = opacityHandle.Position.Y + ((float)opacityChange.Y * opacityHandle.ScaleY);

                //Set bounds
                if (newOpacity > 1) { newOpacity = 1.0f; }
                if (newOpacity < 0) { newOpacity = 0.0f; }

                opacityHandle.Position.Y = newOpacity;
                opacityHandle.RealPosition = TransformPoint(opacityHandle.Position);

                Changed();
            }
            else if (doMove && SelectedPoint != null)
            {
                // Differences are old minus new, so X subtracts them (moving right increases X)
                // and Y adds them (moving up increases Y).
                Point pointChange = new Point(oldMousePosition.X - e.Location.X, oldMousePosition.Y - e.Location.Y);

                float newPos = SelectedPoint.Position.X - ((float)pointChange.X * SelectedPoint.ScaleX);
                float newAmp = SelectedPoint.Position.Y + ((float)pointChange.Y * SelectedPoint.ScaleY);

                //Set intensity bounds
                if (newAmp > 1) { newAmp = 1.0f; }
                if (newAmp < 0) { newAmp = 0.0f; }

                // Interior points move in X only while the new X stays strictly between their
                // neighbours' X, which keeps the list sorted; otherwise, and for the first and
                // last points, only Y changes.
                int pointIndex = this.pointList.IndexOf(SelectedPoint);

                //If in middle of plot
                if (pointIndex > 0 && pointIndex < this.pointList.Count - 1)
                {
                    //Set position bounds
                    if (newPos > this.pointList[pointIndex - 1].Position.X && newPos < this.pointList[pointIndex + 1].Position.X)
                    {
                        SelectedPoint.Position.X = newPos;
                        SelectedPoint.Position.Y = newAmp;
                    }
                    else
                    {
                        SelectedPoint.Position.Y = newAmp;
                    }
                }
                else if (pointIndex == 0 || pointIndex == this.pointList.Count - 1)
                {
                    SelectedPoint.Position.Y = newAmp;
                }

                // The pixel position is refreshed so the repaint and the next hit test see the
                // move.
                SelectedPoint.RealPosition = TransformPoint(SelectedPoint.Position);

                MoveValue.X = SelectedPoint.Position.X;
                MoveValue.Y = SelectedPoint.Position.Y;
                Changed();
            }

            // Recorded on every move, even when nothing is being dragged, so the first drag step
            // is measured from the last position seen.
            oldMousePosition = e.Location;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // EndMove fires for either kind of drag; Changed then repaints without the moving
            // image and readout.
            if (doOpacityMove)
            {
                opacityHandle.Selected = false;
                doOpacityMove = false;
                if (EndMove != null)
                {
                    this.EndMove(this, System.EventArgs.Empty);
                }
                Changed();
            }
            else if (doMove)
            {
                if (EndMove != null)
                {
                    this.EndMove(this, System.EventArgs.Empty);
                }
                doMove = false;
                Changed();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.addButtonRect.Contains(e.Location))
            {
                // Allows up to 10 points and needs a selected point. The new point goes halfway
                // between the selected point and the next one, or between the last two if the last
                // is selected. Example: with (0,0) and (1,1) and either selected, (0.5,0.5) is
                // inserted at index 1.
                if (pointList.Count < 10 && SelectedPoint != null)
                {
                    int pointIndex = pointList.IndexOf(SelectedPoint);
                    if (pointIndex > -1)
                    {
                        if (pointIndex == pointList.Count - 1)
                        {
                            pointIndex--;
                        }
                        float newX = Math.Abs(pointList[pointIndex].Position.X + pointList[pointIndex + 1].Position.X) / 2f;
                        float newY = Math.Abs(pointList[pointIndex].Position.Y + pointList[pointIndex + 1].Position.Y) / 2f;

                        AddPointAtIndex(newX, newY, this.lineColor, pointIndex + 1);
                    }
                    // Returns without the final Refresh, since Changed has already repainted.
                    return;
                }
            }
            else if (this.remButtonRect.Contains(e.Location))
            {
                // The first and last points cannot be removed, so at least two points always
                // remain.
                if (pointList.Count > 2 && SelectedPoint != null)
                {
                    int pointIndex = pointList.IndexOf(SelectedPoint);
                    if (pointIndex != 0 && pointIndex != this.pointList.Count - 1)
                    {
                        pointList.Remove(SelectedPoint);
                        // The removed point is disposed and the selection cleared, since the point
                        // is no longer in the list.
                        SelectedPoint.Dispose();
                        SelectedPoint = null;
                        Changed();
                        return;
                    }
                }
            }
            else if (IsHit(e.Location, opacityHandle.RealPosition))
            {
                // The opacity handle is tested before the curve points, so it wins when both are
                // under the cursor.
                opacityHandle.Selected = true;
                doOpacityMove = true;
            }
            else
            {
                bool hit = false;

                // The loop does not stop at the first hit, so when points overlap, the last one in
                // list order ends up selected and StartMove is raised once per hit.
                foreach (PlotEditPoint point in pointList)
                {
                    if (IsHit(e.Location, point.RealPosition))
                    {
                        //if new point
                        if (SelectedPoint != null && SelectedPoint != point)
                        {
                            SelectedPoint.Selected = false;
                            SelectedPoint = point;
                            point.Selected = true;
                        }
                        else if (SelectedPoint == null)
                        {
                            SelectedPoint = point;
                            point.Selected = true;
                        }

                        hit = true;
                        doMove = true;

                        MoveValue.X = SelectedPoint.Position.X;
                        MoveValue.Y = SelectedPoint.Position.Y;

                        if (StartMove != null)
                        {
                            this.StartMove(this, System.EventArgs.Empty);
                        }
                    }
                }

                // Clicking empty plot area clears the selection.
                if (!hit && SelectedPoint != null)
                {
                    SelectedPoint.Selected = false;
                    SelectedPoint = null;
                }
            }

            this.Refresh();
        }

        protected override void OnResize(System.EventArgs e)
        {
            // The background is rebuilt first, which recomputes the grid pixel points, then point
            // pixel positions, then the control repaints.
            GenerateBitmaps();
            UpdateAllPositions();
            this.Refresh();
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!lockDrawing)
            {
                e.Graphics.DrawImageUnscaled(background, 0, 0);
                if (this.Enabled)
                {
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    //Draw plot over bitmap with antialiasing
                    for (int i = 0; i < pointList.Count - 1; i++)
                    {
                        // The curve is drawn as straight segments between consecutive points in
                        // list order.
                        e.Graphics.DrawLine(linePen, pointList[i].RealPosition, pointList[i + 1].RealPosition);
                    }

                    // A line from the bottom of the opacity bar up to the handle shows the overall
                    // opacity level.
                    e.Graphics.DrawLine(linePen, opacityBottomPoint, opacityHandle.RealPosition);

                    //Draw edge highlight if selected
                    if (opacityHandle.Selected)
                    {
                        // The selected and moving images are drawn 7 pixels up and left of the
                        // point and the plain image 5 pixels.
                        e.Graphics.DrawImageUnscaled(opacityHandle.SelectedImage, opacityHandle.RealPosition.X - 7, opacityHandle.RealPosition.Y - 7);
                    }
                    e.Graphics.DrawImageUnscaled(opacityHandle.Image, opacityHandle.RealPosition.X - 5, opacityHandle.RealPosition.Y - 5);

                    //Draw text for overall opacity
                    if (doOpacityMove)
                    {
                        e.Graphics.DrawString("Overall Opacity: " + (opacityHandle.Position.Y * 100f).ToString("0.00") + "%", titleFont, textBrush, bottomPoints[2].X - 50, bottomPoints[2].Y + 5);
                    }

                    foreach (PlotEditPoint p in pointList)
                    {
                        //Highlight if needed
                        if (p.Selected)
                        {
                            //Draw selected edge highlight if selected
                            if (!doMove)
                            {
                                // The selected image is shown when idle; during a drag the moving
                                // image and a readout of intensity in MinValue..MaxValue and
                                // opacity in percent are shown instead.
                                e.Graphics.DrawImageUnscaled(p.SelectedImage, p.RealPosition.X - 7, p.RealPosition.Y - 7);
                            }
                            else
                            {
                                //Draw Active selection
                                e.Graphics.DrawImageUnscaled(p.MovingImage, p.RealPosition.X - 7, p.RealPosition.Y - 7);

                                //Draw Text
                                e.Graphics.DrawString("Intensity: " + (MinValue + (MaxValue - MinValue) * (double)p.Position.X).ToString("0.00") + " Opacity: " + (p.Position.Y * 100f).ToString("0.00") + "%",
                                    titleFont, textBrush, bottomPoints[2].X - 80, bottomPoints[2].Y + 5);
                            }
                        }

                        e.Graphics.DrawImageUnscaled(p.Image, p.RealPosition.X - 5, p.RealPosition.Y - 5);
                    }
                }
            }
        }

        private Point TransformPoint(PointF point)
        {
            // X maps into the margin-inset width and is then scaled by 0.95, so X 1.05 still falls
            // inside the control; Y is flipped so 1 is at the top. For a 275 by 149 client area: X
            // 0 gives 10 * 0.95 = 9.5, rounded to 10; X 1 gives 265 * 0.95 = 251.75, so 252; X
            // 1.05 gives 264; Y 0 gives 129 and Y 1 gives 20.
            return new Point((int)Math.Round((double)((this.ClientRectangle.X + widthMargin + point.X * (this.ClientRectangle.Width - widthMargin * 2)) * 0.95f)), (int)Math.Round(this.ClientRectangle.Bottom - heightMargin - (point.Y * (this.ClientRectangle.Height - heightMargin * 2))));
        }

        internal OpacityFunction UpdateWindow(double min, double max)
        {
            // Only the range changes; the normalized points stay, so the returned function has the
            // same shape stretched over the new range.
            this.MaxValue = max;
            this.MinValue = min;
            return GetTransferFunction();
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PlotEdit";
            this.Size = new System.Drawing.Size(275, 149);
            this.ResumeLayout(false);
        }
    }
}
