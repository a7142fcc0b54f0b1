/*
 * A plugin wrapper that adds the research licence feature before Setup configures it from the
 * DTD_Signal_Generation resource.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeDTDSignalGeneration : NodePluginWrapper
    {
        public NodeDTDSignalGeneration() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.ResearchFeature);

            Setup(Properties.Resources.DTD_Signal_Generation);
        }
    }
}
