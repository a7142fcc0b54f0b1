/*
 * Builds one "Shape Statistics" table from every mask connected to the multi-input. It adds one
 * row per time frame of each mask, holding the patient metadata, the mask name and fifteen shape
 * measures from SimpleITK's label shape statistics filter. A first pass over the masks decides
 * whether a Frame column is needed and counts the total frames for progress. A second pass runs
 * the filter on each frame on a worker thread while the calling thread watches for an abort. The
 * table is published on "Shape" only when no abort happened.
 */
using itk.simple;
using Mice.Types;
using Mice.Utility.ITK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;

namespace Mice.Nodes
{
    class NodeMaskShapeStatistics : Node
    {
        #region Constructor and initialization
        public NodeMaskShapeStatistics() : base()
        {
            Name = "Shape Statistics";
            ToolTip = "Computes the shape statistics of a mask.";
            NodeVersion = "0.1";

            AddOutput<DataCollection>("Shape");
            AddInputMulti<Image4DBool>("Masks");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }
        #endregion

        #region ITK
        public override void Evaluate()
        {
            ITKFilter();
            SetAllOutputsReady();
        }

        private void ITKFilter()
        {
            itk.simple.LabelShapeStatisticsImageFilter Filter = new itk.simple.LabelShapeStatisticsImageFilter();
            // Feret diameter and perimeter are switched on because both appear as columns below.
            Filter.ComputeFeretDiameterOn();
            Filter.ComputePerimeterOn();

            bool aborting = false;
            bool addFrame = false;
            int totalSteps = 0;
            string exceptionMessage = null;
            var result = new Types.DataCollection();
            result.Name = "Shape Statistics";

            var colNames = new List<string>();
            colNames.Add("Patient ID");
            colNames.Add("Patient Name");
            colNames.Add("Series Date");
            colNames.Add("Mask Name");

            // First pass: if any mask has more than one frame, the Frame column is added once and
            // every row, including single-frame masks, then carries a frame index. For masks of 1
            // and 3 frames, totalSteps becomes 4.
            foreach (Image4DBool im in Inputs["Masks"].GetValues<Image4DBool>())
            {
                if (!addFrame && im.SizeT > 1)
                {
                    colNames.Add("Frame");
                    addFrame = true;
                }
                totalSteps += im.SizeT;
            }

            colNames.Add("Elongation");
            colNames.Add("Equivalent Ellipsoid Diameter");
            colNames.Add("Equivalent Spherical Perimeter");
            colNames.Add("Equivalent Spherical Radius");
            colNames.Add("Feret Diameter");
            colNames.Add("Flatness");
            colNames.Add("Number of Pixels");
            colNames.Add("Number of Pixels on Border");
            colNames.Add("Perimeter");
            colNames.Add("Perimeter on Border");
            colNames.Add("Perimeter on Border Ratio");
            colNames.Add("Physical Size");
            colNames.Add("Principal Axes");
            colNames.Add("Principal Moments");
            colNames.Add("Roundness");
            // The column order here must match the order of the strValues arrays below: 4 metadata
            // columns, an optional Frame column, then 15 statistics.
            result.NewDataTable("Shape Statistics", colNames);

            var strValues = new string[0];
            // One progress step per frame across all masks, advanced by ProgressStep after each
            // frame finishes.
            SetMaxProgressSteps(totalSteps);

            foreach (Image4DBool img in Inputs["Masks"].GetValues<Image4DBool>())
            {
                for (int j = 0; j < img.SizeT; j++)
                {
                    // The lambda captures img and j; the loop waits for the thread to end before
                    // either changes, so the worker sees the current frame.
                    Thread runThread = new Thread(delegate ()
                    {
                        try
                        {
                            Filter.Execute(img.ToItkImage(j));
                        }
                        catch (Exception ex)
                        {
                            exceptionMessage = ex.Message;
                        }
                    }
                    );
                    runThread.Start();
                    while (runThread.IsAlive)
                    {
                        Thread.Sleep(20);
                        // The local flag makes sure Filter.Abort is called once per run.
                        if (Aborting && !aborting)
                        {
                            aborting = true;
                            Filter.Abort();
                        }
                    }

                    if (aborting)
                    {
                        // Returns from both loops at once, so the partly filled table is never
                        // published.
                        return;
                    }

                    // Progress advances before the exception check, so a failing frame still
                    // counts as a completed step.
                    ProgressStep();

                    if (exceptionMessage != null)
                        throw new Exception(exceptionMessage);

                    // Statistics are read for label value 1 only, so each frame contributes
                    // exactly one row.
                    uint i = 1;
                    if (addFrame)
                    {
                        // With the Frame column present, the zero-based frame index follows the
                        // mask name.
                        strValues = new string[]
                        {
                                img.Metadata.PatientID,
                                img.Metadata.PatientName,
                                img.Metadata.SeriesDate,
                                img.Name,
                                j.ToString(),
                                GetVal(Filter.GetElongation((Int64)i)),
                                GetVal(Filter.GetEquivalentEllipsoidDiameter((Int64)i)),
                                GetVal(Filter.GetEquivalentSphericalPerimeter((Int64)i)),
                                GetVal(Filter.GetEquivalentSphericalRadius((Int64)i)),
                                GetVal(Filter.GetFeretDiameter((Int64)i)),
                                GetVal(Filter.GetFlatness((Int64)i)),
                                GetVal(Filter.GetNumberOfPixels((Int64)i)),
                                GetVal(Filter.GetNumberOfPixelsOnBorder((Int64)i)),
                                GetVal(Filter.GetPerimeter((Int64)i)),
                                GetVal(Filter.GetPerimeterOnBorder((Int64)i)),
                                GetVal(Filter.GetPerimeterOnBorderRatio((Int64)i)),
                                GetVal(Filter.GetPhysicalSize((Int64)i)),
                                GetVal(Filter.GetPrincipalAxes((Int64)i)),
                                GetVal(Filter.GetPrincipalMoments((Int64)i)),
                                GetVal(Filter.GetRoundness((Int64)i))
                        };

                    }
                    else
                    {
                        // Same row without the frame index, for inputs where no mask has more than
                        // one frame.
                        strValues = new string[]
                        {
                            img.Metadata.PatientID,
                            img.Metadata.PatientName,
                            img.Metadata.SeriesDate,
                            img.Name,
                            GetVal(Filter.GetElongation((Int64)i)),
                            GetVal(Filter.GetEquivalentEllipsoidDiameter((Int64)i)),
                            GetVal(Filter.GetEquivalentSphericalPerimeter((Int64)i)),
                            GetVal(Filter.GetEquivalentSphericalRadius((Int64)i)),
                            GetVal(Filter.GetFeretDiameter((Int64)i)),
                            GetVal(Filter.GetFlatness((Int64)i)),
                            GetVal(Filter.GetNumberOfPixels((Int64)i)),
                            GetVal(Filter.GetNumberOfPixelsOnBorder((Int64)i)),
                            GetVal(Filter.GetPerimeter((Int64)i)),
                            GetVal(Filter.GetPerimeterOnBorder((Int64)i)),
                            GetVal(Filter.GetPerimeterOnBorderRatio((Int64)i)),
                            GetVal(Filter.GetPhysicalSize((Int64)i)),
                            GetVal(Filter.GetPrincipalAxes((Int64)i)),
                            GetVal(Filter.GetPrincipalMoments((Int64)i)),
                            GetVal(Filter.GetRoundness((Int64)i))
                        };
                    }

                    result.AddRow(strValues);
                }
            }

            // An abort returns from inside the loops, so the table is only published when the run
            // was not aborted.
            if (!Aborting)
            {
                Outputs["Shape"].SetValue(result);
            }
        }

        /// <summary>
        /// Formats with up to twelve decimals, no trailing zeros and a '.' separator regardless of
        /// locale. For example, 2.50 becomes "2.5" and 3.0 becomes "3".
        /// </summary>
        private string GetVal(double val)
        {
            return val.ToString("0.############", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins the vector's components in the same format, separated by single spaces. For
        /// example, {1, 0.25} gives "1 0.25", and an empty vector gives "".
        /// </summary>
        private string GetVal(VectorDouble val)
        {
            var str = "";
            foreach (double d in val)
            {
                str += d.ToString("0.############", CultureInfo.InvariantCulture) + " ";
            }
            // Removes the space left after the last component.
            return str.TrimEnd();
        }
        #endregion
    }
}
