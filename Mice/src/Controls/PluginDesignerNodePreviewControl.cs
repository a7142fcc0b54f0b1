/*
 * Shows one node centered on a dark background in a preview that can be zoomed. SetNode stores the
 * node, and SetScale or the mouse wheel changes Zoom; each of these repaints. OnPaint draws in
 * logical coordinates scaled by Zoom and recenters the node on every paint from the control size
 * divided by Zoom. It then cancels the scale so the title label keeps its pixel size. The grid is
 * resized in the same logical units whenever the size or the zoom changes.
 */
using Mice.Nodes;
using Mice.Utility.Painting;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mice.Controls
{
    internal class PluginDesignerNodePreviewControl : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// The pixel unit keeps this text 16 pixels tall whatever the display DPI.
        /// </summary>
        private Font statusBarFont = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
        private SolidBrush nodeTextBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
        private Grid grid;
        private PaintHelper paintHelper = new PaintHelper();
        private IContainer components = null;

        private Node node = null;

        /// <summary>
        /// SetScale always rounds this to one decimal, and a value of 1 means no transform is
        /// applied.
        /// </summary>
        public float Zoom { get; private set; }
        /// <summary>
        /// OnPaint applies the zoom transform only when this is set, and SetScale sets it exactly
        /// when Zoom differs from 1.
        /// </summary>
        public bool UseScale { get; set; }

        public PluginDesignerNodePreviewControl()
        {
            InitializeComponent();

            // Double buffering with all painting done in OnPaint avoids flicker, since the whole
            // surface is cleared on every repaint.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            UpdateStyles();

            grid = new Grid(35);

            BackColor = Color.FromArgb(38, 38, 38);
            Zoom = 1;

            // Since the paint helper isn't used in the designer, only initialize it during run-mode
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
                paintHelper.Initialize();
        }

        public void SetScale(float scale)
        {
            // Rounding removes float drift from repeated 0.1 steps, so that stepping back up lands
            // on exactly 1.0 and the comparison below turns scaling off.
            Zoom = (float)Math.Round(scale, 1);
            if (Zoom != 1.0)
                UseScale = true;
            else
                UseScale = false;
            // The grid is sized in logical units; for example, a Width of 921 at Zoom 0.5 gives
            // 1842.
            grid.Resize((int)(Width / Zoom), (int)(Height / Zoom), (int)(Bottom / Zoom), (int)(Right / Zoom));
            // Minor lines are drawn only above half zoom, and this test uses the unrounded
            // argument.
            grid.DrawMinor = scale > 0.5;
            Refresh();
        }

        public void SetNode(Node n)
        {
            node = n;
            Refresh();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // grid is still null when InitializeComponent sets Size inside the constructor,
            // because grid is created after that call.
            if (grid != null)
                grid.Resize((int)(Width / Zoom), (int)(Height / Zoom), (int)(Bottom / Zoom), (int)(Right / Zoom));
            if (paintHelper != null)
                paintHelper.OnSizeChanged(Width, Height);
            Refresh();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel notch moves Zoom by 0.1. Zooming out stops once Zoom is no longer above
            // 0.2, and zooming in stops at 1.0, so the preview never grows past actual size.
            if (e.Delta < 0 && Zoom > 0.2)
            {
                if (Zoom == 1)
                    SetScale(Zoom - 0.1f);
                else
                    SetScale(Zoom - 0.1f);

            }
            else if (e.Delta > 0 && Zoom < 1.0)
            {
                if (Zoom < 1.0)
                    SetScale(Zoom + 0.1f);
                else
                    SetScale(Zoom + 0.1f);

            }
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.Clear(BackColor);
            if (UseScale)
                g.ScaleTransform(Zoom, Zoom);

            // Set high quality settings once to avoid changing it
            // every time a node is painted
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            if (node != null)
            {
                // The bounds are refreshed before centering so that the bounding box used below is
                // current.
                if (node.Redrawing)
                    paintHelper.UpdateBounds(node);

                // Centering works in logical units: with Width 921, Zoom 0.5 and a box width of
                // 200, x is 921 - 100 = 821, which the transform maps to screen 410.5 to 510.5,
                // centred on 460.5.
                int newX = (int)(Width / Zoom / 2f - (node.BoundingBox.Width / 2f));
                int newY = (int)(Height / Zoom / 2f - (node.BoundingBox.Height / 2f));

                node.SetLocation(newX, newY);

                // The shadow is painted first so the node is drawn over it.
                paintHelper.PaintNodeDropShadow(node, g);
                paintHelper.PaintNode(node, g);
            }
            else
            {
                SizeF fontSize = g.MeasureString("NODE NOT SET", statusBarFont);
                g.DrawString("NODE NOT SET", statusBarFont, nodeTextBrush, (float)(Width / 2f - fontSize.Width / 2f), (float)(Height / 2f - fontSize.Height / 2f));
            }
            // Scaling by 1/Zoom cancels the earlier transform, so the label draws at pixel
            // position 10,10 at normal size.
            if (UseScale)
                g.ScaleTransform(1f / Zoom, 1f / Zoom);
            g.DrawString("Node Preview", statusBarFont, nodeTextBrush, 10f, 10f);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // PluginDesignerNodePreviewControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "PluginDesignerNodePreviewControl";
            Size = new Size(921, 663);
            ResumeLayout(false);

        }
    }
}
