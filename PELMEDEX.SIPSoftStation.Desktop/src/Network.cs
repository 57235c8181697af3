using System;
using System.Net;

namespace PELMEDEX.SIPSoftStation
{
    public static class Network
    {
        /// <summary>
        /// The name the address resolves back to; match tells whether it is fully qualified. Without
        /// a name the address itself is returned.
        /// </summary>
        public static string IpAddressToFqdn(IPAddress address, ref bool match)
        {
            string name;
            try
            {
                name = Dns.GetHostEntry(address).HostName;
            }
            catch (Exception)
            {
                name = null;
            }
            match = !string.IsNullOrEmpty(name) && name.Contains(".") && !IPAddress.TryParse(name, out _);
            return string.IsNullOrEmpty(name) ? address.ToString() : name;
        }
    }
}
