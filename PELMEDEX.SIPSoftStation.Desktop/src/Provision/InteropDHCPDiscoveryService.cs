/*
 * Asks the Windows DHCP client for the provisioning server option on one adapter. Discover keeps
 * the result only if the call succeeds and the answer is an absolute URI. Each attempt is traced
 * at the Verbose or Status level.
 */
using System;
using PELMEDEX.Interop.Windows;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Internal.Interop;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>Asks the DHCP client for the provisioning server option of the adapter.</summary>
    public class InteropDHCPDiscoveryService : IDiscoveryService
    {
        public Uri DiscoveredUri { get; private set; }

        public bool Discover(string adapterId)
        {
            string value;
            int result = Dhcpcsvc.DhcpRequestParams(adapterId, DhcpOptions.ProvisioningServer, out value);
            Uri uri;
            // A non-zero result counts as failure, and so does any answer that is not an absolute
            // URI.
            if (result != 0 || !Uri.TryCreate(value, UriKind.Absolute, out uri))
            {
                TraceTopics.Provision.Verbose("No provisioning server option on adapter {} (result {}).", adapterId, result);
                // On failure DiscoveredUri keeps its previous value; only a success replaces it.
                return false;
            }
            TraceTopics.Provision.Status("DHCP names the provisioning server {}.", uri);
            DiscoveredUri = uri;
            return true;
        }
    }
}
