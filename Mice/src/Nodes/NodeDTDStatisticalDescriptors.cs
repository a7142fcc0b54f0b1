/*
 * A plugin wrapper node configured by Setup from the Statistical_Descriptors resource after the
 * research licence feature is registered.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeDTDStatisticalDescriptors : NodePluginWrapper
    {
        public NodeDTDStatisticalDescriptors() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.ResearchFeature);

            Setup(Properties.Resources.Statistical_Descriptors);
        }
    }
}
