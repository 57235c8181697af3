using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>Writes a proxy's address and port as "host:port", with brackets around an IPv6 address.</summary>
    public class IpAddressParser
    {
        private readonly string _address;
        private readonly string _port;

        public IpAddressParser(string address, string port)
        {
            _address = address;
            _port = port;
        }

        /// <summary>Throws a FormatException for an address that is neither an IP address nor a host name, or a bad port.</summary>
        public StringBuilder GetFormattedProxyAddress()
        {
            ushort port;
            if (!ushort.TryParse(_port, out port))
                throw new FormatException("'" + _port + "' is not a port number.");
            var host = (_address ?? string.Empty).Trim().TrimStart('[').TrimEnd(']');
            IPAddress ip;
            if (IPAddress.TryParse(host, out ip))
                host = ip.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + ip + "]" : ip.ToString();
            else if (Uri.CheckHostName(host) != UriHostNameType.Dns)
                throw new FormatException("'" + _address + "' is not an IP address or a host name.");
            return new StringBuilder(host).Append(':').Append(port);
        }
    }
}
