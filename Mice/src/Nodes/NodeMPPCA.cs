using Mice.Properties;

namespace Mice.Nodes
{
    /// <summary>
    /// Complex diffusion data denoising based on random matrix theory.
    /// </summary>
    internal class NodeMpPca : NodePluginWrapper
	{
		public NodeMpPca()
		{
            // Gated on the preprocessing licence feature; the denoising itself is in the MP_PCA
            // plug-in resource.
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.PREPROCESSING);
            Setup(Resources.MP_PCA);
		}
	}
}
