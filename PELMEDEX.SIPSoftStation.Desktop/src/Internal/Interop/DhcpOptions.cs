namespace PELMEDEX.SIPSoftStation.Internal.Interop
{
    /// <summary>The DHCP options the station asks the DHCP client for.</summary>
    internal static class DhcpOptions
    {
        /// <summary>The site-specific option that carries the provisioning server's URL.</summary>
        public const uint ProvisioningServer = 160;
    }
}
