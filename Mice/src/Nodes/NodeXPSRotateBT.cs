using Mice.Properties;
using Rennovia.Licensing;

namespace Mice.Nodes
{
    /// <summary>
    /// Rotate b-tensors from standart scanner coordinates to magnet coordinates using XPS orientation measurments.
    /// </summary>
    internal class NodeXPSRotateBT : NodePluginWrapper
    {
        public NodeXPSRotateBT()
        {
            // Gated on the diffusion licence like the other diffusion plug-in wrappers.
            AddLicenseFeature(LicenseManager.LicenseFeature.DIFFUSION);
            Setup(Resources.Rotate_b_tensor);
        }
    }
}
