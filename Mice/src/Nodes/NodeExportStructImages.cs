/*
 * Draws each polygon of the RT structures on the "Structures" inputs as a labeled PNG picture in
 * the export folder. Evaluate walks every structure set and each RTStruct in it, calling
 * WriteStruct and advancing progress once per structure. WriteStruct scales each polygon to fit a
 * 1000 by 1000 bitmap around its bounding box centre. It draws the edges, vertex marks and vertex
 * numbers, and adds a footer of size and area figures. Each bitmap is saved under a name built
 * from the ROI name, the ROI number and a running polygon count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

using Mice.Types;
using LinearAlgebra = Mice.LinearAlgebra;

namespace Mice.Nodes
{
    class NodeExportStructImages : AbstractNodeExport
    {
        /// <summary>
        /// When set, WriteStruct gives the pen an arrowhead end cap, so each edge shows its
        /// direction from one vertex to the next.
        /// </summary>
        private bool arrows = false;
        [DisplayName("Arrows")]
        [Category("Export")]
        [Browsable(true)]
        [Description("*Missing description.*")]
        public bool Arrows
        {
            get { return arrows; }
            set
            {
                arrows = value;
                Invalidate();
            }
        }

        private string label;
        [DisplayName("Label")]
        [Category("Export")]
        [Browsable(true)]
        [Description("*Missing description.*")]
        public string Label
        {
            get { return label; }
            set
            {
                label = value;
                Invalidate();
            }
        }

        public NodeExportStructImages()
        {
            Name = "Struct Images";
            NodeVersion = "0.1";
            ToolTip = "Converts a RTSTRUCT to a mesh and exports it as an STL-file.";

            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.RTStruct);

            AddInputMulti<RTStructCollection>("Structures");
            label = "Struct";
        }

        public override void Evaluate()
        {
            List<RTStructCollection> collection = Inputs["Structures"].GetValues<RTStructCollection>();

            SetMaxProgressSteps(collection.Count);

            foreach (var rtStructureSet in collection)
            {
                foreach (RTStruct rtStruct in rtStructureSet.RTStructs)
                {
                    WriteStruct(Path.Combine(OutPath, label + " " + rtStruct.ROIName + ".stl"), rtStruct);
                    ProgressStep();
                }
            }
        }

        private void WriteStruct(string fileName, RTStruct rtStruct)
        {
            int w = 1000;
            int h = 1000;

            Font font = new Font("Segoe-UI", 10.0f, FontStyle.Regular, GraphicsUnit.Pixel);

            SolidBrush blue = new SolidBrush(Color.Crimson);
            SolidBrush greenlight = new SolidBrush(Color.LightGreen);
            SolidBrush violet = new SolidBrush(Color.BlueViolet);
            SolidBrush greenyellow = new SolidBrush(Color.GreenYellow);

            Pen pen = new Pen(Color.White);

            GraphicsPath capPath = new GraphicsPath();
            if (arrows)
            {
                // The three lines form a triangle with its tip at (0, 10), which CustomLineCap
                // draws at the end point of every line drawn with this pen.
                capPath.AddLine(-10, 0, 10, 0);
                capPath.AddLine(-10, 0, 0, 10);
                capPath.AddLine(0, 10, 10, 0);
                pen.CustomEndCap = new CustomLineCap(null, capPath);
            }

            // p numbers the polygons of the structure across all its contour sequences from 1 and
            // becomes the "Ap" suffix of the file name.
            int p = 0;
            foreach (RTStructContourSeq contour in rtStruct.ContourSeqs.Values)
            {
                foreach (RTStructPolygon polygon in contour.Polygons)
                {
                    
                    // A new bitmap is created for every polygon, so each polygon lands in its own
                    // image.
                    Bitmap bmp = new Bitmap(w, h);

                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;


                        p++;
                        g.Clear(Color.DarkGray);

                        BoundingBox bbox = polygon.GetBounds();

                        LinearAlgebra.Vector3 center = bbox.Center;

                        // These scale factors map polygon units to bitmap fractions, and the 1.1
                        // leaves a margin. For a box 20 units wide, wratio is 1/22, so a vertex 10
                        // units right of centre lands at 500 + 1000*10/22 ≈ 954.5 px and one 10
                        // units left at ≈ 45.5 px. Pixel y grows downward, so larger polygon y
                        // values appear lower.
                        double wratio = 1.0 / (bbox.Width * 1.1);
                        double hratio = 1.0 / (bbox.Height * 1.1);

                        // The crimson dot at (250, 250) is fixed and does not depend on the
                        // polygon.
                        g.FillEllipse(blue, 250, 250, 10, 10);
                        // current is the first vertex and prev the last, so the line drawn below
                        // closes the polygon; both index into Vertecies, which must therefore hold
                        // at least one vertex.
                        PointF current = new PointF((float)(w / 2 - w * ((center - polygon.Vertecies[0])[0] * wratio)), (float)(h / 2 - h * ((center - polygon.Vertecies[0])[1] * hratio)));
                        PointF prev = new PointF((float)(w / 2 - w * ((center - polygon.Vertecies[polygon.Vertecies.Count - 1])[0] * wratio)), (float)(h / 2 - h * ((center - polygon.Vertecies[polygon.Vertecies.Count - 1])[1] * hratio)));

                        g.FillEllipse(violet, current.X - 4, current.Y - 4, 9, 9);
                        // The green-yellow mark has the same position and size as the violet one,
                        // so it covers it.
                        g.FillEllipse(greenyellow, current.X - 4, current.Y - 4, 9, 9);
                        g.DrawLine(pen, prev, current);
                        // The total vertex count is written beside the last vertex, 20 px to the
                        // right and 20 px up.
                        g.DrawString(polygon.Vertecies.Count.ToString(), font, violet, prev.X + 20, prev.Y - 20);
                        // Draws edge i to i+1 for every pair, marks each end vertex with a small
                        // green dot and labels vertex i as i+1, so labels run from 1 to Count-1
                        // and the last vertex shows the total count instead.
                        for (int i = 0; i < polygon.Vertecies.Count - 1; i++)
                        {
                            PointF pc = new PointF((float)(w / 2 - w * ((center - polygon.Vertecies[i])[0] * wratio)), (float)(h / 2 - h * ((center - polygon.Vertecies[i])[1] * hratio)));
                            PointF pn = new PointF((float)(w / 2 - w * ((center - polygon.Vertecies[i + 1])[0] * wratio)), (float)(h / 2 - h * ((center - polygon.Vertecies[i + 1])[1] * hratio)));
                            g.FillEllipse(greenlight, pn.X - 2, pn.Y - 2, 5, 5);
                            g.DrawLine(pen, pc, pn);
                            g.DrawString((i + 1).ToString(), font, violet, pc.X + 20, pc.Y - 20);
                        }
                        // The footer gives the bounding box width, height and depth, the z of the
                        // first vertex, the vertex count and the area.
                        g.DrawString("W:" + bbox.Width.ToString() + " H:" + bbox.Height.ToString() + " D:" + bbox.Depth.ToString() + " Z: " + polygon.Vertecies[0][2].ToString() + " C:" + polygon.Vertecies.Count.ToString() + " A:" + polygon.Area.ToString(), font, violet, 10, h - 20);

                        // The name uses ROI name plus ROI number plus polygon index.
                        bmp.Save(Path.Combine(OutPath, rtStruct.ROIName + rtStruct.ROINumber.ToString() + "Ap" + p.ToString() + ".png"));
                    }
                    // The bitmap is disposed only after the using block has disposed the Graphics
                    // that drew on it.
                    bmp.Dispose();

                }


            }


        }


    }
}
