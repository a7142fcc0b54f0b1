/*
 * Translates the program's own option enums for resampling interpolators, structuring-element
 * kernels, boundary padding, output region mode and denoising noise model into the matching
 * SimpleITK enum values. Each converter is a stateless static switch that maps member to member by
 * name, so the local enums' numeric values never need to match the library's. Boundary condition
 * and output region mode each have one local enum shared by several converters, one per SimpleITK
 * filter, because each filter declares its own nested enum type. Callers must pick the converter
 * that matches the filter they are configuring.
 */
using itk.simple;
namespace Mice.Utility.ITK;
internal class ITKEnumHelper {
	/// <summary>
	/// Member order here differs from the case order in ConvertInterpolatorEnum, because the switch
	/// matches by name. Adding a member therefore also needs a new case there.
	/// </summary>
	public enum ResampleInterpolatorType
	{
		NearestNeighbour,
		Linear,
		BSpline,
		Gaussian,
		BlackmanWindowedSinc,
		CosineWindowedSinc,
		HammingWindowedSinc,
		LanczosWindowedSinc,
		WelchWindowedSinc,
	}
	public enum KernelType
	{
		Annulus,
		Ball,
		Box,
		Cross
	}
	/// <summary>
	/// One local set of padding modes feeds three converters: ConvertBoundaryConditionEnum,
	/// ConvertBoundaryConditionEnumProjected and ConvertConvolutionBoundaryConditionEnum, and each
	/// returns a different filter's nested type.
	/// </summary>
	public enum BoundaryConditionType
	{
		ZeroPad,
		ZeroFluxNeumannPad,
		PeriodicPad,
	}
	public enum OutputRegionModeType
	{
		Same,
		Valid,
	}
	public enum NoiseModelType
	{
		NoModel,
		Gaussian,
		Rician,
		Poisson
	}
		
	/// <summary>
	/// Example: ResampleInterpolatorType.NearestNeighbour maps to sitkNearestNeighbor, the only
	/// case whose spelling differs between the two enums.
	/// </summary>
	public static InterpolatorEnum ConvertInterpolatorEnum(ResampleInterpolatorType type)
	{
		switch (type)
		{
			case ResampleInterpolatorType.Gaussian:
				return InterpolatorEnum.sitkGaussian;
			case ResampleInterpolatorType.Linear:
				return InterpolatorEnum.sitkLinear;
			case ResampleInterpolatorType.NearestNeighbour:
				return InterpolatorEnum.sitkNearestNeighbor;
			case ResampleInterpolatorType.BSpline:
				return InterpolatorEnum.sitkBSpline;
			case ResampleInterpolatorType.BlackmanWindowedSinc:
				return InterpolatorEnum.sitkBlackmanWindowedSinc;
			case ResampleInterpolatorType.CosineWindowedSinc:
				return InterpolatorEnum.sitkCosineWindowedSinc;
			case ResampleInterpolatorType.HammingWindowedSinc:
				return InterpolatorEnum.sitkHammingWindowedSinc;
			case ResampleInterpolatorType.LanczosWindowedSinc:
				return InterpolatorEnum.sitkLanczosWindowedSinc;
			case ResampleInterpolatorType.WelchWindowedSinc:
				return InterpolatorEnum.sitkWelchWindowedSinc;
			default:
				return null;
		}
	}
	public static KernelEnum ConvertKernelEnum(KernelType type)
	{
		switch (type)
		{
			case KernelType.Annulus:
				return KernelEnum.sitkAnnulus;
			case KernelType.Ball:
				return KernelEnum.sitkBall;
			case KernelType.Box:
				return KernelEnum.sitkBox;
			case KernelType.Cross:
				return KernelEnum.sitkCross;
			default:
				return null;
		}
	}
	/// <summary>
	/// Returns the nested type of LandweberDeconvolutionImageFilter. A ProjectedLandweber or
	/// Convolution filter needs its own converter below, since nested enum types of different
	/// classes are not interchangeable.
	/// </summary>
	public static LandweberDeconvolutionImageFilter.BoundaryConditionType ConvertBoundaryConditionEnum(BoundaryConditionType type)
	{
		switch (type)
		{
			case BoundaryConditionType.PeriodicPad:
				return LandweberDeconvolutionImageFilter.BoundaryConditionType.PERIODIC_PAD;
			case BoundaryConditionType.ZeroFluxNeumannPad:
				return LandweberDeconvolutionImageFilter.BoundaryConditionType.ZERO_FLUX_NEUMANN_PAD;
			case BoundaryConditionType.ZeroPad:
				return LandweberDeconvolutionImageFilter.BoundaryConditionType.ZERO_PAD;
			default:
				return null;
		}
	}
	public static ProjectedLandweberDeconvolutionImageFilter.BoundaryConditionType ConvertBoundaryConditionEnumProjected(BoundaryConditionType type)
	{
		switch (type)
		{
			case BoundaryConditionType.PeriodicPad:
				return ProjectedLandweberDeconvolutionImageFilter.BoundaryConditionType.PERIODIC_PAD;
			case BoundaryConditionType.ZeroFluxNeumannPad:
				return ProjectedLandweberDeconvolutionImageFilter.BoundaryConditionType.ZERO_FLUX_NEUMANN_PAD;
			case BoundaryConditionType.ZeroPad:
				return ProjectedLandweberDeconvolutionImageFilter.BoundaryConditionType.ZERO_PAD;
			default:
				return null;
		}
	}
	public static ConvolutionImageFilter.BoundaryConditionType ConvertConvolutionBoundaryConditionEnum(BoundaryConditionType type)
	{
		switch (type)
		{
			case BoundaryConditionType.PeriodicPad:
				return ConvolutionImageFilter.BoundaryConditionType.PERIODIC_PAD;
			case BoundaryConditionType.ZeroFluxNeumannPad:
				return ConvolutionImageFilter.BoundaryConditionType.ZERO_FLUX_NEUMANN_PAD;
			case BoundaryConditionType.ZeroPad:
				return ConvolutionImageFilter.BoundaryConditionType.ZERO_PAD;
			default:
				return null;
		}
	}

	/// <summary>
	/// Same maps to SAME and Valid to VALID for LandweberDeconvolutionImageFilter. The Convolution
	/// and Projected variants below repeat this mapping for their own nested types.
	/// </summary>
	public static LandweberDeconvolutionImageFilter.OutputRegionModeType ConvertOutputRegionModeEnum(OutputRegionModeType type)
	{
		switch (type)
		{
			case OutputRegionModeType.Same:
				return LandweberDeconvolutionImageFilter.OutputRegionModeType.SAME;
			case OutputRegionModeType.Valid:
				return LandweberDeconvolutionImageFilter.OutputRegionModeType.VALID;
			default:
				return null;
		}
	}
	public static ConvolutionImageFilter.OutputRegionModeType ConvertConvolutionOutputRegionModeEnum(OutputRegionModeType type)
	{
		switch (type)
		{
			case OutputRegionModeType.Same:
				return ConvolutionImageFilter.OutputRegionModeType.SAME;
			case OutputRegionModeType.Valid:
				return ConvolutionImageFilter.OutputRegionModeType.VALID;
			default:
				return null;
		}
	}
	public static ProjectedLandweberDeconvolutionImageFilter.OutputRegionModeType ConvertOutputRegionModeEnumProjected(OutputRegionModeType type)
	{
		switch (type)
		{
			case OutputRegionModeType.Same:
				return ProjectedLandweberDeconvolutionImageFilter.OutputRegionModeType.SAME;
			case OutputRegionModeType.Valid:
				return ProjectedLandweberDeconvolutionImageFilter.OutputRegionModeType.VALID;
			default:
				return null;
		}
	}
	/// <summary>
	/// Each of the four local noise models has a case. NoModel becomes NOMODEL, and the others keep
	/// their names in upper case.
	/// </summary>
	public static PatchBasedDenoisingImageFilter.NoiseModelType ConvertNoiseModelEnum(NoiseModelType type)
	{
		switch (type)
		{
			case NoiseModelType.NoModel:
				return PatchBasedDenoisingImageFilter.NoiseModelType.NOMODEL;
			case NoiseModelType.Gaussian:
				return PatchBasedDenoisingImageFilter.NoiseModelType.GAUSSIAN;
			case NoiseModelType.Poisson:
				return PatchBasedDenoisingImageFilter.NoiseModelType.POISSON;
			case NoiseModelType.Rician:
				return PatchBasedDenoisingImageFilter.NoiseModelType.RICIAN;
			default:
				return null;
		}
	}
}
