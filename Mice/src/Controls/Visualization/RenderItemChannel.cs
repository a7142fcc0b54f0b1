/*
 * Builds one channel's part of the pipeline: a streamer fed with one frame of a visualization
 * item, a color mapping through ColorTFunction that outputs RGB, and an alpha mapping through a
 * lookup table derived from the opacity function. AlphaAppend joins the two outputs into color
 * plus alpha. Setting an item binds frame 0, and UpdateData rebinds the current frame. The
 * transfer-function setters copy new functions into the existing VTK objects, so every consumer
 * keeps the same references. Each opacity change regenerates the alpha lookup table, since the
 * table does not follow the function on its own.
 */
using Kitware.VTK;
using Mice.Visualization;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Mice.Controls.Visualization
{
    class RenderItemChannel
    {
        public VisualizationItem Item;
        public vtkImageDataStreamer ImageData;
        public vtkImageMapToColors ImageMapAlpha;
        public vtkImageMapToColors ImageMapColors;
        public vtkImageAppendComponents AlphaAppend;
        public vtkColorTransferFunction ColorTFunction;
        public vtkPiecewiseFunction OpacityPFunction;

        public OpacityFunction OpacityFunction;

        public string Name { get; set; }

        public bool IsSingleValue { get; set; }

        public int CurrentFrame { get; set; }

        public int NumberOfFrames { get; set; }

        public RenderItemChannel()
        {
            ImageMapColors = vtkImageMapToColors.New();
            ImageMapAlpha = vtkImageMapToColors.New();
            ImageData = vtkImageDataStreamer.New();
            ColorTFunction = vtkColorTransferFunction.New();
            OpacityPFunction = vtkPiecewiseFunction.New();
            AlphaAppend = vtkImageAppendComponents.New();

            ImageMapAlpha.SetInputConnection(ImageData.GetOutputPort());
            ImageMapAlpha.SetOutputFormatToLuminance();

            ImageMapColors.SetInputConnection(ImageData.GetOutputPort());
            ImageMapColors.SetLookupTable(ColorTFunction);
            ImageMapColors.SetOutputFormatToRGB();

            ColorTFunction.ClampingOn();
            // The default maps are identity ramps: value 0 gives black and opacity 0, value 1
            // gives white and opacity 1, clamped outside that range.
            ColorTFunction.AddRGBPoint(0, 0, 0, 0);
            ColorTFunction.AddRGBPoint(1, 1, 1, 1);

            OpacityPFunction.ClampingOn();
            OpacityPFunction.AddPoint(0, 0);
            OpacityPFunction.AddPoint(1, 1);

            // Keeps the managed opacity description in step with OpacityPFunction so SetOpacity
            // can rebuild from it.
            OpacityFunction = new OpacityFunction(new PointF[] { new PointF(0, 0), new PointF(1, 1) });

            AlphaAppend.AddInputConnection(ImageMapColors.GetOutputPort());
            AlphaAppend.AddInputConnection(ImageMapAlpha.GetOutputPort());

            GenerateAlphaLookupTable();
        }

        public void UpdateData()
        {
            if (Item != null)
            {
                NumberOfFrames = Item.NumberOfFrames;

                // Clamps a frame past the end to the last one: with 5 frames, a current frame of 7
                // becomes 4.
                if (CurrentFrame >= Item.NumberOfFrames)
                    CurrentFrame = Item.NumberOfFrames - 1;
                ImageData.SetInputData(Item.FrameData[CurrentFrame]);
            }
        }

        public void ClearItem()
        {
            ImageData.SetInputData(null);
            if (Item != null)
                Item = null;
        }

        public void SetItem(VisualizationItem item)
        {
            // A null item clears the channel and empties its name.
            if (item != null)
            {
                ClearItem();
                this.Item = item;
                this.IsSingleValue = item.SingleValue;
                CurrentFrame = 0;
                this.NumberOfFrames = item.NumberOfFrames;
                ImageData.SetInputData(Item.FrameData[CurrentFrame]);
                this.Name = Item.Name;
            }
            else
            {
                ClearItem();
                this.Name = "";
            }
        }


        public void GenerateAlphaLookupTable()
        {
            vtkLookupTable LookupTable = vtkLookupTable.New();

            double[] point = new double[4];
            // Four doubles, 32 bytes, which GetNodeValue fills with a node's x, value, midpoint
            // and sharpness; only x is used.
            int size = Marshal.SizeOf(point[0]) * point.Length;

            int numberOfPoints = OpacityPFunction.GetSize();
            IntPtr pointer = Marshal.AllocHGlobal(size);
            OpacityPFunction.GetNodeValue(0, pointer);
            Marshal.Copy(pointer, point, 0, 4);
            // The table range runs from the first node's x to the last node's x.
            double min = point[0];
            OpacityPFunction.GetNodeValue(numberOfPoints - 1, pointer);
            Marshal.Copy(pointer, point, 0, 4);
            double max = point[0];

            LookupTable.SetNumberOfTableValues(255);
            LookupTable.SetTableRange(min, max);
            LookupTable.SetValueRange(0, 1);
            LookupTable.SetSaturationRange(0, 0);
            LookupTable.SetAlphaRange(0, 1);

            // The 255 samples step by one 255th of the range, starting at min and stopping one
            // step short of max: a range of 0 to 255 samples 0 through 254.
            double incr = (max - min) / (255);

            double colorValue = 0;
            double alphaValue = min;

            for (int i = 0; i < 255; i++)
            {
                colorValue = OpacityPFunction.GetValue(alphaValue);

                // Each entry is a gray whose brightness and alpha both equal the opacity at that
                // sample.
                LookupTable.SetTableValue(i, colorValue, colorValue, colorValue, colorValue);

                alphaValue += incr;
            }

            LookupTable.Build();

            // Installed on the alpha mapping, whose luminance output becomes the alpha component
            // in AlphaAppend.
            ImageMapAlpha.SetLookupTable(LookupTable);
        }

        public void SetDefaultVisualization()
        {
            if (Item != null)
            {
                var colFunc = Item.DefaultVisualizationSettings.GetColorMap().Function;
                var OpaFunc = Item.DefaultVisualizationSettings.GetOpacityMap();
                SetColorAndOpacityTransferFunction(colFunc, OpaFunc);
            }
        }

        public void SetColorTransferFunction(vtkColorTransferFunction function)
        {
            // ShallowCopy keeps the same ColorTFunction object that ImageMapColors and the volume
            // property already use, so the change reaches them without reconnecting.
            ColorTFunction.ShallowCopy(function);
        }

        public void SetOpacityTransferFunction(OpacityFunction function)
        {
            OpacityFunction = function;
            // The alpha table is sampled from the opacity function, so it must be rebuilt after
            // each change.
            OpacityPFunction.ShallowCopy(function.GetPiecewiseFunction());
            GenerateAlphaLookupTable();
        }

        public void SetOpacity(float o)
        {
            // Changes the stored OpacityFunction object itself, which is the same object a caller
            // passed to SetOpacityTransferFunction or SetColorAndOpacityTransferFunction.
            OpacityFunction.OverAllOpacity = o;
            OpacityPFunction.ShallowCopy(OpacityFunction.GetPiecewiseFunction());
            GenerateAlphaLookupTable();
        }

        public void SetColorAndOpacityTransferFunction(vtkColorTransferFunction colorFunction, OpacityFunction opacityFunction)
        {
            ColorTFunction.ShallowCopy(colorFunction);
            OpacityFunction = opacityFunction;
            OpacityPFunction.ShallowCopy(OpacityFunction.GetPiecewiseFunction());
            GenerateAlphaLookupTable();
        }
    }
}
