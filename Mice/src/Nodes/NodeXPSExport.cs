/*
 * Registers the research licence feature and configures this plugin wrapper from the Export_xps
 * resource.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeXPSExport : NodePluginWrapper
    {
        public NodeXPSExport() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.ResearchFeature);

            Setup(Properties.Resources.Export_xps);
        }
    }
}
