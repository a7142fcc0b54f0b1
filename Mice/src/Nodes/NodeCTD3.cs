/*
 * A plugin wrapper node that registers the research licence feature, then configures itself from
 * the Diff__Environment_Bin__Dratio_ resource.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeCTD3 : NodePluginWrapper
    {
        public NodeCTD3() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.ResearchFeature);

            Setup(Properties.Resources.Diff__Environment_Bin__Dratio_);
        }
    }
}
