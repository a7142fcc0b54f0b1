/*
 * Registers the usage licence feature, then configures this plugin wrapper from the
 * DTI_Forward_Model resource.
 */
#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeDTIForwardModel : NodePluginWrapper
    {
        public NodeDTIForwardModel() : base()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.UsageFeature);

            Setup(Properties.Resources.DTI_Forward_Model);
        }
    }
}
