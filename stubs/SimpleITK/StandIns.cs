// Stand-in for SimpleITK: PLAIN STAND-INS for the filters that would outgrow their callers. None computes the real
// algorithm; each returns a pass-through so the node runs: AntiAliasBinary (the mask as Float64), DemonsRegistration
// (a zero displacement field), GeodesicActiveContourLevelSet and ScalarChanAndVeseDenseLevelSet (the initial level set),
// MorphologicalWatershed (one basin, label 1, no lines), N4BiasFieldCorrection (the input: bias field 1),
// PatchBasedDenoising (the input).

namespace itk.simple
{
    public abstract class PassThroughFilter : ImageFilter
    {
        internal Image Copy(Image img, PixelIDValueEnum type) => PerFrame(img, type, (g, a) => a);
    }

    public class AntiAliasBinaryImageFilter : PassThroughFilter
    {
        public void SetMaximumRMSError(double v) { }
        public void SetNumberOfIterations(uint n) { }
        public Image Execute(Image mask) => Copy(mask, PixelIDValueEnum.sitkFloat64);
    }

    public class DemonsRegistrationFilter : PassThroughFilter
    {
        public void SetIntensityDifferenceThreshold(double v) { }
        public void SetMaximumError(double v) { }
        public void SetMaximumKernelWidth(uint v) { }
        public void SetMaximumRMSError(double v) { }
        public void SetNumberOfIterations(uint v) { }
        public void SetSmoothDisplacementField(bool b) { }
        public void SetSmoothUpdateField(bool b) { }
        public void SetStandardDeviations(VectorDouble v) { }
        public void SetUpdateFieldStandardDeviations(VectorDouble v) { }
        public void SetUseImageSpacing(bool b) { }
        public void SetUseMovingImageGradient(bool b) { }

        public Image Execute(Image fixedImage, Image movingImage)
        {
            Start();
            return Done(fixedImage.Like(PixelIDValueEnum.sitkVectorFloat64, null, null, fixedImage.Dim));
        }
    }

    public class GeodesicActiveContourLevelSetImageFilter : PassThroughFilter
    {
        public void SetAdvectionScaling(double v) { }
        public void SetCurvatureScaling(double v) { }
        public void SetPropagationScaling(double v) { }
        public void SetReverseExpansionDirection(bool b) { }
        public void SetMaximumRMSError(double v) { }
        public void SetNumberOfIterations(uint n) { }
        public Image Execute(Image initialLevelSet, Image featureImage) => Copy(initialLevelSet, PixelIDValueEnum.sitkFloat32);
    }

    public class ScalarChanAndVeseDenseLevelSetImageFilter : PassThroughFilter
    {
        public void SetAreaWeight(double v) { }
        public void SetCurvatureWeight(double v) { }
        public void SetEpsilon(double v) { }
        public void SetLambda1(double v) { }
        public void SetLambda2(double v) { }
        public void SetReinitializationSmoothingWeight(double v) { }
        public void SetVolume(double v) { }
        public void SetVolumeMatchingWeight(double v) { }
        public void SetMaximumRMSError(double v) { }
        public void SetNumberOfIterations(uint n) { }
        public void SetUseImageSpacing(bool b) { }
        public Image Execute(Image initialLevelSet, Image featureImage) => Copy(initialLevelSet, PixelIDValueEnum.sitkFloat32);
    }

    public class MorphologicalWatershedImageFilter : PassThroughFilter
    {
        public void SetFullyConnected(bool b) { }
        public void SetLevel(double v) { }
        public void SetMarkWatershedLine(bool b) { }
        public Image Execute(Image img) => PerFrame(img, PixelIDValueEnum.sitkUInt32, (g, a) => { for (int i = 0; i < a.Length; i++) a[i] = 1; return a; });
    }

    public class N4BiasFieldCorrectionImageFilter : PassThroughFilter
    {
        public void SetBiasFieldFullWidthAtHalfMaximum(double v) { }
        public void SetConvergenceThreshold(double v) { }
        public void SetNumberOfControlPoints(uint n) { }
        public void SetNumberOfHistogramBins(uint n) { }
        public void SetSplineOrder(uint n) { }
        public void SetWienerFilterNoise(double v) { }
        public Image Execute(Image img, Image mask) => Copy(img, PixelIDValueEnum.sitkFloat32);
    }

    public class PatchBasedDenoisingImageFilter : PassThroughFilter
    {
        public sealed class NoiseModelType : SwigEnum
        {
            NoiseModelType(string n, int v) : base(n, v) { }
            public static readonly NoiseModelType NOMODEL = new NoiseModelType("NOMODEL", 0);
            public static readonly NoiseModelType GAUSSIAN = new NoiseModelType("GAUSSIAN", 1);
            public static readonly NoiseModelType RICIAN = new NoiseModelType("RICIAN", 2);
            public static readonly NoiseModelType POISSON = new NoiseModelType("POISSON", 3);
        }

        public void SetNoiseModel(NoiseModelType m) { }
        public void SetNoiseSigma(double v) { }
        public void SetNoiseModelFidelityWeight(double v) { }
        public void SetKernelBandwidthEstimation(bool b) { }
        public void SetKernelBandwidthFractionPixelsForEstimation(double v) { }
        public void SetKernelBandwidthMultiplicationFactor(double v) { }
        public void SetKernelBandwidthSigma(double v) { }
        public void SetKernelBandwidthUpdateFrequency(uint n) { }
        public void SetNumberOfIterations(uint n) { }
        public void SetNumberOfSamplePatches(uint n) { }
        public void SetPatchRadius(uint r) { }
        public void SetSampleVariance(double v) { }
        public Image Execute(Image img) => Copy(img, PixelIDValueEnum.sitkFloat32);
    }
}
