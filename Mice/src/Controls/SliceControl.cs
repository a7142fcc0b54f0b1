/*
 * A vertical slider with an adjustable window. It holds a position (Value) between 0 and MaxValue
 * and a window (Thickness) centred on it, and keeps the whole window inside that range. OnResize
 * sets up a pixel track inset by handleSize at the top and bottom, and TransformPoint and
 * InverseTransformPoint convert between track pixels and values. Setup rebuilds the handle, pad
 * and slice rectangles from value and thickness, and OnPaint draws them. Mouse handlers pick a
 * drag mode on press, then feed pointer movement through the Value or Thickness setters, which lay
 * out again, repaint and raise the change events unless BeginUpdate is active.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using DevExpress.XtraEditors;

namespace Mice.Controls
{
    /// <summary>
    /// Layout and hit testing depend on the fields set in OnResize, so transforms give sensible
    /// pixels only after the control has a size.
    /// </summary>
    internal class SliceControl : XtraUserControl
    {
        /* Events */

        /// <summary>
        /// Occurs when the value has changed.
        /// </summary>
        public event ChangedEventHandler ValueChanged;
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Occurs when the thickness has changed.
        /// </summary>
        public event ChangedEventHandler ThicknessChanged;

        /* Properties */

        /// <summary>
        /// Gets or sets the Value of the control.
        /// </summary>
        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                // Accepted range is thickness/2 to MaxValue - thickness/2, using integer halving;
                // for example, with MaxValue 10000 and thickness 100 that is 50..9950, and
                // thickness 101 gives the same bounds.
                if (value <= MaxValue - thickness / 2 && value >= thickness / 2)
                {
                    this.value = value;
                    if (!Updating)
                    {
                        Setup();
                        Refresh();
                    }
                    // The event fires on every assignment that reaches this point, even when the
                    // stored value did not change, so during a drag handlers may run once per
                    // mouse move.
                    if (ValueChanged != null && Updating == false)
                        ValueChanged(this, EventArgs.Empty);
                }
                else
                {
                    // Out-of-range input is clamped to the nearer bound rather than rejected; with
                    // the bounds 50..9950, setting 9999 stores 9950 and still raises ValueChanged.
                    if (value > MaxValue - thickness / 2)
                    {
                        value = MaxValue - thickness / 2;
                        this.value = value;
                        if (!Updating)
                        {
                            Setup();
                            Refresh();
                        }
                        if (ValueChanged != null && Updating == false)
                            ValueChanged(this, EventArgs.Empty);
                    }

                    else if (value < thickness / 2)
                    {
                        value = thickness / 2;
                        this.value = value;
                        if (!Updating)
                        {
                            Setup();
                            Refresh();
                        }
                        if (ValueChanged != null && Updating == false)
                            ValueChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Increments the pointer.
        /// </summary>
        public void LoopUp()
        {
            // Stepping past the upper bound wraps to the lower bound; with thickness 100 and
            // MaxValue 10000, LoopUp at 9950 gives 50.
            if (Value < MaxValue - thickness / 2)
                Value++;
            else
            {
                Value = thickness / 2;
            }
        }

        public bool AtSliceMin
        {
            get
            {
                return (Value == thickness / 2);
            }
        }

        public bool AtSliceMax
        {
            get
            {
                return (Value == MaxValue - thickness / 2);
            }
        }

        /// <summary>
        /// Decrements the pointer.
        /// </summary>
        public void LoopDown()
        {
            // Mirror of LoopUp: stepping below the lower bound wraps to the upper bound.
            if (Value > thickness / 2)
                Value--;
            else
            {
                Value = MaxValue - thickness / 2;
            }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public int MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                // Neither Value nor the layout is adjusted here, so a smaller MaxValue takes
                // effect on the next Value assignment or Setup.
                maxValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the thickness.
        /// </summary>
        public int Thickness
        {
            get
            {
                return thickness;
            }
            set
            {
                // Value is left as is; only a later assignment to Value clamps it against the new
                // thickness.
                thickness = value;
                if (!Updating)
                {
                    Setup();
                    Refresh();
                }
                if (ThicknessChanged != null && Updating == false)
                    ThicknessChanged(this, EventArgs.Empty);
            }
        }

        /* Internal Members */
        int value;
        /// <summary>
        /// Pixel height of each thickness pad, and also the empty margin at the top and bottom of
        /// the track.
        /// </summary>
        int handleSize = 15;
        int maxValue;
        int thickness;
        Rectangle SlideHandleRect;
        Rectangle ThicknessControlTop;
        Rectangle ThicknessControlBottom;
        Rectangle SliceRect;
        /// <summary>
        /// Drag-mode flags set by OnMouseDown and cleared on mouse up or leave; each press sets at
        /// most one of them.
        /// </summary>
        bool DoMove;
        bool DoThicknessBottom;
        bool DoThicknessTop;
        /// <summary>
        /// While true, the setters store their values but skip layout, repaint and change events.
        /// </summary>
        bool Updating;
        /// <summary>
        /// Pixel track used by the transforms: imTop is handleSize and imBottom is Height -
        /// handleSize; for example, Height 329 gives 15, 314 and a span of 299.
        /// </summary>
        int imTop;
        int imBottom;
        int imHeight;
        Point lastMousePosition;

        /* Painting */

        Brush SlideHandleBrush
        {
            get;
            set;
        }

        Brush ThicknessHandleBrush1
        {
            get;
            set;
        }

        Brush ThicknessHandleBrush2
        {
            get;
            set;
        }

        Brush SliceIndicatorBrush
        {
            get;
            set;
        }

        Pen SliceIndicatorBorderPen
        {
            get;
            set;
        }

        Pen HandleBorderPen
        {
            get;
            set;
        }

        Color HandleColor
        {
            get;
            set;
        }

        Color HandleBorderColor
        {
            get;
            set;
        }

        public SliceControl()
        {
            InitializeComponent();
            SetStyle(ControlStyles.UserPaint |
                    ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.DoubleBuffer, true);
            UpdateStyles();

            HandleColor = Color.FromArgb(37, 37, 38);
            HandleBorderColor = Color.FromArgb(67, 67, 70);

            SlideHandleBrush = new SolidBrush(HandleColor);
            ThicknessHandleBrush1 = new SolidBrush(HandleColor);
            ThicknessHandleBrush2 = new SolidBrush(HandleColor);
            SliceIndicatorBrush = new SolidBrush(Color.FromArgb(0, 122, 204));
            SliceIndicatorBorderPen = new Pen(Color.FromArgb(28, 151, 234));
            HandleBorderPen = new Pen(HandleBorderColor);
            // MaxValue is set before Value because the setter clamps against MaxValue; while it is
            // still 0, the 5 would be clamped to 0. Thickness is 0 here, so the lower bound is 0.
            MaxValue = 10000;
            Value = 5;
            Setup();
        }

        /// <summary>
        /// Suppresses repainting of the control until EndUpdate() is called.
        /// </summary>
        public void BeginUpdate()
        {
            // A plain flag, so calls do not nest: the first EndUpdate ends suppression.
            Updating = true;
        }

        /// <summary>
        /// Resumes repainting of the control.
        /// </summary>
        public void EndUpdate()
        {
            // Layout and repaint happen here, but no ValueChanged or ThicknessChanged is raised
            // for changes made during the update.
            Updating = false;
            Setup();
            Refresh();
        }

        void Setup()
        {
            if (!Updating)
            {
                int itb = TransformSize(thickness);
                int cx = (int)Math.Floor((double)Width / 2.0);
                // The handle occupies the right half of the control and is centred vertically on
                // the value's pixel, with height 2*handleSize plus the window's pixel height. For
                // example, with Width 22, Height 329, value 5000 and thickness 0: cx is 11 and the
                // centre is floor(15 + 299*0.5) = 164, so the rectangle is x 10, y 149, width 10,
                // height 30.
                SlideHandleRect = new Rectangle(cx - 1, TransformPoint(value) - (handleSize) - itb / 2, cx - 1, (handleSize) * 2 + itb);
                // The top and bottom pads sit in the left half, flush with the handle's top and
                // bottom edges.
                ThicknessControlTop = new Rectangle(0, SlideHandleRect.Y, cx - 2, handleSize);
                ThicknessControlBottom = new Rectangle(0, SlideHandleRect.Bottom - (handleSize), cx - 2, handleSize);
                // The slice fills the gap between the pads, inset by 1 pixel; with thickness 0 its
                // height is negative, which is why OnPaint draws it only when thickness > 0.
                SliceRect = new Rectangle(1, ThicknessControlTop.Bottom + 1, cx - 5, (ThicknessControlBottom.Top - ThicknessControlTop.Bottom) - 2);
                // A rectangle whose Bottom equals Height would put the bottom border line drawn in
                // OnPaint one pixel below the last visible row, so everything shifts up by 1.
                if (SlideHandleRect.Bottom == Height)
                {
                    SlideHandleRect.Offset(0, -1);
                    ThicknessControlTop.Offset(0, -1);
                    ThicknessControlBottom.Offset(0, -1);
                    SliceRect.Offset(0, -1);
                }
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Repaint so that disabling clears the handles, since OnPaint draws them only when
            // enabled.
            Refresh();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!DoMove && !DoThicknessBottom && Enabled)
            {
                lastMousePosition = e.Location;
                // Hit-test priority is the handle or slice (move), then the bottom pad, then the
                // top pad; a press elsewhere starts no drag.
                if (SlideHandleRect.Contains(e.Location) || SliceRect.Contains(e.Location))
                {
                    DoMove = true;
                }
                else
                {
                    if (ThicknessControlBottom.Contains(e.Location))
                    {
                        DoThicknessBottom = true;
                    }
                    else
                    {
                        if (ThicknessControlTop.Contains(e.Location))
                        {
                            DoThicknessTop = true;
                        }
                    }
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Ending every mode here and on leave means a drag stops as soon as the button is
            // released or the pointer exits the control.
            DoMove = false;
            DoThicknessBottom = false;
            DoThicknessTop = false;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            DoMove = false;
            DoThicknessBottom = false;
            DoThicknessTop = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Enabled)
            {
                if (DoMove)
                {
                    // The change is the difference between the pointer's current and previous
                    // positions, converted to values. For example, with imHeight 299 and MaxValue
                    // 10000, moving from y 164 to 167 converts to 4983 and 5083, so the value
                    // grows by 100. lastMousePosition is then advanced so the next move applies
                    // only its own increment.
                    int nv = value + InverseTransformPoint(e.Location.Y) - InverseTransformPoint(lastMousePosition.Y);
                    if (nv > MaxValue - thickness / 2)
                        nv = MaxValue - thickness / 2;
                    if (nv < thickness / 2)
                        nv = thickness / 2;
                    Value = nv;
                    lastMousePosition = e.Location;
                }
                else
                {
                    if (DoThicknessBottom)
                    {
                        // Half-thickness is the value distance from the centre down to the
                        // pointer, so the pad follows the cursor and the window stays symmetric.
                        int nv = InverseTransformPoint(e.Location.Y) - value;
                        // When nv exceeds value, |value - nv| is nv - value, so the expression
                        // reduces to value. This caps the half-width so the window's lower edge
                        // cannot go below 0; for example, value 100 and nv 300 gives nv 100.
                        if (value - nv < 0)
                        {
                            nv = Math.Abs(nv - Math.Abs(value - nv));
                        }
                        if (value + nv > MaxValue)
                        {
                            // Caps the upper edge at MaxValue, and the next step turns a pointer
                            // above the centre into a zero-width window. With nv at most value and
                            // at most MaxValue - value, the current Value already satisfies the
                            // new clamp bounds.
                            nv = MaxValue - value;
                        }
                        if (nv < 0)
                        {
                            nv = 0;
                        }
                        // Doubling keeps the thickness even, so the halving in the bounds is
                        // exact.
                        Thickness = nv * 2;
                    }
                    else
                    {
                        if (DoThicknessTop)
                        {
                            int ds = InverseTransformPoint(e.Location.Y);
                            // For the top pad, the distance is measured upward from the centre, so
                            // moving the pointer to smaller y widens the window; the same caps as
                            // the bottom pad follow.
                            int nv = value - ds;
                            if (value - nv < 0)
                            {
                                nv = Math.Abs(nv - Math.Abs(value - nv));
                            }
                            if (value + nv > MaxValue)
                            {
                                nv = MaxValue - value;
                            }
                            if (nv < 0)
                            {
                                nv = 0;
                            }
                            Thickness = nv * 2;
                        }
                    }
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            imTop = handleSize;
            // base.OnResize is not called; the track is recomputed before layout so Setup uses the
            // new height.
            imBottom = Height - handleSize;
            imHeight = imBottom - imTop;
            Setup();
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            e.Graphics.Clear(this.BackColor);

            // When disabled, only the background is cleared and no handles are drawn.
            if (Enabled)
            {
                e.Graphics.FillRectangle(SlideHandleBrush, SlideHandleRect);
                e.Graphics.FillRectangle(ThicknessHandleBrush1, ThicknessControlTop);
                e.Graphics.FillRectangle(ThicknessHandleBrush2, ThicknessControlBottom);
                e.Graphics.DrawRectangle(HandleBorderPen, ThicknessControlTop);
                e.Graphics.DrawRectangle(HandleBorderPen, ThicknessControlBottom);
                // Border lines are drawn on the right, top and bottom of the handle; the left side
                // has none.
                e.Graphics.DrawLine(HandleBorderPen, SlideHandleRect.Right, SlideHandleRect.Y, SlideHandleRect.Right, SlideHandleRect.Bottom);
                e.Graphics.DrawLine(HandleBorderPen, SlideHandleRect.X, SlideHandleRect.Y, SlideHandleRect.Right, SlideHandleRect.Y);
                e.Graphics.DrawLine(HandleBorderPen, SlideHandleRect.X, SlideHandleRect.Bottom, SlideHandleRect.Right, SlideHandleRect.Bottom);
                if (thickness > 0)
                {
                    e.Graphics.FillRectangle(SliceIndicatorBrush, SliceRect);
                    e.Graphics.DrawRectangle(SliceIndicatorBorderPen, SliceRect);
                }
            }
        }

        int TransformPoint(double point)
        {
            // Value-to-pixel mapping on the track; for example, 5000 of 10000 with imTop 15 and
            // imHeight 299 gives floor(164.5) = 164.
            return (int)Math.Floor(imTop + imHeight * (point / MaxValue));
        }

        int TransformSize(double size)
        {
            // Same scale as TransformPoint without the offset; thickness 100 of 10000 over 299
            // pixels gives floor(2.99) = 2 pixels.
            return (int)Math.Floor(imHeight * (size / MaxValue));
        }

        int InverseTransformPoint(int point)
        {
            // The operands are ints, so the division truncates toward zero before Math.Round sees
            // it; for example, y 167 gives 152*10000/299 = 5083.
            return (int)Math.Round(((point - imTop) * MaxValue / imHeight) + 0.0);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // SliceControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SliceControl";
            this.Size = new System.Drawing.Size(22, 329);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
