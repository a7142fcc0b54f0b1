/*
 * A WinForms control that draws a log-scaled RGB histogram of a RenderItem and lets the user drag
 * two handles to choose a window low and high inside the item's value range. SetHistogram loads
 * the limits, the window and the per-bin log10 counts. UpdateAllPoints then maps bins and handles
 * to pixels through TransformPoint, and GenerateBitmaps paints them into a cached background.
 * OnPaint copies that background and overlays the shaded regions, the handle images and the value
 * labels. OnMouseDown picks the drag mode, and OnMouseMove turns pixel deltas into normalized
 * handle positions, updates WindowLow/WindowHigh and raises ValueChanged. OnMouseUp ends the drag.
 */
using DevExpress.XtraEditors;
using Mice.Controls.Visualization;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace Mice.Visualization
{
  /// <summary>
  /// Displays a histogram and lines to indicate the window (contrast) and level (brightness).
  /// </summary>
  internal class WindowEdit : XtraUserControl
  {
    public delegate void ChangedEventHandler(object sender, EventArgs e);

    public event ChangedEventHandler ValueChanged;

    /// <summary>
    /// Pixel position of each bin's top for each channel. With no histogram these are one-element
    /// arrays, and OnPaint checks Length &gt; 1 to decide whether to draw the handles.
    /// </summary>
    Point[] PointsR, PointsG, PointsB;

    /// <summary>
    /// Pixel margins that TransformPoint removes from each side of the plot; the larger vertical
    /// margin leaves room for the title and the limit labels.
    /// </summary>
    int widthMargin, heightMargin;
    /// <summary>
    /// Plot reference points built by GeneratePoints: topPoints and bottomPoints sit at x = 0,
    /// 0.25, 0.5, 0.75 and 1 on the top and bottom edges, and middlePoints span the half-height
    /// line.
    /// </summary>
    Point[] topPoints, bottomPoints, middlePoints;

    Font titleFont = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Pixel);
    Pen gridPen = new Pen(Color.FromArgb(245, 245, 245));
    Pen gridMinorPen = new Pen(Color.FromArgb(100, 100, 100));
    Pen gridMinorMinorPen = new Pen(Color.FromArgb(55, 55, 55));
 Pen linePen = new Pen(Color.FromArgb(245, 245, 245), 2f);
    SolidBrush textBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
    Color backColor = Color.FromArgb(37, 37, 38);
    SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(128, 0, 0, 0));

    /// <summary>
    /// Last mouse location; each drag step uses the difference between it and the new location.
    /// </summary>
    Point oldMousePosition;

    public string Title { get; set; }

    /// <summary>
    /// Amount of bins in the histogram.
    /// </summary>
    public int NumberOfBins { get; set; }

    /// <summary>
    /// Maximum value in the histogram.
    /// </summary>
    public double Max { get; private set; }

    /// <summary>
    /// Minimum window.
    /// </summary>
    public double WindowLimitMin { get; private set; }

    /// <summary>
    /// Maximum window.
    /// </summary>
    public double WindowLimitMax { get; private set; }


    public double WindowMin { get; private set; }
    public double WindowMax { get; private set; }
    /// <summary>
    /// Current visual minimum value.
    /// </summary>
    public double WindowLow { get; private set; }
    
    /// <summary>
    /// Current visual maximum value.
    /// </summary>
    public double WindowHigh { get; set; }
        
    /// <summary>
    /// Per-bin log10 of the counts, so a bin of 1000 is stored as 3 and a bin of 10 as 1.
    /// </summary>
    public double[] HistogramR { get; private set; }
    public double[] HistogramG { get; private set; }
    public double[] HistogramB { get; private set; }

    /// <summary>
    /// Cached static drawing (grid, labels, histogram bars), rebuilt by GenerateBitmaps and copied
    /// unscaled at the start of OnPaint.
    /// </summary>
    Bitmap background;

    // The thinnest a bin can become.
    int binWidthMin;

    /// <summary>
    /// Handles whose Position.X is a fraction of the limit range and whose RealPosition is the
    /// matching pixel point.
    /// </summary>
    PlotEditPoint minHandle;
    PlotEditPoint maxHandle;

    /// <summary>
    /// Drag modes: OnMouseDown sets at most one of them and OnMouseUp clears all three.
    /// </summary>
    bool doMaxMove = false;
    bool doMinMove = false;
    bool doMaxMinMove = false;

    /// <summary>
    /// While this is set, OnPaint draws nothing; OnResize sets it while the points and background
    /// are rebuilt.
    /// </summary>
    bool lockDrawing = false;


    /// <summary>
    /// Initializes the new WindowEdit UserControl.
    /// </summary>
    public WindowEdit()
    {
      InitializeComponent();

      // The whole control is painted in OnPaint with double buffering, so background erasing is
      // skipped to reduce flicker.
      SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
      UpdateStyles();
      
      this.widthMargin = 10;
      this.heightMargin = 20;

      // This draws only when the control already has a nonzero size.
      GenerateBitmaps();

      this.Title = "Window Level";

      // Replaces the 2-pixel pen from the field initializer with a 1-pixel white pen.
      this.linePen = new Pen(Color.White, 1.0f);

      // Single-element arrays mark the state with no histogram loaded (see the Length checks in
      // OnPaint).
      PointsR = new Point[1];
      PointsG = new Point[1];
      PointsB = new Point[1];

      // Default limits of 0..1 make handle fractions equal to window values.
      this.WindowLimitMax = 1.0;
      this.WindowLow = 0.0;
      this.WindowHigh = 1.0;

      // The handles start at the two ends of the range; their second coordinate only sets the
      // vertical placement.
      this.minHandle = new PlotEditPoint(0f, 0.4f, Color.White);
      this.maxHandle = new PlotEditPoint(1f, 0.55f, Color.White);
    }


    /// <summary>
    /// Resets the control to it's default state.
    /// </summary>
    public void Reset()
    {
      PointsR = new Point[1];
      PointsG = new Point[1];
      PointsB = new Point[1];
      // With zero bins, the bin loops in UpdateAllPoints and GenerateBitmaps do nothing.
      this.NumberOfBins = 0;

      this.WindowLimitMax = 1.0;
      this.WindowLimitMin = 0.0;
      this.WindowLow = 0.0;
      this.WindowHigh = 1.0;

      UpdateAllPoints();
      GenerateBitmaps();

      // The handles go back to the ends of the range.
      this.minHandle = new PlotEditPoint(0f, 0.4f, Color.White);
      this.maxHandle = new PlotEditPoint(1f, 0.55f, Color.White);

      this.Refresh();
    }


    /// <summary>
    /// Sets the control Window and Histogram properties with the supplied RenderItem.
    /// </summary>
    public void SetHistogram(RenderItem item)
    {
      // A single-value first channel or a missing Item clears the control through Reset instead.
      if (item.Channels[0].IsSingleValue == false && item.Item != null)
      {
        var histogram = item.Histogram;

        // Only the limits and window values change here; the handles keep their normalized
        // positions until SetWindow maps WindowLow/WindowHigh onto them.
        this.WindowLimitMax = item.MaxValue;
        this.WindowLimitMin = item.MinValue;
        this.WindowLow = item.WindowLow;
        this.WindowHigh = item.WindowHigh;

        this.WindowMax = this.WindowLimitMax;
        this.WindowMin = this.WindowLimitMin;

        // All three channel histograms must have the same number of bins, or an exception is
        // thrown.
        if (!(histogram[0].GetDimensions()[0] == histogram[1].GetDimensions()[0] &&
          histogram[0].GetDimensions()[0] == histogram[2].GetDimensions()[0]))
          throw new Exception("The dimensions of the RGB images don't match.");

        NumberOfBins = histogram[0].GetDimensions()[0];

        HistogramR = new double[NumberOfBins];
        HistogramG = new double[NumberOfBins];
        HistogramB = new double[NumberOfBins];

        for (int x = 0; x < NumberOfBins; x++)
        {
          HistogramR[x] = Math.Log10(histogram[0].GetScalarComponentAsFloat(x, 0, 0, 0));
          HistogramG[x] = Math.Log10(histogram[1].GetScalarComponentAsFloat(x, 0, 0, 0));
          HistogramB[x] = Math.Log10(histogram[2].GetScalarComponentAsFloat(x, 0, 0, 0));
        }

        // Largest log count over all channels; UpdateAllPoints divides by it, so the tallest bin
        // reaches the top line.
        Max = Math.Max(Math.Max(HistogramR.Max(), HistogramG.Max()), HistogramB.Max());

        PointsR = new Point[NumberOfBins];
        PointsG = new Point[NumberOfBins];
        PointsB = new Point[NumberOfBins];

        // UpdateAllPoints must run before GenerateBitmaps, because the background reads the
        // channel points and binWidthMin.
        UpdateAllPoints();
        GenerateBitmaps();

        this.Refresh();
      }
      else
      {
        Reset();
      }
    }


    /// <summary>
    /// Rebuilds the histogram points.
    /// </summary>
    void UpdateAllPoints()
    {
      // Bin i maps to x = i / NumberOfBins and y = value / Max. For example, with 256 bins, bin
      // 128 gets x 0.5, and a log value of 2 with Max 4 gets y 0.5, which lands on the middle grid
      // line.
      for (int i = 0; i < NumberOfBins; i++)
      {
        PointsR[i] = TransformPoint(new PointF((float)i / NumberOfBins,
          (float)HistogramR[i] / (float)Max));

        PointsG[i] = TransformPoint(new PointF((float)i / NumberOfBins,
          (float)HistogramG[i] / (float)Max));

        PointsB[i] = TransformPoint(new PointF((float)i / NumberOfBins, 
          (float)HistogramB[i] / (float)Max));
      }

      // Handle pixels are recomputed from their fractions because the client size may have
      // changed.
      minHandle.RealPosition = TransformPoint(minHandle.Position);
      maxHandle.RealPosition = TransformPoint(maxHandle.Position);

      // ScaleX turns a mouse delta in pixels into a fraction of the range; with a width of 310,
      // each pixel moves a handle by 1/300.
      minHandle.ScaleX = 1.0f / (ClientRectangle.Width - widthMargin);
      maxHandle.ScaleX = 1.0f / (ClientRectangle.Width - widthMargin);

      // Pixels per bin, rounded down, plus one so neighbouring bars touch. For example, a width of
      // 266 at X 0 with 256 bins gives 256/256 = 1, then 1 + 1 = 2.
      binWidthMin = (int)Math.Floor((double)((1.0f / NumberOfBins) * (ClientRectangle.Width - (widthMargin*2) - ClientRectangle.X + widthMargin))) + 1;
    }

    
    /// <summary>
    /// Rebuilds the unchanging points on the graphs.
    /// </summary>
    void GeneratePoints()
    {
      // Five columns at quarter steps on the top and bottom plot edges, plus a horizontal line at
      // half height.
      this.topPoints = new Point[5];
      this.bottomPoints = new Point[5];
      this.middlePoints = new Point[2];

      for (int i = 0; i < 5; i++)
      {
        this.topPoints[i] = TransformPoint(new PointF(0.0f + 0.25f * i, 1.0f));
        this.bottomPoints[i] = TransformPoint(new PointF(0.0f + 0.25f * i, 0.0f));
      }

      this.middlePoints[0] = TransformPoint(new PointF(0.0f, 0.5f));
      this.middlePoints[1] = TransformPoint(new PointF(1.0f, 0.5f));
    }



    void GenerateBitmaps()
    {
      // A Bitmap cannot be created with a zero dimension, so nothing is rebuilt until the control
      // has a size.
      if (Width > 0 && Height > 0)
      {
        GeneratePoints();

        // Generate background.
        background = new Bitmap(Width, Height, PixelFormat.Format32bppPArgb);

        using (Graphics g = Graphics.FromImage(background))
        {
          g.Clear(backColor);


          // The title sits in the top margin; the minimum limit is printed under the left end and
          // the maximum limit right-aligned to the right end.
          g.DrawString(Title, titleFont, textBrush, this.widthMargin, 3);
          g.DrawString(FormatNumberString(WindowLimitMin), titleFont, textBrush, this.widthMargin, bottomPoints[0].Y + 3);
          SizeF size = g.MeasureString(FormatNumberString(WindowLimitMax), titleFont);
          g.DrawString(FormatNumberString(WindowLimitMax), titleFont, textBrush, bottomPoints[4].X - (int)size.Width, bottomPoints[0].Y + 3);


          g.SmoothingMode = SmoothingMode.AntiAlias;

          // Draws the half-height line and the baseline, then 5-pixel ticks at 0, 0.5 and 1 (i =
          // 0, 2, 4).
          g.DrawLine(gridMinorPen, middlePoints[0], middlePoints[1]);
          g.DrawLine(gridPen, bottomPoints[0], bottomPoints[4]);

          for (int i = 0; i < 5; i += 2)
            g.DrawLine(gridPen, bottomPoints[i].X, 
              bottomPoints[i].Y, 
              bottomPoints[i].X, 
              bottomPoints[i].Y - 5);

          // Anti-aliasing is off and SourceCopy is used so each bar pixel is written exactly.
          g.SmoothingMode = SmoothingMode.None;
          g.CompositingMode = CompositingMode.SourceCopy;
          g.PixelOffsetMode = PixelOffsetMode.None;

          // For each bin, rows are scanned from the highest channel top down to the baseline, and
          // each channel adds 127 to its colour component on rows at or below its own top. For
          // example, a row under the red and blue tops but above the green top becomes (127, 0,
          // 127). Tops with Y at or below 0 add no colour.
          for (int x = 0; x < NumberOfBins; x++)
            for (int y = Math.Max(0, Math.Min(PointsR[x].Y, Math.Min(PointsG[x].Y, PointsB[x].Y))); y < bottomPoints[0].Y; y++)
            {
              int r = 0;
              int gr = 0;
              int b = 0;

              if (PointsR[x].Y <= y && PointsR[x].Y > 0)
                r = 127;
              if (PointsG[x].Y <= y && PointsG[x].Y > 0)
                gr = 127;
              if (PointsB[x].Y <= y && PointsB[x].Y > 0)
                b = 127;

              Color c = Color.FromArgb(r, gr, b);

              // A row is drawn only when some channel is lit and all three channel points share
              // the same X.
              if ((r > 0 || gr > 0 || b > 0) && 
                (PointsR[x].X == PointsG[x].X && PointsR[x].X == PointsB[x].X))
              {
                using (SolidBrush barBrush = new SolidBrush(c))
                  g.FillRectangle(barBrush, PointsR[x].X, y, binWidthMin, 1);
              }
            }

          g.CompositingMode = CompositingMode.SourceOver;
        }
      }
    }
    

    /// <summary>
    /// Lets other code raise ValueChanged without moving a handle.
    /// </summary>
    public void UpdateValue()
    {
      if (ValueChanged != null)
        ValueChanged(this, EventArgs.Empty);
    }


    protected override void OnMouseMove(MouseEventArgs e)
    {
      // Movement is the old position minus the new, so dragging right 3 pixels with ScaleX 1/300
      // adds 0.01. The new value must stay strictly between the min handle and 1, or the step is
      // dropped.
      if (doMaxMove)
      {
        // translate the window to the left or right whatever the direction
        Point movement = new Point(oldMousePosition.X - e.Location.X, oldMousePosition.Y - e.Location.Y);

        float pX = maxHandle.Position.X - movement.X * maxHandle.ScaleX;

        if (pX < 1.0f && pX > minHandle.Position.X)
        {
          maxHandle.Position.X = pX;
          maxHandle.RealPosition = TransformPoint(maxHandle.Position);
          // The fraction is mapped back to a value: with limits 0..200, a fraction of 0.25 gives
          // 50.
          this.WindowHigh = maxHandle.Position.X * (WindowLimitMax - WindowLimitMin) + WindowLimitMin;

          if (ValueChanged != null)
            ValueChanged(this, EventArgs.Empty);
        }

        this.Refresh();
      }
      else if (doMinMove)
      {
        Point movement = new Point(oldMousePosition.X - e.Location.X, oldMousePosition.Y - e.Location.Y);

        float pX = minHandle.Position.X - movement.X * minHandle.ScaleX;

        // The min handle must stay strictly between 0 and the max handle.
        if (pX > 0.0f && pX < maxHandle.Position.X)
        {
          minHandle.Position.X = pX;
          minHandle.RealPosition = TransformPoint(minHandle.Position);
          this.WindowLow = minHandle.Position.X * (WindowLimitMax - WindowLimitMin) + WindowLimitMin;

          if (ValueChanged != null)
            ValueChanged(this, EventArgs.Empty);
        }

        this.Refresh();
      }
      else if (doMaxMinMove)
      {
        // Both handles shift by the same amount, and the step is applied only if both stay in
        // bounds, so the window width is kept.
        Point movement = new Point(oldMousePosition.X - e.Location.X, oldMousePosition.Y - e.Location.Y);

        float pX1 = minHandle.Position.X - movement.X * minHandle.ScaleX;
        float pX2 = maxHandle.Position.X - movement.X * maxHandle.ScaleX;

        if (pX1 > 0.0f && pX1 < maxHandle.Position.X && pX2 < 1.0f && pX2 > minHandle.Position.X)
        {
          minHandle.Position.X = pX1;
          minHandle.RealPosition = TransformPoint(minHandle.Position);
          this.WindowLow = minHandle.Position.X * (WindowLimitMax - WindowLimitMin) + WindowLimitMin;

          maxHandle.Position.X = pX2;
          maxHandle.RealPosition = TransformPoint(maxHandle.Position);
          this.WindowHigh = maxHandle.Position.X * (WindowLimitMax - WindowLimitMin) + WindowLimitMin;

          if (ValueChanged != null)
            ValueChanged(this, EventArgs.Empty);
        }

        this.Refresh();
      }      
      // This is updated on every move, drag or not, so a drag's first step is measured from the
      // last hover point.
      oldMousePosition = e.Location;
    }


    protected override void OnMouseUp(MouseEventArgs e)
    {
      this.doMaxMove = false;
      this.doMinMove = false;
      this.doMaxMinMove = false;
    }

    /// <summary>
    /// The max handle takes priority over the min handle, and a click between the handles pans
    /// both; clicks elsewhere start no drag.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (Enabled)
      {
        if (IsHit(e.Location, maxHandle.RealPosition))
        {
          doMaxMove = true;
        }
        else if (IsHit(e.Location, minHandle.RealPosition))
        {
          doMinMove = true;
        }
        else if (e.Location.X > minHandle.RealPosition.X)
        {
          if (e.Location.X < maxHandle.RealPosition.X)
          {
            doMaxMinMove = true;
          }
        }
        this.Refresh();
      }
    }

    bool IsHit(Point selectionPoint, Point location)
    {
      // Hit test by Manhattan distance: within 7 pixels counts as a hit.
      return Math.Abs(location.X - selectionPoint.X) + Math.Abs(location.Y - selectionPoint.Y) < 8;      
    }

    protected override void OnResize(EventArgs e)
    {
      lockDrawing = true;
      UpdateAllPoints();
      this.GenerateBitmaps();
      lockDrawing = false;
      this.Refresh();
      base.OnResize(e);
    }


    /// <summary>
    /// Draws the background, then, once a histogram is loaded, dims the areas outside the window
    /// and draws the handles and the value labels of the dragged handle.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      if (!lockDrawing)
      {
        e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;

        e.Graphics.DrawImageUnscaled(background, 0, 0);

        if (Enabled)
        {
          if (PointsR.Length > 1 && PointsG.Length > 1 && PointsB.Length > 1)
          {
            // Semi-transparent black over the area left of the min handle and the area right of
            // the max handle.
            e.Graphics.FillRectangle(shadowBrush, topPoints[0].X, topPoints[0].Y,
              minHandle.RealPosition.X - 11, bottomPoints[0].Y - 20);
            e.Graphics.FillRectangle(shadowBrush, maxHandle.RealPosition.X, topPoints[0].Y,
              bottomPoints[4].X - maxHandle.RealPosition.X, bottomPoints[4].Y - 20);            

            e.Graphics.DrawImageUnscaled(minHandle.Image, minHandle.RealPosition.X -7, minHandle.RealPosition.Y -7);
            e.Graphics.DrawImageUnscaled(maxHandle.Image, maxHandle.RealPosition.X -5, maxHandle.RealPosition.Y -7);

            // The min label sits just above the baseline, to the left of the handle when it fits
            // and to the right otherwise.
            if (doMinMove)
            {
              string limitString = FormatNumberString(WindowLimitMin + (WindowLimitMax - WindowLimitMin) * minHandle.Position.X);
              SizeF size = e.Graphics.MeasureString(limitString, titleFont);

              if (size.Width < minHandle.RealPosition.X - bottomPoints[0].X - 5.0f)
                e.Graphics.DrawString(limitString, titleFont, textBrush, minHandle.RealPosition.X - size.Width - 5,
                  bottomPoints[0].Y - 13);
              else
                e.Graphics.DrawString(limitString, titleFont, textBrush, minHandle.RealPosition.X + 5,
                  bottomPoints[0].Y - 13);

            }
            else if (doMaxMove)
            {
              // The max label sits near the top, to the right of the handle when it fits and to
              // the left otherwise.
              string limitString = FormatNumberString(WindowLimitMin + (WindowLimitMax - WindowLimitMin) * maxHandle.Position.X);
              SizeF size = e.Graphics.MeasureString(limitString, titleFont);

              if (size.Width < bottomPoints[4].X - maxHandle.RealPosition.X - 5.0f)
                e.Graphics.DrawString(limitString, titleFont, textBrush, maxHandle.RealPosition.X + 5,
                  topPoints[0].Y + 2);
              else
                e.Graphics.DrawString(limitString, titleFont, textBrush, maxHandle.RealPosition.X - size.Width - 5,
                  topPoints[0].Y + 2);
            }
            else if (doMaxMinMove)
            {
              #region MAX STRING 
              // Panning shows both labels, using the same placement rules as single-handle drags.
              string limitString = FormatNumberString(WindowLimitMin + (WindowLimitMax - WindowLimitMin) * maxHandle.Position.X);
              SizeF size = e.Graphics.MeasureString(limitString, titleFont);

              if (size.Width < bottomPoints[4].X - maxHandle.RealPosition.X - 5.0f)
                e.Graphics.DrawString(limitString, titleFont, textBrush, maxHandle.RealPosition.X + 5,
                  topPoints[0].Y + 2);
              else
                e.Graphics.DrawString(limitString, titleFont, textBrush, maxHandle.RealPosition.X - size.Width - 5,
                  topPoints[0].Y + 2);
              #endregion

              #region MIN STRING
              limitString = FormatNumberString(WindowLimitMin + (WindowLimitMax - WindowLimitMin) * minHandle.Position.X);
              size = e.Graphics.MeasureString(limitString, titleFont);             

              if (size.Width < minHandle.RealPosition.X - bottomPoints[0].X - 5.0f)
                e.Graphics.DrawString(limitString, titleFont, textBrush, minHandle.RealPosition.X - size.Width - 5,
                  bottomPoints[0].Y - 13);
              else
                e.Graphics.DrawString(limitString, titleFont, textBrush, minHandle.RealPosition.X + 5,
                  bottomPoints[0].Y - 13);
              #endregion
            }
          }
        }
      }
    }

    string FormatNumberString(double n)
    {
      // Zero prints "0", and magnitudes strictly between 0.001 and 1e6 use three decimals (12.5
      // gives "12.500"). Everything else uses exponential notation (2500000 gives
      // "2.500000e+006").
      if (n == 0)
        return "0";
      else if (Math.Abs(n) < 1e6 && Math.Abs(n) > 0.001)
        return n.ToString("0.000");
      else
        return n.ToString("e");
    }



    /// <summary>
    /// Updates the window handles from the supplied RenderItem.
    /// </summary>
    public void SetWindow(RenderItem item)
    {

      // This inverts the mouse mapping: fraction = (value - min) / (max - min), so limits 0..200
      // with WindowLow 50 give 0.25. The limits come from the last SetHistogram call.
      if (item.Channels[0].IsSingleValue == false)
      {
        this.WindowHigh = item.WindowHigh;
        this.WindowLow = item.WindowLow;

        minHandle.Position.X = (float)((WindowLow - WindowLimitMin) / (WindowLimitMax - WindowLimitMin));
        minHandle.RealPosition = TransformPoint(minHandle.Position);
        maxHandle.Position.X = (float)((WindowHigh - WindowLimitMin) / (WindowLimitMax - WindowLimitMin));
        maxHandle.RealPosition = TransformPoint(maxHandle.Position);
      }
      else
      {
        Reset();
      }
      this.Refresh();
    }


    /// <summary>
    /// Makes the inputted points mappable to the drawing area.
    /// </summary>
    Point TransformPoint(PointF point)
    {
      // Maps unit coordinates to pixels inside the margins, with y flipped so 0 is the bottom. For
      // example, on a 310x200 client, (0.5, 0.5) gives x = 10 + 0.5 * 290 = 155 and y = 200 - 20 -
      // 0.5 * 160 = 100.
      return new Point((int)Math.Round((double)ClientRectangle.X + widthMargin + point.X * (ClientRectangle.Width - widthMargin * 2)),
        (int)Math.Round((double)ClientRectangle.Bottom - heightMargin - point.Y * (ClientRectangle.Height - heightMargin * 2)));
    }


    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Disposes the designer container when disposing explicitly.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code


    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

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
