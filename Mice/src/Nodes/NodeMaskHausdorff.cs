/*
 * Compares every pair of boolean masks with the ITK Hausdorff distance filter and gathers the
 * results into one table output. Evaluate passes the list of masks to ITKFilter. ITKFilter builds
 * the table columns, then loops over each unordered pair of masks and each time frame. For every
 * pair and frame it runs the filter on a worker thread while the calling thread polls for an abort
 * request, then appends one row. The table is set on the Distances output only if no abort was
 * requested.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Mice.Nodes
{
    class NodeMaskHausdorff : Node
    {
        public NodeMaskHausdorff()
        {
            this.Name = "Hausdorff Distance";
            this.ToolTip = "Computes the Hausdorff distance between the set of non-zero pixels of two images. The Hausdorff distance measures the degree of mismatch between two sets and behaves like a metric over the set of all closed bounded sets - with properties of identity, symmetry and triangle inequality.";
            this.NodeVersion = "0.1";

            this.AddOutput<DataCollection>("Distances");
            this.AddInputMulti<Image4DBool>("Masks", 2);

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            ITKFilter(Inputs["Masks"].GetValues<Image4DBool>());
            this.SetAllOutputsReady();
        }

        private void ITKFilter(List<Image4DBool> inputImages)
        {
            itk.simple.HausdorffDistanceImageFilter Filter = new itk.simple.HausdorffDistanceImageFilter();

            bool abort = false;
            int num = inputImages.Count;
            string exceptionMessage = null;
            // One progress step per unordered pair: for 3 masks that is 3*2/2 = 3 pairs (0-1, 0-2,
            // 1-2).
            SetMaxProgressSteps(num * (num - 1) / 2);
            var dataSet = new DataCollection();
            dataSet.Name = "Hausdorff Distance";
            List<string> columns = new List<string>();
            columns.Add("Mask 1");
            columns.Add("Mask 2");
            // A Frame column is added as soon as any mask has more than one frame; the break keeps
            // it from being added twice.
            foreach (Image4DBool i1 in inputImages)
            {
                if (i1.SizeT > 1)
                {
                    columns.Add("Frame");
                    break;
                }
            }
            columns.Add("Hausdorff Distance");
            columns.Add("Average Hausdorff Distance");
            dataSet.NewDataTable("Hausdorff Distance", columns);


            for (int i = 0; i < num - 1; i++)
            {
                Image4DBool mask1 = inputImages[i];
                for (int j = i + 1; j < num; j++)
                {
                    Image4DBool mask2 = inputImages[j];

                    if (!mask1.IsSizeCompatible3D(mask2))
                    {
                        throw new Exception("Mask sizes not compatible");
                    }
                    // Frame counts must match unless one side has a single frame; for example 5
                    // and 1 is allowed and runs 5 frames, while 5 and 3 throws.
                    if(mask1.SizeT != mask2.SizeT && mask1.SizeT != 1 && mask2.SizeT != 1)
                    {
                        throw new Exception("Mask time frames not compatible.");
                    }

                    for(int t = 0; t < Math.Max(mask1.SizeT, mask2.SizeT); t++)
                    {
                       // The filter runs on its own thread so this thread can keep checking
                       // Aborting; the thread has ended before t changes, so the captured t is the
                       // current frame.
                       Thread exc = new Thread(() =>
                        {
                            try
                            {
                                // A mask with no frame t is read at frame 0, so a single-frame
                                // mask is compared against every frame of the other.
                                Filter.Execute(mask1.ToItkImage(mask1.SizeT > t ? t : 0), mask2.ToItkImage(mask2.SizeT > t ? t : 0));
                            }
                            catch (Exception e)
                            {
                                exceptionMessage = e.Message;
                            }
                        } );
                        exc.Start();
                        // Polls every 20 ms; the abort flag makes sure Filter.Abort is sent only
                        // once.
                        while (exc.IsAlive)
                        {
                            Thread.Sleep(20);
                            if (Aborting && !abort)
                            {
                                abort = true;
                                Filter.Abort();
                            }
                        }

                        // After an abort the method returns, so the partial table is never set on
                        // the output.
                        if (abort)
                        {
                            return;
                        }

                        ProgressStep();

                        // An exception raised inside the worker thread is only stored there; it is
                        // rethrown here on the node's own thread.
                        if (exceptionMessage != null)
                        {
                            throw new Exception(exceptionMessage);
                        }

                        string[] rows = new string[] { };
                        // The Frame value is written only when the table has a Frame column,
                        // so that the row width matches the columns.
                        if(columns.Contains("Frame"))
                        {
                            rows = new string[] { mask1.Name, mask2.Name, t.ToString(), Filter.GetHausdorffDistance().ToString(CultureInfo.InvariantCulture), Filter.GetAverageHausdorffDistance().ToString(CultureInfo.InvariantCulture)};
                        }
                        else
                        {
                            rows = new string[] { mask1.Name, mask2.Name, Filter.GetHausdorffDistance().ToString(CultureInfo.InvariantCulture), Filter.GetAverageHausdorffDistance().ToString(CultureInfo.InvariantCulture) };
                        }
                        // Distances are formatted with the invariant culture, so decimals use a
                        // point whatever the system locale is.
                        dataSet.AddRow(rows);

                    }
                    
                }
            }

            if (!Aborting)
            {
                Outputs["Distances"].SetValue(dataSet);
            }
        }
    }
}
