/*
 * Lays out, caches and paints the parts of a node graph with GDI+: node bodies, drop shadows,
 * selection outlines, IO sockets, status icons, message boxes, notes and the Bezier curves between
 * sockets. Initialize builds the shared status icons and the per-value-type socket pens from
 * TypeDictionary.IoColorDict. UpdateBounds must run before GenerateBitmaps, because bitmap sizes
 * and socket positions come from the node's BoundingBox; the Paint methods then mostly blit those
 * cached bitmaps. Connection picking uses an off-screen bitmap that OnSizeChanged creates. Each
 * DrawConnectionSpline call also strokes its curve there in a colour that encodes its index, and
 * SplineHighlight reads a pixel back to find the connection under the cursor. connectionCounter
 * and nodeConnections tie the drawing and the picking together, and ClearConnections resets them
 * for each frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mice.Nodes;
using Mice.Properties;
using Mice.Types;
using Newtonsoft.Json.Linq;

namespace Mice.Utility.Painting
{
    /// <summary>
    /// One instance holds every shared pen, brush, font and prebuilt icon, so painting a frame
    /// mostly copies cached images instead of rebuilding shapes for every node.
    /// </summary>
    internal class PaintHelper
    {
        // ##FONTS##
        private static PrivateFontCollection CustomFonts;
        // ##/FONTS##

        // ##CONNECTION DRAWING##
        private int maxConnections;
        // ##/CONNECTION DRAWING##

        // ##TEMPLATES##
        private Bitmap standardStatusIdleBitmap;
        /// <summary>
        /// Each standard status bitmap is 12x12 (the 8x8 icon rectangle plus a 2-pixel margin on
        /// every side) and is built once by GenerateHelpBitmaps; all of them stay null until
        /// Initialize runs.
        /// </summary>
        private Bitmap standardStatusRunningBitmap;
        private Bitmap standardStatusErrorBitmap;
        private Bitmap standardStatusReadyBitmap;
        private Bitmap standardStatusReadyGarbageCollecteBitmap;
        private Bitmap standardStatusNotReadyBitmap;
        private Bitmap standardRuntimeMessageIndicatorBitmap;
        /// <summary>
        /// Micro status bitmaps are 35x35 discs. PaintNodeMicro draws them 2 pixels up and left of
        /// a 30x30 micro node, so they show as a coloured ring around the node body.
        /// </summary>
        private Bitmap microStatusErrorBitmap;
        private Bitmap microStatusReadyBitmap;
        private Bitmap microStatusReadyGarbageCollectedBitmap;
        private Bitmap microStatusNotReadyBitmap;
        private Bitmap buttonPlayBitmap;
        private Bitmap buttonStopBitmap;
        /// <summary>
        /// Both stamps end up 16x16. GenerateBitmapPlugin draws one of them into the bottom-right
        /// corner of a plugin node, choosing by the node's Debug setting.
        /// </summary>
        private Bitmap pluginStampBitmap;
        private Bitmap pluginDebugStampBitmap;

        /// <summary>
        /// Drawing surface over connectionsImage, replaced by OnSizeChanged; ClearConnections,
        /// SetScaleTransform and DrawConnectionSpline all dereference it, so the canvas size must
        /// be set first.
        /// </summary>
        private Graphics connectionsGraphics;
        /// <summary>
        /// Off-screen picking image the size of the canvas; every connection is stroked into it in
        /// a colour whose red and green channels carry the connection index and whose blue channel
        /// marks it as a connection pixel.
        /// </summary>
        public Bitmap connectionsImage;
        // ##/TEMPLATES##

        // ##COLOR PENS##
        private Pen nodeBorderPenStatusIcon = new Pen(Color.FromArgb(100, 0, 0, 0));
        /// <summary>
        /// Border of the run-error message box drawn by PaintNodeErrorMessage;
        /// nodeRuntimeBoxBorderPen plays the same role for runtime messages.
        /// </summary>
        private Pen nodeErrorBoxBorderPen = new Pen(Color.FromArgb(140, 30, 30));
        private Pen nodeRuntimeBoxBorderPen = new Pen(Color.FromArgb(23, 85, 153));
        private Pen pBarBacgroundBorderPen = new Pen(Color.FromArgb(90, 0, 0, 0));
        private Pen multiselectRectBorder = new Pen(Color.FromArgb(51, 153, 255));
        /// <summary>
        /// Shared by DrawConnectionSpline and DrawConnectingSpline, which both overwrite its Color
        /// on every call; Initialize sets its width to 2 pixels.
        /// </summary>
        private Pen splinePen = new Pen(Color.FromArgb(51, 153, 255));
        /// <summary>
        /// Its colour is rewritten for each connection to encode the index. Initialize sets its
        /// width to 10 pixels, so the picking area reaches about 5 pixels either side of the thin
        /// visible curve.
        /// </summary>
        private Pen backConnectionsPen = new Pen(Color.FromArgb(1, 0, 0));
        // ##/COLOR PENS##

        // ##FONTS##
        private Font nodeFontTitle = new Font("Arial", 11, FontStyle.Bold, GraphicsUnit.Pixel);
        /// <summary>
        /// All fonts use GraphicsUnit.Pixel, so their sizes are in device pixels, which the
        /// hard-coded layout offsets in this class assume.
        /// </summary>
        private Font nodeFontRuntime = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font nodeFontError = new Font("Arial", 9, FontStyle.Bold, GraphicsUnit.Pixel);
        private Font nodeFontDescription = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Pixel);
        /// <summary>
        /// Used both to measure IO names in UpdateNormalBounds and to draw them, so changing it
        /// changes node widths as well as the text.
        /// </summary>
        private Font nodeIoFontTitle = new Font("Franklin Gothic", 9, FontStyle.Regular, GraphicsUnit.Pixel);
        /// <summary>
        /// Measured in UpdateValueBounds and again in GenerateBitmapValue; the two measurements
        /// must agree so that the operator area fits the width reserved for it.
        /// </summary>
        private Font nodeValueFont = new Font("Arial Unicode MS", 9, FontStyle.Regular, GraphicsUnit.Pixel);
        // ##/FONTS##

        // ##COLORS##
        private Color nodeStatusColorIdle = Color.FromArgb(60, 60, 60);
        /// <summary>
        /// These colours are only read when GenerateHelpBitmaps builds the status bitmaps, so
        /// changing them after Initialize does not alter icons already built.
        /// </summary>
        private Color nodeStatusColorRunning = Color.LightYellow;
        private Color nodeStatusColorReady = Color.LightGreen;
        private Color nodeStatusColorGarbageCollectedReady = Color.MediumPurple;
        private Color nodeStatusColorNotReady = Color.Crimson;
        private Color nodeStatusColorException = Color.Yellow;
        /// <summary>
        /// Semi-transparent dot that PaintNodeNormal overlays on the status icon when a node has a
        /// runtime message.
        /// </summary>
        private Color nodeRuntimeMessageIndicatorColor = Color.FromArgb(128, 0, 0, 0);
        private Color nodeRuntimeMessageBackgroundColor = Color.FromArgb(17, 61, 111);
        // ##/COLORS##

        // ##BRUSHES##
        private SolidBrush nodeTextBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
        /// <summary>
        /// Pinkish brush for value-node text when the node status is anything other than Ready.
        /// </summary>
        private SolidBrush nodeTextBrushError = new SolidBrush(Color.FromArgb(245, 80, 130));
        /// <summary>
        /// Text is drawn twice: first with this near-opaque black brush one pixel right and down,
        /// then with the light brush at the true position, which gives every label a drop shadow.
        /// </summary>
        private SolidBrush nodeTextBrushShadow = new SolidBrush(Color.FromArgb(250, 0, 0, 0));
        private SolidBrush nodeIoTextBrush = new SolidBrush(Color.Black);
        private SolidBrush nodeIoHighLightBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
        /// <summary>
        /// Dark translucent fill for the inner marker that distinguishes multi-input sockets.
        /// </summary>
        private SolidBrush nodeIoMultiBrush = new SolidBrush(Color.FromArgb(150, 0, 0, 0));
        private SolidBrush pBarBackgroundBrush = new SolidBrush(Color.FromArgb(30, 0, 0, 0));
        /// <summary>
        /// Translucent blue fill (alpha 64) for the rubber-band selection; multiselectRectBorder
        /// draws its opaque outline.
        /// </summary>
        private SolidBrush multiselectRectBackground = new SolidBrush(Color.FromArgb(64, 51, 153, 255));
        // ##/BRUSHES##

        // ##RECTANGLES##
        private Rectangle nodeStatusIconRect = new Rectangle(0, 0, 8, 8);
        // ##/RECTANGLES##

        // ##MEASUREMENTS##
        private int nodeIoRowOffset = 14;
        /// <summary>
        /// Raises IO labels one pixel above the top of their socket box; the shadow copy adds 1
        /// back.
        /// </summary>
        private int nodeIoTextVerticalOffset = -1;
        /// <summary>
        /// Passed to GraphicsPath.AddArc as the width and height of each corner arc, so it acts as
        /// the corner diameter, not the radius.
        /// </summary>
        private int nodeCornerSize = 21;
        /// <summary>
        /// Shadow bitmaps are this many pixels larger on every side; PaintNodeDropShadow draws them
        /// shifted up and left by the same amount so that the node sits in the middle.
        /// </summary>
        private int dropShadowSize = 4;
        /// <summary>
        /// Padding added to the measured operator text width; UpdateValueBounds and
        /// GenerateBitmapValue must both add it so the width reserved for the operator matches the
        /// bitmap drawn for it.
        /// </summary>
        private int valueOperatorWidth = 10;
        /// <summary>
        /// Lower bound on the measured operator text width, so a one-character operator still gets
        /// a box wide enough to read.
        /// </summary>
        private int minValueOperatorWidth = 6;
        /// <summary>
        /// Both the initial capacity of nodeConnections and the amount it grows by whenever
        /// DrawConnectionSpline runs out of slots.
        /// </summary>
        private int connectionsStep = 10000;
        // ##/MEASUREMENTS##

        // ##PENS##
        private Dictionary<Type, Pen> ioBorderPensDict = new Dictionary<Type, Pen>();
        /// <summary>
        /// Keyed by IO value type and filled by Initialize, which also sets every pen here to width
        /// 6 for the highlighted spline; a lookup for a type missing from IoColorDict, or before
        /// Initialize, throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Type, Pen> ioHighlightPensDict = new Dictionary<Type, Pen>();
        // ##/PENS##

        public struct NodeConnectionDefinition
        {
            /// <summary>
            /// id1 and p1 come from the first IO passed to DrawConnectionSpline, which
            /// PaintNodeConnections sets to the connected upstream IO; id2 and p2 come from the
            /// input being drawn.
            /// </summary>
            public string id1;
            public string id2;
            /// <summary>
            /// Copied from the socket centres at draw time, so they describe the curve as it was
            /// last painted and change only when it is drawn again.
            /// </summary>
            public int p1x;
            public int p1y;
            public int p2x;
            public int p2y;
        }

        /// <summary>
        /// Preallocates connectionsStep (10000) connection slots so that ordinary graphs never
        /// trigger the grow-and-copy path in DrawConnectionSpline; maxConnections mirrors the array
        /// length.
        /// </summary>
        public PaintHelper()
        {
            // Setup a bunch of initial connections for drawing
            nodeConnections = new NodeConnectionDefinition[connectionsStep];
            for (int i = 0; i < nodeConnections.Length; i++)
            {
                nodeConnections[i] = new NodeConnectionDefinition();
            }
            maxConnections = nodeConnections.Length;
        }

        // ##FONTS##
        static PaintHelper()
        {
            // Loads every .ttf under a Fonts folder beside the executing assembly, searching
            // subfolders too. Directory.GetFiles throws if that folder does not exist, and inside
            // a static constructor that surfaces as a TypeInitializationException the first time
            // PaintHelper is used.
            string fontPath = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + @"\Fonts\";
            PaintHelper.CustomFonts = new PrivateFontCollection();
            foreach (string file in Directory.GetFiles(fontPath, "*.ttf", SearchOption.AllDirectories))
            {
                // A file that fails to load is skipped silently, so one bad font file does not
                // stop the remaining fonts from loading.
                try
                {
                    PaintHelper.CustomFonts.AddFontFile(file);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Linear search for an exact, case-sensitive family name among the loaded private fonts;
        /// returns null when nothing matches, so callers must check before building a Font from it.
        /// </summary>
        public static FontFamily GetCustomFont(string name)
        {
            foreach (FontFamily family in PaintHelper.CustomFonts.Families)
                if (family.Name == name) return family;
            return null;
        }
        // ##/FONTS##

        // ##INIT##
        public void Initialize()
        { 
            // Must run once before any node is painted, because it builds the status icons and
            // both pen dictionaries. A second call throws ArgumentException, since Dictionary.Add
            // rejects the keys already present.
            GenerateHelpBitmaps();
            // Generate the IO Pens
            foreach (KeyValuePair<Type, Color> entry in TypeDictionary.IoColorDict)
            {
                double r = entry.Value.R;
                double g = entry.Value.G;
                double b = entry.Value.B;

                // The stroke pen to a darker color based on the fill color
                ioBorderPensDict.Add(entry.Key, new Pen(Color.FromArgb((int)(r * 0.25), (int)(r * 0.25), (int)(r * 0.25))));

                // The highlight pen should be a lighter color of the fill
                r *= 1.25;
                g *= 1.25;
                b *= 1.25;
                // Scaling by 1.25 can push a channel past 255, and Color.FromArgb throws
                // ArgumentException for such values. For example, a fill of (100, 200, 240) scales
                // to (125, 250, 300) and clamps to (125, 250, 255).
                r = r > 255 ? 255 : r;
                g = g > 255 ? 255 : g;
                b = b > 255 ? 255 : b;
                ioHighlightPensDict.Add(entry.Key, new Pen(Color.FromArgb((int)r, (int)g, (int)b)));
                // Six pixels wide, so the highlighted connection stands out clearly over the
                // normal 2-pixel spline.
                ioHighlightPensDict[entry.Key].Width = 6.0f;
            }

            // Setup connection pens
            splinePen.Width = 2;
            // The wide invisible stroke is what makes a connection easy to hit with the mouse.
            backConnectionsPen.Width = 10;
        }
        // ##/INIT##

        // ##CONNECTION DRAWING##
        public bool IsSplineHighlighted = false;
        /// <summary>
        /// Index of the connection last found under the cursor; DrawConnectionSpline compares it
        /// with connectionCounter to decide which curve to draw with the highlight pen.
        /// </summary>
        private int splineHiglightDefinition = 0;

        private void AddConnectionsStep()
        {
        }

        /// <summary>
        /// Call at the start of each frame, before any connection is drawn. Indices restart at 0,
        /// and the black clear gives every non-connection pixel blue 0, which SplineHighlight
        /// treats as empty. ResetTransform is needed because ScaleTransform multiplies onto the
        /// current transform, so without it the zoom would compound from frame to frame.
        /// </summary>
        public void ClearConnections()
        {
            connectionsGraphics.ResetTransform();
            connectionsGraphics.Clear(Color.Black);
            connectionCounter = 0;
        }

        /// <summary>
        /// Scales the picking surface so it lines up with a zoomed visible canvas. Because the
        /// scale multiplies the existing transform, call it once per frame after ClearConnections.
        /// </summary>
        public void SetScaleTransform(float x, float y)
        {
            connectionsGraphics.ScaleTransform(x, y);
        }

        /// <summary>
        /// Returns the slot for the last picked index. It is meaningful only while
        /// IsSplineHighlighted is true, and the slots are overwritten every frame as connections
        /// are redrawn.
        /// </summary>
        public NodeConnectionDefinition GetSelectedSpline()
        {
            return nodeConnections[splineHiglightDefinition];
        }

        /// <summary>
        /// Draws one visible connection, strokes the same curve into the picking image in its index
        /// colour, and records the endpoints in nodeConnections under that index.
        /// </summary>
        public void DrawConnectionSpline(Graphics g, NodeIO io1, NodeIO io2, Color color)
        {
            Point p1 = io1.Center;
            Point p2 = io2.Center;
            splinePen.Color = color;
            // Both control points sit at the horizontal midpoint and keep the y of their own end,
            // giving an S-shaped curve. For p1 = (100, 50) and p2 = (300, 80), offset is -100 and
            // the control points are (200, 50) and (200, 80).
            int offset = (p1.X - p2.X) / 2;                        
            // The picked index came from the previous frame's picking image, so the right curve
            // lights up only if connections are drawn in the same order every frame.
            if ((IsSplineHighlighted) && (splineHiglightDefinition == connectionCounter))
            {
                // The highlight pen is chosen by the value type of io1, the upstream IO.
                g.DrawBezier(ioHighlightPensDict[io1.ValueType], p1.X, p1.Y, p1.X - offset, p1.Y, p2.X + offset, p2.Y, p2.X, p2.Y);
            }
            else
            {
                g.DrawBezier(splinePen, p1.X, p1.Y, p1.X - offset, p1.Y, p2.X + offset, p2.Y, p2.X, p2.Y);
            }

            // Add spline back collor to spline drawin graphics
            if (connectionCounter >= maxConnections)
            {
                NodeConnectionDefinition[] temp = new NodeConnectionDefinition[nodeConnections.Length + connectionsStep];
                for (int i = 0; i < nodeConnections.Length; i++)
                {
                    temp[i] = nodeConnections[i];
                }
                for (int i = nodeConnections.Length; i < temp.Length; i++)
                {
                    temp[i] = new NodeConnectionDefinition();
                }
                maxConnections = temp.Length;
                nodeConnections = temp;
            }

            // On little-endian machines element 0 is the low byte of the index, so red holds bits
            // 0-7 and green bits 8-15; index 300 (0x012C) gives red 44 and green 1. Only these two
            // bytes go into the colour, so the image can tell 65536 indices apart. Blue 128 marks
            // the pixel as a connection.
            byte[] highByteThenLow = BitConverter.GetBytes(connectionCounter);
            backConnectionsPen.Color = Color.FromArgb(255, highByteThenLow[0], highByteThenLow[1], 128);
            // connectionsGraphics has smoothing turned off (see OnSizeChanged), so every pixel of
            // this stroke keeps the exact encoded colour; anti-aliased edges would blend colours
            // and decode to wrong indices.
            connectionsGraphics.DrawBezier(backConnectionsPen, p1.X, p1.Y, p1.X - offset, p1.Y, p2.X + offset, p2.Y, p2.X, p2.Y);

            // Save the connection definition
            nodeConnections[connectionCounter].id1 = io1.ID;
            nodeConnections[connectionCounter].id2 = io2.ID;
            nodeConnections[connectionCounter].p1x = p1.X;
            nodeConnections[connectionCounter].p1y = p1.Y;
            nodeConnections[connectionCounter].p2x = p2.X;
            nodeConnections[connectionCounter].p2y = p2.Y;
            connectionCounter++;

        }

        /// <summary>
        /// Preview curve drawn while the user drags a new connection from a socket; it uses the
        /// same control-point shape but is neither numbered nor written to the picking image.
        /// </summary>
        public void DrawConnectingSpline(Graphics g, Point p1, Point p2, NodeIO io)
        {
            // Throws KeyNotFoundException if the IO's value type has no entry in IoColorDict.
            splinePen.Color = TypeDictionary.IoColorDict[io.ValueType];
            int offset = (p1.X - p2.X) / 2;
            g.DrawBezier(splinePen, p1.X, p1.Y, p1.X - offset, p1.Y, p2.X + offset, p2.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// Updates IsSplineHighlighted and splineHiglightDefinition from the picking pixel under
        /// location, and returns true when the highlight state changed and a repaint is needed.
        /// </summary>
        public bool SplineHighlight(Point location)
        {
            // Keeps GetPixel inside the bitmap; the last row and column are excluded as well. A
            // point outside this range clears the highlight and returns false.
            if (location.X > -1 && location.Y > -1 && location.X < connectionsImage.Width - 1 && location.Y < connectionsImage.Height - 1)
            {
                Color colorPoint = connectionsImage.GetPixel(location.X, location.Y);
                bool oldHighlight = IsSplineHighlighted;
                // Any non-zero blue means a connection stroke, since ClearConnections leaves blue
                // at 0 and the connection pen always sets blue to 128.
                if (colorPoint.B > 0)
                {
                    IsSplineHighlighted = true;
                    byte[] bytes = new byte[2];
                    bytes[0] = colorPoint.R;
                    bytes[1] = colorPoint.G;
                    // Rebuilds the index from red (low byte) and green (high byte); red 44 and
                    // green 1 give 300.
                    ushort def = BitConverter.ToUInt16(bytes, 0);
                    // Possible results: no highlight before gives true; the same connection still
                    // under the cursor gives false; a different connection replacing the old one
                    // is treated as new and gives true.
                    if ((oldHighlight) && (def != splineHiglightDefinition))
                    {
                        oldHighlight = false;
                    }
                    splineHiglightDefinition = def;
                    return oldHighlight == false;
                }
                else
                {
                    // Cursor over empty space: returns true only if a highlight existed and has
                    // just been removed.
                    IsSplineHighlighted = false;
                    return oldHighlight;
                }
            }
            IsSplineHighlighted = false;
            return false;
        }
        // ##/CONNECTION DRAWING##


        // ##BITMAP GENERATION##
        private void GenerateHelpBitmaps()
        {
            // Status icons for standard (12x12) and micro (35x35) nodes are prebuilt from the
            // status colours; the painting code only blits them.
            standardStatusIdleBitmap = DrawStatusIcon(nodeStatusColorIdle);
            standardStatusRunningBitmap = DrawStatusIcon(nodeStatusColorRunning);
            standardStatusErrorBitmap = DrawStatusIcon(nodeStatusColorException);
            standardStatusReadyBitmap = DrawStatusIcon(nodeStatusColorReady);
            standardStatusReadyGarbageCollecteBitmap = DrawStatusIcon(nodeStatusColorGarbageCollectedReady);
            standardStatusNotReadyBitmap = DrawStatusIcon(nodeStatusColorNotReady);
            standardRuntimeMessageIndicatorBitmap = DrawStatusIconMessage(nodeRuntimeMessageIndicatorColor);
            microStatusErrorBitmap = DrawStatusIconMicro(nodeStatusColorException);
            microStatusReadyBitmap = DrawStatusIconMicro(nodeStatusColorReady);
            microStatusReadyGarbageCollectedBitmap = DrawStatusIconMicro(nodeStatusColorGarbageCollectedReady);
            microStatusNotReadyBitmap = DrawStatusIconMicro(nodeStatusColorNotReady);

            // Generate the buttonPlayBitmap
            buttonPlayBitmap = new Bitmap(11, 12, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(buttonPlayBitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillPolygon(nodeTextBrushShadow, new Point[] { new Point(1, 1), new Point(11, 6), new Point(1, 12) });
                g.FillPolygon(nodeTextBrush, new Point[] { new Point(0, 0), new Point(10, 5), new Point(0, 11) });
            }

            // Generate the buttonStopBitmap
            buttonStopBitmap = new Bitmap(11, 12, PixelFormat.Format32bppPArgb);
            // Two 4x10 bars, each with a one-pixel shadow drawn first.
            using (Graphics g = Graphics.FromImage(buttonStopBitmap))
            {
                g.FillRectangle(nodeTextBrushShadow, new Rectangle(7, 2, 4, 10));
                g.FillRectangle(nodeTextBrush, new Rectangle(6, 1, 4, 10));
                g.FillRectangle(nodeTextBrushShadow, new Rectangle(1, 2, 4, 10));
                g.FillRectangle(nodeTextBrush, new Rectangle(0, 1, 4, 10));
            }

            // Generate the pluginBitmap
            pluginDebugStampBitmap = new Bitmap(Resources.bug);
            pluginDebugStampBitmap = SetImageOpacity(pluginDebugStampBitmap, 0.5f);

            // Both stamps start as 16x16 canvases. The resource images are rotated 90 degrees
            // clockwise before being composed onto them.
            pluginStampBitmap = new Bitmap(16, 16);
            pluginDebugStampBitmap = new Bitmap(16, 16);
            Bitmap light = new Bitmap(Resources.pluginlight);
            Bitmap shadow = new Bitmap(Resources.pluginshadow);
            Bitmap debug = new Bitmap(Resources.bug);
            light.RotateFlip(RotateFlipType.Rotate90FlipNone);
            shadow.RotateFlip(RotateFlipType.Rotate90FlipNone);
            debug.RotateFlip(RotateFlipType.Rotate90FlipNone);
            using (Graphics g = Graphics.FromImage(pluginStampBitmap))
            {
                // The shadow image is drawn twice at the same offset so its alpha stacks and the
                // shadow looks darker; the light or bug icon then goes on top at (0, 0).
                g.DrawImageUnscaled(shadow, 1, 1);
                g.DrawImageUnscaled(shadow, 1, 1);
                g.DrawImageUnscaled(light, 0, 0);
            }
            using (Graphics g = Graphics.FromImage(pluginDebugStampBitmap))
            {
                g.DrawImageUnscaled(shadow, 1, 1);
                g.DrawImageUnscaled(shadow, 1, 1);
                g.DrawImageUnscaled(debug, 0, 0);
            }
            // Only the plain plugin stamp is faded to half opacity; the debug stamp keeps full
            // opacity.
            pluginStampBitmap = SetImageOpacity(pluginStampBitmap, 0.5f);
        }

        /// <summary>
        /// Returns a new bitmap of the same size with every pixel's alpha scaled by opacity: in the
        /// identity ColorMatrix, Matrix33 is the alpha factor, so 0.5 turns alpha 200 into 100. The
        /// input bitmap is left undisposed.
        /// </summary>
        public Bitmap SetImageOpacity(Bitmap image, float opacity)
        {
            //create a Bitmap the size of the image provided  
            Bitmap bmp = new Bitmap(image.Width, image.Height);

            //create a graphics object from the image  
            using (Graphics gfx = Graphics.FromImage(bmp))
            {
                //create a color matrix object  
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix33 = opacity;
                //create image attributes  
                ImageAttributes attributes = new ImageAttributes();
                //set the color(opacity) of the image  
                attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                //now draw the image  
                gfx.DrawImage(image, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width,
                    image.Height, GraphicsUnit.Pixel, attributes);
            }

            return bmp;
        }

        /// <summary>
        /// Anti-aliased 34-pixel disc on a 35x35 canvas, with no outline.
        /// </summary>
        private Bitmap DrawStatusIconMicro(Color color)
        {
            Bitmap bitmap = new Bitmap(35, 35, PixelFormat.Format32bppPArgb);
            SolidBrush brush = new SolidBrush(color);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillEllipse(brush, 0, 0, 34, 34);
            }
            return bitmap;
        }

        /// <summary>
        /// Draws an 8x8 disc at (2, 2) on a 12x12 canvas; the margin leaves room for the
        /// anti-aliased outline. The outline alpha is 50 + brightness x 130, so lighter fills get
        /// darker rims: LightGreen (144, 238, 144) has brightness of about 0.749, giving alpha 147.
        /// </summary>
        private Bitmap DrawStatusIcon(Color color)
        {
            Bitmap bitmap = new Bitmap(nodeStatusIconRect.Width + 4, nodeStatusIconRect.Height + 4, PixelFormat.Format32bppPArgb);
            SolidBrush brush = new SolidBrush(color);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillEllipse(brush, 2, 2, nodeStatusIconRect.Width, nodeStatusIconRect.Height);
                Pen borderPen = new Pen(Color.FromArgb(50 + (int)(brush.Color.GetBrightness() * 130), 0, 0, 0));
                g.DrawEllipse(borderPen, 2, 2, nodeStatusIconRect.Width, nodeStatusIconRect.Width);
            }
            return bitmap;
        }

        /// <summary>
        /// A 4x4 dot at (4, 4) on the same 12x12 canvas. Its centre (6, 6) matches the centre of
        /// the status disc, so drawing both at the same point puts the dot in the middle of the
        /// status icon.
        /// </summary>
        private Bitmap DrawStatusIconMessage(Color messageColor)
        {
            Bitmap bitmap = new Bitmap(nodeStatusIconRect.Width + 4, nodeStatusIconRect.Height + 4, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillEllipse(new SolidBrush(messageColor), 4, 4, nodeStatusIconRect.Width - 4, nodeStatusIconRect.Height - 4);
            }
            return bitmap;
        }

        /// <summary>
        /// Recreates the picking bitmap at the new canvas size; zero or negative sizes are ignored
        /// and the old bitmap stays. The settings below turn off anti-aliasing and smoothing so the
        /// encoded connection colours survive exactly.
        /// </summary>
        public void OnSizeChanged(int width, int height)
        {
            if (width > 0 && height > 0)
            {
                // Connections Graphics
                Bitmap bitmap = new Bitmap(width, height);
                connectionsGraphics = Graphics.FromImage(bitmap);
                if (connectionsImage != null)
                {
                    connectionsImage.Dispose();
                }
                connectionsImage = bitmap;
                connectionsGraphics.CompositingQuality = CompositingQuality.HighSpeed;
                connectionsGraphics.SmoothingMode = SmoothingMode.None;
                connectionsGraphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;
                connectionsGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            }
        }

        /// <summary>
        /// Translucent fill first, then the border on top, in the rectangle's own canvas
        /// coordinates.
        /// </summary>
        public void DrawMultiSelectRect(Graphics g, Rectangle rect)
        {
            g.FillRectangle(multiselectRectBackground, rect);
            g.DrawRectangle(multiselectRectBorder, rect);
        }

        /// <summary>
        /// Same layout as GenerateBitmapStandard plus a plugin or debug stamp. Text positions are
        /// converted from canvas to bitmap coordinates by subtracting the node's BoundingBox origin
        /// from each IO box.
        /// </summary>
        private void GenerateBitmapPlugin(Node node)
        {
            node.BitmapBase = new Bitmap(node.BoundingBox.Width, node.BoundingBox.Height, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(node.BitmapBase))
            {
                DrawRoundedRectangle(g, node.BoundingBox, nodeCornerSize, node.EdgePen, node.FillColor);
                g.DrawString(node.Name, nodeFontTitle, nodeTextBrushShadow, 7, 5);
                g.DrawString(node.Name, nodeFontTitle, nodeTextBrush, 6, 4);

                // Draw input names
                foreach (NodeIO io in node.Inputs.Values)
                {
                    // Input labels start 11 pixels right of the socket's left edge; the shadow
                    // copy is offset by one more pixel right and down.
                    g.DrawString(io.Name, nodeIoFontTitle, nodeTextBrushShadow,
                        new Point(io.BoundingBox.X - node.BoundingBox.X + 12, io.BoundingBox.Y - node.BoundingBox.Y + nodeIoTextVerticalOffset + 1));
                    g.DrawString(io.Name, nodeIoFontTitle, nodeTextBrush,
                        new Point(io.BoundingBox.X - node.BoundingBox.X + 11, io.BoundingBox.Y - node.BoundingBox.Y + nodeIoTextVerticalOffset));
                }

                // Draw output names
                foreach (NodeIO io in node.Outputs.Values)
                {
                    // Output labels are right-aligned: the measured width is subtracted so the
                    // text ends about 2 pixels left of the socket box.
                    SizeF s = g.MeasureString(io.Name, nodeIoFontTitle);
                    g.DrawString(io.Name, nodeIoFontTitle, nodeTextBrushShadow,
                        new Point(io.BoundingBox.X - node.BoundingBox.X - 1 - (int)Math.Round(s.Width), io.BoundingBox.Y - node.BoundingBox.Y + nodeIoTextVerticalOffset + 1));
                    g.DrawString(io.Name, nodeIoFontTitle, nodeTextBrush,
                        new Point(io.BoundingBox.X - node.BoundingBox.X - 2 - (int)Math.Round(s.Width), io.BoundingBox.Y - node.BoundingBox.Y + nodeIoTextVerticalOffset));

                }

                // Draw description
                if (node.Description.Length > 0)
                {
                    g.DrawString(node.Description, nodeFontDescription, nodeTextBrushShadow, 10, 22);
                    g.DrawString(node.Description, nodeFontDescription, nodeTextBrush, 9, 21);
                }

                // Draw debug icon
                if (node.GetSetting<bool>("Debug"))
                {
                    // Stamp placed 21 pixels in from the right edge and 18 up from the bottom, in
                    // bitmap coordinates.
                    g.DrawImageUnscaled(pluginDebugStampBitmap, node.BoundingBox.Right - 21 - node.BoundingBox.X, node.BoundingBox.Bottom - 18 - node.BoundingBox.Y);
                }
                else
                {
                    g.DrawImageUnscaled(pluginStampBitmap, node.BoundingBox.Right - 21 - node.BoundingBox.X, node.BoundingBox.Bottom - 18 - node.BoundingBox.Y);
                }
            }
            // Generate Drop shadow
            Rectangle r = new Rectangle(0, 0, node.BoundingBox.Width + dropShadowSize * 2, node.BoundingBox.Height + dropShadowSize * 2);
            // The shadow canvas is dropShadowSize larger on every side: a 120x80 node gets a
            // 128x88 shadow, which PaintNodeDropShadow draws at the node's origin minus 4.
            node.BitmapDropShadow = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(node.BitmapDropShadow))
            {
                // Cleared to fully transparent so that only the gradient fill shows outside the
                // node.
                g.Clear(Color.FromArgb(0, 0, 0, 0));
                DrawRoundedDropShadow(g, r, nodeCornerSize, Color.FromArgb(80, 0, 0, 0));
            }
        }

        /// <summary>
        /// Builds the body of Normal, MachineLearning, Import and Export nodes: rounded rectangle,
        /// title with shadow, IO labels and the optional description. The description sits at y 21,
        /// which is why UpdateNormalBounds adds 13 pixels of height when a description exists.
        /// </summary>
        private void GenerateBitmapStandard(Node node)
        {
            node.BitmapBase = new Bitmap(node.BoundingBox.Width, node.BoundingBox.Height, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(node.BitmapBase))
            {
                DrawRoundedRectangle(g, node.BoundingBox, nodeCornerSize, node.EdgePen, node.FillColor);
                g.DrawString(node.Name, nodeFontTitle, nodeTextBrushShadow, 7, 5);
                g.DrawString(node.Name, nodeFontTitle, nodeTextBrush, 6, 4);

                // Draw input names
                foreach (NodeIO io in node.Inputs.Values)
                {
                    g.DrawString(io.Name, nodeIoFontTitle, nodeTextBrushShadow,
                        new Point(io.BoundingBox.X - node.BoundingBox.X + 12, io.BoundingBox.Y - node.BoundingBox.Y + nodeIoTextVerticalOffset + 1));
                    g.DrawString(io.Name, nodeIoFontTitle, nodeTextBrush,
                        new Point(io.BoundingBox.X - node.BoundingBox.X + 11, io.BoundingBox.Y - node.BoundingBox.Y + nodeIoTextVerticalOffset));
                }

                // Draw output names
                foreach (NodeIO io in node.Outputs.Values)
                {
                    SizeF s = g.MeasureString(io.Name, nodeIoFontTitle);
                    g.DrawString(io.Name, nodeIoFontTitle, nodeTextBrushShadow,
                        new Point(io.BoundingBox.X - node.BoundingBox.X - 1 - (int)Math.Round(s.Width), io.BoundingBox.Y - node.BoundingBox.Y + nodeIoTextVerticalOffset + 1));
                    g.DrawString(io.Name, nodeIoFontTitle, nodeTextBrush,
                        new Point(io.BoundingBox.X - node.BoundingBox.X - 2 - (int)Math.Round(s.Width), io.BoundingBox.Y - node.BoundingBox.Y + nodeIoTextVerticalOffset));

                }

                // Draw description
                if (node.Description.Length > 0)
                {
                    g.DrawString(node.Description, nodeFontDescription, nodeTextBrushShadow, 10, 22);
                    g.DrawString(node.Description, nodeFontDescription, nodeTextBrush, 9, 21);
                }

            }
            // Generate Drop shadow
            Rectangle r = new Rectangle(0, 0, node.BoundingBox.Width + dropShadowSize * 2, node.BoundingBox.Height + dropShadowSize * 2);
            node.BitmapDropShadow = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(node.BitmapDropShadow))
            {
                g.Clear(Color.FromArgb(0, 0, 0, 0));
                DrawRoundedDropShadow(g, r, nodeCornerSize, Color.FromArgb(80, 0, 0, 0));
            }

        }
        /// <summary>
        /// The canvas is 5 pixels larger than the node, and PaintNodeNormal, PaintNodeRepeater and
        /// PaintNodeMicro draw it 2 pixels up and left. For non-micro nodes the inflated rectangle
        /// only sets the size, since DrawRoundedSelectionRectangle moves it to the origin: a 120x80
        /// node inflates to 128x88 and shrinks to a 122x82 outline inside the 125x85 canvas.
        /// </summary>
        private void GenerateBitmapSelected(Node node)
        {
            node.BitmapSelected = new Bitmap(node.BoundingBox.Width + 5, node.BoundingBox.Height + 5, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(node.BitmapSelected))
            {
                if (node.NodeType == Node.NodeTypes.Micro)
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // Micro nodes get a filled disc in the selection colour; PaintNodeMicro draws
                    // their body over it, leaving a coloured ring. Returning inside the using
                    // block still disposes the Graphics.
                    g.FillEllipse(new SolidBrush(node.SelectedColor), 0, 0, node.BitmapSelected.Width - 1, node.BitmapSelected.Height - 1);
                    return;
                }
                Rectangle r = Rectangle.Inflate(node.BoundingBox, 4, 4);
                DrawRoundedSelectionRectangle(g, r, nodeCornerSize, node.SelectedColor);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a value type missing from IoColorDict.
        /// </summary>
        public Color GetIOFillColor(NodeIO io)
        {
            return TypeDictionary.IoColorDict[io.ValueType];
        }

        /// <summary>
        /// Reads the border pen built by Initialize, so it throws until Initialize has run or for
        /// an unknown value type.
        /// </summary>
        public Color GetIOStrokeColor(NodeIO io)
        {
            return ioBorderPensDict[io.ValueType].Color;
        }

        /// <summary>
        /// The repeater body shows its description as a title. BitmapSimple is a compact pill with
        /// the description and a dot at each end; PaintNodeRepeater draws it beside each input that
        /// the repeater alone feeds. The shadow here is faint (alpha 30).
        /// </summary>
        private void GenerateBitmapRepeater(Node node)
        {
            node.BitmapBase = new Bitmap(node.BoundingBox.Width, node.BoundingBox.Height, PixelFormat.Format32bppPArgb);

            Rectangle r;
            // The base
            using (Graphics g = Graphics.FromImage(node.BitmapBase))
            {
                DrawRoundedRectangle(g, node.BoundingBox, nodeCornerSize, node.EdgePen, node.FillColor);
                g.DrawString(node.Description, nodeFontTitle, nodeTextBrushShadow, 10, 5);
                g.DrawString(node.Description, nodeFontTitle, nodeTextBrush, 9, 4);
                // Measured in the IO font because the pill draws its text in that font: the pill
                // is 24 pixels wider than the text and 15 pixels tall.
                SizeF sS = g.MeasureString(node.Description, nodeIoFontTitle);
                // The simple representation
                node.BitmapSimple = new Bitmap((int)sS.Width + 24, 15, PixelFormat.Format32bppPArgb);
            }
            using (Graphics g = Graphics.FromImage(node.BitmapSimple))
            {
                Rectangle rSimple = new Rectangle(0, 0, node.BitmapSimple.Width, node.BitmapSimple.Height);
                DrawRoundedRectangle(g, rSimple, 15, node.EdgePen, node.FillColor);
                g.DrawString(node.Description, nodeIoFontTitle, nodeTextBrushShadow, 12, 1);
                g.DrawString(node.Description, nodeIoFontTitle, nodeTextBrush, 11, 0);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Both end dots are coloured by the first output's type; a repeater with no
                // outputs makes First() throw InvalidOperationException.
                g.FillEllipse(new SolidBrush(TypeDictionary.IoColorDict[node.Outputs.First().Value.ValueType]), 3, 3, 7, 7);
                g.DrawEllipse(ioBorderPensDict[node.Outputs.First().Value.ValueType], 3, 3, 7, 7);
                g.FillEllipse(new SolidBrush(TypeDictionary.IoColorDict[node.Outputs.First().Value.ValueType]),
                    node.BitmapSimple.Width - 12, 3, 7, 7);
                g.DrawEllipse(ioBorderPensDict[node.Outputs.First().Value.ValueType], node.BitmapSimple.Width - 12, 3, 7, 7);
            }

            // Generate Drop shadow
            r = new Rectangle(0, 0, node.BoundingBox.Width + dropShadowSize * 2, node.BoundingBox.Height + dropShadowSize * 2);
            node.BitmapDropShadow = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(node.BitmapDropShadow))
            {
                g.Clear(Color.FromArgb(0, 0, 0, 0));
                DrawRoundedDropShadow(g, r, nodeCornerSize, Color.FromArgb(30, 0, 0, 0));
            }
        }

        /// <summary>
        /// Text by output type: a double uses four significant digits (3.14159 becomes "3.142",
        /// 12345.6 becomes "1.235E+04"); strings and DataElement column names are cut to 13
        /// characters; a bool becomes "1" or "0". A null value shows "0" for double and bool and
        /// "###" for the others, and any other type shows an empty string.
        /// </summary>
        private void GenerateBitmapValue(Node node)
        {
            node.BitmapBase = new Bitmap(node.BoundingBox.Width, node.BoundingBox.Height, PixelFormat.Format32bppPArgb);

            // Determine the text for this value
            string valueString = "";
            if (node.Outputs.Values.ElementAt(0).ValueType == typeof(double))
            {
                if (!node.Outputs.Values.ElementAt(0).IsNullValue()) 
                { 
                    valueString = FormatNumberString(node.Outputs.Values.ElementAt(0).GetValue<double>(), 4);
                }
                else
                {
                    valueString = FormatNumberString(0, 4);
                }
            }
            else if (node.Outputs.Values.ElementAt(0).ValueType == typeof(string))
            {
                if (!node.Outputs.Values.ElementAt(0).IsNullValue()) {
                    valueString = node.Outputs.Values.ElementAt(0).GetValue<string>();
                    // Cut to 13 characters so the text fits the 80-pixel width that
                    // UpdateValueBounds gives string and DataElement nodes.
                    if (valueString.Length > 13)
                        valueString = valueString.Substring(0, 13);
                }
                else
                {
                    valueString = "###";
                }
            }
            else if (node.Outputs.Values.ElementAt(0).ValueType == typeof(bool))
            {
                if (!node.Outputs.Values.ElementAt(0).IsNullValue()) {
                    valueString = node.Outputs.Values.ElementAt(0).GetValue<bool>() ? "1" : "0";
                }
                else
                {
                    valueString = "0";
                }
            }
            else if (node.Outputs.Values.ElementAt(0).ValueType == typeof(Core.Types.DataElement))
            {
                if (!node.Outputs.Values.ElementAt(0).IsNullValue()) {
                    valueString = node.Outputs.Values.ElementAt(0).GetValue<Core.Types.DataElement>().ColumnName;
                    if (valueString.Length > 13)
                        valueString = valueString.Substring(0, 13);
                }
                else
                {
                    valueString = "###";
                }
            }
            // The base with operator symbol
            if (node.Description.Length > 0)
            {
                // The operator bitmap is built only while it is null, so an existing one is reused
                // as is. The node's base image is rebuilt on every call so that the current value
                // text is redrawn.
                if (node.BitmapValueOperator == null)
                {
                    int extraOffset = 0;
                    SizeF txtSize;
                    Rectangle rOperator;
                    using (Graphics g = Graphics.FromImage(node.BitmapBase))
                    {
                        // Calculate the size of the text
                        txtSize = g.MeasureString(node.Description, nodeValueFont);
                        // Short operator text is padded to minValueOperatorWidth and centred with
                        // extraOffset: a 2-pixel measurement gives extraOffset 2 and a width of 6.
                        if (txtSize.Width < minValueOperatorWidth)
                        {
                            extraOffset = (int)((minValueOperatorWidth - txtSize.Width) / 2f);
                            txtSize.Width = minValueOperatorWidth;
                        }
                        // The same width UpdateValueBounds added to the node (text width plus
                        // valueOperatorWidth), so subtracting it from BitmapBase.Width leaves
                        // exactly the value area.
                        int w = (int)txtSize.Width + valueOperatorWidth;
                        node.BitmapValueOperator = new Bitmap(w, node.BitmapBase.Height, PixelFormat.Format32bppPArgb);
                        rOperator = new Rectangle(0, 0, w, node.BitmapBase.Height);
                    }

                    using (Graphics g = Graphics.FromImage(node.BitmapValueOperator))
                    {
                        Color c;
                        // The operator box is tinted by the first input's type when there is one,
                        // otherwise by the output type.
                        if (node.Inputs.Count > 0)
                        {
                            c = TypeDictionary.IoColorDict[node.Inputs.Values.ElementAt(0).ValueType];
                        }
                        else
                        {
                            c = TypeDictionary.IoColorDict[node.Outputs.Values.ElementAt(0).ValueType];
                        }
                        Color colFill = Color.FromArgb(20, c.R, c.G, c.B);
                        Color colStroke = Color.FromArgb(60, c.R, c.G, c.B);                        
                        // Drawing the same translucent rectangle twice stacks its alpha, so the
                        // fill (alpha 20) ends up noticeably stronger than a single pass.
                        DrawRoundedRectangle(g, rOperator, 6, new Pen(colStroke), colFill);
                        DrawRoundedRectangle(g, rOperator, 6, new Pen(colStroke), colFill);                        
                        // Centres the text in the operator box: a 26-pixel box with 16-pixel text
                        // gives spacer 13 - 8 + 1 = 6, and the text is drawn at 5 plus any
                        // extraOffset.
                        int spacer = (int)(rOperator.Width / 2 - txtSize.Width / 2f) + 1;
                        g.DrawString(node.Description, nodeValueFont, nodeTextBrush, spacer - 1 + extraOffset, 1);
                    }
                }
                // The base with the value
                if (node.BitmapValue == null)
                {
                    // For a double node whose operator measures 12 pixels, the node is 60 + 12 +
                    // 10 = 82 wide, the operator 22 and the value area 60.
                    Rectangle rValue = new Rectangle(0, 0, node.BitmapBase.Width - node.BitmapValueOperator.Width, node.BitmapBase.Height);
                    node.BitmapValue = new Bitmap(node.BitmapBase.Width - node.BitmapValueOperator.Width, node.BitmapBase.Height, PixelFormat.Format32bppPArgb);
                    using (Graphics g = Graphics.FromImage(node.BitmapValue))
                    {
                        Color c = TypeDictionary.IoColorDict[node.Outputs.Values.ElementAt(0).ValueType];
                        Color colFill = Color.FromArgb(20, c.R, c.G, c.B);
                        Color colStroke = Color.FromArgb(60, c.R, c.G, c.B);
                        DrawRoundedRectangle(g, rValue, 6, new Pen(colStroke), colFill);
                        DrawRoundedRectangle(g, rValue, 6, new Pen(colStroke), colFill);
                    }
                }
                using (Graphics g = Graphics.FromImage(node.BitmapBase))
                {
                    g.DrawImageUnscaled(node.BitmapValueOperator, 0, 0);
                    g.DrawImage(node.BitmapValue, node.BitmapValueOperator.Width, 0);
                    SizeF txtSizeValue = g.MeasureString(valueString, nodeValueFont);
                    // Centres the value text inside the value area, then shifts it right by the
                    // operator width so it lands to the right of the operator.
                    int spacerValue = (int)(node.BitmapValue.Width / 2 - txtSizeValue.Width / 2f) + node.BitmapValueOperator.Width + 1;
                    // Only a Ready node shows its value in the normal light colour; any other
                    // status uses the error brush to mark the value as not current.
                    if (node.Status == Node.NodeStatus.Ready)
                    {
                        g.DrawString(valueString, nodeValueFont, nodeTextBrush, spacerValue - 1, 1);
                    }
                    else
                    {
                        g.DrawString(valueString, nodeValueFont, nodeTextBrushError, spacerValue - 1, 1);
                    }
                }
            }
            else
            {
                // The base
                using (Graphics g = Graphics.FromImage(node.BitmapBase))
                {
                    Color c = TypeDictionary.IoColorDict[node.Outputs.Values.ElementAt(0).ValueType];
                    Color colFill = Color.FromArgb(20, c.R, c.G, c.B);
                    Color colStroke = Color.FromArgb(60, c.R, c.G, c.B);
                    // Without an operator the whole node is a single value box;
                    // DrawRoundedRectangle moves the rectangle to the bitmap origin.
                    DrawRoundedRectangle(g, node.BoundingBox, 6, new Pen(colStroke), colFill);
                    DrawRoundedRectangle(g, node.BoundingBox, 6, new Pen(colStroke), colFill);
                    SizeF txtSize = g.MeasureString(valueString, nodeValueFont);
                    int spacer = (int)(node.BoundingBox.Width / 2 - txtSize.Width / 2f) + 1;

                    if (node.Status == Node.NodeStatus.Ready)
                    {
                        g.DrawString(valueString, nodeValueFont, nodeTextBrush, spacer - 1, 1);
                    }
                    else
                    {
                        g.DrawString(valueString, nodeValueFont, nodeTextBrushError, spacer - 1, 1);
                    }
                }
            }

            // Generate Drop shadow
            Rectangle dr = new Rectangle(0, 0, node.BoundingBox.Width + dropShadowSize * 2, node.BoundingBox.Height + dropShadowSize * 2);
            // The shadow canvas is allocated here but filled only after BitmapSimple is built.
            node.BitmapDropShadow = new Bitmap(dr.Width, dr.Height, PixelFormat.Format32bppPArgb);

            // Generate a simple representation
            node.BitmapSimple = new Bitmap(node.BitmapBase);
            using (Graphics g = Graphics.FromImage(node.BitmapSimple))
            {
                // Generate Red error sections
                Color col = Color.Red;
                DrawRoundedRectangle(g, node.BoundingBox, 6, new Pen(Color.FromArgb(80, col.R, col.G, col.B)), Color.FromArgb(40, col.R, col.G, col.B));
                DrawRoundedRectangle(g, node.BoundingBox, 6, new Pen(Color.FromArgb(80, col.R, col.G, col.B)), Color.FromArgb(40, col.R, col.G, col.B));
            }
            using (Graphics g = Graphics.FromImage(node.BitmapDropShadow))
            {
                g.Clear(Color.FromArgb(0, 0, 0, 0));
                // Corner size 6 matches the value box corners rather than the larger node corner.
                DrawRoundedDropShadow(g, dr, 6, Color.FromArgb(30, 0, 0, 0));
            }
        }

        /// <summary>
        /// Builds a standalone picture of the node, with its sockets, in a new bitmap sized to
        /// InflatedBoundingBox. SetLocation is given an offset that centres the node's BoundingBox
        /// in that bitmap: a 120x80 node inflated to 140x100 gets (10, 10).
        /// </summary>
        public Bitmap GenerateIcon(Node node)
        {
            UpdateBounds(node);
            GenerateBitmaps(node);

            if (node.NodeType == Node.NodeTypes.Value)
            {
                node.InflatedBoundingBox.Inflate(10, 0);
            }

            Bitmap bmp = new Bitmap(node.InflatedBoundingBox.Width, node.InflatedBoundingBox.Height);
            node.SetLocation((bmp.Width - node.BoundingBox.Width) / 2, (bmp.Height - node.BoundingBox.Height) / 2);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                
                // ValueNode transparent fix hack
                if (node.NodeType == Node.NodeTypes.Value)
                {
                    // Composites the translucent value body over an opaque (38, 38, 38)
                    // background, then writes back every pixel whose result differs from that
                    // grey. The translucent fill becomes opaque as it would look on that
                    // background, while pixels that stay exactly grey keep their original value in
                    // BitmapBase.
                    Bitmap b = new Bitmap(node.BitmapBase.Width, node.BitmapBase.Height);
                    using (Graphics gg = Graphics.FromImage(b))
                    {
                        gg.Clear(Color.FromArgb(38, 38, 38));
                        gg.DrawImageUnscaled(node.BitmapBase, 0, 0);
                        Color col = Color.Black;
                        for (int x = 0; x < node.BitmapBase.Width; x++)
                        {
                            for (int y = 0; y < node.BitmapBase.Height; y++)
                            {
                                col = b.GetPixel(x, y);
                                if ((col.R != 38) || (col.G != 38) || (col.B != 38))
                                {
                                    node.BitmapBase.SetPixel(x, y, col);
                                }
                            }
                        }
                    }
                }
                // Sockets are painted after the body so that they overlap its edge.
                g.DrawImageUnscaled(node.BitmapBase, node.BoundingBox.Location);
                foreach (NodeIO io in node.Inputs.Values)
                {
                    PaintNodeIo(io, g);
                }
                foreach (NodeIO io in node.Outputs.Values)
                {
                    PaintNodeIo(io, g);
                }
            }
            return bmp;
        }

        /// <summary>
        /// Rebuilds every cached bitmap for the node's type after disposing the old ones. Sizes and
        /// socket positions come from BoundingBox and the IO boxes, so UpdateBounds must run first.
        /// A node type missing from the switch gets no body bitmap but still gets a selection
        /// bitmap.
        /// </summary>
        public void GenerateBitmaps(Node node)
        {
            node.DisposeBitmaps();
            switch (node.NodeType)
            {
                case Node.NodeTypes.Normal:
                    GenerateBitmapStandard(node);
                    GenerateIOBitmaps(node);
                    break;

                case Node.NodeTypes.MachineLearning:
                    GenerateBitmapStandard(node);
                    GenerateIOBitmaps(node);
                    break;

                case Node.NodeTypes.Plugin:
                    GenerateBitmapPlugin(node);
                    GenerateIOBitmaps(node);
                    break;

                case Node.NodeTypes.Export:
                    GenerateBitmapStandard(node);
                    GenerateIOBitmaps(node);
                    break;

                case Node.NodeTypes.Import:
                    GenerateBitmapStandard(node);
                    GenerateIOBitmaps(node);
                    break;

                case Node.NodeTypes.Repeater:
                    GenerateBitmapRepeater(node);
                    GenerateIOBitmaps(node);
                    break;

                case Node.NodeTypes.Micro:
                    GenerateBitmapMicro(node);
                    GenerateIOBitmaps(node);
                    break;

                case Node.NodeTypes.Value:
                    GenerateBitmapValue(node);
                    GenerateIOBitmaps(node);
                    break;

            }

            // The selection bitmap is built for every node type, after the body, because it
            // depends only on BoundingBox and SelectedColor.
            GenerateBitmapSelected(node);

        }

        /// <summary>
        /// SetupMicroIcon runs first because the icon it prepares is drawn into the body. The body
        /// canvas is one pixel larger than the 30x30 node so that the anti-aliased ellipse edge is
        /// not clipped.
        /// </summary>
        private void GenerateBitmapMicro(Node node)
        {
            node.SetupMicroIcon();
            node.BitmapBase = new Bitmap(node.BoundingBox.Width + 1, node.BoundingBox.Height + 1, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(node.BitmapBase))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillEllipse(new SolidBrush(node.FillColor), 0, 0,
                    node.BoundingBox.Width, node.BoundingBox.Height);
                g.DrawEllipse(node.EdgePen, 0, 0,
                    node.BoundingBox.Width, node.BoundingBox.Height);
                g.DrawImageUnscaled(node.BitmapMicroIcon, 0, -1);
            }

            // Generate drop shadow
            Rectangle r = new Rectangle(0, 0, node.BoundingBox.Width + dropShadowSize * 2, node.BoundingBox.Height + dropShadowSize * 2);
            node.BitmapDropShadow = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(node.BitmapDropShadow))
            {
                // Elliptical shadow: the gradient keeps alpha 50 across the inner 70 percent
                // (FocusScales) and fades to transparent at the ellipse edge; a 30x30 node gets a
                // 38x38 shadow.
                System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
                gp.AddEllipse(r);
                gp.CloseAllFigures();
                System.Drawing.Drawing2D.PathGradientBrush pthGrBrush = new System.Drawing.Drawing2D.PathGradientBrush(gp);
                pthGrBrush.CenterColor = Color.FromArgb(50, 0, 0, 0);
                Color[] colors = { Color.FromArgb(0, 0, 0, 0) };
                pthGrBrush.SurroundColors = colors;
                pthGrBrush.FocusScales = new PointF(0.7f, 0.7f);
                pthGrBrush.CenterPoint = new PointF(r.Width / 2f, r.Height / 2f);
                g.FillPath(pthGrBrush, gp);
            }
        }

        /// <summary>
        /// Inputs always take the standard socket path, where optional inputs become rounded
        /// squares. Outputs are circles, except outputs of a repeater with Sim set, which become
        /// arrow triangles. A Repeater-type node that is not a NodeIORepeater makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private void GenerateIOBitmaps(Node node)
        {
            // Generate bitmaps for IOs
            foreach (NodeIO io in node.Inputs.Values)
            {
                GenerateIOBitmap(io, false);
            }
            if (node.NodeType != Node.NodeTypes.Repeater)
            {
                foreach (NodeIO io in node.Outputs.Values)
                {
                    GenerateIOBitmap(io, true);
                }
            }
            else
            {
                NodeIORepeater nodeRepeater = (NodeIORepeater)node;
                if (!nodeRepeater.Sim)
                {
                    foreach (NodeIO io in node.Outputs.Values)
                    {
                        GenerateIOBitmap(io, true);
                    }
                }
                else
                {
                    foreach (NodeIO io in node.Outputs.Values)
                    {
                        GenerateIOBitmapRepeater(nodeRepeater, io, true);
                    }
                }
            }
        }

        /// <summary>
        /// Square icon cleared to backColor, so it is opaque. It holds a (size - 1) disc whose fill
        /// is drawn without anti-aliasing and whose grey outline is drawn with it: size 10 gives a
        /// 9x9 circle starting at (1, 0).
        /// </summary>
        public static Bitmap GenerateStatusIcon(int size, Color c, Color backColor)
        {
            Bitmap tempBitmap = new Bitmap(size, size, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(tempBitmap))
            {
                g.Clear(backColor);
                SolidBrush brushState = new SolidBrush(c);
                g.FillEllipse(brushState, 1, 0, size - 1, size - 1);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawEllipse(new Pen(Color.FromArgb(50, 50, 50)), 1, 0, size - 1, size - 1);
                g.SmoothingMode = SmoothingMode.None;
            }
            return tempBitmap;
        }

        /// <summary>
        /// Redraws into the IO's existing IOBitmap and IOSelectedBitmap, which must already be
        /// allocated. Outputs and required inputs become 10-pixel circles, optional inputs become
        /// rounded squares. The selection image fills nearly its whole canvas, and PaintNodeIo
        /// draws it 2 pixels up and left as a white halo behind the socket.
        /// </summary>
        private void GenerateIOBitmap(NodeIO io, bool output)
        {
            if ((output) || (!io.IsOptional))
            {
                // Selection Bitmap
                using (Graphics g = Graphics.FromImage(io.IOSelectedBitmap))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillEllipse(nodeIoHighLightBrush, new Rectangle(0, 0, io.IOSelectedBitmap.Width - 2,
                        io.IOSelectedBitmap.Height - 2));
                    g.SmoothingMode = SmoothingMode.None;
                }

                // Normal Bitmap
                using (Graphics g = Graphics.FromImage(io.IOBitmap))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillEllipse(new SolidBrush(TypeDictionary.IoColorDict[io.ValueType]), new Rectangle(0, 0, 10, 10));
                    if (io.IsMultiInput)
                    {
                        // 6-pixel dark dot at (2, 2), centred in the 10-pixel socket, marks a
                        // multi-input.
                        g.FillEllipse(nodeIoMultiBrush, new Rectangle(2, 2, 6, 6));
                    }
                    g.DrawEllipse(ioBorderPensDict[io.ValueType], new Rectangle(0, 0, 10, 10));
                    g.SmoothingMode = SmoothingMode.None;
                }
            }
            else
            {
                // Selection Bitmap
                using (Graphics g = Graphics.FromImage(io.IOSelectedBitmap))
                {
                    g.Clear(Color.Transparent);
                    // The offset variant keeps the rectangle's position, which is the origin here;
                    // it shrinks by the 1-pixel pen width before drawing the 2-pixel-corner halo.
                    DrawRoundedRectangleOffset(g, new Rectangle(0, 0, io.IOSelectedBitmap.Width - 3,
                                                          io.IOSelectedBitmap.Height - 3), 2, new Pen(nodeIoHighLightBrush), nodeIoHighLightBrush.Color);
                }

                // Normal Bitmap
                using (Graphics g = Graphics.FromImage(io.IOBitmap))
                {
                    g.Clear(Color.Transparent);
                    DrawRoundedRectangle(g, new Rectangle(0, 0, io.IOBitmap.Width - 1,
                        io.IOBitmap.Height - 1), 3, ioBorderPensDict[io.ValueType], TypeDictionary.IoColorDict[io.ValueType]);
                    if (io.IsMultiInput)
                    {
                        // 4x4 dark square at (3, 3) marks a multi-input on the square socket.
                        g.FillRectangle(nodeIoMultiBrush, new Rectangle(3, 3, 4, 4));
                    }
                }
            }
        }

        /// <summary>
        /// With Sim set, the socket is a right-pointing triangle through (2, 0), (12, 5) and (2,
        /// 10), so a simplified repeater's output reads as an arrow; the halo stays circular in
        /// both branches.
        /// </summary>
        private void GenerateIOBitmapRepeater(NodeIORepeater node, NodeIO io, bool output)
        {
            if (!node.Sim)
            {
                // Selection Bitmap
                using (Graphics g = Graphics.FromImage(io.IOSelectedBitmap))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillEllipse(nodeIoHighLightBrush, new Rectangle(0, 0, io.IOSelectedBitmap.Width - 2,
                        io.IOSelectedBitmap.Height - 2));
                    g.SmoothingMode = SmoothingMode.None;
                }

                // Normal Bitmap
                using (Graphics g = Graphics.FromImage(io.IOBitmap))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillEllipse(new SolidBrush(TypeDictionary.IoColorDict[io.ValueType]), new Rectangle(0, 0, 10, 10));
                    if (io.IsMultiInput)
                    {
                        g.FillEllipse(nodeIoMultiBrush, new Rectangle(2, 2, 6, 6));
                    }
                    g.DrawEllipse(ioBorderPensDict[io.ValueType], new Rectangle(0, 0, 10, 10));
                    g.SmoothingMode = SmoothingMode.None;
                }
            }
            else
            {
                // Selection Bitmap
                using (Graphics g = Graphics.FromImage(io.IOSelectedBitmap))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillEllipse(nodeIoHighLightBrush, new Rectangle(0, 0, io.IOSelectedBitmap.Width - 2,
                        io.IOSelectedBitmap.Height - 2));
                    g.SmoothingMode = SmoothingMode.None;
                }

                // Normal Bitmap
                using (Graphics g = Graphics.FromImage(io.IOBitmap))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillPolygon(new SolidBrush(TypeDictionary.IoColorDict[io.ValueType]), new Point[] { new Point(2, 0), new Point(12, 5), new Point(2, 10) });
                    g.DrawPolygon(ioBorderPensDict[io.ValueType], new Point[] { new Point(2, 0), new Point(12, 5), new Point(2, 10) });
                    g.SmoothingMode = SmoothingMode.None;
                }
            }
        }

        /// <summary>
        /// Sets the node's size and every socket's box and centre for its type, then derives
        /// InflatedBoundingBox with a 10-pixel margin on every side: a 120x80 node at (50, 50)
        /// gives 140x100 at (40, 40).
        /// </summary>
        public void UpdateBounds(Node node)
        {
            switch (node.NodeType)
            {
                case Node.NodeTypes.Micro:
                    UpdateMicroBounds(node);
                    break;

                case Node.NodeTypes.Repeater:
                    UpdateRepeaterBounds(node);
                    break;

                case Node.NodeTypes.Value:
                    UpdateValueBounds(node);
                    break;

                default:
                    UpdateNormalBounds(node);
                    break;
            }
            node.InflatedBoundingBox = Rectangle.Inflate(node.BoundingBox, 10, 10);
        }

        /// <summary>
        /// Micro nodes are fixed at 30x30, and the error-icon box is the whole node. The first
        /// input is read before any count check, so a micro node with no inputs throws
        /// InvalidOperationException. More than two inputs or more than one output throws the
        /// explicit Exception.
        /// </summary>
        private void UpdateMicroBounds(Node node)
        {
            int h = 0;
            int w = 0;

            // Get the size of this node
            h = 30;
            w = 30;

            // The node bounding box
            node.BoundingBox = new Rectangle(node.BoundingBox.X, node.BoundingBox.Y, w, h);
            node.BoundingBoxErrorIcon = node.BoundingBox;

            NodeIO ioInput = node.Inputs.Values.First();
            if ((node.Inputs.Count > 2) || (node.Outputs.Count > 1)) throw new Exception("Micro nodes cant have more than 2 inputs or outputs.");

            // One input sits 4 pixels left of the node, 10 pixels down; two inputs sit flush left
            // at 0 and 20 pixels down. The output sits 5 pixels in from the right edge, 10 pixels
            // down.
            if (node.Inputs.Count == 1)
            {
                ioInput.BoundingBox.X = node.BoundingBox.Left - 4;
                ioInput.BoundingBox.Y = node.BoundingBox.Y + 10;
            }
            else
            {
                NodeIO ioInput2 = node.Inputs.Values.ElementAt(1);
                ioInput.BoundingBox.X = node.BoundingBox.Left;
                ioInput.BoundingBox.Y = node.BoundingBox.Y;

                ioInput2.BoundingBox.X = node.BoundingBox.Left;
                ioInput2.BoundingBox.Y = node.BoundingBox.Y + 20;
                ioInput2.Center = new Point(ioInput2.BoundingBox.X + ioInput2.BoundingBox.Width / 2, ioInput2.BoundingBox.Y + ioInput2.BoundingBox.Height / 2);
            }
            // A socket centre is its box origin plus half its size, and connection curves start
            // and end at these centres.
            ioInput.Center = new Point(ioInput.BoundingBox.X + ioInput.BoundingBox.Width / 2, ioInput.BoundingBox.Y + ioInput.BoundingBox.Height / 2);

            NodeIO ioOutput = node.Outputs.Values.First();
            ioOutput.BoundingBox.X = node.BoundingBox.Right - 5;
            ioOutput.BoundingBox.Y = node.BoundingBox.Y + 10;
            ioOutput.Center = new Point(ioOutput.BoundingBox.X + ioOutput.BoundingBox.Width / 2, ioOutput.BoundingBox.Y + ioOutput.BoundingBox.Height / 2);
        }

        /// <summary>
        /// Text is measured through a throwaway 500x30 bitmap's Graphics because no on-screen
        /// Graphics is available here. Repeaters are 23 pixels tall and at least 23 wide, or the
        /// description's title-font width plus 23 when that is larger.
        /// </summary>
        private void UpdateRepeaterBounds(Node node)
        {
            // Get the size of this node
            using (Graphics g = Graphics.FromImage(new Bitmap(500, 30, PixelFormat.Format32bppPArgb)))
            {
                int h = 0;
                int w = 0;

                w = 23;
                h = 23;

                // Node name
                if (node.Description.Length > 0)
                {
                    int nameW = g.MeasureString(node.Description, nodeFontTitle).ToSize().Width + 23;
                    if (nameW > w)
                    {
                        w = nameW;
                    }
                }

                // The node bounding box
                node.BoundingBox = new Rectangle(node.BoundingBox.X, node.BoundingBox.Y, w, h);

                // Repeater IOs are at the vertical center of the node
                if (node.Inputs.Count > 0)
                {
                    // Input 4 pixels left of the node and output 8 pixels in from the right, both
                    // 6 pixels down, so they sit on the node's vertical middle.
                    NodeIO ioInput = node.Inputs.Values.First();
                    ioInput.BoundingBox.X = node.BoundingBox.X - 4;
                    ioInput.BoundingBox.Y = node.BoundingBox.Y + 6;
                    ioInput.Center = new Point(ioInput.BoundingBox.X + ioInput.BoundingBox.Width / 2, ioInput.BoundingBox.Y + ioInput.BoundingBox.Height / 2);
                }
                if (node.Outputs.Count > 0)
                {
                    NodeIO ioOutput = node.Outputs.Values.First();
                    ioOutput.BoundingBox.X = node.BoundingBox.Right - 8;
                    ioOutput.BoundingBox.Y = node.BoundingBox.Y + 6;
                    ioOutput.Center = new Point(ioOutput.BoundingBox.X + ioOutput.BoundingBox.Width / 2, ioOutput.BoundingBox.Y + ioOutput.BoundingBox.Height / 2);
                }
            }
        }

        /// <summary>
        /// Value nodes are 16 pixels tall. The width depends on the output type: 60 for double, 80
        /// for string or DataElement, 25 for bool and 23 otherwise, plus the operator width when a
        /// description exists. A bool node with an operator measuring 7 pixels is 25 + 7 + 10 = 42
        /// wide. A node with no outputs throws InvalidOperationException at the first First().
        /// </summary>
        private void UpdateValueBounds(Node node)
        {
            // Get the size of this node
            using (Graphics g = Graphics.FromImage(new Bitmap(500, 30, PixelFormat.Format32bppPArgb)))
            {
                int h = 0;
                int w = 0;

                w = 23;
                h = 16;
                if (node.Outputs.Values.First().ValueType == typeof(double))
                {
                    w = 60;
                }
                else if ((node.Outputs.Values.First().ValueType == typeof(string)) || (node.Outputs.Values.First().ValueType == typeof(Core.Types.DataElement)))
                {
                    w = 80;
                }
                else if (node.Outputs.Values.First().ValueType == typeof(bool))
                {
                    w = 25;
                }

                // Node name
                if ((node.Description != null) && (node.Description.Length > 0))
                {
                    SizeF txtSize = g.MeasureString(node.Description, nodeValueFont);
                    if (txtSize.Width < minValueOperatorWidth)
                    {
                        txtSize.Width = minValueOperatorWidth;
                    }
                    // Must stay in step with the operator bitmap width in GenerateBitmapValue: the
                    // same clamp to minValueOperatorWidth and the same valueOperatorWidth padding.
                    w += (int)txtSize.Width + valueOperatorWidth;
                }

                // The node bounding box
                node.BoundingBox = new Rectangle(node.BoundingBox.X, node.BoundingBox.Y, w, h);

                // Node IO boxes depends on the number of ios
                if (node.Inputs.Count == 1) // If only one input, center it at the middle of the node
                {
                    NodeIO ioInput = node.Inputs.Values.First();
                    ioInput.BoundingBox.X = node.BoundingBox.X - 11;
                    ioInput.BoundingBox.Y = node.BoundingBox.Y + 2;
                    ioInput.Center = new Point(ioInput.BoundingBox.X + ioInput.BoundingBox.Width / 2, ioInput.BoundingBox.Y + ioInput.BoundingBox.Height / 2);
                }
                // Two inputs are stacked at 3 pixels above the top and at height - 9 (7 pixels
                // below the top for the 16-pixel node); with three or more inputs none of the
                // inputs is positioned here.
                if (node.Inputs.Count == 2) // If 2 IOs, place one at top and other at bottom
                {
                    NodeIO ioInput = node.Inputs.Values.First();
                    ioInput.BoundingBox.X = node.BoundingBox.X - 11;
                    ioInput.BoundingBox.Y = node.BoundingBox.Y - 3;
                    ioInput.Center = new Point(ioInput.BoundingBox.X + ioInput.BoundingBox.Width / 2, ioInput.BoundingBox.Y + ioInput.BoundingBox.Height / 2);

                    ioInput = node.Inputs.Values.ElementAt(1);
                    ioInput.BoundingBox.X = node.BoundingBox.X - 11;
                    ioInput.BoundingBox.Y = node.BoundingBox.Y + node.BoundingBox.Height - 9;
                    ioInput.Center = new Point(ioInput.BoundingBox.X + ioInput.BoundingBox.Width / 2, ioInput.BoundingBox.Y + ioInput.BoundingBox.Height / 2);
                }
                if (node.Outputs.Count > 0)
                {
                    NodeIO ioOutput = node.Outputs.Values.First();
                    // The output sits one pixel in from the right edge, 2 pixels down, level with
                    // a single input.
                    ioOutput.BoundingBox.X = node.BoundingBox.Right - 1;
                    ioOutput.BoundingBox.Y = node.BoundingBox.Y + 2;
                    ioOutput.Center = new Point(ioOutput.BoundingBox.X + ioOutput.BoundingBox.Width / 2, ioOutput.BoundingBox.Y + ioOutput.BoundingBox.Height / 2);
                }
                node.BoundingBoxErrorIcon = node.BoundingBox;
            }
        }

        /// <summary>
        /// Width is the largest of title + 39, description + 25, and widest input label + widest
        /// output label + 30. Height is heightOffset + 5 + rows x 14 + 10, where heightOffset is
        /// 26, or 39 with a description. For example, 3 inputs, 1 output and a description give 39
        /// + 5 + 42 + 10 = 96.
        /// </summary>
        private void UpdateNormalBounds(Node node)
        {
            // Get the size of this node
            using (Graphics g = Graphics.FromImage(new Bitmap(500, 30, PixelFormat.Format32bppPArgb)))
            {
                int h = 0;
                int w = 0;

                int heightOffset = 26;

                // Node name
                {
                    SizeF txtSize = g.MeasureString(node.Name, nodeFontTitle);
                    Size txtSIze = txtSize.ToSize();
                    w = txtSIze.Width + 39;
                }

                // Node description
                if (node.Description.Length > 0)
                {
                    SizeF txtSize = g.MeasureString(node.Description, nodeFontDescription);
                    Size txtSIze = txtSize.ToSize();
                    int descW = txtSIze.Width + 25;
                    if (descW > w)
                        w = descW;

                    heightOffset += 13;
                }

                // Max height
                int maxHeight = 0;
                // These three checks amount to taking the larger of the input and output counts as
                // the number of socket rows.
                if (node.Inputs.Count < node.Outputs.Count)
                {
                    maxHeight = node.Outputs.Count;
                }
                if (node.Inputs.Count > node.Outputs.Count)
                {
                    maxHeight = node.Inputs.Count;
                }
                if (node.Inputs.Count == node.Outputs.Count)
                {
                    maxHeight = node.Inputs.Count;
                }

                // Get the names' sizes 
                int maxTxtInput = 0;
                int maxTxtOutput = 0;
                foreach (NodeIO io in node.Inputs.Values)
                {
                    SizeF txtSize = g.MeasureString(io.Name, nodeIoFontTitle);
                    if (txtSize.Width > maxTxtInput)
                        maxTxtInput = (int)txtSize.Width;
                }
                foreach (NodeIO io in node.Outputs.Values)
                {
                    SizeF txtSize = g.MeasureString(io.Name, nodeIoFontTitle);
                    if (txtSize.Width > maxTxtOutput)
                        maxTxtOutput = (int)txtSize.Width;
                }

                h = heightOffset + 5 + maxHeight * nodeIoRowOffset + 10;

                int nwidth = maxTxtInput + maxTxtOutput + 30;
                if (nwidth > w)
                    w = nwidth;

                // The node bounding box
                node.BoundingBox = new Rectangle(node.BoundingBox.X, node.BoundingBox.Y, w, h);
                // The error and runtime icon slots are 8x8, at 28 and 13 pixels in from the right,
                // 3 pixels from the top; PaintNodeNormal draws the status icon at Right - 17,
                // between them.
                node.BoundingBoxErrorIcon = new Rectangle(node.BoundingBox.Right - 28, node.BoundingBox.Top + 3, 8, 8);
                node.BoundingBoxRuntimeIcon = new Rectangle(node.BoundingBox.Right - 13, node.BoundingBox.Top + 3, 8, 8);

                int inOffset = 0;
                int outOffset = 0;
                int vOffset = 0;
                // The shorter column is pushed down by half the row difference. In this code
                // outOffset shifts the inputs when outputs outnumber them, and vOffset shifts the
                // outputs when inputs outnumber them. With 3 inputs and 1 output, vOffset is 2 x
                // 14 / 2 = 14, so the lone output lines up with the middle input.
                if (node.Inputs.Count != node.Outputs.Count)
                {
                    if (node.Inputs.Count > node.Outputs.Count)
                    {
                        vOffset = ((node.Inputs.Count - node.Outputs.Count) * nodeIoRowOffset) / 2;
                    }
                    else
                    {
                        outOffset = ((node.Outputs.Count - node.Inputs.Count) * nodeIoRowOffset) / 2;
                    }
                }

                // Compute positions of IOs
                foreach (NodeIO io in node.Inputs.Values)
                {
                    io.BoundingBox.X = node.BoundingBox.X - 4;
                    // Input Y is the top + heightOffset + row x 14 + outOffset, giving rows 14
                    // pixels apart under the title area.
                    io.BoundingBox.Y = node.BoundingBox.Y + heightOffset + inOffset * nodeIoRowOffset + outOffset;
                    io.Center = new Point(io.BoundingBox.X + io.BoundingBox.Width / 2, io.BoundingBox.Y + io.BoundingBox.Height / 2);
                    inOffset++;
                }
                inOffset = 0;
                foreach (NodeIO io in node.Outputs.Values)
                {
                    io.BoundingBox.X = node.BoundingBox.Right - 7;
                    // Outputs also shift by node.OutputOffset whole rows before the centring
                    // offset is added.
                    io.BoundingBox.Y = node.BoundingBox.Y + heightOffset + (inOffset + node.OutputOffset) * nodeIoRowOffset + vOffset;
                    io.Center = new Point(io.BoundingBox.X + io.BoundingBox.Width / 2, io.BoundingBox.Y + io.BoundingBox.Height / 2);
                    inOffset++;
                }
            }
        }
        // ##/BITMAP GENERATION##

        // ##TEMP SPLINES##
        private NodeConnectionDefinition[] nodeConnections;
        /// <summary>
        /// Number of connections drawn since the last ClearConnections; it is both the next slot in
        /// nodeConnections and the next index encoded in the picking image.
        /// </summary>
        private int connectionCounter = 0;
        // ##/TEMP SPLINES##

        // ##DRAW NODE##
        public void PaintNodeIo(NodeIO io, Graphics g)
        {
            // The halo goes first, 2 pixels up and left, so that the socket image covers its
            // middle.
            if (io.IsSelected)
            {
                g.DrawImageUnscaled(io.IOSelectedBitmap, io.BoundingBox.Location.X - 2, io.BoundingBox.Location.Y - 2);
            }
            g.DrawImageUnscaled(io.IOBitmap, io.BoundingBox.Location);
        }

        /// <summary>
        /// Rebuilds bounds and bitmaps when the node is flagged Redrawing, then clears the flag.
        /// PaintNode does not check the flag, so a flagged node gets fresh bitmaps only when its
        /// shadow is painted.
        /// </summary>
        public void PaintNodeDropShadow(Node node, Graphics g)
        {
            if (node.Redrawing)
            {
                UpdateBounds(node);
                GenerateBitmaps(node);
                node.Redrawing = false;
            }
            // Offset by dropShadowSize so the shadow, which is larger on every side, sits evenly
            // around the node.
            g.DrawImageUnscaled(node.BitmapDropShadow, node.BoundingBox.X - dropShadowSize, node.BoundingBox.Y - dropShadowSize);
        }

        /// <summary>
        /// Draws one curve per link, from the connected upstream IO to each of this node's inputs.
        /// The order of these calls fixes the connection indices used for picking.
        /// </summary>
        public void PaintNodeConnections(Node node, Graphics g)
        {
            // Connections
            foreach (NodeIO io in node.Inputs.Values)
            {
                foreach (NodeIO ioConn in io.ConnectedNodes)
                {
                    if (ioConn.Parent.NodeType != Node.NodeTypes.Repeater)
                    {
                        DrawConnectionSpline(g, ioConn, io, TypeDictionary.IoColorDict[io.ValueType]);
                    }
                    else
                    {
                        NodeIORepeater NodeIoRepeater = (NodeIORepeater)ioConn.Parent;
                        // An input fed only by a simplified, unselected repeater gets no curve,
                        // because PaintNodeRepeater draws the compact pill beside that input
                        // instead. The two conditions are complements of each other.
                        if (!NodeIoRepeater.Sim || NodeIoRepeater.IsSelected || io.ConnectedNodes.Count > 1)
                        {
                            DrawConnectionSpline(g, ioConn, io, TypeDictionary.IoColorDict[io.ValueType]);
                        }
                    }
                }
            }
        }

        public void PaintNodeErrorMessage(Node node, Graphics g)
        {
            if (node.RunErrorDraw)
            {
                // The box starts 20 pixels right of and 14 below the error icon slot.
                Rectangle box = new Rectangle(node.BoundingBoxErrorIcon.X + 20, node.BoundingBoxErrorIcon.Y + 14, 300, 0);

                // Measured within a 300-pixel width so long messages wrap, then widened by one
                // pixel so the last glyph is not clipped when drawn into the same box.
                SizeF s = g.MeasureString(node.RunErrorMessage, nodeFontError, box.Size);
                box.Size = s.ToSize();
                box.Width += 1;

                Rectangle boxOut = box;
                // The background extends 5 pixels left and up and 12 pixels wider and taller than
                // the text, leaving padding on every side after the pen inset.
                boxOut.X -= 5;
                boxOut.Y -= 5;
                boxOut.Width += 12;
                boxOut.Height += 12;
                DrawRoundedRectangleOffset(g, boxOut, 6, nodeErrorBoxBorderPen, Color.FromArgb(150, 10, 10));
                box.Y += 1;
                // Shadow first, one pixel lower, then the text at the original position.
                g.DrawString(node.RunErrorMessage, nodeFontError, nodeTextBrushShadow, box);
                box.Y -= 1;
                g.DrawString(node.RunErrorMessage, nodeFontError, nodeTextBrush, box);
            }
        }

        public void PaintNodeRuntimeMessage(Node node, Graphics g)
        {
            if (node.RuntimeMessageDraw)
            {
                Rectangle box = new Rectangle(node.BoundingBoxRuntimeIcon.X + 20, node.BoundingBoxRuntimeIcon.Y + 14, 300, 0);
                // Measured without a width limit, so the runtime message box grows to fit the
                // whole string instead of wrapping at 300 pixels.
                SizeF s = g.MeasureString(node.RuntimeMessage, nodeFontRuntime);
                box.Size = s.ToSize();
                box.Width += 1;
                Rectangle boxOut = box;
                boxOut.X -= 5;
                boxOut.Y -= 6;
                boxOut.Width += 12;
                boxOut.Height += 12;
                DrawRoundedRectangleOffset(g, boxOut, 6, nodeRuntimeBoxBorderPen, nodeRuntimeMessageBackgroundColor);
                box.Y += 1;
                g.DrawString(node.RuntimeMessage, nodeFontRuntime, nodeTextBrushShadow, box);
                box.Y -= 1;
                g.DrawString(node.RuntimeMessage, nodeFontRuntime, nodeTextBrush, box);
            }
        }

        /// <summary>
        /// Draws the body by node type, then every socket on top, using the bitmaps built by
        /// GenerateBitmaps.
        /// </summary>
        public void PaintNode(Node node, Graphics g)
        {
            switch (node.NodeType)
            {
                case Node.NodeTypes.Repeater:
                    PaintNodeRepeater(node, g);
                    break;

                case Node.NodeTypes.Value:
                    PaintNodeValue(node, g);
                    break;

                case Node.NodeTypes.Micro:
                    PaintNodeMicro(node, g);
                    break;

                default:
                    PaintNodeNormal(node, g);
                    break;
            }
            // Paint IOs
            foreach (NodeIO io in node.Inputs.Values)
            {
                PaintNodeIo(io, g);
            }
            foreach (NodeIO io in node.Outputs.Values)
            {
                PaintNodeIo(io, g);
            }
        }

        /// <summary>
        /// While running, a white pie sweeps RunProgress x 3.6 degrees clockwise from the right, so
        /// 25 gives 90 degrees. Otherwise the node shows its selection disc, or a coloured ring for
        /// Ready (purple once garbage-collected), InputsNotReady or a run error; Idle draws no
        /// ring. The body is drawn last, over the ring or pie.
        /// </summary>
        private void PaintNodeMicro(Node node, Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (node.Status != Node.NodeStatus.Running)
            {
                if (node.IsSelected)
                {
                    g.DrawImageUnscaled(node.BitmapSelected, node.BoundingBox.Location.X - 2, node.BoundingBox.Location.Y - 2);
                }
                else
                {
                    if (!node.RunError)
                    {
                        switch (node.Status)
                        {
                            case Node.NodeStatus.Ready:
                                if (!node.GarbageCollected)
                                {
                                    g.DrawImageUnscaled(microStatusReadyBitmap, node.BoundingBox.X - 2,
                                        node.BoundingBox.Y - 2, node.BoundingBox.Width + 4, node.BoundingBox.Height + 4);
                                }
                                else
                                {
                                    g.DrawImageUnscaled(microStatusReadyGarbageCollectedBitmap, node.BoundingBox.X - 2,
                                        node.BoundingBox.Y - 2, node.BoundingBox.Width + 4, node.BoundingBox.Height + 4);
                                }
                                break;

                            case Node.NodeStatus.InputsNotReady:
                                g.DrawImageUnscaled(microStatusNotReadyBitmap, node.BoundingBox.X - 2,
                                    node.BoundingBox.Y - 2, node.BoundingBox.Width + 4, node.BoundingBox.Height + 4);
                                break;

                        }
                    }
                    else
                    {
                        g.DrawImageUnscaled(microStatusErrorBitmap, node.BoundingBox.X - 2,
                            node.BoundingBox.Y - 2, node.BoundingBox.Width + 4, node.BoundingBox.Height + 4);
                    }
                }
            }
            else
            {
                g.FillPie(nodeTextBrush, node.BoundingBox.X - 2, node.BoundingBox.Y - 2, node.BoundingBox.Width + 4,
                    node.BoundingBox.Height + 4, 0, (int)((double)node.RunProgress * 3.6));
            }

            // Draw node base
            g.DrawImageUnscaled(node.BitmapBase, node.BoundingBox.Location);
        }

        /// <summary>
        /// The cast requires every Repeater-type node to be a NodeIORepeater.
        /// </summary>
        public void PaintNodeRepeater(Node node, Graphics g)
        {
            NodeIORepeater nodeRepeater = (NodeIORepeater)node;

            // Draw selection rectangle
            if (node.IsSelected)
            {
                g.DrawImageUnscaled(node.BitmapSelected, node.BoundingBox.Location.X - 2, node.BoundingBox.Location.Y - 2);
            }

            // Draw node base
            g.DrawImageUnscaled(node.BitmapBase, node.BoundingBox.Location);

            if (nodeRepeater.Sim)
            {
                // Walks the inputs connected to the repeater's first output; those fed by this
                // repeater alone, while it is not selected, get the pill drawn just left of their
                // socket and 7 pixels up, centring the 15-pixel pill on the socket.
                foreach (NodeIO io in nodeRepeater.Outputs.Values.First().ConnectedNodes)
                {
                    if ((io.ConnectedNodes.Count == 1) & (!nodeRepeater.IsSelected))
                    {
                        g.DrawImageUnscaled(nodeRepeater.BitmapSimple, io.Center.X - nodeRepeater.BitmapSimple.Width - 3, io.Center.Y - 7);
                    }
                }
            }
        }

        /// <summary>
        /// Selection is shown by drawing the translucent body extra times, which thickens it. With
        /// a run error the red-tinted BitmapSimple is laid over the body, twice when selected.
        /// </summary>
        public void PaintNodeValue(Node node, Graphics g)
        {
            if (!node.RunError)
            {
                if (node.IsSelected)
                {
                    g.DrawImageUnscaled(node.BitmapBase, node.BoundingBox.Location);
                    g.DrawImageUnscaled(node.BitmapBase, node.BoundingBox.Location);
                }
                g.DrawImageUnscaled(node.BitmapBase, node.BoundingBox.Location);
            }
            else
            {
                if (node.IsSelected)
                {
                    g.DrawImageUnscaled(node.BitmapSimple, node.BoundingBox.Location);
                }
                g.DrawImageUnscaled(node.BitmapBase, node.BoundingBox.Location);
                g.DrawImageUnscaled(node.BitmapSimple, node.BoundingBox.Location);
            }
        }

        public void PaintNodeNormal(Node node, Graphics g)
        {
            // Draw selection rectangle
            if (node.IsSelected)
            {
                g.DrawImageUnscaled(node.BitmapSelected, node.BoundingBox.Location.X - 2, node.BoundingBox.Location.Y - 2);
            }

            // Draw node base
            g.DrawImageUnscaled(node.BitmapBase, node.BoundingBox.Location);

            // The 12x12 status bitmap is placed at Right - 17, Top + 3, so the 8-pixel disc, inset
            // 2 pixels in the bitmap, covers Right - 15 to Right - 7.
            Point p = new Point(node.BoundingBox.Right - 17, node.BoundingBox.Top + 3);
            switch (node.Status)
            {
                case Node.NodeStatus.Idle:
                    g.DrawImageUnscaled(standardStatusIdleBitmap, p);
                    break;
                case Node.NodeStatus.InputsNotReady:
                    g.DrawImageUnscaled(standardStatusNotReadyBitmap, p);
                    break;
                case Node.NodeStatus.Ready:
                    if (!node.GarbageCollected)
                    {
                        g.DrawImageUnscaled(standardStatusReadyBitmap, p);
                    }
                    else
                    {
                        g.DrawImageUnscaled(standardStatusReadyGarbageCollecteBitmap, p);
                    }
                    if (node.HasRuntimeMessage)
                    {
                        // Drawn at the same point as the status icon, so the message dot lands in
                        // the middle of the disc.
                        g.DrawImageUnscaled(standardRuntimeMessageIndicatorBitmap, p);
                    }
                    break;
                case Node.NodeStatus.Running:
                    g.DrawImageUnscaled(standardStatusRunningBitmap, p);
                    if (node.HasRuntimeMessage)
                    {
                        g.DrawImageUnscaled(standardRuntimeMessageIndicatorBitmap, p);
                    }
                    // Progress bar 18 pixels in from the left, Width - 37 wide, 12 pixels above
                    // the bottom. The fill assumes RunProgress runs from 0 to 100: 50 on a
                    // 120-pixel node fills 41 of 83 pixels.
                    g.FillRectangle(pBarBackgroundBrush, node.BoundingBox.Left + 18, node.BoundingBox.Bottom - 12, node.BoundingBox.Width - 37, 5);
                    g.FillRectangle(nodeTextBrush, node.BoundingBox.Left + 18, node.BoundingBox.Bottom - 12, (int)((node.RunProgress / 100.0) * (node.BoundingBox.Width - 37)), 5);
                    g.DrawRectangle(pBarBacgroundBorderPen, node.BoundingBox.Left + 17, node.BoundingBox.Bottom - 13, node.BoundingBox.Width - 36, 6);
                    break;
            }
            // The error slot always shows an icon: the error colour after a run error, the idle
            // grey otherwise.
            if (node.RunError)
            {
                g.DrawImageUnscaled(standardStatusErrorBitmap, node.BoundingBoxErrorIcon.Location);
            }
            else
            {
                g.DrawImageUnscaled(standardStatusIdleBitmap, node.BoundingBoxErrorIcon.Location);
            }
        }

        /// <summary>
        /// Notes rebuild their own bitmaps lazily when flagged Redraw. The selection image is drawn
        /// 15 pixels up and left, under the note.
        /// </summary>
        public void PaintNote(Notes.Note n, Graphics g)
        {
            if (n.Redraw)
            {
                n.GenerateBitmaps();
                n.Redraw = false;
            }

            if (n.IsSelected)
            {
                g.DrawImageUnscaled(n.NoteSelectedBitmap, n.BoundingBox.X - 15, n.BoundingBox.Y - 15);
            }
            g.DrawImageUnscaled(n.NoteBitmap, n.BoundingBox.X, n.BoundingBox.Y);
        }
        // ##/DRAW NODE##

        #region DRAWING HELPERS

        private void DrawRoundedRectangle(Graphics g, Rectangle Bounds, int CornerRadius, Pen DrawPen, Color FillColor)
        {
            // Shrinks the rectangle by the rounded-up pen width on every side and moves it to (0,
            // 0), so only its size matters and it always lands at the origin of the target. This
            // suits per-node bitmaps: a 120x80 rectangle with a 1-pixel pen becomes 118x78 at (0,
            // 0). It also sets round caps on the pen passed in, and leaves smoothing off
            // afterwards.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int strokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
            Bounds = Rectangle.Inflate(Bounds, -strokeOffset, -strokeOffset);
            Bounds.X = 0;
            Bounds.Y = 0;
            DrawPen.EndCap = DrawPen.StartCap = LineCap.Round;
            GraphicsPath gPath = new GraphicsPath();

            // CornerRadius is used as the arc's width and height, so corners are quarter-circles
            // of that diameter, traced clockwise from the top-left.
            gPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            gPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            gPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            gPath.CloseAllFigures();

            g.FillPath(new SolidBrush(FillColor), gPath);
            g.DrawPath(DrawPen, gPath);
            gPath.Dispose();

            g.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Fills an octagon whose corners are cut diagonally by r, after shrinking the rectangle by
        /// one pixel and moving it to the origin.
        /// </summary>
        private void DrawSharpRoundedRectangle(Graphics g, Rectangle Bounds, int r, Color FillColor)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Bounds = Rectangle.Inflate(Bounds, -1, -1);
            Bounds.X = 0;
            Bounds.Y = 0;

            PointF[] ps = new PointF[8];
            ps[0] = new PointF(0, r);
            ps[1] = new PointF(r, 0);
            ps[2] = new PointF(Bounds.Width - r, 0);
            ps[3] = new PointF(Bounds.Width, r);
            ps[4] = new PointF(Bounds.Width, Bounds.Height - r);
            ps[5] = new PointF(Bounds.Width - r, Bounds.Height);
            ps[6] = new PointF(r, Bounds.Height);
            ps[7] = new PointF(0, Bounds.Height - r);

            g.FillPolygon(new SolidBrush(FillColor), ps);
            g.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Strokes the outline in a 3-pixel pen with no fill. The top two arcs and the bottom two
        /// arcs are separate closed figures, each pulled one pixel inward from the shrunk,
        /// origin-anchored rectangle.
        /// </summary>
        private void DrawRoundedSelectionRectangle(Graphics g, Rectangle Bounds, int CornerRadius, Color FillColor)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // First dash rect
            Pen drawPen = new Pen(FillColor);
            drawPen.Width = 3;

            int strokeOffset = Convert.ToInt32(Math.Ceiling(drawPen.Width));
            Bounds = Rectangle.Inflate(Bounds, -strokeOffset, -strokeOffset);
            Bounds.X = 0;
            Bounds.Y = 0;
            drawPen.EndCap = drawPen.StartCap = LineCap.Round;

            GraphicsPath gPath1 = new GraphicsPath();
            GraphicsPath gPath2 = new GraphicsPath();

            gPath1.AddArc(Bounds.X + 1, Bounds.Y + 1, CornerRadius, CornerRadius, 180, 90);
            gPath1.AddArc(Bounds.X - 1 + Bounds.Width - CornerRadius, Bounds.Y + 1, CornerRadius, CornerRadius, 270, 90);
            gPath2.AddArc(Bounds.X - 1 + Bounds.Width - CornerRadius, Bounds.Y - 1 + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gPath2.AddArc(Bounds.X + 1, Bounds.Y + Bounds.Height - CornerRadius - 1, CornerRadius, CornerRadius, 90, 90);
            gPath1.CloseAllFigures();
            gPath2.CloseAllFigures();

            g.DrawPath(drawPen, gPath1);
            g.DrawPath(drawPen, gPath2);
            gPath1.Dispose();
            gPath2.Dispose();
            g.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Same as DrawRoundedRectangle but keeps the rectangle's position, so it can draw straight
        /// onto the canvas, as the message boxes need.
        /// </summary>
        private void DrawRoundedRectangleOffset(Graphics g, Rectangle Bounds, int CornerRadius, Pen DrawPen, Color FillColor)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int strokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
            Bounds = Rectangle.Inflate(Bounds, -strokeOffset, -strokeOffset);
            DrawPen.EndCap = DrawPen.StartCap = LineCap.Round;
            GraphicsPath gPath = new GraphicsPath();

            gPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            gPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            gPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            gPath.CloseAllFigures();

            g.FillPath(new SolidBrush(FillColor), gPath);
            g.DrawPath(DrawPen, gPath);
            gPath.Dispose();

            g.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Fills a rounded rectangle with a gradient from centerColor to transparent at the edges.
        /// CenterPoint is taken from the size alone, so the gradient is centred only for rectangles
        /// at the origin, which is what every caller passes.
        /// </summary>
        private void DrawRoundedDropShadow(Graphics g, Rectangle Bounds, int CornerRadius, Color centerColor)
        {
            GraphicsPath gPath1 = new GraphicsPath();
            gPath1.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            gPath1.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            gPath1.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gPath1.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            gPath1.CloseAllFigures();

            // Use the path to construct a brush.
            PathGradientBrush pthGrBrush = new PathGradientBrush(gPath1);

            // Set the color at the center of the path.
            pthGrBrush.CenterColor = centerColor;

            // Set the color along the entire boundary
            // of the path to transparent.
            Color[] colors = { Color.FromArgb(0, 0, 0, 0) };
            pthGrBrush.SurroundColors = colors;

            pthGrBrush.FocusScales = new PointF(0.7f, 0.7f);
            pthGrBrush.CenterPoint = new PointF(Bounds.Width / 2f, Bounds.Height / 2f);

            g.FillPath(pthGrBrush, gPath1);
            gPath1.Dispose();
        }
        #endregion
        
        /// <summary>
        /// Formats with nd significant digits in the invariant culture, so the decimal separator is
        /// always a point whatever the user's locale: FormatNumberString(0.5, 4) gives "0.5".
        /// </summary>
        private string FormatNumberString(double n, int nd)
        {
            return n.ToString("G" + nd.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
