/*
 * Models a resizable note on a canvas: a box with a title, text and color, whose geometry lives in
 * four rectangles that UpdateBounds derives and that Offset and Scale keep in step. Drawing is
 * cached in NoteBitmap, which GenerateBitmaps renders in local coordinates at the box's current
 * size. The property setters and Scale raise Redraw to mark that cache as stale. LoadXML and
 * SaveXML round-trip ID, position, size, title, text and RGB color as attributes of one Note
 * element. Hit tests look only at the title strip and the resize handle, and Dispose releases both
 * bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Xml;
using Mice.Notes;
using Mice.Nodes;
using Mice.Types;
using System.ComponentModel;

namespace Mice.Notes
{    
    class Note : IDisposable
    {
        public Note()
        {
            ID = Node.NewID();
            Title = "New Note";
            Text = (AdvancedTextString)"";
            // The setter keeps only R, G and B, so this alpha of 20 is dropped; the setter also
            // builds the pens that GenerateBitmaps needs.
            NoteColor = Color.FromArgb(20, 0x4f, 0x81, 0xbd);
            // The box starts at the origin as DefaultSize squared, and UpdateBounds derives the
            // title, text and handle rectangles from it.
            BoundingBox = new Rectangle(0, 0, DefaultSize, DefaultSize);
            UpdateBounds();

            // The fonts and brushes used here come from field initializers, which run before this
            // constructor body.
            NoteSelectedBitmap = new Bitmap(20, 20, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(NoteSelectedBitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                g.DrawString("*", nodeFontLarge, nodeTextBrush, 0, 0);
            }
            Redraw = true;
            IsSelected = false;
        }

        private void UpdateBounds()
        {
            // The handle uses only Width and Height, so it is placed as if the box sat at (0,0):
            // for 200x200 with HandleSize 14 it is (186,186,14,14).
            BoundingBoxScaleButton = new Rectangle(BoundingBox.Width - HandleSize, BoundingBox.Height - HandleSize, HandleSize, HandleSize);
            BoundingBoxTitle = new Rectangle(BoundingBox.X, BoundingBox.Y, BoundingBox.Width, TitleHeight);
            // For a 200x200 box at (0,0) with TitleHeight 18 this gives (10,23,180,167), because
            // the height is 200-(18-5)-20.
            BoundingBoxText = new Rectangle(BoundingBox.X + 10, BoundingBox.Y + TitleHeight + 5, BoundingBox.Width - 20, BoundingBox.Height - (TitleHeight - 5) - 20);
        }
        
        #region IDisposable Members

        public void Dispose()
        {
            // NoteBitmap exists only after GenerateBitmaps has run, while NoteSelectedBitmap is
            // always created in the constructor.
            if (NoteBitmap != null)
                NoteBitmap.Dispose();
            NoteSelectedBitmap.Dispose();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by every setter and by Scale; Scale does nothing while this is true.
        /// </summary>
        [ReadOnly(true), Browsable(false)]
        public bool Redraw;

        [ReadOnly(true), Browsable(false)]
        public bool IsSelected;

        [ReadOnly(true), Browsable(false)]
        public string ID { get; set; }

        [ReadOnly(true), Browsable(false)]
        public Bitmap NoteBitmap;
        [ReadOnly(true), Browsable(false)]
        public Bitmap NoteSelectedBitmap;

        [ReadOnly(true), Browsable(false)]
        public Rectangle BoundingBox;
        [ReadOnly(true), Browsable(false)]
        public Rectangle BoundingBoxScaleButton;
        [ReadOnly(true), Browsable(false)]
        public Rectangle BoundingBoxTitle;
        [ReadOnly(true), Browsable(false)]
        public Rectangle BoundingBoxText;
        
        [DisplayName("Title"), Category("Note"), Browsable(true)]
        public string Title
        {
            get { return title; }
            set { title = value; Redraw = true; }
        }

        [DisplayName("Text"), Category("Note"), Browsable(true)]
        public AdvancedTextString Text
        {
            get { return text; }
            set { text = value; Redraw = true; }
        }

        [DisplayName("Color"), Category("Note"), Browsable(true)]
        public Color NoteColor
        {
            get { return noteColor; }
            set
            {
                // The stored color is forced opaque, the text fill gets alpha 20 and the title
                // strip and outline pens get alpha 60.
                noteColor = Color.FromArgb(255, value.R, value.G, value.B);
                NoteColorText = Color.FromArgb(20, value.R, value.G, value.B);
                NoteColorTitle = Color.FromArgb(60, value.R, value.G, value.B);                

                NoteColorTitlePenSmall = new Pen(NoteColorTitle, 1.0f);
                NoteColorTitlePenThick = new Pen(NoteColorTitle, 2.0f);
                Redraw = true;
            }
        }

        #endregion

        #region Statisc Draw Variables
        private string title;
        private AdvancedTextString text;
        private Color noteColor;
        public Color NoteColorText;
        public Color NoteColorTitle;

        private Pen NoteColorTitlePenSmall;
        private Pen NoteColorTitlePenThick;

        Font nodeFontTitle = new Font("Arial", 11, FontStyle.Bold, GraphicsUnit.Pixel);
        Font nodeFontLarge = new Font("Arial", 32, FontStyle.Bold, GraphicsUnit.Pixel);
        SolidBrush nodeTextBrush = new SolidBrush(Color.FromArgb(240, 240, 240));
        SolidBrush nodeTextBrushShadow = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
        Font nodeFontDescription = new Font("Franklin Gothic", 9, FontStyle.Regular, GraphicsUnit.Pixel);

        /// <summary>
        /// UpdateBounds and GenerateBitmaps both read these, so changing one affects later layout
        /// and drawing; DefaultSize is used only by the constructor.
        /// </summary>
        public int TitleHeight = 18;
        public int HandleSize = 14;
        public int DefaultSize = 200;
        #endregion

        #region New Positional Methods

        public void LoadXML(XmlNode node)
        {
            // A missing attribute makes the indexer return null, so .Value throws, and a
            // non-numeric value makes int.Parse throw.
            ID = node.Attributes["ID"].Value;
            NoteColor = Color.FromArgb(int.Parse(node.Attributes["R"].Value), int.Parse(node.Attributes["G"].Value), int.Parse(node.Attributes["B"].Value));
            Title = node.Attributes["Title"].Value;
            Text = (AdvancedTextString)node.Attributes["Text"].Value;
            // Width and Height go straight into the field, so UpdateBounds must follow to resize
            // the derived rectangles.
            BoundingBox.Width = int.Parse(node.Attributes["W"].Value);
            BoundingBox.Height = int.Parse(node.Attributes["H"].Value);
            UpdateBounds();
            // Offset subtracts its arguments, so negating the saved X and Y moves the box by
            // +X,+Y; for example, X=100 and Y=40 shifts everything right 100 and down 40.
            Offset(-int.Parse(node.Attributes["X"].Value), -int.Parse(node.Attributes["Y"].Value));
            Redraw = true;
        }

        public void SaveXML(XmlWriter writer)
        {
            writer.WriteStartElement("Note");
            WriteNoteBasicInfo(writer);
            writer.WriteEndElement();
        }

        private void WriteNoteBasicInfo(XmlWriter writer)
        {

            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("X", BoundingBox.X.ToString());
            writer.WriteAttributeString("Y", BoundingBox.Y.ToString());
            writer.WriteAttributeString("W", BoundingBox.Width.ToString());
            writer.WriteAttributeString("H", BoundingBox.Height.ToString());

            writer.WriteAttributeString("Title", Title);
            writer.WriteAttributeString("Text", (string)Text);

            // Only RGB is written, which matches the setter discarding alpha on load.
            writer.WriteAttributeString("R", NoteColor.R.ToString());
            writer.WriteAttributeString("G", NoteColor.G.ToString());
            writer.WriteAttributeString("B", NoteColor.B.ToString());
        }

        public void Offset(int x, int y)
        {
            // Subtracting means Offset(5,3) moves every rectangle 5 left and 3 up.
            BoundingBox.Offset(-x, -y);
            BoundingBoxScaleButton.Offset(-x, -y);
            BoundingBoxTitle.Offset(-x, -y);
            BoundingBoxText.Offset(-x, -y);
        }

        public void Offset(Point p)
        {
            Offset(p.X, p.Y);
        }

        public void Scale(Point p)
        {
            Scale(p.X, p.Y);
        }

        public void Scale(int x, int y)
        {
            // This applies at most once until Redraw is cleared again, because it sets Redraw
            // itself.
            if (!Redraw)
            {
                Redraw = true;
                // Each axis changes only if its new size stays strictly between 100 and 5000. With
                // a width of 200, x=150 would give 50 and is ignored, while x=-30 grows the width
                // to 230.
                if (BoundingBox.Width - x > 100 && BoundingBox.Width - x < 5000)
                {
                    BoundingBox.Width -= x;

                    // The title keeps its fixed height, so only its width follows horizontal
                    // scaling.
                    BoundingBoxTitle.Width -= x;
                    BoundingBoxText.Width -= x;

                    BoundingBoxScaleButton.Offset(-x, 0);
                }
                if (BoundingBox.Height - y > 100 && BoundingBox.Height - y < 5000)
                {
                    BoundingBox.Height -= y;

                    BoundingBoxText.Height -= y;

                    BoundingBoxScaleButton.Offset(0, -y);
                }
            }
        }

        internal void GenerateBitmaps()
        {
            // The bitmap matches the box size, so a zero or negative width or height read from XML
            // makes the Bitmap constructor throw.
            Bitmap noteBitmap = new Bitmap(BoundingBox.Width, BoundingBox.Height, PixelFormat.Format32bppPArgb);

            // These repeat UpdateBounds but at (0,0), so the image does not depend on where the
            // note sits.
            Rectangle titleRect = new Rectangle(0, 0, BoundingBox.Width, TitleHeight);
            Rectangle buttonRect = new Rectangle(BoundingBox.Width - HandleSize, BoundingBox.Height - HandleSize, HandleSize, HandleSize);
            RectangleF textRect = new RectangleF(10, TitleHeight + 5, BoundingBox.Width - 20, BoundingBox.Height - (TitleHeight - 5) - 20);

            using (Graphics g = Graphics.FromImage(noteBitmap))
            {
                g.Clear(Color.Transparent);
                DrawRoundedRectangle(g, new Rectangle(0, 0, BoundingBox.Width, BoundingBox.Height), 10, NoteColorTitlePenSmall, NoteColorText);

                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The thick strokes are drawn first and the thin ones on top, forming two diagonal
                // grip lines in the resize handle.
                g.DrawLine(NoteColorTitlePenThick, buttonRect.Left, buttonRect.Bottom - 5, buttonRect.Right - 5, buttonRect.Top);
                g.DrawLine(NoteColorTitlePenThick, buttonRect.Left + 6, buttonRect.Bottom - 5, buttonRect.Right - 5, buttonRect.Top + 6);
                g.DrawLine(NoteColorTitlePenSmall, buttonRect.Left, buttonRect.Bottom - 5, buttonRect.Right - 5, buttonRect.Top);
                g.DrawLine(NoteColorTitlePenSmall, buttonRect.Left + 6, buttonRect.Bottom - 5, buttonRect.Right - 5, buttonRect.Top + 6);

                g.DrawImageUnscaledAndClipped(noteBitmap, titleRect);                
                g.DrawImageUnscaledAndClipped(noteBitmap, titleRect);

                
                // The title is drawn a second time, one pixel up and left in the light brush, over
                // the dark copy so the dark one reads as a shadow.
                g.DrawString(Title, nodeFontTitle, nodeTextBrushShadow, 6, 3);
                g.DrawString(Title, nodeFontTitle, nodeTextBrush, 5, 2);
                g.DrawString((string)Text, nodeFontDescription, nodeTextBrush, textRect, StringFormat.GenericDefault);
            }

            // The old bitmap is released only once the new one is complete, so NoteBitmap never
            // points at a disposed image.
            if (NoteBitmap != null)
                NoteBitmap.Dispose();
            NoteBitmap = noteBitmap;
        }

        private void DrawRoundedRectangle(System.Drawing.Graphics g, System.Drawing.Rectangle Bounds,
             int CornerRadius, System.Drawing.Pen DrawPen, Color FillColor)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The shape is inset by the pen width rounded up, then moved back to (0,0). With a
            // 1-pixel pen, 200x200 becomes (0,0,198,198), so the stroke fits inside the bitmap.
            int StrokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
            Bounds = Rectangle.Inflate(Bounds, -StrokeOffset, -StrokeOffset);
            Bounds.X = 0;
            Bounds.Y = 0;

            // This changes the caps on the caller's pen for all later uses too.
            DrawPen.StartCap = DrawPen.EndCap = LineCap.Round;
            System.Drawing.Drawing2D.GraphicsPath gfxPath =
                 new System.Drawing.Drawing2D.GraphicsPath();

            // CornerRadius is passed as the arc's width and height, so 10 gives corners 5 pixels
            // in radius.
            gfxPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gfxPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            gfxPath.CloseAllFigures();

            // The fill comes before the outline so that the stroke stays visible on top.
            g.FillPath(new SolidBrush(FillColor), gfxPath);
            g.DrawPath(DrawPen, gfxPath);
            gfxPath.Dispose();
            g.SmoothingMode = SmoothingMode.None;
        }

        public bool IsHit(Point p)
        {
            // Clicks inside the text body do not count as hits.
            return BoundingBoxTitle.Contains(p) || BoundingBoxScaleButton.Contains(p);
        }

        public bool IsScaleHit(Point p)
        {
            return BoundingBoxScaleButton.Contains(p);
        }

        #endregion
    }

}
