/*
 * Simulates the geometric distortion that a field-offset map causes in an image. Evaluate turns
 * each masked voxel's offset into a voxel shift per axis: the offset times the gyromagnetic ratio,
 * divided by that axis's bandwidth, with the sign set by PBX, PBY or PBZ. Each shift goes into two
 * vector fields. In one of them, the mean y and z shift over the masked voxels is then subtracted.
 * Deform warps the input image with that centred field, using SimpleITK's WarpImageFilter and
 * B-spline interpolation. Deform and the other ITK helpers run their filter on a worker thread
 * while the calling thread checks Aborting every 20 ms and rethrows any captured error message.
 */
using itk.simple;
using Kitware.VTK;
using Mice.LinearAlgebra;
using Mice.Types;
using Rennovia.Licensing;
using System;
using System.ComponentModel;
using System.Threading;

namespace Mice.Nodes
{
    /// <summary>
    /// This nodes simulates the image distortions caused by B0 inhomogeneities.
    /// </summary>
    class NodeB0Distortion : Node
    {
        #region Properties

        /// <summary>
        /// When false, Evaluate negates every x shift; the constructor sets it to true.
        /// </summary>
        private bool pbx;
        /// <summary>
        /// Positive Shift in X
        /// </summary>
        [DisplayName("Positive Shift X")]
        [Category("Induced Susceptibility Effect")]
        [Browsable(true)]
        [Description("Sets the direction of the x-gradient in relation to the image matrix")]
        public bool PBX
        {
            get
            {
                return pbx;
            }
            set
            {
                pbx = value;
                // Invalidate runs on every assignment, even when the value has not changed.
                Invalidate();
            }
        }

        private bool pby;
        /// <summary>
        /// Positive Shift in Y
        /// </summary>
        [DisplayName("Positive Shift Y")]
        [Category("Induced Susceptibility Effect")]
        [Browsable(true)]
        [Description("Sets the direction of the y-gradient in relation to the image matrix")]
        public bool PBY
        {
            get
            {
                return pby;
            }
            set
            {
                pby = value;
                Invalidate();
            }
        }

        private bool pbz;
        /// <summary>
        /// Positive Shift in Z
        /// </summary>
        [DisplayName("Positive Shift Z")]
        [Category("Induced Susceptibility Effect")]
        [Browsable(true)]
        [Description("Sets the direction of the z-gradient in relation to the image matrix")]
        public bool PBZ
        {
            get
            {
                return pbz;
            }
            set
            {
                pbz = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Hz per voxel that divides the x shift. The constructor sets it to positive infinity, so
        /// any finite offset gives an x shift of zero and by default there is no x distortion.
        /// </summary>
        private double bx;
        /// <summary>
        /// The bandwidth in the X-direction
        /// </summary>
        [DisplayName("Bandwidth X (Hz/Voxel)")]
        [Category("Induced Susceptibility Effect")]
        [Browsable(true)]
        [Description("The applied bandwidth (frequency encoding) in the X-direction given in Hz/Voxel")]
        public double BX
        {
            get
            {
                return bx;
            }
            set
            {
                // Zero, negative and NaN values are silently ignored, so the bandwidth stays
                // positive and the divisions in Evaluate never divide by zero or reverse the shift
                // direction.
                if (value > 0)
                {
                    bx = value;
                    Invalidate();
                }
            }
        }

        private double by;
        /// <summary>
        /// The bandwidth in the Y-direction
        /// </summary>
        [DisplayName("Bandwidth Y (Hz/Voxel)")]
        [Category("Induced Susceptibility Effect")]
        [Browsable(true)]
        [Description("The applied bandwidth (frequency encoding) in the Y-direction given in Hz/Voxel")]
        public double BY
        {
            get
            {
                return by;
            }
            set
            {
                if (value > 0)
                {
                    by = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Defaults to 1400 Hz/voxel, so the z shift is 14 times smaller than the y shift at the
        /// default y bandwidth of 100.
        /// </summary>
        private double bz;
        /// <summary>
        /// The bandwidth in the Z-direction
        /// </summary>
        [DisplayName("Bandwidth Z (Hz/Voxel)")]
        [Category("Induced Susceptibility Effect")]
        [Browsable(true)]
        [Description("The applied bandwidth (read out) in the Z-direction given in Hz/Voxel")]
        public double BZ
        {
            get
            {
                return bz;
            }
            set
            {
                if (value > 0)
                {
                    bz = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Multiplies the field offset to give a frequency in Hz; only positive values are
        /// accepted.
        /// </summary>
        private double reFQ;
        /// <summary>
        /// Gyromagnetic ratio
        /// </summary>
        [DisplayName("Gyromagnetic Ratio (Hz/T)")]
        [Category("Induced Susceptibility Effect")]
        [Browsable(true)]
        [Description("The gyromagnetic ratio to use. Typically this is the default value of 42.57e+6 Hz/T")]
        public double REFQ
        {
            get
            {
                return reFQ;
            }
            set
            {
                if (value > 0)
                {
                    reFQ = value;
                    Invalidate();
                }
            }
        }

        #endregion

        /// <summary>
        /// Node Class constructor
        /// </summary>
        public NodeB0Distortion()
        {
            this.Name = "B0 Distortion";
            this.NodeVersion = "0.1";
            this.ToolTip = "Produces the distortions created by B0 inhomogeneities. The input values are the image matrix together with the delta B0 map and patient mask.";

            this.AddOutput<Types.Image4DFloat>("Distorted Image");
            this.AddOutput<Types.Image4DVector3>("Distortion Field");
            this.AddOutput<Types.Image4DVector3>("Distortion Field Shifted");

            this.AddInput<Types.Image4DFloat>("Image");
            this.AddInput<Types.Image4DFloat>("B0");
            this.AddInput<Types.Image4DBool>("Mask");

            // The bandwidths go through their setters, which also validate and invalidate; the
            // ratio and sign flags are written to the fields directly. Example: an offset of 1e-6
            // gives 1e-6 × 42.57e6 = 42.57 Hz, so y = 42.57/100 ≈ 0.43 voxel, z = 42.57/1400 ≈
            // 0.03 voxel and x = 0.
            this.BZ = 1400.0;
            this.BY = 100.0;
            this.BX = Double.PositiveInfinity;
            this.reFQ = 42.57e+6;
            this.pbx= true;
            this.pby = true;
            this.pbz = true;
            this.References.Add("K Alder, P Brandt, S Corwin, R Ellis, T Fenwick. Patient-induced susceptibility effects simulation in magnetic resonance imaging. Physics and Imaging in Radiation Oncology. (2017) DOI: 10.1016/j.phro.2017.02.004");
            this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        /// <summary>
        /// Executes this node
        /// </summary>
        public override void Evaluate()
        {
            var mask = Inputs["Mask"].GetValue<Image4DBool>().Clone();
            this.SetMaxProgressSteps(6);
            var deltaB0Map = Inputs["B0"].GetValue<Image4DFloat>().Clone();
            if (Aborting)
            {
                return;
            }
            // Both fields take the geometry of the B0 map. Voxels outside the mask are never
            // written in Evaluate, so they keep their initial CloneEmpty value.
            Image4DVector3 vector = Image4DVector3.CloneEmpty(deltaB0Map);
            Image4DVector3 vectorNoShift = Image4DVector3.CloneEmpty(deltaB0Map);
            ProgressStep();

            if (Aborting)
            {
                return;
            }

            double sumY = 0;
            double sumX = 0;
            double sumZ = 0;
            int countShift = 0;
            Log("Creating vector fields");
            // The mask and B0 map are read with the same linear index as the field, so all three
            // must have the same voxel count; nothing here checks their sizes.
            for (int i = 0; i < vector.Count; i++)
            {
                if (mask[i])
                {
                    // Shift in voxels is offset × Hz/T ÷ Hz/voxel.
                    var yShift = deltaB0Map[i] * REFQ / BY;
                    var xShift = deltaB0Map[i] * REFQ / BX;
                    var zShift = deltaB0Map[i] * REFQ / BZ;
                    // A false flag reverses the direction of that axis's shift.
                    yShift = PBY ? yShift : -yShift;
                    xShift = PBX ? xShift : -xShift;
                    zShift = PBZ ? zShift : -zShift;
                    sumY += yShift;
                    sumZ += zShift;
                    sumX += xShift;
                    Vector3 newVector = new Vector3(xShift, yShift, zShift);

                    vector[i] = newVector;
                    // vectorNoShift keeps the raw shift and is output as the Distortion Field.
                    vectorNoShift[i] = newVector;

                    countShift++;
                }
            }
            if (Aborting)
            {
                return;
            }
            // The x component is zero, so only y and z are centred. Example: masked y shifts 0.2,
            // 0.4 and 0.6 have mean 0.4 and become -0.2, 0 and 0.2. With an empty mask countShift
            // is 0, so 0.0/0 gives NaN.
            Vector3 shift = new Vector3(0, sumY / countShift, sumZ / countShift);
            for (int i = 0; i < vector.Count; i++)
            {
                if(mask[i])
                {
                    // Only masked voxels are centred, matching the voxels the sums were taken
                    // over.
                    vector[i] -= shift;
                }
            }
            ProgressStep();

            if (Aborting)
            {
                return;
            }
            Log("Deforming image");
            // Only the centred field drives the warp; the uncentred one is only output.
            Outputs["Distorted Image"].SetValue(this.Deform(Inputs["Image"].GetValue<Image4DFloat>(), vector));
            Outputs["Distortion Field Shifted"].SetValue(vector);
            Outputs["Distortion Field"].SetValue(vectorNoShift);
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Converts the image to ITK and takes the output geometry from it. Each output voxel is
        /// sampled, with B-spline interpolation, at its own position plus the field vector. Blocks
        /// until the worker thread ends.
        /// </summary>
        public Image4DFloat Deform(Image4DFloat image, Image4DVector3 vectorField)
        {
            Image sampleImageITK = image.ToItkImage();
            Image resultImageITK = new Image();
            WarpImageFilter Filter = new WarpImageFilter();
            Filter.SetOutputParameteresFromImage(sampleImageITK);
            Filter.SetInterpolator(InterpolatorEnum.sitkBSpline);
            // Exceptions do not cross threads, so the worker stores only the message; the type and
            // stack trace are lost when it is rethrown.
            string exception = "";

            bool aborted = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    resultImageITK = Filter.Execute(sampleImageITK, vectorField.ToItkImage());
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                }
            });

            thread.Start();
            // The loop polls until the worker ends. The aborted flag makes sure Filter.Abort is
            // requested at most once, and the loop still waits for the thread to finish
            // afterwards.
            while (thread.IsAlive)
            {
                Thread.Sleep(20);
                //When true, abort
                if (Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }
            if (exception.Length > 0)
            {
                throw new Exception(exception);
            }
    
            // Builds the returned Image4DFloat from the input image and the warped ITK result.
            return Image4DFloat.CopyVoxels(image, resultImageITK);
        }

        /// <summary>
        /// Resamples image onto the reference image's grid with linear interpolation. The catch
        /// block discards any error, so a failed run returns the empty Image created below.
        /// </summary>
        private Image Resample(Image reference, Image image)
        {   
            Image resultImageITK = new Image();
            ResampleImageFilter Filter = new ResampleImageFilter();
            
            Filter.SetInterpolator(InterpolatorEnum.sitkLinear);
            
            Filter.SetReferenceImage(reference);
            
            Image4DFloat output = new Image4DFloat();

            bool aborted = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    resultImageITK = Filter.Execute(image);
                }
                catch
                {

                }
            });

            thread.Start();
            while (thread.IsAlive)
            {
                Thread.Sleep(20);
                //When true, abort
                if (Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }

            return resultImageITK;
        }

        /// <summary>
        /// Uses ITK's FFTShiftImageFilter to move the zero-frequency component to the image centre.
        /// Uses the same thread, poll and rethrow pattern as Deform.
        /// </summary>
        private Image FFTShift(Image image)
        {
            string exception = "";

            Image4DComplex output = new Image4DComplex();

            FFTShiftImageFilter Filter = new FFTShiftImageFilter();

            Image resultImage = new Image();

            bool aborted = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    resultImage = Filter.Execute(image);
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                }
            });

            thread.Start();
            while (thread.IsAlive)
            {
                Thread.Sleep(20);
                //When true, abort
                if (Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }
            if (exception.Length > 0)
            {
                throw new Exception(exception);
            }

            return resultImage;
        }

        /// <summary>
        /// Runs ITK's inverse FFT on a worker thread and rethrows the error message captured there.
        /// </summary>
        private Image FFTInverse(Image image)
        {
            string exception = "";

            Image4DFloat output = new Image4DFloat();

            InverseFFTImageFilter Filter = new InverseFFTImageFilter();

            Image resultImage = new Image();

            bool aborted = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    resultImage = Filter.Execute(image);
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                }
            });

            thread.Start();
            while (thread.IsAlive)
            {
                Thread.Sleep(20);
                //When true, abort
                if (Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }
            if (exception.Length > 0)
            {
                throw new Exception(exception);
            }

            return resultImage;
        }

        private Image FFTForward(Image image)
        {
            string exception = "";

            Image4DComplex output = new Image4DComplex();

            ForwardFFTImageFilter Filter = new ForwardFFTImageFilter();
            // The pad filter enlarges the image to a size the FFT filter accepts. It runs inside
            // the same worker call, but Abort is only sent to the FFT filter.
            FFTPadImageFilter PadFilter = new FFTPadImageFilter();

            Image resultImage = new Image();

            bool aborted = false;
            Thread thread = new Thread(() =>
            {
                try
                {
                    resultImage = Filter.Execute(PadFilter.Execute(image));
                }
                catch (Exception ex)
                {
                    exception = ex.Message;
                }
            });

            thread.Start();
            while (thread.IsAlive)
            {
                Thread.Sleep(20);
                //When true, abort
                if (Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }
            if(exception.Length > 0)
            {
                throw new Exception(exception);
            }

            return resultImage;
        }
    }
}
