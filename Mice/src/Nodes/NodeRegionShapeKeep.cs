/*
 * Keeps the labels of a label map that rank highest, or lowest, by one shape measure and turns
 * them into a mask. Evaluate converts the image to 32-bit integer labels and runs SimpleITK's
 * LabelShapeStatisticsImageFilter on a worker thread, polling progress and abort. It reads the
 * chosen measure for each label through GetValue and sorts them, taking the first Keep labels. It
 * then scans every voxel to fill the Mask and Kept Labels outputs.
 */
using System;
using System.Threading;
using itk.simple;
using System.Collections.Generic;
using Newtonsoft.Json;
using Mice.Types;
using System.ComponentModel;
using System.Linq;

namespace Mice.Nodes
{
    // A node part defines the basics of a node. It has an Evaluate() method that gets run when the flowchart is run.
    internal class NodeRegionShapeKeep : Node
    {
        #region PublicProperties
        // Use [DisplayName()] to display a different name in the property list than the real field name.
        int keep;

        [DisplayName("Number of labels to keep")]
        [Category("Extract Labels")]
        [Browsable(true)]
        [Description("How many labels to keep.")]
        public int Keep
        {
            get { return this.keep; }
            // Values of zero or below are ignored, so after construction Keep stays at least 1.
            set { if (value > 0) { keep = value; Invalidate(); } }
        }

        ShapeProperty property;

        [DisplayName("Sort By")]
        [Category("Extract Labels")]
        [Browsable(true)]
        [Description("Sets the property to sort the labels by.")]
        public ShapeProperty Property
        {
            get { return this.property; }
            set { property = value; Invalidate(); }
        }

        bool reverse;

        [DisplayName("Reverse Order")]
        [Category("Extract Labels")]
        [Browsable(true)]
        [Description("Reverse the sorting order.")]
        public bool Reverse
        {
            get { return this.reverse; }
            set { reverse = value; Invalidate(); }
        }

        #endregion

        /// <summary>
        /// Each member maps to one getter of the statistics filter in GetValue.
        /// </summary>
        public enum ShapeProperty
        {
            Elongation,
            FeretDiameter,
            Flatness,
            NumberOfPixels,
            NumberOfPixelsOnBorder,
            Perimeter,
            PerimeterOnBorder,
            PerimeterOnBorderRatio,
            PhysicalSize,
            Roundness
        }

        public NodeRegionShapeKeep() : base()
        {
            // ====================================================================
            // Define node meta-data here
            // ====================================================================
            // Display name of the node
            Name = "Label Map To Mask";

            NodeVersion = "0.1";

            // Pre-define data input plugs
            AddInput<Image4DFloat>("Label Map");

            // Pre-define data output plugs
            AddOutput<Image4DBool>("Mask");
            AddOutput<Image4DFloat>("Kept Labels");

            ToolTip = "Converts a label map image (i.e. an image with different segmentations, each having a specific intensity) to a Mask by analyzing the shape of each label.";

            // Citation list for ITK or other libraries used
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
            // Defaults go through the property setters: keep one label, the one with the largest
            // physical size.
            Keep = 1; 
            Property = ShapeProperty.PhysicalSize;
            Reverse = false;
        }

        // Evaluate() runs in a separate thread from the main thread. Use it to calculate and save your outputs.
        public override void Evaluate()
        {
            Image4DFloat inputImage = Inputs["Label Map"].GetValue<Image4DFloat>();
            Image4DBool outputImage = Image4DBool.CloneEmpty(inputImage, inputImage.Name + " Mask");
            Image4DFloat keptLabels = inputImage.CloneEmpty(inputImage.Name + " Kept Labels");

            // Execute ITK Filter
            LabelShapeStatisticsImageFilter LabelFilter = new LabelShapeStatisticsImageFilter();
            // Feret diameter and perimeter values are only computed by the filter when switched
            // on, so these flags follow the chosen property.
            if (Property == ShapeProperty.FeretDiameter)
            {
                LabelFilter.ComputeFeretDiameterOn();
            }
            if (Property == ShapeProperty.Perimeter || Property == ShapeProperty.PerimeterOnBorder || Property == ShapeProperty.PerimeterOnBorderRatio)
            {
                LabelFilter.ComputePerimeterOn();
            }

            // The statistics filter works on integer label values.
            itk.simple.Image image = inputImage.ToItkImageInt32();

            // Run the filter, use a thread to be able to send updates if supported.
            var isAborting = false;

            // An empty string means no error; the worker stores any exception message here.
            string exception = "";

            var runThread = new Thread(() =>
            {
                try
                {
                    LabelFilter.Execute(image);
                }
                catch (Exception ex) { exception = ex.Message; }
            });
            runThread.Start();

            // Send updates and monitor for aborting the run.
            while (runThread.IsAlive == true)
            {
                Thread.Sleep(20);
                // Filter progress runs from 0 to 1 and is scaled to a percentage.
                SetRunProgress(LabelFilter.GetProgress()*100);
                if (Aborting == true && isAborting == false)
                {
                    isAborting = true;
                    LabelFilter.Abort();
                }
            }
            if (exception.Length > 0)
            { throw new Exception(exception); }

            // On abort the method returns without setting outputs or marking them ready.
            if (Aborting) return;

            // Assemble a list of all shapes
            var labels = LabelFilter.GetLabels();
            var props = new Dictionary<int, double>();
            foreach (var label in labels)
            {
                props.Add((int)label, GetValue(LabelFilter, (int)label));
            }
            var count = 0;
            List<int> keepIds = new List<int>();
            // Reverse sorts ascending so the smallest values are kept; otherwise the largest are.
            // With PhysicalSize values 1:50, 2:200, 3:10 and Keep 2, the default keeps labels 2
            // and 1, while Reverse keeps 3 and 1. If there are fewer labels than Keep, all of them
            // are kept.
            if (Reverse)
            {
                foreach (KeyValuePair<int, double> pair in props.OrderBy(x => x.Value))
                {
                    if (count == Keep) { break; }
                    keepIds.Add(pair.Key);
                    count++;
                }
            }
            else
            {
                foreach (KeyValuePair<int, double> pair in props.OrderByDescending(x => x.Value))
                {
                    if (count == Keep) { break; }
                    keepIds.Add(pair.Key);
                    count++;
                }
            }

            // Each voxel is cast to int before the lookup, so 2.9 matches label 2. Voxels whose
            // label is not kept retain their initial value in both outputs.
            for (int i = 0; i < inputImage.Count; i++)
            {
                if (keepIds.Contains((int)inputImage[i]))
                {
                    outputImage[i] = true;
                    keptLabels[i] = inputImage[i];
                }
            }

            // Send the data to the output plug.
            // These must match with AddOutput<type>() names exactly.
            Outputs["Mask"].SetValue(outputImage);
            Outputs["Kept Labels"].SetValue(keptLabels);

            // Tell the flowchart we are done with the calculations.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Returns the measure selected by Property for one label; Evaluate calls it once per label
        /// after the filter has run.
        /// </summary>
        private double GetValue(LabelShapeStatisticsImageFilter labelFilter, int label)
        {
            switch (Property)
            {
                case ShapeProperty.Elongation:
                    return labelFilter.GetElongation(label);
                case ShapeProperty.FeretDiameter:
                    return labelFilter.GetFeretDiameter(label);
                case ShapeProperty.Flatness:
                    return labelFilter.GetFlatness(label);
                case ShapeProperty.NumberOfPixels:
                    return labelFilter.GetNumberOfPixels(label);
                case ShapeProperty.NumberOfPixelsOnBorder:
                    return labelFilter.GetNumberOfPixelsOnBorder(label);
                case ShapeProperty.Perimeter:
                    return labelFilter.GetPerimeter(label);
                case ShapeProperty.PerimeterOnBorder:
                    return labelFilter.GetPerimeterOnBorder(label);
                case ShapeProperty.PerimeterOnBorderRatio:
                    return labelFilter.GetPerimeterOnBorderRatio(label);
                case ShapeProperty.PhysicalSize:
                    return labelFilter.GetPhysicalSize(label);
                case ShapeProperty.Roundness:
                    return labelFilter.GetRoundness(label);
                default: throw new Exception("Unknown property.");
            }
        }
    }
}
