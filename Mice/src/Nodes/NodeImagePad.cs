/*
 * Pads a 4D image by a chosen number of voxels on the lower and upper side of x, y and z, using
 * the SimpleITK constant, mirror or wrap pad filters. The image type selects boolean, float or
 * complex ports, and UpdateIO rebuilds them whenever that type changes. Evaluate picks a helper by
 * padding kind and image type; complex input is split into real and imaginary float images, padded
 * separately and recombined. Each helper converts every time point to an ITK image and runs the
 * filter on a worker thread per time point, while the calling thread polls for progress and abort.
 * The padded slices are then copied back into a new 4D image.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Node whose pad settings are edited through the property grid attributes below; each pad
    /// setter calls Invalidate so a new value takes effect on the next evaluation.
    /// </summary>
    class NodeImagePad : Node
    {
        /// <summary>
        /// Chooses which SimpleITK pad filter Evaluate uses: Constant fills with PVal, Mirror
        /// repeats the same side, Wrap repeats the opposite side.
        /// </summary>
        protected internal enum PadType { Constant, Mirror, Wrap }
        /// <summary>
        /// Chooses the port types; Complex has no helper of its own and is padded through the float
        /// overloads.
        /// </summary>
        protected internal enum ImageType { Mask, Image, Complex }
        private PadType pType;
        private float pVal;
        private ImageType iType = ImageType.Image;
        /// <summary>
        /// Voxel counts added per axis: the l* fields go before the lower bound, the u* fields
        /// after the upper bound. Setters keep them non-negative, so the later casts to uint never
        /// wrap.
        /// </summary>
        private int lXBound;
        private int lYBound;
        private int lZBound;
        private int uXBound;
        private int uYBound;
        private int uZBound;

        /// <summary>
        /// Defaults pad one voxel on every side, so a 64x64x10 volume becomes 66x66x12 at each time
        /// point, with a constant fill value of 0.
        /// </summary>
        public NodeImagePad()
        {
            Name = "Pad";
            NodeVersion = "0.1";
            ToolTip = "Increase the matrix size of the input image be a specified amount.";
            lXBound = 1;
            lYBound = 1;
            lZBound = 1;
            uXBound = 1;
            uYBound = 1;
            uZBound = 1;
            pVal = 0;
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");

            // Needed here so the node starts with float ports matching the default Image type;
            // without it Evaluate would find no "In" or "Out" entry.
            UpdateIO();
        }

        /// <summary>
        /// Changing this property rebuilds the ports, because the port data type depends on it.
        /// </summary>
        [DisplayName("Image Type"), Category("Data"), Browsable(true),
         Description("The type of image to pad.")]
        public ImageType IType
        {
            get { return iType; }
            set
            {
                iType = value;
                Invalidate();
                UpdateIO();
            }
        }

        /// <summary>
        /// Only changes which filter Evaluate uses; ports are unaffected, so UpdateIO is not
        /// called.
        /// </summary>
        [DisplayName("Padding Type"), Category("Pad"), Browsable(true),
         Description("The type of padding to use. Wrap and Mirror increases the image size by padding with replicants of the input image value. Wrap by repeating the opposide side of the image, and Mirror by repeating the same side of the image.")]
        public PadType PType
        {
            get { return pType; }
            set 
            { 
                pType = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Read only by the ConstantPadding helpers; Mirror and Wrap ignore it. For complex images
        /// the same value fills both the real and the imaginary part.
        /// </summary>
        [DisplayName("Pad Value"), Category("Pad"), Browsable(true),
         Description("If constant: the pixel value assigned to the padding.")]
        public float PVal
        {
            get { return pVal; }
            set 
            { 
                pVal = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The setter silently ignores negative values: setting -3 leaves the old count and does
        /// not call Invalidate. The same rule holds for the other five bound properties.
        /// </summary>
        [DisplayName("X Lower"), Category("Pad"), Browsable(true),
         Description("Number of voxels that will be added before current lower bound in x-direction.")]
        public int LXBound
        {
            get { return lXBound; }
            set
            {
                if (value >= 0)
                {
                    lXBound = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Y Lower"), Category("Pad"), Browsable(true),
         Description("Number of voxels that will be added before current lower bound in y-direction.")]
        public int LYBound
        {
            get { return lYBound; }
            set
            {
                if (value >= 0)
                {
                    lYBound = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Z Lower"), Category("Pad"), Browsable(true),
         Description("Number of voxels that will be added before current lower bound in z-direction.")]
        public int LZBound
        {
            get { return lZBound; }
            set
            {
                if (value >= 0)
                {
                    lZBound = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("X Upper"), Category("Pad"), Browsable(true),
         Description("Number of voxels that will be added after current upper bound in x-direction.")]
        public int UXBound
        {
            get { return uXBound; }
            set
            {
                if (value >= 0)
                {
                    uXBound = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Y Upper"), Category("Pad"), Browsable(true),
         Description("Number of voxels that will be added after current upper bound in y-direction.")]
        public int UYBound
        {
            get { return uYBound; }
            set
            {
                if (value >= 0)
                {
                    uYBound = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Z Upper"), Category("Pad"), Browsable(true),
         Description("Number of voxels that will be added after current upper bound in z-direction.")]
        public int UZBound
        {
            get { return uZBound; }
            set
            {
                if (value >= 0)
                {
                    uZBound = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Recreates the single input and output port with the type matching iType. Evaluate relies
        /// on the names "In" and "Out" created here.
        /// </summary>
        private void UpdateIO()
        {
            // Clears the old ports first so switching type does not leave ports of the previous
            // type alongside the new ones.
            RemoveAllIO();
            switch (iType)
            {
                case ImageType.Mask:
                    AddOutput<Image4DBool>("Out");
                    AddInput<Image4DBool>("In");
                    break;
                case ImageType.Image:
                    AddOutput<Image4DFloat>("Out");
                    AddInput<Image4DFloat>("In");
                    break;
                case ImageType.Complex:
                    AddOutput<Image4DComplex>("Out");
                    AddInput<Image4DComplex>("In");
                    break;
            }
            AddFieldInputs();
        }
        /// <summary>
        /// Dispatches on PType, then on iType, to a typed helper, and writes its result to "Out".
        /// If the helper returns early because of an abort, the value written is an empty image.
        /// </summary>
        public override void Evaluate()
        {
            switch (PType)
            {
                
                case PadType.Constant:
                    switch(iType)
                    {
                        case ImageType.Mask:
                            Outputs["Out"].SetValue(ConstantPadding(Inputs["In"].GetValue<Image4DBool>()));
                            break;
                        case ImageType.Image:
                            Outputs["Out"].SetValue(ConstantPadding(Inputs["In"].GetValue<Image4DFloat>()));
                            break;
                        case ImageType.Complex:
                            // The input is fetched twice, once per part; each part is padded as an
                            // independent float image with the same bounds, so both stay the same
                            // size.
                            Image4DFloat comReal = ConstantPadding(Inputs["In"].GetValue<Image4DComplex>().CloneReal());
                            Image4DFloat comImag = ConstantPadding(Inputs["In"].GetValue<Image4DComplex>().CloneImaginary());
                            // Recombines the padded real and imaginary parts into one complex
                            // image for the output.
                            Outputs["Out"].SetValue(NodeComplexGenerateImages.GenerateImages(comReal, comImag));
                            break;
                    }
                    break;
                case PadType.Mirror:

                    switch (iType)
                    {
                        case ImageType.Mask:
                            Outputs["Out"].SetValue(MirrorPadding(Inputs["In"].GetValue<Image4DBool>()));
                            break;
                        case ImageType.Image:
                            Outputs["Out"].SetValue(MirrorPadding(Inputs["In"].GetValue<Image4DFloat>()));
                            break;
                        case ImageType.Complex:
                            Image4DFloat comReal = MirrorPadding(Inputs["In"].GetValue<Image4DComplex>().CloneReal());
                            Image4DFloat comImag = MirrorPadding(Inputs["In"].GetValue<Image4DComplex>().CloneImaginary());
                            Outputs["Out"].SetValue(NodeComplexGenerateImages.GenerateImages(comReal, comImag));
                            break;
                    }
                    break;
                case PadType.Wrap:
                    switch (iType)
                    {
                        case ImageType.Mask:
                            Outputs["Out"].SetValue(WrapPadding(Inputs["In"].GetValue<Image4DBool>()));
                            break;
                        case ImageType.Image:
                            Outputs["Out"].SetValue(WrapPadding(Inputs["In"].GetValue<Image4DFloat>()));
                            break;
                        case ImageType.Complex:
                            Image4DFloat comReal = WrapPadding(Inputs["In"].GetValue<Image4DComplex>().CloneReal());
                            Image4DFloat comImag = WrapPadding(Inputs["In"].GetValue<Image4DComplex>().CloneImaginary());
                            Outputs["Out"].SetValue(NodeComplexGenerateImages.GenerateImages(comReal, comImag));
                            break;
                    }
                    break;
            }
            // Reached only if no helper threw; a failed filter exception propagates out of
            // Evaluate before this call.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Runs the constant pad filter on each time point in turn. It returns an empty image if
        /// the node is aborting when the loop ends.
        /// </summary>
        private Image4DFloat ConstantPadding(Image4DFloat input)
        {
            // Pad the input signal with a constant value
            itk.simple.ConstantPadImageFilter Filter = new itk.simple.ConstantPadImageFilter();
            // SimpleITK takes the pad sizes as an unsigned vector in x, y, z order; time is not
            // padded because each call sees only one 3D slice.
            Filter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] { (uint)lXBound, (uint)lYBound, (uint)lZBound }));
            Filter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] { (uint)uXBound, (uint)uYBound, (uint)uZBound }));
            Filter.SetConstant(pVal);
            itk.simple.Image resultImageITK = new itk.simple.Image();

            // Threading
            bool abort = false;
            string exception = "";
            int TCount = 0;
            // Every time point is converted up front, so the progress step can be computed from
            // the slice count before any filtering starts.
            List<itk.simple.Image> RunSlices = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK2 = new List<itk.simple.Image>();
            for (int t = 0; t < input.SizeT; t++)
            {
                RunSlices.Add(input.ToItkImage(t));
            }
            // Share of the 0-100 progress range for one time point. With 4 time points each gets
            // 25; with none the loop body never runs.
            double FinalizeProgressBar = 100d / RunSlices.Count;
            foreach (itk.simple.Image tempInput in RunSlices)
            {

                // Padding
                Thread StartRunThread = new Thread(delegate ()
                {
                    try
                    {
                        // Results are appended in slice order because the calling thread waits for
                        // each worker to finish before starting the next.
                        resultImageITK2.Add(Filter.Execute(tempInput));
                    }
                    catch (Exception err)
                    {
                        // Only the message is kept; it is rethrown on the calling thread after the
                        // worker ends, so the failure reaches Evaluate's caller.
                        exception = err.Message;
                    }
                });
                StartRunThread.Start();
                // Polls every 20 ms until the worker ends, even after an abort request, so the
                // filter is never left running after the method returns.
                while (StartRunThread.IsAlive)
                {
                    // Update progress and check for node aborting
                    Thread.Sleep(20);
                    // Adds the finished slices to the current filter progress. With 4 slices,
                    // second slice (TCount 1) at filter progress 0.5 gives 0.5*25 + 1*25 = 37.5.
                    SetRunProgress(Filter.GetProgress() * FinalizeProgressBar + TCount * FinalizeProgressBar);
                    // The local flag ensures Filter.Abort is requested only once per slice,
                    // however many polls see Aborting set.
                    if (Aborting && !abort)
                    {
                        abort = true;
                        Filter.Abort();
                    }
                }

                // Stops processing the remaining time points once an abort was requested; the
                // partial results are then discarded.
                if (abort)
                {
                    break;
                }

                // Checked after the worker has ended, so the captured message is complete; the
                // first failing slice stops the whole run.
                if (exception.Length > 0)
                    throw new Exception(exception);
                ++TCount;
            }

            // Copy voxels
            Image4DFloat output = new Image4DFloat();
            // Reads the node's Aborting state again rather than the local flag, so an abort raised
            // after the last slice also yields an empty image.
            if (!Aborting)
            {
                output = Image4D.CopyVoxels(input, resultImageITK2);
            }
            return output;
        }

        /// <summary>
        /// Boolean counterpart of the float constant padding; it polls only for abort and does not
        /// report progress while a slice is filtered.
        /// </summary>
        private Image4DBool ConstantPadding(Image4DBool input)
        {
            // Pad the input signal with a constant value
            itk.simple.ConstantPadImageFilter Filter = new itk.simple.ConstantPadImageFilter();
            Filter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] { (uint)lXBound, (uint)lYBound, (uint)lZBound }));
            Filter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] { (uint)uXBound, (uint)uYBound, (uint)uZBound }));
            // The same float PVal is passed to the filter for boolean masks as well.
            Filter.SetConstant(pVal);
            // Allows the SimpleITK filter to use one thread per logical processor within each
            // slice, while slices themselves are still processed one after another.
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);
            itk.simple.Image resultImageITK = new itk.simple.Image();

            // Threading
            bool abort = false;
            string exception = "";
            int TCount = 0;

            List<itk.simple.Image> RunSlices = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK2 = new List<itk.simple.Image>();
            for (int t = 0; t < input.SizeT; t++)
            {
                RunSlices.Add(input.ToItkImage(t));
            }
            double FinalizeProgressBar = 100d / RunSlices.Count;
            foreach (itk.simple.Image tempInput in RunSlices)
            {

                // Padding
                Thread StartRunThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK2.Add(Filter.Execute(tempInput));
                    }
                    catch (Exception err)
                    {
                        exception = err.Message;
                    }
                });
                StartRunThread.Start();
                // Waits for the worker, checking every 20 ms whether the node is aborting.
                while (StartRunThread.IsAlive)
                {
                    // Check for node aborting
                    Thread.Sleep(20);
                    if (Aborting && !abort)
                    {
                        abort = true;
                        Filter.Abort();
                    }
                }

                if (abort)
                {
                    break;
                }

                if (exception.Length > 0)
                    throw new Exception(exception);
                ++TCount;
            }

            // Stays empty if aborting; otherwise replaced by the padded voxels copied onto the
            // input's 4D layout.
            Image4DBool output = new Image4DBool();
            if (!Aborting)
            {
                // Copy voxels
                output = Image4D.CopyVoxels(input, resultImageITK2);
            }
            return output;
        }

        /// <summary>
        /// Mirror padding of a float image: border voxels are filled with reflected copies of the
        /// same side, so no pad value is set.
        /// </summary>
        private Image4DFloat MirrorPadding(Image4DFloat input)
        {
            // Pad the input signal with a mirrored value
            itk.simple.MirrorPadImageFilter Filter = new itk.simple.MirrorPadImageFilter();
            Filter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] { (uint)lXBound, (uint)lYBound, (uint)lZBound }));
            Filter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] { (uint)uXBound, (uint)uYBound, (uint)uZBound }));
            // Per-slice parallelism inside SimpleITK; time points still run sequentially through
            // the worker threads below.
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);

            itk.simple.Image resultImageITK = new itk.simple.Image();

            // Threading
            bool abort = false;
            string exception = "";
            int TCount = 0;

            List<itk.simple.Image> RunSlices = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK2 = new List<itk.simple.Image>();
            for (int t = 0; t < input.SizeT; t++)
            {
                RunSlices.Add(input.ToItkImage(t));
            }
            // Progress step per time point, used the same way as in ConstantPadding.
            double FinalizeProgressBar = 100d / RunSlices.Count;
            foreach (itk.simple.Image tempInput in RunSlices)
            {

                // Padding
                Thread StartRunThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK2.Add(Filter.Execute(tempInput));
                    }
                    catch (Exception err)
                    {
                        exception = err.Message;
                    }
                });
                StartRunThread.Start();
                while (StartRunThread.IsAlive)
                {
                    // Update progress and check for node aborting
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * FinalizeProgressBar + TCount * FinalizeProgressBar);
                    if (Aborting && !abort)
                    {
                        abort = true;
                        Filter.Abort();
                    }
                }

                // A requested abort ends the loop; the output stays empty because Aborting is
                // checked again after the loop.
                if (abort)
                {
                    break;
                }

                if (exception.Length > 0)
                    throw new Exception(exception);
                ++TCount;
            }

            // Returned unchanged if the node is aborting, so callers receive an empty float image
            // in that case.
            Image4DFloat output = new Image4DFloat();
            if (!Aborting)
            {
                // Copy voxels
                output = Image4D.CopyVoxels(input, resultImageITK2);
            }
            return output;
        }

        /// <summary>
        /// Boolean mask version of mirror padding, with the same slice loop, progress and abort
        /// handling as the float version.
        /// </summary>
        private Image4DBool MirrorPadding(Image4DBool input)
        {
            // Pad the input signal with a mirrored value
            itk.simple.MirrorPadImageFilter Filter = new itk.simple.MirrorPadImageFilter();
            Filter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] { (uint)lXBound, (uint)lYBound, (uint)lZBound }));
            Filter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] { (uint)uXBound, (uint)uYBound, (uint)uZBound }));
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);
            itk.simple.Image resultImageITK = new itk.simple.Image();

            // Threading
            bool abort = false;
            string exception = "";
            int TCount = 0;

            List<itk.simple.Image> RunSlices = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK2 = new List<itk.simple.Image>();
            for (int t = 0; t < input.SizeT; t++)
            {
                RunSlices.Add(input.ToItkImage(t));
            }
            // Each time point is a 100 / SizeT share of the progress bar.
            double FinalizeProgressBar = 100d / RunSlices.Count;
            foreach (itk.simple.Image tempInput in RunSlices)
            {

                // Padding
                Thread StartRunThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK2.Add(Filter.Execute(tempInput));
                    }
                    catch (Exception err)
                    {
                        exception = err.Message;
                    }
                });
                StartRunThread.Start();
                while (StartRunThread.IsAlive)
                {
                    // Update progress and check for node aborting
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * FinalizeProgressBar + TCount * FinalizeProgressBar);
                    if (Aborting && !abort)
                    {
                        abort = true;
                        Filter.Abort();
                    }
                }

                // Leaves the loop once an abort was requested for the slice that just ended.
                if (abort)
                {
                    break;
                }

                if (exception.Length > 0)
                    throw new Exception(exception);
                ++TCount;
            }

            // Empty unless the node finished without aborting.
            Image4DBool output = new Image4DBool();
            if (!Aborting)
            {
                // Copy voxels
                output = Image4D.CopyVoxels(input, resultImageITK2);
            }
            return output;
        }

        /// <summary>
        /// Wrap padding of a float image: border voxels are filled from the opposite side of each
        /// axis, so padding is periodic.
        /// </summary>
        private Image4DFloat WrapPadding(Image4DFloat input)
        {
            // Pad the input signal with a wrapped value
            itk.simple.WrapPadImageFilter Filter = new itk.simple.WrapPadImageFilter();
            Filter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] { (uint)lXBound, (uint)lYBound, (uint)lZBound }));
            Filter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] { (uint)uXBound, (uint)uYBound, (uint)uZBound }));
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);
            itk.simple.Image resultImageITK = new itk.simple.Image();

            // Threading
            bool abort = false;
            string exception = "";
            int TCount = 0;

            List<itk.simple.Image> RunSlices = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK2 = new List<itk.simple.Image>();
            for (int t = 0; t < input.SizeT; t++)
            {
                RunSlices.Add(input.ToItkImage(t));
            }
            // Same per-slice progress share as the other helpers.
            double FinalizeProgressBar = 100d / RunSlices.Count;
            foreach (itk.simple.Image tempInput in RunSlices)
            {

                // Padding
                Thread StartRunThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK2.Add(Filter.Execute(tempInput));
                    }
                    catch (Exception err)
                    {
                        exception = err.Message;
                    }
                });
                StartRunThread.Start();
                while (StartRunThread.IsAlive)
                {
                    // Update progress and check for node aborting
                    Thread.Sleep(20);
                    SetRunProgress(Filter.GetProgress() * FinalizeProgressBar + TCount * FinalizeProgressBar);
                    if (Aborting && !abort)
                    {
                        abort = true;
                        Filter.Abort();
                    }
                }

                if (abort)
                {
                    break;
                }

                // Rethrows the worker's message as a plain Exception on the calling thread.
                if (exception.Length > 0)
                    throw new Exception(exception);
                ++TCount;
            }

            // Holds the copied result, or stays empty when the node is aborting.
            Image4DFloat output = new Image4DFloat();
            if (!Aborting)
            {
                // Copy voxels
                output = Image4D.CopyVoxels(input, resultImageITK2);
            }
            return output;
        }

        /// <summary>
        /// Boolean mask version of wrap padding, with the same sequential per-time-point worker
        /// threads and abort polling.
        /// </summary>
        private Image4DBool WrapPadding(Image4DBool input)
        {
            // Pad the input signal with a wrapped value
            itk.simple.WrapPadImageFilter Filter = new itk.simple.WrapPadImageFilter();
            Filter.SetPadLowerBound(new itk.simple.VectorUInt32(new uint[] { (uint)lXBound, (uint)lYBound, (uint)lZBound }));
            Filter.SetPadUpperBound(new itk.simple.VectorUInt32(new uint[] { (uint)uXBound, (uint)uYBound, (uint)uZBound }));
            Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);
            itk.simple.Image resultImageITK = new itk.simple.Image();

            // Threading
            bool abort = false;
            string exception = "";
            int TCount = 0;

            List<itk.simple.Image> RunSlices = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK2 = new List<itk.simple.Image>();
            for (int t = 0; t < input.SizeT; t++)
            {
                RunSlices.Add(input.ToItkImage(t));
            }
            // Per-slice share of the progress range, e.g. 50 each for two time points.
            double FinalizeProgressBar = 100d / RunSlices.Count;
            foreach (itk.simple.Image tempInput in RunSlices)
            {

                // Padding
                Thread StartRunThread = new Thread(delegate ()
                {
                    try
                    {
                        resultImageITK2.Add(Filter.Execute(tempInput));
                    }
                    catch (Exception err)
                    {
                        exception = err.Message;
                    }
                });
                StartRunThread.Start();
                while (StartRunThread.IsAlive)
                {
                    // Update progress and check for node aborting
                    Thread.Sleep(20);
                    // Overall progress is the finished slices plus the fraction of the running
                    // slice, each weighted by the per-slice share.
                    SetRunProgress(Filter.GetProgress() * FinalizeProgressBar + TCount * FinalizeProgressBar);
                    if (Aborting && !abort)
                    {
                        abort = true;
                        Filter.Abort();
                    }
                }

                if (abort)
                {
                    break;
                }

                if (exception.Length > 0)
                    throw new Exception(exception);
                ++TCount;
            }

            // Replaced by the padded voxels only when the node is not aborting; otherwise this
            // empty mask is returned.
            Image4DBool output = new Image4DBool();
            if (!Aborting)
            {
                // Copy voxels
                output = Image4D.CopyVoxels(input, resultImageITK2);
            }
            return output;
        }
    }
}
