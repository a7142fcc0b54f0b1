/*
 * Builds a PDF report on A4 pages from top to bottom, using PageRect as a cursor whose top edge is
 * the current write position. Each drawing method first calls NewPage to check whether its block
 * fits above Bottom, which starts a fresh page and resets the cursor when it does not; it then
 * draws through Gfx and moves the cursor down with Offset. GetRows wraps text, tables are split
 * across pages with a repeated header row, and images are placed in rows of imagesPerRow squares.
 * imageCounter tracks the column within the current row and EndImageSection closes a partial row.
 * Table and image numbers keep counting across the whole document.
 */
using Mice.Types;
using Mice.Utility.Painting;
using Mice.Visualization;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using XFontStyle = PdfSharp.Drawing.XFontStyleEx;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

namespace Mice.Utility.PDF
{
    class PdfLayoutHelper
    {
        public readonly PdfDocument Document;
        /// <summary>
        /// Page margin in centimetres, read by CreatePage for each new page, so changing it only
        /// affects later pages.
        /// </summary>
        public float Margin = 2.5f;

        private XFont fontHeader;
        private XFont fontTitle;
        private XFont fontNormal;
        private XFont fontNormalBold;
        private XFont fontImage;
        private XFont fontImageBold;
        private XFont fontTableTitle;
        private XFont fontTableData;
        private XFont fontTableTitleBold;
        /// <summary>
        /// Read by SetImageFontSize and SetTableFontSize; the constructor builds its own local
        /// options with the same encoding.
        /// </summary>
        private XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.WinAnsi);
        /// <summary>
        /// The text area inside the margins; its Y is the write cursor, moved by Offset and reset
        /// by CreatePage.
        /// </summary>
        private XRect PageRect;
        /// <summary>
        /// Bottom is the lowest Y that content may reach, in points; Width is the usable width,
        /// which is 16 cm with the default margin.
        /// </summary>
        private XUnit Bottom, Width;
        private int imagesPerRow = 5;
        /// <summary>
        /// Column of the next image in the current row, from 0 up to imagesPerRow - 1.
        /// </summary>
        private int imageCounter = 0;
        private double imageMargin = 10;
        /// <summary>
        /// Side length in points of each square thumbnail, derived from Width, imagesPerRow and
        /// imageMargin.
        /// </summary>
        private double imSize;
        private int totalImageCounter = 1;
        private int totalTableCounter = 1;

        private const int headerFontSize = 15;
        private const int normalFontSize = 10;
        private const int imageFontSize = 6;
        private const int titleFontSize = 20;

        private const int titleSpace = 8;
        private const int headerSpace = 5;
        private const int normalSpace = 2;

        public PdfLayoutHelper()
        {
            // A font resolver is installed only when none is registered, so one set elsewhere is
            // kept.
            PdfSharp.Fonts.GlobalFontSettings.FontResolver ??= new SansFontResolver();
            XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.WinAnsi);

            fontHeader = new XFont("Arial", headerFontSize, XFontStyle.Bold, options);
            fontTitle = new XFont("Arial", titleFontSize, XFontStyle.Bold, options);
            fontNormal = new XFont("Arial", normalFontSize, XFontStyle.Regular, options);
            fontNormalBold = new XFont("Arial", normalFontSize, XFontStyle.Bold, options);
            fontImage = new XFont("Arial", imageFontSize, XFontStyle.Italic, options);
            fontImageBold = new XFont("Arial", imageFontSize, XFontStyle.Bold, options);
            fontTableTitle = new XFont("Arial", imageFontSize, XFontStyle.Italic, options);
            fontTableData = new XFont("Arial", imageFontSize, XFontStyle.Regular, options);
            fontTableTitleBold = new XFont("Arial", imageFontSize, XFontStyle.Bold, options);

            Document = new PdfDocument();
            CreatePage();
        }

        public bool NewPage(XUnit requestedHeight)
        {
            // Returns true after starting a page when requestedHeight will not fit below the
            // cursor. With the default margin Bottom is about 771 pt, so a cursor at 760 with a
            // request of 12 starts a new page.
            if (PageRect.Location.Y + requestedHeight > Bottom)
            {
                CreatePage();
                return true;
            }

            return false;
        }

        public double CurrentLocation
        {
            get { return PageRect.Location.Y; }
        }

        public XGraphics Gfx
        {
            get;
            private set;
        }

        public PdfPage Page
        {
            get;
            private set;
        }

        public List<string> GetRows(string text, XFont font)
        {
            List<string> result = new List<string>();
            // Splits the text on "\n", then packs space-separated words into rows no wider than
            // PageRect.Width, counting 2.6 extra points per word as slack.
            string[] input_lines = text.Split(new string[] { "\n" }, StringSplitOptions.None);

            foreach (string line in input_lines)
            {
                string[] tokens = line.Split(new string[] { " " }, StringSplitOptions.None);
                StringBuilder builder = new StringBuilder();

                double width = 0;
                double max_width = PageRect.Width;

                foreach (string token in tokens)
                {
                    // Calculate the sum of the width of all the characters in the line...
                    double token_width = Gfx.MeasureString(token + " ", font).Width;
                    width += token_width + 2.6;

                    // An overflowing word closes the current row before it is appended, so it
                    // starts the next row and the width restarts at that word's own width; a word
                    // wider than the whole line is still kept in one piece.
                    if (width > max_width)
                    {
                        // Close the current line and start the next one.
                        result.Add(builder.ToString());
                        builder.Clear();
                        width = token_width;
                    }

                    builder.Append(token + " ");
                }

                result.Add(builder.ToString());
            }

            return result;
        }

        
        public void AddSpace(double height)
        {
            // The height is in centimetres; when a page break happens the space is not added,
            // because the new page already starts at the top margin.
            bool newPage = NewPage(XUnit.FromCentimeter(height));
            if (!newPage) Offset(XUnit.FromCentimeter(height));
        }

        public void DrawTitle(string text)
        {
            foreach (string str in GetRows(text, fontTitle))
            {
                // Each wrapped row is checked on its own, so a long title can break across pages.
                NewPage(titleFontSize + titleSpace);
                Gfx.DrawString(str, fontTitle, XBrushes.Black, PageRect, XStringFormats.TopLeft);
                Offset(titleFontSize + titleSpace);
            }
        }

        public void DrawText(string text)
        {
            foreach (string str in GetRows(text, fontNormal))
            {
                NewPage(normalFontSize + normalSpace);
                Gfx.DrawString(str, fontNormal, XBrushes.Black, PageRect, XStringFormats.TopLeft);
                Offset(normalFontSize + normalSpace);
            }
        }

        public void DrawHeader(string text)
        {
            foreach (string str in GetRows(text, fontHeader))
            {
                // Reserves the gap above and below, then moves down by headerSpace before drawing
                // so the header has space above it.
                NewPage(headerFontSize + headerSpace + headerSpace);
                Offset(headerSpace);
                Gfx.DrawString(str, fontHeader, XBrushes.Black, PageRect, XStringFormats.TopLeft);
                Offset(headerFontSize + headerSpace);
            }
        }

        public void Offset(double offset)
        {
            // The offset is in points and moves the whole rectangle down the page.
            PageRect.Offset(0, offset);
        }

        public void AddTable(Mice.Types.DataCollection collection, int maxColumns, bool round, int decimals, bool oddeven)
        {
            int rowsCount = collection.Data.Rows.Count;
            double dataFontSize = fontTableTitle.Size; //always the table title font

            // A new page is forced once the cursor passes 80% of Bottom (about 617 pt by default);
            // 100000 is larger than any page, so NewPage always breaks there.
            if (CurrentLocation + Bottom * 0.2 > Bottom) //an arbitrary value to check if we need to create a new page before writing anything
                NewPage(100000);

            DrawColumnHeader(collection, "", maxColumns);
            int lastIndex = DrawColumnData(collection, 0, maxColumns, round, decimals, oddeven); //draw the data too
            // DrawColumnData returns the index of the next row it did not draw, and each following
            // page repeats the header with a continuation note until every row is placed. An empty
            // table returns 0 at once, so the loop never runs.
            while (lastIndex != collection.Data.Rows.Count)
            {
                NewPage(1000);
                DrawColumnHeader(collection, " (continued from pervious page)", maxColumns);
                lastIndex = DrawColumnData(collection, lastIndex, maxColumns, round, decimals, oddeven);
            }

            totalTableCounter++;
        }

        public void DrawColumnHeader(DataCollection collection, string info, int maxColumns)
        {
            string tableCounterLabel = "Table " + totalTableCounter.ToString() + ": ";
            int columnCount = collection.Data.Columns.Count;

            // A maxColumns of zero or less, or one at or above the column count, shows every
            // column; otherwise only the first maxColumns are shown.
            if (maxColumns > 0 && maxColumns < columnCount)
                columnCount = maxColumns;

            // Cells split the width evenly and each caption is centred in its cell. For example,
            // 16 cm (about 453.5 pt) across 4 columns gives cells of about 113.4 pt, so the second
            // caption is centred at X + 170.1.
            double cellWidth = Width / columnCount;
            double halfCellWidth = cellWidth / 2;
            double halfDataFontSize = fontTableTitle.Size / 2;

            Gfx.DrawString(tableCounterLabel, fontTableTitleBold, XBrushes.Black, PageRect, XStringFormats.TopLeft);
            // The table name starts 2 pt to the right of the bold "Table n:" label.
            Gfx.DrawString(collection.Name + info, fontTableTitle, XBrushes.Black, PageRect.X + Gfx.MeasureString(tableCounterLabel, fontTableTitleBold).Width+2, PageRect.Y, XStringFormats.TopLeft);
            Offset(fontTableTitle.Size + halfDataFontSize);
            
            Gfx.DrawLine(XPens.Black, PageRect.TopLeft, PageRect.TopRight);
            Offset(XPens.Black.Width + halfDataFontSize);
            
            for (int col = 0; col < columnCount; col++)
            {
                string label = collection.Data.Columns[col].Caption;
                double labelWidth = Gfx.MeasureString(label, fontTableTitleBold).Width;
                double drawXpos = PageRect.X + (halfCellWidth) + (cellWidth * col) - (labelWidth / 2);
                
                Gfx.DrawString(label, fontTableTitleBold, XBrushes.Black, drawXpos, PageRect.Y, XStringFormats.TopLeft);
            }

            Offset(fontTableTitle.Size + halfDataFontSize + XPens.Black.Width);
            Gfx.DrawLine(XPens.Black, PageRect.TopLeft, PageRect.TopRight);
            Offset(XPens.Black.Width);
        }

        public int DrawColumnData(DataCollection collection, int startRow, int maxColumns, bool round, int decimals, bool oddeven)
        {
            string tableCounterLabel = "Table " + totalTableCounter.ToString() + ": ";
            // Uses the same column split as DrawColumnHeader so the data lines up under the
            // captions.
            int columnCount = collection.Data.Columns.Count;

            if (maxColumns > 0 && maxColumns < columnCount)
                columnCount = maxColumns;

            double cellWidth = Width / columnCount;
            double halfCellWidth = cellWidth / 2;
            double halfDataFontSize = fontTableData.Size / 2;

            Offset(fontTableData.Size);
            bool even = true;
            XSolidBrush graybrush = new XSolidBrush(XColor.FromArgb(220, 220, 220));

            for (int rowId = startRow; rowId < collection.Data.Rows.Count; rowId++)
            {
                System.Data.DataRow row = collection.Data.Rows[rowId];

                // With oddeven set, the 2nd, 4th and later rows of each call get a gray band; even
                // resets on every call, so the pattern restarts on each page.
                if (oddeven && !even) Gfx.DrawRectangle(graybrush, PageRect.X, PageRect.Y, Width, fontTableData.Height);

                for (int col = 0; col < columnCount; col++)
                {
                    string label = row.ItemArray[col].ToString();
                    double value;

                    // Only cells that parse as numbers under the invariant culture are rounded,
                    // and decimals is clamped to 0–15, the range Math.Round accepts; "3.14159"
                    // with decimals 2 becomes 3.14.
                    if (round && double.TryParse(label, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                        label = Math.Round(value, Math.Max(0, Math.Min(15, decimals))).ToString();

                    double labelWidth = Gfx.MeasureString(label, fontTableData).Width;
                    double drawXpos = PageRect.X + (halfCellWidth) + (cellWidth * col) - (labelWidth / 2);
                    
                    Gfx.DrawString(label, fontTableData, XBrushes.Black, drawXpos, PageRect.Y, XStringFormats.TopLeft);
                }

                // Room is checked after a row is drawn; when the next row would pass Bottom, the
                // page part is closed with a rule and the index of the following row is returned.
                if (CurrentLocation + fontTableData.Size + 5 > Bottom)
                {
                    Offset(fontTableData.Size);
                    Gfx.DrawLine(XPens.Black, PageRect.TopLeft, PageRect.TopRight);

                    return rowId + 1;
                }

                // Rows advance by the title font size plus 2; both sizes are equal by default and
                // after SetTableFontSize.
                Offset(fontTableTitle.Size + 2);
                even = !even;
            }

            Offset(fontTableData.Size);
            Gfx.DrawLine(XPens.Black, PageRect.TopLeft, PageRect.TopRight);
            Offset(fontTableTitle.Size*2+ XPens.Black.Width);

            return collection.Data.Rows.Count;
        }

        public static Image PadImage(Image originalImage)
        {
            // Centres the image on a white square whose side is the larger dimension, so a square
            // thumbnail keeps its aspect ratio; a 200×100 image is drawn at y = 50 on a 200×200
            // square.
            int largestDimension = Math.Max(originalImage.Height, originalImage.Width);
            Size squareSize = new Size(largestDimension, largestDimension);

            Bitmap squareImage = new Bitmap(squareSize.Width, squareSize.Height);

            using (Graphics graphics = System.Drawing.Graphics.FromImage(squareImage))
            {
                graphics.FillRectangle(Brushes.White, 0, 0, squareSize.Width, squareSize.Height);

                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;

                graphics.DrawImage(originalImage,  squareSize.Width / 2 - originalImage.Width / 2,
                            squareSize.Height / 2 - originalImage.Height / 2,
                            originalImage.Width, originalImage.Height);
            }
            return squareImage;
        }

        public void AddImage(Image4DFloat image, bool middleSliceOnly, bool fullRangeWindow, ColorMap map, double winMin, double winMax)
        {
            XImage xImage = null;

            if (middleSliceOnly)
            {
                // Middle-slice mode draws one thumbnail of slice floor(SizeZ / 2) (SizeZ 5 gives
                // slice 2) and uses one image number. fullRangeWindow selects the GetBitmap
                // overloads without winMin and winMax.
                int middleSlice = (int)Math.Floor(image.SizeZ / 2.0);
                if (fullRangeWindow)
                    xImage = XImage.FromGdiPlusImage(PadImage(BitmapHelper.GetBitmap(image, middleSlice, map)));
                else
                    xImage = XImage.FromGdiPlusImage(PadImage(BitmapHelper.GetBitmap(image, middleSlice, winMin, winMax, map)));

                // A page break here leaves imageCounter unchanged, so the thumbnail keeps its
                // column on the new page.
                NewPage(imSize);

                // Columns are imSize + imageMargin apart; with 5 per row, imSize is about 80.7 pt,
                // so column 2 starts at X + 5 + 2 × 90.7.
                double x = imageMargin / 2 + PageRect.Location.X + (imageCounter * (imSize + imageMargin));
                double y = PageRect.Location.Y;

                Gfx.DrawImage(xImage, x, y, imSize, imSize);
                string imageCounterLabel = "Image " + totalImageCounter + ": ";
                Gfx.DrawString(imageCounterLabel, fontImageBold, XBrushes.Black, x, y + imSize + 2, XStringFormats.TopLeft);

                double labelX = x + Gfx.MeasureString(imageCounterLabel, fontImageBold).Width + 2;
                Gfx.DrawString(image.Name, fontImage, XBrushes.Black, labelX, y + imSize + 2, XStringFormats.TopLeft);
                
                imageCounter++;
                totalImageCounter++;

                if (imageCounter == imagesPerRow)
                {
                    // After a full row the cursor moves by imSize plus the larger of twice the
                    // caption font size and imageMargin; a 6 pt font gives imSize + 12.
                    Offset(imSize + ((fontImage.Size * 2) > imageMargin ? (fontImage.Size * 2) : imageMargin));
                    imageCounter = 0;
                }
            }
            else
            {
                // Every slice of every time point gets its own thumbnail, labelled with the slice
                // and, when SizeT > 1, the time point, all under one image number.
                for (int t = 0; t < image.SizeT; t++)
                {
                    for (int slice = 0; slice < image.SizeZ; slice++)
                    {
                        if (fullRangeWindow)
                            xImage = XImage.FromGdiPlusImage(PadImage(BitmapHelper.GetBitmap(image, slice, t, map)));
                        else
                            xImage = XImage.FromGdiPlusImage(PadImage(BitmapHelper.GetBitmap(image, slice, t, winMin, winMax, map)));

                        NewPage(imSize);

                        double x = imageMargin / 2 + PageRect.Location.X + (imageCounter * (imSize + imageMargin));
                        double y = PageRect.Location.Y;
                        Gfx.DrawImage(xImage, x, y, imSize, imSize);

                        string imageCounterLabel = "Image " + totalImageCounter + " S" + (slice + 1).ToString() + (image.SizeT > 1 ? " T" + (t + 1).ToString()+":" : ":");
                        Gfx.DrawString(imageCounterLabel, fontImageBold, XBrushes.Black, x, y + imSize + 2, XStringFormats.TopLeft);

                        double labelX = x + Gfx.MeasureString(imageCounterLabel, fontImageBold).Width + 2;
                        Gfx.DrawString(image.Name, fontImage, XBrushes.Black, labelX, y + imSize + 2, XStringFormats.TopLeft);

                        imageCounter++;

                        if (imageCounter == imagesPerRow)
                        {
                            Offset(imSize + ((fontImage.Size * 2) > imageMargin ? (fontImage.Size * 2) : imageMargin));
                            imageCounter = 0;
                        }
                    }
                }
               
                totalImageCounter++;
            }
        }

        public void EndImageSection()
        {
            // A full row has already moved the cursor, so only a partly filled row needs this step
            // to keep later content from overlapping it.
            if(imageCounter!=0)
            {
                Offset(imSize + 20);
                imageCounter = 0;
            }
        }

        public void SetImagePerRow(int num)
        {
            imagesPerRow = num;
            // The margin shrinks as more images fit in a row: 5 gives 1 + 45/5 = 10, and 10 gives
            // 5.5. CreatePage recomputes imSize from the same fields, so the setting carries over
            // to new pages.
            imageMargin = 1 + 1.0 / imagesPerRow * 45;
            imSize = Width / imagesPerRow - imageMargin;
        }

        public void SetImageFontSize(double size)
        {
            // Only images added afterwards use the new size; twice this size also feeds the
            // spacing between image rows.
            fontImage = new XFont("Arial", size, XFontStyle.Italic, options);
            fontImageBold = new XFont("Arial", size, XFontStyle.Bold, options);
        }

        public void SetTableFontSize(double size)
        {
            // The title size also sets header heights and the spacing between data rows.
            fontTableTitle = new XFont("Arial", size, XFontStyle.Italic, options);
            fontTableTitleBold = new XFont("Arial", size, XFontStyle.Bold, options);
            fontTableData = new XFont("Arial", size, XFontStyle.Regular, options);
        }

        private void CreatePage()
        {
            // Adds an A4 page (21 × 29.7 cm), opens a new XGraphics on it and resets the cursor to
            // the top-left margin; Bottom, Width and imSize are recomputed from the current
            // Margin.
            Page = Document.AddPage();
            Page.Size = PdfSharp.PageSize.A4;
            Gfx = XGraphics.FromPdfPage(Page);
            PageRect = new XRect(XUnit.FromCentimeter(Margin), XUnit.FromCentimeter(Margin), XUnit.FromCentimeter(21 - 2 * Margin), XUnit.FromCentimeter(29.7 - 2 * Margin));
            Bottom = XUnit.FromCentimeter(29.7 - Margin);
            Width = XUnit.FromCentimeter(21 - 2 * Margin);
            imSize = Width / imagesPerRow - imageMargin;
        }   
    }
}
