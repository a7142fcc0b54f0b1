/*
 * Registers the research licence feature and then sets up this plugin wrapper from the
 * DTD_Fraction_map resource.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeDTDFractionMap : NodePluginWrapper
    {
        public NodeDTDFractionMap() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.ResearchFeature);

            Setup(Properties.Resources.DTD_Fraction_map);
        }
    }
}
