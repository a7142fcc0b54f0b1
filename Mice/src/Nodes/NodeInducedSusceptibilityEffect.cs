/*
 * Simulates susceptibility-induced distortion. It turns a susceptibility map into a local field
 * map with a Fourier-domain dipole kernel, converts that field into per-voxel displacements using
 * the bandwidths and the gyromagnetic ratio, and warps the input image with displacements shifted
 * by their mean. Evaluate runs these stages in order: scale, pad, forward FFT and shift, kernel
 * multiply, inverse shift and FFT, resample to the original grid, and finally build the vector
 * fields inside the mask. Each ITK helper runs its filter on a worker thread and polls Aborting
 * every 20 ms. Evaluate checks Aborting between stages and returns early without setting any
 * outputs.
 */
using System;
using Mice.LinearAlgebra;
using Vector3 = Mice.LinearAlgebra.Vector3;
using Mice.Types;
using itk.simple;
using System.Numerics;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Node for calculating the local B0-field from the magnetic susceptibility map.
    /// </summary>
    class NodeInducedSusceptibilityEffect : Node
    {
        #region Properties

        /// <summary>
        /// Field strength of the B0-field
        /// </summary>
        private double bZero;
        [DisplayName("B0"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("The field strength (T) of the B0-field")]
        public double BZero
        {
            get { return this.bZero; }
            set
            {
                // Zero or negative values are ignored, so the old value stays and the node is not
                // invalidated.
                if (value > 0.0)
                {
                    this.bZero = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Flag used for the Lorentz correction
        /// </summary>
        private bool lrz;
        /// <summary>
        /// Selects the lorentzFactor in the k-space kernel: 1/3 when true, 1 when false.
        /// </summary>
        [DisplayName("Lorenz Correction"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("Applies the Lorentz sphere correction")]
        public bool LRZ
        {
            get { return this.lrz; }
            set
            {
                this.lrz = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Sets the gradient direction in the x-direction
        /// </summary>
        private bool pbx;
        /// <summary>
        /// When false, Evaluate negates the X component of every displacement. PBY and PBZ do the
        /// same for Y and Z.
        /// </summary>
        [DisplayName("Positive Shift X"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("Sets the direction of the x-gradient in relation to the image matrix")]
        public bool PBX
        {
            get { return this.pbx; }
            set
            {
                this.pbx = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Sets the gradient direction in the y-direction
        /// </summary>
        private bool pby;
        [DisplayName("Positive Shift Y"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("Sets the direction of the y-gradient in relation to the image matrix")]
        public bool PBY
        {
            get { return this.pby; }
            set
            {
                this.pby = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Sets the gradient direction in the z-direction
        /// </summary>
        private bool pbz;
        [DisplayName("Positive Shift Z"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("Sets the direction of the z-gradient in relation to the image matrix")]
        public bool PBZ
        {
            get { return this.pbz; }
            set
            {
                this.pbz = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The bandwidth in the readout direction.
        /// </summary>
        private double bx;
        /// <summary>
        /// The X displacement is deltaB*REFQ/BX, so the default of positive infinity gives zero X
        /// displacement. Infinity passes the positive check, while NaN fails it and is ignored.
        /// </summary>
        [DisplayName("Bandwidth X (Hz/Voxel)"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("The applied bandwidth (frequency encoding) in the X-direction given in Hz/Voxel")]
        public double BX
        {
            get { return this.bx; }
            set
            {
                if (value > 0.0)
                {
                    this.bx = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// The bandwidth in the phase encoding direction.
        /// </summary>
        private double by;
        [DisplayName("Bandwidth Y (Hz/Voxel)"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("The applied bandwidth (frequency encoding) in the Y-direction given in Hz/Voxel")]
        public double BY
        {
            get { return this.by; }
            set
            {
                if (value > 0.0)
                {
                    this.by = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// The bandwidth in the slice encoding direction.
        /// </summary>
        private double bz;
        [DisplayName("Bandwidth Z (Hz/Voxel)"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("The applied bandwidth (read out) in the Z-direction given in Hz/Voxel")]
        public double BZ
        {
            get { return this.bz; }
            set
            {
                if (value > 0.0)
                {
                    this.bz = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// The gyromagnetic ratio.
        /// </summary>
        private double reFQ;
        /// <summary>
        /// The setter rejects zero or negative values. The constructor writes the field directly,
        /// so its default skips this check.
        /// </summary>
        [DisplayName("Gyromagnetic Ratio (Hz/T)"), Category("Induced Susceptibility Effect"), Browsable(true),
         Description("The gyromagnetic ratio to use. Typically this is the default value for protons of 42.57e+6 Hz/T")]
        public double REFQ
        {
            get { return this.reFQ; }
            set
            {
                if (value > 0)
                {
                    this.reFQ = value;
                    this.Invalidate();
                }
            }
        }

        #endregion

        public NodeInducedSusceptibilityEffect()
        {
            this.Name = "ISE";
            this.Description = "Induced Susceptibility Effect";
            this.NodeVersion = "0.1";
            this.ToolTip = "Produces the induced susceptibility effect for the supplied magnetic susceptibility map in form of the local B0-field, distorted image and distortion field. The input values are the image matrix together with the magnetic susceptibility map and patient mask.";
            this.AddOutput<Image4DFloat>("Local B0");
            this.AddOutput<Image4DFloat>("Distorted Image");
            this.AddOutput<Image4DVector3>("Distortion Field");
            this.AddOutput<Image4DVector3>("Distortion Field Shifted");
            this.AddInput<Image4DFloat>("Image");
            this.AddInput<Image4DFloat>("Susceptibility");
            this.AddInput<Image4DBool>("Mask");

            // These assignments go through the setters, which validate the values and invalidate
            // the node. The bandwidth defaults are 1400 Hz/voxel for Z, 100 Hz/voxel for Y and
            // infinity for X.
            this.BZ = 1400;
            this.BY = 100;
            this.BX = Double.PositiveInfinity;
            this.BZero = 3;
            this.reFQ = 42.57e+6;

            this.pbx = true;
            this.pby = true;
            this.pbz = true;
            this.LRZ = true;

            this.References.Add("A Smith, B Jones, C Brown, D Taylor, E Wilson. Patient-induced susceptibility effects simulation in magnetic resonance imaging. Physics and Imaging in Radiation Oncology. (2017) DOI: 10.1016/j.phro.2017.02.004");
            this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            // The susceptibility map is cloned because it is overwritten voxel by voxel below,
            // which keeps the upstream value unchanged.
            var susceptibility = this.Inputs["Susceptibility"].GetValue<Image4DFloat>().Clone();
            var mask = this.Inputs["Mask"].GetValue<Image4DBool>().Clone();
            this.SetMaxProgressSteps(6);

            // This constant divides in the per-voxel scaling below and multiplies in the k-space
            // kernel.
            var mu0 = (4.0 * Math.PI) * 1e-6;

            Image susceptibilityITK;
            ConstantPadImageFilter padFilter;

            Image4DFloat deltaB;
            Image4DVector3 distortionFieldShifted;
            Image4DVector3 distortionField;
            double sumY, sumZ, sumX;
            int count;
            Vector3 meanField;

            for (int i = 0; i < susceptibility.Count; i++)
                susceptibility[i] = (float)(susceptibility[i] * this.BZero / (mu0 * (susceptibility[i] + 1)));

            this.Log("Padding image");
            padFilter = new ConstantPadImageFilter();
            // The lower pad is ceil(n/2) and the upper pad is floor(n/2), so each axis is doubled.
            // For example, SizeX 5 gives 3 + 5 + 2 = 10 voxels.
            padFilter.SetPadLowerBound(new VectorUInt32(new uint[] {(uint)Math.Ceiling(susceptibility.SizeX / 2.0),
                                                                    (uint)Math.Ceiling(susceptibility.SizeY / 2.0),
                                                                    (uint)Math.Ceiling(susceptibility.SizeZ / 2.0)}));
            padFilter.SetPadUpperBound(new VectorUInt32(new uint[] {(uint)Math.Floor(susceptibility.SizeX / 2.0),
                                                                    (uint)Math.Floor(susceptibility.SizeY / 2.0),
                                                                    (uint)Math.Floor(susceptibility.SizeZ / 2.0)}));
            susceptibilityITK = padFilter.Execute(susceptibility.ToItkImage());
            if (this.Aborting)
                return;
            this.ProgressStep();

            this.Log("FFT forward");
            // FFTForward also pads to an FFT-friendly size. The shift then moves zero frequency to
            // the centre, where centerIndex below expects it.
            var complexImage = Image4D.CopyVoxelsComplex(susceptibility, this.FFTShift(this.FFTForward(susceptibilityITK)));
            if (this.Aborting)
                return;
            // The padded image is no longer needed, so the reference is dropped to release it.
            susceptibilityITK = null;
            this.ProgressStep();

            var centerIndex = new Vector3(Math.Floor(complexImage.SizeX / 2.0), Math.Floor(complexImage.SizeY / 2.0), Math.Floor(complexImage.SizeZ / 2.0));
            // Each k component is the index offset from the centre scaled by the reciprocal of
            // Width, Height or Depth.
            var deltaK = new Vector3(1.0 / complexImage.Width, 1.0 / complexImage.Height, 1.0 / complexImage.Depth);
            // With the correction, the kernel is mu0*(1/3 - kz^2/|k|^2); without it, the kernel is
            // mu0*(1 - kz^2/|k|^2).
            double lorentzFactor = LRZ ? 1.0 / 3.0 : 1.0;

            this.Log("Calculating shift");
            // Each z slice is handled by its own iteration with its own k vector and writes only
            // its own voxels, so iterations share no mutable state. On abort, state.Break stops
            // further slices from being scheduled.
            Parallel.For(0, complexImage.SizeZ, (z, state) =>
            {
                var k = Vector3.Zero;
                for (int x = 0; x < complexImage.SizeX; x++)
                {
                    for (int y = 0; y < complexImage.SizeY; y++)
                    {
                        k[0] = (x - centerIndex[0]) * deltaK[0];
                        k[1] = (y - centerIndex[1]) * deltaK[1];
                        k[2] = (z - centerIndex[2]) * deltaK[2];
                        var Ksquared = k.NormSquared();

                        // At the centre |k| is zero and the kernel is undefined. That component is
                        // set to zero, which also makes the padded field's mean zero after the
                        // inverse transform.
                        if (Ksquared != 0.0)
                        {
                            complexImage[x, y, z] = mu0 * (lorentzFactor * complexImage[x, y, z] - k[2] / Ksquared * (k[2] * complexImage[x, y, z]));
                        }
                        else
                        {
                            complexImage[x, y, z] = new Complex(0, 0);
                        }
                    }
                }
                if (this.Aborting)
                    state.Break();
            });
            if (this.Aborting)
                return;
            this.ProgressStep();

            this.Log("Creating B0-Field");
            // The inverse shift (true) undoes the forward shift, then the inverse FFT runs. Linear
            // resampling onto the unpadded susceptibility grid brings the result back to the input
            // shape.
            deltaB = Image4D.CopyVoxels(susceptibility, this.Resample(susceptibility.ToItkImage(), this.FFTInverse(this.FFTShift(complexImage.ToItkImage(), true))));
            complexImage = null;
            if (this.Aborting)
                return;

            // Both fields start empty, and only voxels inside the mask receive a displacement
            // below.
            distortionFieldShifted = Image4DVector3.CloneEmpty(deltaB);
            distortionField = Image4DVector3.CloneEmpty(deltaB);
            this.ProgressStep();
            if (this.Aborting)
                return;

            sumY = 0;
            sumZ = 0;
            sumX = 0;
            count = 0;

            this.Log("Creating vector fields");
            for (int i = 0; i < distortionFieldShifted.Count; i++)
            {
                if (mask[i])
                {
                    // Displacement in voxels equals field times gyromagnetic ratio divided by
                    // bandwidth. For example, 1e-6 T * 42.57e6 Hz/T = 42.57 Hz, which gives 0.4257
                    // voxel in Y at 100 Hz/voxel and about 0.0304 voxel in Z at 1400 Hz/voxel.
                    double dY = deltaB[i] * this.REFQ / this.BY;
                    double dZ = deltaB[i] * this.REFQ / this.BZ;
                    double dX = deltaB[i] * this.REFQ / this.BX;
                    dY = PBY ? dY : -dY;
                    dX = PBX ? dX : -dX;
                    dZ = PBZ ? dZ : -dZ;

                    sumY += dY;
                    sumZ += dZ;
                    sumX += dX;

                    var vect = new Vector3(dX, dY, dZ);
                    distortionFieldShifted[i] = vect;
                    distortionField[i] = vect;
                    count++;
                }
            }
            if (this.Aborting)
                return;

            // The mean uses only masked voxels, and its X component is fixed at 0, so X
            // displacements are never shifted.
            meanField = new Vector3(0, sumY / count, sumZ / count);
            // Only the shifted copy is altered, so distortionField keeps the unshifted
            // displacements as a separate output.
            for (int i = 0; i < distortionFieldShifted.Count; i++)
                if (mask[i])
                    distortionFieldShifted[i] = distortionFieldShifted[i] - meanField;
            this.ProgressStep();
            if (this.Aborting)
                return;

            this.Log("Deforming image");
            // The image is read straight from the input, not cloned, and is warped with the
            // mean-shifted field.
            this.Outputs["Distorted Image"].SetValue(this.Deform(this.Inputs["Image"].GetValue<Image4DFloat>(), distortionFieldShifted));
            this.Outputs["Distortion Field Shifted"].SetValue(distortionFieldShifted);
            this.Outputs["Distortion Field"].SetValue(distortionField);
            this.Outputs["Local B0"].SetValue(deltaB);
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Deform an image using a specified vector field using ITK functionality.
        /// </summary>
        public Image4DFloat Deform(Image4DFloat image, Image4DVector3 vectorField)
        {
            Image sampleImageITK = image.ToItkImage();

            Image resultImageITK = new Image();

            // The interpolation here is always B-spline and is not affected by any property.
            var Filter = new itk.simple.WarpImageFilter();
            Filter.SetOutputParameteresFromImage(sampleImageITK);
            Filter.SetInterpolator(InterpolatorEnum.sitkBSpline);

            // The worker stores the message here; an empty string after the thread ends means
            // success.
            string exception = "";

            bool aborted = false;
            System.Threading.Thread workerThread = new System.Threading.Thread(() =>
            {
                try
                {
                    resultImageITK = Filter.Execute(sampleImageITK, vectorField.ToItkImage());
                }
                catch (Exception e)
                {
                    exception = e.Message;
                }
            });
            workerThread.Start();
            while (workerThread.IsAlive)
            {
                System.Threading.Thread.Sleep(20);
                if (this.Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }
            if (exception.Length > 0)
                throw new Exception(exception);
            return Image4D.CopyVoxels(image, resultImageITK);
        }

        /// <summary>
        /// Resamples the supplied image to the reference image.
        /// </summary>
        /// <param name="reference"> Image containing reference size, spacing, origin and direction.</param>
        /// <param name="image"> Image that will be resampled.</param>
        private Image Resample(Image reference, Image image)
        {
            // The catch below discards exceptions, so on a failure this empty Image is what gets
            // returned.
            Image resultImageITK = new Image();

            var Filter = new itk.simple.ResampleImageFilter();
            // The reference image supplies the output size, spacing, origin and direction, and
            // values are interpolated linearly.
            Filter.SetInterpolator(InterpolatorEnum.sitkLinear);
            Filter.SetReferenceImage(reference);

            bool aborted = false;
            System.Threading.Thread workerThread = new System.Threading.Thread(() =>
            {

                try
                {
                    resultImageITK = Filter.Execute(image);
                }
                catch
                {
                }
            });

            workerThread.Start();
            while (workerThread.IsAlive)
            {
                System.Threading.Thread.Sleep(20);
                if (this.Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }

            return resultImageITK;
        }

        /// <summary>
        /// Computes the Fourier shift of an image.
        /// </summary>
        /// <param name="image"> Image that will undergo the Fourier shift </param>
        /// <param name="inverse"> Whether the inverse shift is applied </param>
        private Image FFTShift(Image image, bool inverse = false)
        {
            string exception = "";
            var Filter = new FFTShiftImageFilter();
            // Passing true undoes a forward shift. The two directions differ for odd sizes, so the
            // inverse flag matters when shifting back.
            Filter.SetInverse(inverse);
            Image resultImage = new itk.simple.Image();

            bool aborted = false;
            System.Threading.Thread workerThread = new System.Threading.Thread(() =>
            {
                try
                {
                    resultImage = Filter.Execute(image);
                }
                catch (Exception e)
                {
                    exception = e.Message;
                }
            });
            workerThread.Start();
            while (workerThread.IsAlive)
            {
                System.Threading.Thread.Sleep(20);
                if (this.Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }
            if (exception.Length > 0)
                throw new Exception(exception);

            return resultImage;
        }

        /// <summary>
        /// Computes the inverse Fourier transformation of an image.
        /// </summary>
        /// <param name="image"> Image that will undergo the Fourier transformation </param>
        private Image FFTInverse(Image image)
        {
            string exception = "";
            // The same thread-and-poll pattern as the other helpers, with the worker's exception
            // message rethrown after the thread ends.
            var inverseFilter = new InverseFFTImageFilter();

            Image resultImage = new itk.simple.Image();

            bool aborted = false;
            System.Threading.Thread workerThread = new System.Threading.Thread(() =>
            {
                try
                {
                    resultImage = inverseFilter.Execute(image);
                }
                catch (Exception e)
                {
                    exception = e.Message;
                }
            });
            workerThread.Start();
            while (workerThread.IsAlive)
            {
                System.Threading.Thread.Sleep(20);
                if (this.Aborting && !aborted)
                {
                    aborted = true;
                    inverseFilter.Abort();
                }
            }
            if (exception.Length > 0)
                throw new Exception(exception);
            return resultImage;
        }

        /// <summary>
        /// Computes the forward Fourier transformation of an image.
        /// </summary>
        /// <param name="image"> Image that will undergo the Fourier transformation </param>
        private Image FFTForward(Image image)
        {
            string exception = "";
            var Filter = new ForwardFFTImageFilter();
            // FFTPadImageFilter enlarges the image to sizes the FFT accepts before the forward
            // transform. Only the FFT filter receives Abort; the pad step runs to completion.
            var PadFilter = new FFTPadImageFilter();

            Image resultImage = new Image();

            bool aborted = false;
            System.Threading.Thread workerThread = new System.Threading.Thread(() =>
            {
                try
                {
                    resultImage = Filter.Execute(PadFilter.Execute(image));
                }
                catch (Exception e)
                {
                    exception = e.Message;
                }
            });
            workerThread.Start();
            while (workerThread.IsAlive)
            {
                System.Threading.Thread.Sleep(20);
                if (this.Aborting && !aborted)
                {
                    aborted = true;
                    Filter.Abort();
                }
            }
            if (exception.Length > 0)
                throw new Exception(exception);
            return resultImage;
        }
    }
}
