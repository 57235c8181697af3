using System;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>Finds the provisioning server through the network an adapter is on.</summary>
    public interface IDiscoveryService
    {
        bool Discover(string adapterId);
        Uri DiscoveredUri { get; }
    }
}
