/*
 * A plugin wrapper node that registers the research licence feature, then runs Setup with the
 * xps_from_bval_bvec resource.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeXPSBval : NodePluginWrapper
    {
        public NodeXPSBval() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.ResearchFeature);

            Setup(Properties.Resources.xps_from_bval_bvec);
        }
    }
}
