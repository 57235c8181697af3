/*
 * Describes one address of an adapter that arrived or came up. NetworkAdapterWatcher raises one of
 * these for each of the adapter's reported unicast addresses, so an adapter with several addresses
 * produces several events.
 */
using System;
using PELMEDEX.Interop.SoftphoneEngine;

namespace PELMEDEX.SIPSoftStation.Internal
{
    public class NetworkAdapterConnectedEventArgs : EventArgs
    {
        public NetworkAdapterConnectedEventArgs(string adapterDescription, string adapterIpAddress, NetworkAddressFamily adapterIpFamily)
        {
            AdapterDescription = adapterDescription;
            // The address as text, as IPAddress.ToString writes it.
            AdapterIpAddress = adapterIpAddress;
            AdapterIpFamily = adapterIpFamily;
        }

        public string AdapterDescription { get; private set; }
        public string AdapterIpAddress { get; private set; }
        /// <summary>
        /// AnyV6 for an IPv6 address; the watcher gives AnyV4 for every other family.
        /// </summary>
        public NetworkAddressFamily AdapterIpFamily { get; private set; }
    }
}
