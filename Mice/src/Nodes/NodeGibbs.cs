using Mice.Properties;

namespace Mice.Nodes
{
    /// <summary>
    /// Removal of Gibbs filtering artefacts of k-space truncation via golden filtering.
    /// </summary>
    internal class NodeGibbs : NodePluginWrapper
	{
		public NodeGibbs()
		{
            // Gated on the preprocessing licence feature; the unringing is in the Gibbs plug-in
            // resource.
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.PREPROCESSING);
            Setup(Resources.Gibbs);
		}
	}
}
