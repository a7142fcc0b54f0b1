/*
 * Turns the items of a contour sequence into polygons on a structure. Items whose geometric type
 * is not CLOSED_PLANAR, or that hold too few coordinates, are skipped. Each kept item is built
 * without its projection and added to Struct under ContourCounter. Projections are computed in
 * parallel only after every polygon has been collected.
 */
using Dicom;
using Mice.Nodes;
using Mice.Types;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mice.Utility.Dicom
{
    class ContourProcessor
    {
        public DicomSequence ContourSequences;
        public int ContourCounter;
        public RTStruct Struct;

        public ContourProcessor(DicomSequence sequence, RTStruct rtStruct, int contourCounter)
        {
            ContourSequences = sequence;
            ContourCounter = contourCounter;

            Struct = rtStruct;
        }

        public void Process(Node node = null)
        {
            List<RTStructPolygon> list = new List<RTStructPolygon>();
            if (ContourSequences != null)
            {
                foreach (DicomDataset contourSequence in ContourSequences.Items)
                {
                    if (!contourSequence.Get(DicomTag.ContourGeometricType, "").Equals("CLOSED_PLANAR"))
                    {
                        continue;
                    }
                    double[] values = contourSequence.GetValues<double>(DicomTag.ContourData);
                    // ContourData holds x,y,z triples, so 8 or fewer values means at most two
                    // points (6 values = 2 points), which is too few for a polygon. The log
                    // message divides by 3 to report that point count.
                    if (values.Length <= 8)
                    {
                        if (node != null)
                        {
                            node.Log("Skipped polygon in structure '" + Struct.ROIName + "', contains " + (values.Length / 3) + " point(s).");
                        }
                        continue;
                    }
                    // The projection is deferred here so that it runs in the parallel pass below
                    // instead of one polygon at a time.
                    RTStructPolygon item = new RTStructPolygon(values, calculateProjection: false);
                    list.Add(item);
                    Struct.AddContour(item, ContourCounter);
                }
                Parallel.ForEach(list, delegate (RTStructPolygon polygon)
                {
                    polygon.CalculateProjection();
                });
            }
        }
    }
}
