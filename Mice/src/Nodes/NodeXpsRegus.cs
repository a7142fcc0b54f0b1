using Mice.Properties;

namespace Mice.Nodes
{
    /// <summary>
    /// Diffusion Tensor Distortion Correction (DTC) Pluginl.
    /// </summary>
    internal class NodeCTD2 : NodePluginWrapper
    {
        /// <summary>
        /// Both DTC wrappers need the diffusion licence feature; they differ only in the plug-in
        /// resource passed to Setup.
        /// </summary>
        public NodeCTD2()
        {
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.DIFFUSION);
            Setup(Resources.Diff__Environment_Bin__Ddelta_);
        }
    }

    /// <summary>
    /// Diffusion Tensor Distortion Correction (DTC) Pluginl.
    /// </summary>
    internal class NodeCTD1 : NodePluginWrapper
    {
        public NodeCTD1()
        {
            // Same licence feature as NodeCTD2, but set up from a different plug-in resource.
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.DIFFUSION);
            Setup(Resources.Diff__Environment_Bin__Ddelta2_);
        }
    }
}
