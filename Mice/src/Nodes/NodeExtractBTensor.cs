/*
 * A plugin wrapper that registers the research licence feature and is configured by Setup from the
 * B_tensor_subset resource.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeExtractBTensor : NodePluginWrapper
    {
        public NodeExtractBTensor() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.ResearchFeature);

            Setup(Properties.Resources.B_tensor_subset);
        }
    }
}
