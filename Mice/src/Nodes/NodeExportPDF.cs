/*
 * Builds a PDF report from the node's settings and its optional image, table and plot inputs. The
 * public properties show in a property grid through their category and display attributes. Each
 * one stores into a private field and calls Invalidate whenever a value is accepted. Evaluate
 * copies the size settings into a PdfLayoutHelper, draws the sections through it in order, and
 * then saves the helper's document under OutPath. A section header is skipped when its title is
 * blank after trimming.
 */
using Mice.Types;
using Mice.Utility.PDF;
using Mice.Visualization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Mice.Nodes
{
    /// <summary>
    /// Export node that lays out one PDF in a fixed order: report title, text section, image
    /// section, table section, plot header. A section is added only when its input has connected
    /// nodes.
    /// </summary>
    class NodeExportPDF : AbstractNodeExport
    {
        /// <summary>
        /// Evaluate combines this trimmed value with OutPath as the whole output file name, so the
        /// name is used as it stands, extension included.
        /// </summary>
        [Category("Export"), Browsable(true), Description("Sets the file prefix, this string will be added to beginning of the filename.")]
        [DisplayName("Filename")]
        public String Filename { get => filename; set { filename = value.Trim(); Invalidate(); } }
        [Category("Report"), Browsable(true), Description("Sets the title of the report.")]
        [DisplayName("Report Title")]
        public String Title { get => title; set { title = value.Trim(); Invalidate(); } }
        /// <summary>
        /// The report and text titles are trimmed on set, but the image, table and plot titles are
        /// not. Evaluate trims every section title again before testing it, so a title made only of
        /// spaces adds no header.
        /// </summary>
        [Category("Text Section"), Browsable(true), Description("Sets the title of the text section, if empty no title will be added.")]
        [DisplayName("Text Title")]
        public String TxTitle { get => txTitle; set { txTitle = value.Trim(); Invalidate(); } }
        [Category("Text Section"), Browsable(true), Description("Sets the text of the text section.")]
        [DisplayName("Text")]
        public String Text { get => text; set { text = value; Invalidate(); } }
        [Category("Image Section"), Browsable(true), Description("Sets the title of the image section, if empty no title will be added.")]
        [DisplayName("Image Title")]
        public String ITitle { get => iTitle; set { iTitle = value; Invalidate(); } }
        [Category("Image Section"), Browsable(true), Description("Sets the number of images per row in the image section.")]
        [DisplayName("Images Per Row")]
        public int IPR { get => ipr; set { if (value > 0) { ipr = value; Invalidate(); } } }
        [Category("Image Section"), Browsable(true), Description("Sets the font size of the description below the image.")]
        [DisplayName("Image Font Size")]
        public double IFS { get => ifs; set { if (value > 0) { ifs = value; Invalidate(); } } }
        [Category("Image Section"), Browsable(true), Description("Export only the middle slice in the stack.")]
        [DisplayName("Middle Slice Only")]
        public bool SSPre { get => ssPre; set { ssPre = value; Invalidate(); } }
        [Category("Image Section"), Browsable(true), Description("Select the colormap to use for the images.")]
        [DisplayName("Colormap")]
        public ColorMap.ColorMapEnum CTF { get => ctf; set { ctf = value; Invalidate(); } }
        [Category("Image Section"), Browsable(true), Description("If selected, the image intensity min and max bounds will be the min and max of the image.")]
        [DisplayName("Full Range Window")]
        public bool FRWin { get => frWin; set { frWin = value; Invalidate(); } }
        [Category("Image Section"), Browsable(true), Description("Set the intensity min (applies only if the Full range window option is false).")]
        [DisplayName("Window Min")]
        public float WinMin { get => winMin; set { winMin = value; Invalidate(); } }
        [Category("Image Section"), Browsable(true), Description("Set the intensity max (applies only if the Full range window option is false).")]
        [DisplayName("Window Max")]
        public float WinMax { get => winMax; set { winMax = value; Invalidate(); } }
        [Category("Table Section"), Browsable(true), Description("Sets the title of the table section, if empty no title will be added.")]
        [DisplayName("Table Title")]
        public String TTitle { get => tTitle; set { tTitle = value; Invalidate(); } }
        [Category("Table Section"), Browsable(true), Description("Sets the number of columns to include, if set to 0 all columns will be included.")]
        [DisplayName("Max Columns")]
        public int MC { get => mc; set { if (value >= 0) { mc = value; Invalidate(); } } }
        [Category("Table Section"), Browsable(true), Description("If set, the numeric values will be rounded to the number of decimals set.")]
        [DisplayName("Round Numbers")]
        public bool RN { get => rn; set { rn = value; Invalidate(); } }
        [Category("Table Section"), Browsable(true), Description("Sets the number of decimals to round numbers to.")]
        [DisplayName("Decimals")]
        public int Dec { get => dec; set { if (value >= 0) { dec = value; Invalidate(); } } }
        [Category("Table Section"), Browsable(true), Description("If set, a slightly darker background will be drawn for even rows.")]
        [DisplayName("Odd/Even Row Indication")]
        public bool OE { get => oe; set { oe = value; Invalidate(); } }
        [Category("Table Section"), Browsable(true), Description("Sets the font size of the tables.")]
        [DisplayName("Table Font Size")]
        public double TFS { get => tfs; set { if (value > 0) { tfs = value; Invalidate(); } } }
        [Category("Plot Section"), Browsable(true), Description("Sets the title of the plot section, if empty no title will be added.")]
        [DisplayName("Plot Title")]
        public String PTitle { get => pTitle; set { pTitle = value; Invalidate(); } }

        /// <summary>
        /// The default is a complete file name with extension, which Evaluate uses without adding
        /// anything.
        /// </summary>
        private String filename = "report.pdf";
        private String title = "Report";
        private String txTitle = "Text";
        private String text = "No Text";

        private String iTitle = "Images";
        private int ipr = 4;
        private double ifs = 6;
        private bool ssPre = true;
        /// <summary>
        /// Evaluate turns this into a map through ColorMap.GetMap once for each connected image.
        /// </summary>
        private ColorMap.ColorMapEnum ctf = ColorMap.ColorMapEnum.Gray;
        private bool frWin = true;
        private float winMin = 0;
        /// <summary>
        /// The defaults 0 and 100 only matter once frWin is switched off.
        /// </summary>
        private float winMax = 100;

        private String tTitle = "Tables";
        private int mc = 0;
        private int dec = 2;
        private bool rn = false;
        private bool oe = false;
        private double tfs = 6;

        private String pTitle = "Plots";

        public NodeExportPDF()
        {
            Name = "PDF";
            NodeVersion = "0.1";
            ToolTip = "Generates a PDF report from the connected data.";
            // All three inputs are optional. With none connected, Evaluate still writes the report
            // title and the text section.
            this.AddInputOptionalMulti<Image4DFloat>("Images");
            this.AddInputOptionalMulti<DataCollection>("Tables");
            this.AddInputOptionalMulti<CurveCollection>("Plots");
        }

        public override void Evaluate()
        {
            // The per-row and font-size settings are applied before any drawing, so every section
            // laid out afterwards uses them.
            PdfLayoutHelper layout = new PdfLayoutHelper();
            layout.SetImagePerRow(ipr);
            layout.SetImageFontSize(ifs);
            layout.SetTableFontSize(tfs);

            // The report title always comes first and is passed as it is, even when empty.
            layout.DrawTitle(title);
            // Only the text header is optional. The text body below is always drawn, even when it
            // is empty.
            if (TxTitle.Trim().Length > 0)
            {
                layout.DrawHeader(TxTitle);
            }
            layout.DrawText(text);
            // With no connected nodes this section gets neither a header nor content.
            if (Inputs["Images"].HasConnectedNodes())
            {
                if (ITitle.Trim().Length > 0)
                {
                    layout.DrawHeader(ITitle);
                }
                // Images are added in the order GetValues returns them, filling rows of ipr images
                // each.
                List<Image4DFloat> images = Inputs["Images"].GetValues<Image4DFloat>();
                foreach (Image4DFloat v in images)
                {
                    // The same colormap and window apply to every connected image. WinMin and
                    // WinMax are passed along but only matter when frWin is false.
                    layout.AddImage(v, ssPre, frWin, ColorMap.GetMap(CTF), winMin, winMax);
                }

                // Closes the image section after the last image, so that following content starts
                // after the image rows.
                layout.EndImageSection();
            }
            if (Inputs["Tables"].HasConnectedNodes())
            {
                if (TTitle.Trim().Length > 0)
                {
                    layout.DrawHeader(TTitle);
                }
                // Tables follow the images in the document because they are added after the image
                // section is closed.
                List<DataCollection> tables = Inputs["Tables"].GetValues<DataCollection>();
                foreach (DataCollection t in tables)
                {
                    // Every table uses the same column limit, rounding setting, decimal count and
                    // row shading.
                    layout.AddTable(t, mc, rn, dec, oe);
                }
            }
            // Only a header is written for plots. The connected curve collections are never read.
            if (Inputs["Plots"].HasConnectedNodes())
            {
                if (PTitle.Trim().Length > 0)
                {
                    layout.DrawHeader(PTitle);
                }
            }
            // Written directly under OutPath using the configured file name.
            Directory.CreateDirectory(OutPath);
            // Saving is the last step, so an exception from any earlier drawing call means no new
            // file is saved for this run.
            layout.Document.Save(Path.Combine(OutPath, filename));
        }
    }
}
