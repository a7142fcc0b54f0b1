using Mice.Properties;

namespace Mice.Nodes
{
    /// <summary>
    /// Estimation of apparent diffusion tensor, kurtosis tensor, apparent ellipsoid size, shape and orientation, sADC, FA, MD and proof-of-concept estimation of time-dependent tau_perp and tau_par based on the q-space trajectory imaging (or b-tensor encoding) approach. Diffusion axis deflection is additionally estimated. Hooke law correction is optional. See references for algorithms detail.
    /// </summary>
    internal class NodeQTIEstimator : NodePluginWrapper
	{
		/// <summary>
		/// Thin wrapper: everything the estimator does lives in the plug-in resource given to
		/// Setup.
		/// </summary>
		public NodeQTIEstimator()
		{
            // The licence feature is added before Setup, so the node is gated on the diffusion
            // licence.
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.DIFFUSION);
            Setup(Resources.QTI_Estimator);
		}
	}
}
