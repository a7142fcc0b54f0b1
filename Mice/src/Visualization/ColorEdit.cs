using DevExpress.XtraEditors.ColorPick.Picker;
using DevExpress.XtraEditors.Repository;
using Kitware.VTK;
using Mice.Controls.Visualization;
using Mice.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Mice.Visualization
{
    /// <summary>
    /// Control for editing a colormap.
    /// </summary>
    internal class ColorEdit : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Represents a handler for color transfer function changes.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event args.</param>
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// The selected points.
        /// </summary>
        public ColorEditPoint SelectedPoint;

        /// <summary>
        /// Moving value.
        /// </summary>
        public float MoveValue;

        /// <summary>
        /// Single value flag.
        /// </summary>
        public bool SingleValue = false;

        /// <summary>
        /// The list of points.
        /// </summary>
        private List<ColorEditPoint> pointList;

        /// <summary>
        /// The width margin.
        /// </summary>
        private int widthMargin;

        /// <summary>
        /// The height margin.
        /// </summary>
        private int heightMargin;

        // Points in the drawing area
        private Point[] topPoints;
        private Point[] bottomPoints;
        private Point[] middlePoints;
        private Point oldMousePosition;

        // Indicates point movement state
        private bool doMove = false;

        // Background BMP
        private Bitmap background;

        // Button Points and Rectangles
        private Rectangle addButtonRect, remButtonRect, mapsButtonRect, colorButtonRect;

        // To prevent multiple redraws on bulk operations
        private bool lockDrawing;

        // Title (set through Title property)
        private string title;

        // Drawing area
        private Rectangle drawAreaRect;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The title.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                // Generate Strings, Images and Rects.
                GenerateBitmaps();
                // Graphic redraw.
                Refresh();
            }
        }

        /// <summary>
        /// The max value.
        /// </summary>
        public double MaxValue
        {
            get;
            set;
        }

        /// <summary>
        /// The min value.
        /// </summary>
        public double MinValue
        {
            get;
            set;
        }

        /// <summary>
        /// Occurs when the color changes.
        /// </summary>
        public event ChangedEventHandler ValueChanged;

        /// <summary>
        /// Occurs when the user starts to move a point.
        /// </summary>
        public event ChangedEventHandler StartMove;

        /// <summary>
        /// Occurs when the user releases the mouse after moving a point.
        /// </summary>
        public event ChangedEventHandler EndMove;

        // Fonts and Pens
        private Font titleFont = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Pixel);
        private Pen minorTickLinePen = new Pen(Color.FromArgb(50, 50, 50));
        private Pen majorTickLinePen = new Pen(Color.FromArgb(70, 70, 70));
        private SolidBrush textBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
        private Color backColor = Color.FromArgb(37, 37, 38);
        private ColorBlend colorBlend = new ColorBlend();

        /// <summary>
        /// Initializes a new instance of the ColorEdit class.
        /// </summary>
        public ColorEdit()
        {
            this.pointList = new List<ColorEditPoint>();
            this.InitializeComponent();

            // Paint is done entirely in OnPaint and double-buffered, so no background erase runs
            // between frames while a point is dragged.
            SetStyle(
                        ControlStyles.UserPaint |
                        ControlStyles.AllPaintingInWmPaint |
                        ControlStyles.DoubleBuffer,
            true);
            UpdateStyles();

            // widthMargin also stands in for the vertical margin in every ScaleY calculation
            // below, so ScaleY is not derived from heightMargin.
            widthMargin = 10;
            heightMargin = 20;

            // This runs before the two default points are added, so drawAreaRect and bottomPoints
            // exist when AddPoint calls TransformPoint(float). It only does so if the control
            // already has a non-zero size at this point.
            GenerateBitmaps();

            // The map always keeps at least two points, one at position 0 and one at 1. Remove
            // refuses to drop the first or last point, and drag never moves them.
            AddPoint(0, Color.Black);
            AddPoint(1, Color.White);

            // GenerateBitmaps leaves lockDrawing set when width or height is zero, so it is
            // cleared explicitly here.
            lockDrawing = false;

            MoveValue = 0;

            MaxValue = 1.0;
            MinValue = 0.0;

            MouseDoubleClick += ColorEdit_MouseDoubleClick;
        }

        private void ColorEdit_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The loop only confirms that the selected point is still in the list before the
            // picker opens.
            if (SelectedPoint != null)
            {
                foreach (ColorEditPoint point in pointList)
                {
                    if (point == SelectedPoint)
                    {
                        OpenColorPicker();
                    }
                }
            }
        }

        /// <summary>
        /// Goes back to the default grayscale colormap.
        /// </summary>
        public void Reset()
        {
            // The lock keeps the two AddPoint calls from repainting or raising ValueChanged; the
            // single Refresh at the end does the redraw.
            lockDrawing = true;
            pointList.Clear();
            GenerateBitmaps();
            AddPoint(0, Color.Black);
            AddPoint(1, Color.White);
            lockDrawing = false;

            MoveValue = 0;
            MaxValue = 1.0;
            MinValue = 0;

            Refresh();
        }

        /// <summary>
        /// Gets the colormap with updated min and max values.
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        /// <returns>A vtkColorTransferFunction.</returns>
        public vtkColorTransferFunction GetUpdatedWindow(double min, double max)
        {
            // The range is set before building the function, because GetTransferFunction maps
            // positions 0..1 onto MinValue..MaxValue.
            MaxValue = max;
            MinValue = min;
            return GetTransferFunction();
        }

        /// <summary>
        /// Updates the min and max values.
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        public void UpdateWindow(double min, double max)
        {
            // Only the stored range changes. Point positions stay relative, and nothing is redrawn
            // or raised here.
            MaxValue = max;
            MinValue = min;
        }

        /// <summary>
        /// Sets the colormap from the given RenderItem.
        /// </summary>
        /// <param name="item">The render item.</param>
        public void SetTransferFunction(RenderItem item)
        {
            // When the non-single-value branch receives a function with points, lockDrawing stays
            // set until SetTransferFunction(function) clears it. Reset clears it in the other
            // cases.
            lockDrawing = true;

            if (item.Channels[0].IsSingleValue == false)
            {
                vtkColorTransferFunction function = item.Channels[0].ColorTFunction;
                SetTransferFunction(function);
            }

            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Sets the colormap from the given vtkColorTransferFunction.
        /// </summary>
        /// <param name="function">The function.</param>
        public void SetTransferFunction(vtkColorTransferFunction function)
        {
            // VTK stores each node as four doubles: x, r, g, b. An empty function gives a
            // zero-length array and falls back to the grayscale default.
            double[] colormapPoints = new double[function.GetSize() * 4];
            if (colormapPoints.Length != 0)
            {
                pointList.Clear();

                Marshal.Copy(function.GetDataPointer(), colormapPoints, 0, colormapPoints.Length);
                MinValue = colormapPoints[0];
                // The first and last node x values become the range. The data is therefore taken
                // as sorted by x, as VTK keeps it.
                MaxValue = (colormapPoints)[colormapPoints.Length - 4];

                // With a single node, total is 0, and the division below yields NaN. Position
                // clamping then does not turn NaN into a number.
                double total = MaxValue - MinValue;

                for (int i = 0; i < colormapPoints.Length; i += 4)
                {
                    // Each node is normalized to 0..1 and each channel is scaled to 0..255. For
                    // example, x=150 in a 100..300 range gives 0.25, and r=0.5 gives 127 after
                    // truncation.
                    AddPointSilent((float)((colormapPoints[i] - MinValue) / total), Color.FromArgb((int)(colormapPoints[i + 1] * 255), (int)(colormapPoints[i + 2] * 255), (int)(colormapPoints[i + 3] * 255)));
                }

                // Points are added silently, so no ValueChanged is raised for a programmatic load.
                // The one Refresh below does the redraw.
                lockDrawing = false;
                SelectedPoint = null;
                Refresh();
            }

            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Gets the colormap as a vtkColorTransferFunction using the MinValue and MaxValue.
        /// </summary>
        /// <returns>The function.</returns>
        public vtkColorTransferFunction GetTransferFunction()
        {
            // Each call creates a new VTK object; the caller receives it and owns it.
            vtkColorTransferFunction result = vtkColorTransferFunction.New();

            double total = MaxValue - MinValue;

            for (int i = 0; i < pointList.Count; i++)
            {
                // This is the inverse of the load mapping. For example, position 0.25 in the range
                // 100..300 gives x = 150.
                double x = pointList[i].Position * total + MinValue;
                double y = pointList[i].PointColor.R / 255.0;
                double z = pointList[i].PointColor.G / 255.0;
                double w = pointList[i].PointColor.B / 255.0;

                result.AddRGBPoint(x, y, z, w);
            }

            return result;
        }

        /// <summary>
        /// Adds a point to the colormap.
        /// </summary>
        /// <param name="x">The position.</param>
        /// <param name="color">The color.</param>
        private void AddPoint(float x, Color color)
        {
            // Create Point and transform its position
            ColorEditPoint newPoint = new ColorEditPoint(x, color);
            newPoint.RealPosition = TransformPoint(newPoint.Position);
            // ScaleX converts pixel deltas into position units during a drag. With a width of 210
            // and a margin of 10, ScaleX is 1/200.
            newPoint.ScaleX = 1 / (float)(ClientRectangle.Width - widthMargin);
            newPoint.ScaleY = 1 / (float)(ClientRectangle.Height - widthMargin);

            // Add new Point to the point list.
            pointList.Add(newPoint);

            // Call Changed event.
            Changed();
        }

        /// <summary>
        /// Adds a point to the colormap without triggering the change event.
        /// </summary>
        /// <param name="x">The position.</param>
        /// <param name="color">The color.</param>
        private void AddPointSilent(float x, Color color)
        {
            // Create Point and transform its position
            ColorEditPoint newPoint = new ColorEditPoint(x, color);
            newPoint.RealPosition = TransformPoint(newPoint.Position);
            newPoint.ScaleX = 1 / (float)(ClientRectangle.Width - widthMargin);
            newPoint.ScaleY = 1 / (float)(ClientRectangle.Height - widthMargin);

            // Add new Point to the point list.
            pointList.Add(newPoint);
        }

        /// <summary>
        /// Calls the ValueChanged event and refreshes the view.
        /// </summary>
        private void Changed()
        {
            // Stop here if static lock is up.
            if (this.lockDrawing)
                return;

            // Redraw
            this.Refresh();

            // Raise event
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds a point in the list at the given index.
        /// </summary>
        /// <param name="x">The position.</param>
        /// <param name="color">The color.</param>
        /// <param name="index">The index.</param>
        private void AddPointAtIndex(float x, Color color, int index)
        {
            // Create Point and transform its position.
            ColorEditPoint newPoint = new ColorEditPoint(x, color);
            newPoint.RealPosition = TransformPoint(newPoint.Position);
            newPoint.ScaleX = 1 / (float)(ClientRectangle.Width - widthMargin);
            newPoint.ScaleY = 1 / (float)(ClientRectangle.Height - widthMargin);

            // Add new Point to the point list.
            pointList.Insert(index, newPoint);

            // Dispatch changed event
            Changed();
        }

        /// <summary>
        /// Generates points in the client rectangle.
        /// </summary>
        private void GeneratePoints()
        {
            // Allocate needed points
            topPoints = new Point[5];
            bottomPoints = new Point[5];
            middlePoints = new Point[2];

            // Map them in the client rectangle with proper drawing offset
            for (int i = 0; i < 5; i++)
            {
                // Five ticks at 0, 0.25, 0.5, 0.75 and 1 across the width. Index 4 is the
                // top-right corner, and the buttons are anchored there.
                topPoints[i] = TransformPoint(new PointF(i * 0.25f, 1));
                bottomPoints[i] = TransformPoint(new PointF(i * 0.25f, 0));
            }

            middlePoints[0] = TransformPoint(new PointF(0, 0.5f));
            middlePoints[1] = TransformPoint(new PointF(1, 0.5f));

            // Generate Button rectangles
            addButtonRect = new Rectangle(topPoints[4].X - 25, topPoints[4].Y - 18, 10, 10);
            remButtonRect = new Rectangle(topPoints[4].X - 10, topPoints[4].Y - 18, 10, 10);
            mapsButtonRect = new Rectangle(topPoints[4].X - 70, topPoints[4].Y - 18, 32, 10);
            colorButtonRect = new Rectangle(topPoints[4].X - 90, topPoints[4].Y - 18, 10, 10);

            // Drawing rectangle, bounds where the points can be moved.
            drawAreaRect = new Rectangle(topPoints[0].X, topPoints[0].Y, ClientSize.Width - (widthMargin * 2), ClientSize.Height - (heightMargin * 2));
        }

        /// <summary>
        /// Generates the bitmaps.
        /// </summary>
        private void GenerateBitmaps()
        {
            lockDrawing = true;

            // A zero-size control would make the Bitmap constructor throw, so nothing is
            // regenerated. In that case lockDrawing stays true until something clears it.
            if (this.Width > 0 && this.Height > 0)
            {
                // Generate graphic points
                this.GeneratePoints();

                // Create background bitmap
                background = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppPArgb);
                using (Graphics bgGraph = Graphics.FromImage(background))
                {
                    // Background
                    bgGraph.Clear(this.backColor);

                    // Draw add and remove buttons
                    bgGraph.DrawString("+", titleFont, textBrush, addButtonRect.Location.X + 1, addButtonRect.Location.Y);
                    bgGraph.DrawString("-", titleFont, textBrush, remButtonRect.Location.X + 2, remButtonRect.Location.Y - 1);
                    bgGraph.DrawString("MAPS", titleFont, textBrush, mapsButtonRect.Location.X + 2, mapsButtonRect.Location.Y);
                    bgGraph.DrawString(this.Title, titleFont, textBrush, widthMargin, 3);
                    bgGraph.DrawRectangle(majorTickLinePen, addButtonRect);
                    bgGraph.DrawRectangle(majorTickLinePen, remButtonRect);
                    bgGraph.DrawRectangle(majorTickLinePen, mapsButtonRect);
                }

                lockDrawing = false;
            }
        }

        /// <summary>
        /// Updates all coordinates of contained points.
        /// </summary>
        private void UpdateAllPositions()
        {
            foreach (ColorEditPoint point in this.pointList)
            {
                point.RealPosition = TransformPoint(point.Position);
                point.ScaleX = 1 / (float)(ClientRectangle.Width - widthMargin);
                point.ScaleY = 1 / (float)(ClientRectangle.Height - widthMargin);
            }
        }

        /// <summary>
        /// Returns true if the given point touches the location.
        /// </summary>
        /// <param name="selectionPoint">The selection point.</param>
        /// <param name="location">The location.</param>
        /// <returns>A bool value.</returns>
        private bool IsHit(Point selectionPoint, Point location)
        {
            // Hit testing uses Manhattan distance, so a point is hit within a diamond of radius 7
            // px around its centre.
            int dist = Math.Abs(location.X - selectionPoint.X) + Math.Abs(location.Y - selectionPoint.Y);
            return dist < 8;
        }

        /// <summary>
        /// Mouse Move Event Override.
        /// </summary>
        /// <param name="e">The mouse event</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Move selected point
            if (doMove)
            {
                if (SelectedPoint != null)
                {
                    // Calculates the position difference between two Mouse Events
                    Point deltaPosition = new Point(oldMousePosition.X - e.Location.X, oldMousePosition.Y - e.Location.Y);

                    // Calculates new position
                    float newPosition = SelectedPoint.Position - (deltaPosition.X * SelectedPoint.ScaleX);

                    // Identify the point position in points list.
                    int index = pointList.IndexOf(SelectedPoint);

                    // Checks if is a stable point
                    if (index > 0 && index < (pointList.Count - 1))
                    {
                        // Checks if there's enough space to move.
                        if (newPosition > (pointList[index - 1].Position + 0.005) && newPosition < (pointList[index + 1].Position - 0.005))
                        {
                            SelectedPoint.Position = newPosition;
                        }
                    }

                    SelectedPoint.RealPosition = TransformPoint(SelectedPoint.Position);

                    MoveValue = SelectedPoint.Position;

                    // Changed also calls Refresh, so unless drawing is locked the control repaints
                    // twice for each mouse move.
                    Refresh();

                    Changed();
                }
            }

            // Updates mouse position
            oldMousePosition = e.Location;
        }

        /// <summary>
        /// Mouse Up Event Override.
        /// </summary>
        /// <param name="e">The mouse event.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Point movement Reset
            if (doMove)
            {
                if (this.EndMove != null)
                {
                    this.EndMove(this, EventArgs.Empty);
                }

                // doMove is cleared before Changed, so the repaint shows the normal selected image
                // instead of the moving one and hides the value label.
                doMove = false;

                Changed();
            }
        }

        /// <summary>
        /// Mixes two colors.
        /// </summary>
        /// <param name="c1">The first color.</param>
        /// <param name="c2">The second color.</param>
        /// <returns>A color.</returns>
        private Color MixColors(Color c1, Color c2)
        {
            // The average of two bytes is at most 255, so the Min clamp never changes the result.
            return Color.FromArgb(Math.Min((c1.R + c2.R) / 2, 255), Math.Min((c1.G + c2.G) / 2, 255), Math.Min((c1.B + c2.B) / 2, 255));
        }

        /// <summary>
        /// Mouse down override.
        /// </summary>
        /// <param name="e">Mouse event.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Check Add Point Button press
            if (addButtonRect.Contains(e.Location))
            {
                // Adding is capped at 22 points and needs a selection. The new point goes halfway
                // between the selection and its right neighbour; when the last point is selected,
                // it uses the left neighbour instead.
                if (pointList.Count < 22 && SelectedPoint != null)
                {
                    int index = pointList.IndexOf(SelectedPoint);
                    if (index == pointList.Count - 1)
                    {
                        index--;
                    }
                    // For example, with neighbours at 0.2 and 0.6, the new point lands at 0.4 with
                    // the average of their colours.
                    float position = Math.Abs(pointList[index].Position + pointList[index + 1].Position) / 2;
                    AddPointAtIndex(position, MixColors(pointList[index].PointColor, pointList[index + 1].PointColor), index + 1);
                    return;
                }
            }

            // Checks Remove Point Button press
            else if (remButtonRect.Contains(e.Location))
            {
                if (pointList.Count > 2 && SelectedPoint != null)
                {
                    int index = pointList.IndexOf(SelectedPoint);
                    // Removing the first or last point is refused, so the 0 and 1 ends always
                    // remain.
                    if (index != 0 && index != pointList.Count - 1)
                    {
                        pointList.Remove(SelectedPoint);
                        // Dispose runs after the point leaves the list, so its bitmaps are never
                        // drawn after being freed.
                        SelectedPoint.Dispose();
                        SelectedPoint = null;
                        Changed();
                        return;
                    }
                }
            }

            // Checks Maps Button press
            else if (mapsButtonRect.Contains(e.Location))
            {
                OpenColorMaps();
            }

            // Checks Color Button press
            else if (colorButtonRect.Contains(e.Location) && SelectedPoint != null)
            {
                OpenColorPicker();
            }

            // Selection control, brings hit testing
            else
            {
                bool hit = false;

                // The loop does not stop at the first hit. When hit areas overlap, the last point
                // in the list that is hit becomes the selection.
                foreach (ColorEditPoint point in pointList)
                {
                    if (IsHit(e.Location, point.RealPosition))
                    {
                        if ((SelectedPoint != null) && (SelectedPoint != point))
                        {
                            // If there's a point hit, deselects the old point
                            SelectedPoint.Selected = false;

                            // Selects the new one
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
                        MoveValue = SelectedPoint.Position;

                        if (this.StartMove != null)
                        {
                            this.StartMove(this, EventArgs.Empty);
                        }
                    }
                }

                // If user click in a blank space and have a point selected it'll be
                // deselected
                if (!hit)
                {
                    if (SelectedPoint != null)
                    {
                        SelectedPoint.Selected = false;
                        SelectedPoint = null;
                    }
                }
            }

            // This is reached after an add or remove that was refused, or after a selection click;
            // successful adds and removes return early.
            Refresh();
        }

        /// <summary>
        /// Opens the color picker.
        /// </summary>
        private void OpenColorPicker()
        {
            if (SelectedPoint != null)
            {
                FrmColorPicker picker = new FrmColorPicker(new RepositoryItemColorPickEdit());
                picker.StartPosition = FormStartPosition.CenterScreen;
                picker.SelectedColor = SelectedPoint.PointColor;

                if (picker.ShowDialog() == DialogResult.OK)
                {
                    // Alpha is dropped so that points stay opaque, which also matches the RGB-only
                    // transfer function.
                    SelectedPoint.PointColor = Color.FromArgb(picker.SelectedColor.R, picker.SelectedColor.G, picker.SelectedColor.B);
                    Changed();
                }
            }
        }

        /// <summary>
        /// Opens the color maps.
        /// </summary>
        private void OpenColorMaps()
        {
            ColorMapForm form = new ColorMapForm();
            form.StartPosition = FormStartPosition.CenterScreen;

            if (form.ShowDialog() == DialogResult.OK)
            {
               var item = form.GetSelectedMap();
                // The range is saved first because SetTransferFunction replaces it with the
                // preset's own x range. Restoring it afterwards fits the preset's shape to the
                // current window.
                var max = MaxValue;
                var min = MinValue;

                SetTransferFunction(item.Function);
                UpdateWindow(min, max);
                // ValueChanged is raised here because SetTransferFunction adds points silently.
                Changed();
            }
        }

        /// <summary>
        /// Resize event override.
        /// </summary>
        /// <param name="e">The event.</param>
        protected override void OnResize(EventArgs e)
        {
            // Regenerating the bitmaps.
            GenerateBitmaps();

            // Updating positions.
            UpdateAllPositions();

            Refresh();

            // Dispatch to base event;
            base.OnResize(e);
        }

        /// <summary>
        /// Paint event override.
        /// </summary>
        /// <param name="e">The paint event.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // While locked, nothing is painted, not even the background. This assumes the point
            // list has at least one point, because the last-line drawing indexes Count - 1.
            if (!lockDrawing)
            {
                // Background Bitmap draw
                e.Graphics.DrawImageUnscaled(background, 0, 0);

                // Color button
                if (SelectedPoint != null)
                    e.Graphics.DrawImageUnscaled(SelectedPoint.Image, colorButtonRect.Location);

                if (this.Enabled)
                {
                    LinearGradientBrush topColors = new LinearGradientBrush(topPoints[0], topPoints[4], System.Drawing.Color.Black, System.Drawing.Color.Black);

                    // Draw a gradient between all mapped points.
                    for (int i = 0; i < pointList.Count - 1; i++)
                    {
                        // The gradient brush runs between the two points' pixel positions, so each
                        // segment is filled from one point's colour to the next.
                        topColors = new LinearGradientBrush(pointList[i].RealPosition, pointList[i + 1].RealPosition, pointList[i].PointColor, pointList[i + 1].PointColor);
                        e.Graphics.FillRectangle(topColors, pointList[i].RealPosition.X, topPoints[0].Y, pointList[i + 1].RealPosition.X - pointList[i].RealPosition.X, drawAreaRect.Height);
                        e.Graphics.DrawLine(new Pen(pointList[i].PointColor), pointList[i].RealPosition.X, pointList[i].RealPosition.Y, pointList[i].RealPosition.X, drawAreaRect.Top);
                    }

                    // Draw last line
                    int index = pointList.Count - 1;
                    e.Graphics.DrawLine(new Pen(pointList[index].PointColor), pointList[index].RealPosition.X, pointList[index].RealPosition.Y, pointList[index].RealPosition.X, drawAreaRect.Top);

                    // Draw mapped points
                    foreach (ColorEditPoint point in pointList)
                    {
                        if (point.Selected)
                        {
                            if (doMove == false)
                            {
                                e.Graphics.DrawImageUnscaled(point.SelectedImage, point.RealPosition.X - 8, point.RealPosition.Y - 8);
                            }

                            else
                            {
                                e.Graphics.DrawImageUnscaled(point.MovingImage, point.RealPosition.X - 8, point.RealPosition.Y - 8);
                                // The value shown is the real data value, using the same mapping
                                // as GetTransferFunction.
                                string str = FormatNumberString(MinValue + (MaxValue - MinValue) * point.Position);
                                e.Graphics.DrawString(str, titleFont, textBrush, bottomPoints[2].X - 20, topPoints[2].Y - 15);
                            }
                        }

                        e.Graphics.DrawImageUnscaled(point.Image, point.RealPosition.X - 5, point.RealPosition.Y - 5);
                    }
                }
            }
        }

        /// <summary>
        /// Formats the number based on its value. Either in scientific format or
        /// as a float.
        /// </summary>
        /// <param name="n">The value.</param>
        /// <returns>A string.</returns>
        private string FormatNumberString(double n)
        {
            double a = Math.Abs(n);

            // Magnitudes between 0.001 and 1e6 print with three decimals. Anything else, including
            // 0, uses exponent form; for example 0 prints as 0.000000e+000.
            if (a < 1e6 && a > 0.001)
            {
                return n.ToString("0.000");
            }

            else
            {
                return n.ToString("e");
            }
        }

        /// <summary>
        /// Transforms an absolute float point to a real positioned point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>A point.</returns>
        private Point TransformPoint(float point)
        {
            // This overload puts points on the bottom line and uses Floor against drawAreaRect. It
            // needs GeneratePoints to have run first, otherwise bottomPoints is null.
            return new Point((int)Math.Floor(drawAreaRect.X + (point * drawAreaRect.Width)), bottomPoints[0].Y);
        }

        /// <summary>
        /// Transforms an absolute float point to a real positioned point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>A point.</returns>
        private Point TransformPoint(PointF point)
        {
            // The y axis is flipped so that 0 is the bottom margin and 1 is the top.
            return new Point((int)Math.Round(this.ClientRectangle.X + widthMargin + (point.X * (this.ClientRectangle.Width - (widthMargin * 2)))),
                (int)Math.Round(this.ClientRectangle.Bottom - heightMargin - (point.Y * (this.ClientRectangle.Height - (heightMargin * 2)))));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
        #endregion
    }
}
