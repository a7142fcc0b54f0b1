/*
 * Unlike the research nodes, this one registers the usage licence feature, then sets up the
 * wrapper from the DTI_Estimator resource.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeDTIEstimator : NodePluginWrapper
    {
        public NodeDTIEstimator() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.UsageFeature);

            Setup(Properties.Resources.DTI_Estimator);
        }
    }
}
