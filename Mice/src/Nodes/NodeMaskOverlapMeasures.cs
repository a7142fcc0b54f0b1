/*
 * Compares every unordered pair of input masks with the ITK label overlap filter and writes Dice,
 * Jaccard, volume similarity, false positive error and false negative error rows into one table.
 * Evaluate hands the mask list to ITKFilter. ITKFilter builds the column layout from the Slicewise
 * setting and the frame counts, checks that each pair fits together, and runs the filter once per
 * frame, or once per slice and frame, with ExtractSlice cutting the slices. One filter instance,
 * one abort flag and one error string are shared by every run, and the table reaches the output
 * only if no abort was requested.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mice.Nodes
{
    /// <summary>
    /// Computes the label overlap measures for each mask pair and each frame, either over the whole
    /// volume or slice by slice along the chosen plane.
    /// </summary>
    class NodeMaskOverlapMeasures : Node
    {
        /// <summary>
        /// Backs Sw. When true, ITKFilter puts a Slice column first, always adds a Time frame
        /// column and takes the slice-by-slice branch.
        /// </summary>
        bool sw;
        /// <summary>
        /// Backs SliceOrient. It is read twice: in ITKFilter to count the slices and in
        /// ExtractSlice to choose the axis to cut. Both reads must agree, so change them together.
        /// </summary>
        Image4D.ImagePlane sliceOrient;

        /// <summary>
        /// The setter calls Invalidate on every assignment, even when the value does not change.
        /// </summary>
        [DisplayName("Slicewise")]
        [Category("Analysis")]
        [Browsable(true)]
        [Description("Perform the analysis slice by slice. Each slice will result in one row in the output result data table.")]
        public bool Sw { get => sw; set { sw = value; Invalidate(); } }

        [DisplayName("Slice Direction")]
        [Category("Analysis")]
        [Browsable(true)]
        [Description("If slicewise analysis is selected this specifies the orientation of slices. E.g. if slice orientation is XY, slice interpolation will be in the z-direction.")]
        public Image4D.ImagePlane SliceOrient { get => sliceOrient; set { sliceOrient = value; Invalidate(); } }


        /// <summary>
        /// The output name "Measures" and the input name "Masks" must match the keys that ITKFilter
        /// and Evaluate use.
        /// </summary>
        public NodeMaskOverlapMeasures()
        {
            this.Name = "Overlap Measures";
            this.ToolTip = "Compute union (Jaccard), mean (Dice), volume similarity, false negative error and false positive error similarity of two masks.";
            this.NodeVersion = "0.1";

            this.AddOutput<DataCollection>("Measures");
            this.AddInputMulti<Image4DBool>("Masks", 2);

            References.Add("Tustison N., Gee J. Introducing Dice, Jaccard, and Other Label Overlap Measures To ITK. 2009 Dec.");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        /// <summary>
        /// ITKFilter runs synchronously on the calling thread. SetAllOutputsReady is still called
        /// after an early return on abort, when no value has been set.
        /// </summary>
        public override void Evaluate()
        {
            ITKFilter(Inputs["Masks"].GetValues<Image4DBool>());
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// The single Filter instance is reused for every pair, frame and slice. Each result must
        /// be read right after its Execute, before the next run overwrites it.
        /// </summary>
        private void ITKFilter(List<Image4DBool> inputImages)
        {
            itk.simple.LabelOverlapMeasuresImageFilter Filter = new itk.simple.LabelOverlapMeasuresImageFilter();

            // Once set, abort makes the method return at once, so no further rows are added and
            // the output is never assigned.
            bool abort = false;
            int num = inputImages.Count;
            // Written by the worker thread and read only after that thread has ended. It is never
            // cleared, but any non-null value is thrown straight away.
            string exceptionMessage = null;
            // The count is per pair, like the Hausdorff node, but ProgressStep runs once per frame
            // here.
            SetMaxProgressSteps(num*(num-1)/2);
            var dataSet = new DataCollection();
            dataSet.Name = "Overlap Measures";
            List<string> columns = new List<string>();
            // Adding Slice first matches the row order built for slicewise mode, where the slice
            // number comes before the mask names.
            if (sw)
            {
                columns.Add("Slice");
            }
            columns.Add("Mask 1");
            columns.Add("Mask 2");
            // Slicewise rows always carry t, so the column is forced on when sw is set. For
            // example, two single-frame masks with sw off give 7 columns: two names and five
            // measures.
            foreach(Image4DBool i1 in inputImages)
            {
                if (sw || i1.SizeT > 1)
                {
                    columns.Add("Time frame");
                    break;
                }
            }

            columns.Add("Dice Coefficient");
            columns.Add("Jaccard Coefficient");
            columns.Add("Volume Similarity");
            columns.Add("False Positive Error");
            columns.Add("False Negative Error");
            dataSet.NewDataTable("Overlap Measures", columns);


            // With j starting at i + 1, each unordered pair is visited once: 3 masks give (0,1),
            // (0,2) and (1,2). With fewer than two masks no pair runs, and an empty table is
            // output.
            for (int i = 0; i < num - 1; i++)
            {
                Image4DBool mask1 = inputImages[i];
                for (int j = i + 1; j < num; j++)
                {
                    Image4DBool mask2 = inputImages[j];

                    // A throw here ends the whole evaluation, and rows already collected for
                    // earlier pairs are discarded with it.
                    if (!mask1.IsSizeCompatible3D(mask2))
                    {
                        throw new Exception("Mask sizes not compatible");
                    }
                    if(mask1.SizeT != mask2.SizeT && mask1.SizeT != 1 && mask2.SizeT != 1)
                    {
                        throw new Exception("Mask time frames not compatible.");
                    }

                    // The loop runs to the larger frame count. If mask1 has 1 frame and mask2 has
                    // 3, t goes 0 to 2 and mask1 supplies frame 0 each time.
                    for (int t = 0; t < Math.Max(mask1.SizeT, mask2.SizeT); t++)
                    {
                        if (!sw)
                        {
                            // The filter runs on a worker thread so that Aborting can be polled
                            // during long runs.
                            Thread exc = new Thread(() =>
                            {
                                try
                                {
                                    Filter.Execute(mask1.ToItkImage(mask1.SizeT > t ? t : 0), mask2.ToItkImage(mask2.SizeT > t ? t : 0));
                                }
                                catch (Exception e)
                                {
                                    exceptionMessage = e.Message;
                                }
                            } );
                            exc.Start();
                            // Waiting on IsAlive is the only join with the worker. The 20 ms sleep
                            // bounds how quickly an abort request reaches Filter.Abort.
                            while (exc.IsAlive)
                            {
                                Thread.Sleep(20);
                                if (Aborting && !abort)
                                {
                                    abort = true;
                                    Filter.Abort();
                                }
                            }

                            // Returning here skips ProgressStep and the output assignment.
                            if (abort)
                            {
                                return;
                            }

                            ProgressStep();

                            if (exceptionMessage != null)
                            {
                                throw new Exception(exceptionMessage);
                            }

                            string[] rows = new string[] { };
                            // Checking the column list keeps each row as wide as the table: 8
                            // values with the Time frame column and 7 without it.
                            if(columns.Contains("Time frame"))
                            {
                                rows = new string[] { mask1.Name, mask2.Name, t.ToString(), Filter.GetDiceCoefficient().ToString(CultureInfo.InvariantCulture), Filter.GetJaccardCoefficient().ToString(CultureInfo.InvariantCulture), Filter.GetVolumeSimilarity().ToString(CultureInfo.InvariantCulture), Filter.GetFalsePositiveError().ToString(CultureInfo.InvariantCulture), Filter.GetFalseNegativeError().ToString(CultureInfo.InvariantCulture) };
                            }
                            else
                            {
                                rows = new string[] { mask1.Name, mask2.Name, Filter.GetDiceCoefficient().ToString(CultureInfo.InvariantCulture), Filter.GetJaccardCoefficient().ToString(CultureInfo.InvariantCulture), Filter.GetVolumeSimilarity().ToString(CultureInfo.InvariantCulture), Filter.GetFalsePositiveError().ToString(CultureInfo.InvariantCulture), Filter.GetFalseNegativeError().ToString(CultureInfo.InvariantCulture) };
                            }
                            dataSet.AddRow(rows);

                        }
                        else
                        {
                            // The slice count is taken from mask1 only; mask2 has already passed
                            // IsSizeCompatible3D against it. If sliceOrient matches none of the
                            // cases, num_s stays 0, so no rows are added for that frame, but
                            // ProgressStep still runs.
                            int num_s = 0;
                            // The number of slices follows the axis normal to the plane: Z slices
                            // for XY, Y for XZ and X for YZ.
                            switch (sliceOrient)
                            {
                                case Image4D.ImagePlane.XY:
                                    num_s = mask1.SizeZ;
                                    break;
                                case Image4D.ImagePlane.XZ:
                                    num_s = mask1.SizeY;
                                    break;
                                case Image4D.ImagePlane.YZ:
                                    num_s = mask1.SizeX;
                                    break;
                            }
                            // Slice indices start at 1 because ExtractSlice subtracts one to get
                            // the voxel index.
                            for (int s = 1; s <= num_s; s++)
                            {
                                // A new thread is started for every slice, and all of them write
                                // into the shared Filter and exceptionMessage.
                                Thread exc = new Thread(() =>
                                {
                                    // The lambda captures s and t as variables, not values. This
                                    // works only because this thread waits for the worker to end
                                    // before the loop moves on.
                                    try
                                    {
                                        // ExtractSlice copies every frame of the slice, and
                                        // ToItkImage then picks one frame with the same
                                        // single-frame fallback used in the whole-volume branch.
                                        Filter.Execute(ExtractSlice(mask1, s).ToItkImage(mask1.SizeT > t ? t : 0), ExtractSlice(mask2, s).ToItkImage(mask2.SizeT > t ? t : 0));
                                    }
                                    catch (Exception e)
                                    {
                                        exceptionMessage = e.Message;
                                    }
                                } );
                                exc.Start();
                                while (exc.IsAlive)
                                {
                                    Thread.Sleep(20);
                                    if (Aborting && !abort)
                                    {
                                        abort = true;
                                        Filter.Abort();
                                    }
                                }

                                if (abort)
                                {
                                    return;
                                }

                                // No ProgressStep is called per slice; progress is counted after
                                // the slice loop.
                                if (exceptionMessage != null)
                                {
                                    throw new Exception(exceptionMessage);
                                }

                                string[] rows = new string[] { };
                                // The 9 values follow the slicewise column order: slice, the two
                                // mask names, frame, then the five measures.
                                rows = new string[] { s.ToString(), mask1.Name, mask2.Name, t.ToString(), Filter.GetDiceCoefficient().ToString(CultureInfo.InvariantCulture), Filter.GetJaccardCoefficient().ToString(CultureInfo.InvariantCulture), Filter.GetVolumeSimilarity().ToString(CultureInfo.InvariantCulture), Filter.GetFalsePositiveError().ToString(CultureInfo.InvariantCulture), Filter.GetFalseNegativeError().ToString(CultureInfo.InvariantCulture)};
                                dataSet.AddRow(rows);
                            }

                            // In slicewise mode the progress advances once per frame and not once
                            // per slice.
                            ProgressStep();
                        }
                    }
                }
            }

            // This tests Aborting rather than the local flag, so a request that arrives after the
            // last filter run also keeps the table from the output.
            if (!Aborting)
            {
                Outputs["Measures"].SetValue(dataSet);
            }
        }

        /// <summary>
        /// Copies a single slice (1-based index, clamped to the axis size) into an image of
        /// thickness 1, with all frames kept; its origin is set to the centre of that slice so it
        /// stays in the same world position.
        /// </summary>
        private Image4DBool ExtractSlice(Image4DBool input, int slice)
        {
            // A 1-based slice number becomes voxel index slice - 1, and values past the axis are
            // clamped to the last slice. For example, XY with Z = 10 and slice 12 gives start =
            // stop = 10, newSZ = 1, startZ = 9 and the origin at the centre of voxel (0, 0, 9).
            int X = input.SizeX;
            int Y = input.SizeY;
            int Z = input.SizeZ;
            int ST = input.SizeT;

            int newSX = X;
            int newSY = Y;
            int newSZ = Z;
            int startX = 0;
            int startY = 0;
            int startZ = 0;

            Vector3 offset = new Vector3();
            int start = slice;
            int stop = slice;

            // At most one of the three branches applies. The other two axes keep their full size
            // and a start of 0.
            if (sliceOrient == Image4D.ImagePlane.XY)
            {
                if (start > Z)
                {
                    start  = Z;
                }
                if (stop > Z)
                {
                    stop = Z;
                }
                // Because start equals stop after clamping, this always gives a thickness of 1.
                newSZ = start - stop + 1;
                offset = input.GetCenterOfVoxel(0, 0, stop - 1);
                startZ = stop - 1;
            }
            if (sliceOrient == Image4D.ImagePlane.XZ)
            {
                if (start > Y)
                {
                    start = Y;
                }
                if (stop > Y)
                {
                    stop = Y;
                }
                newSY = start - stop + 1;
                offset = input.GetCenterOfVoxel(0, stop - 1, 0);
                startY = stop - 1;
            }
            if (sliceOrient == Image4D.ImagePlane.YZ)
            {
                if (start > X)
                {
                    start = X;
                }
                if (stop > X)
                {
                    stop = X;
                }
                newSX = start - stop + 1;
                offset = input.GetCenterOfVoxel(stop - 1, 0, 0);
                startX = stop - 1;
            }

            // The new image keeps the input's voxel sizes, orientation, metadata and time offset.
            // Only the size along the cut axis and the origin change.
            Image4DBool result = Image4DBool.CreateEmpty(input.Name, newSX, newSY, newSZ, ST, input.VoxelSizeX, input.VoxelSizeY, input.VoxelSizeZ, offset, input.Orientation, input.Metadata, input.TimeOffset);

            // The x loop runs sequentially and checks Aborting before each column. A break leaves
            // the remaining voxels as CreateEmpty made them, and the image is still returned.
            for (int x = 0; x < newSX; x++)
            {
                if (Aborting)
                {
                    break;
                }
                // Each Parallel.For iteration writes only its own y row, so no two threads ever
                // write to the same voxel.
                Parallel.For(0, newSY, (int y, ParallelLoopState state) =>
                {
                    for (int z = 0; z < newSZ; z++)
                    {
                        for (int ts = 0; ts < ST; ts++)
                        {
                            // The start values shift each read into the chosen slice; the write
                            // index z stays 0 along the cut axis.
                            result[x, y, z, ts] = input[x + startX, y + startY, z + startZ, ts];
                        }
                    }
                    // state.Break stops new iterations from being scheduled, but iterations
                    // already running finish their rows.
                    if (Aborting)
                    {
                        state.Break();
                    }
                } );
            }

            // After an abort this image may be partly filled. The caller's polling loop then sees
            // Aborting, calls Filter.Abort and returns without using the result.
            return result;
        }
    }
}
