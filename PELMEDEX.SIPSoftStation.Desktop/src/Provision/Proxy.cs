using System;
using System.Xml.Serialization;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>A SIP proxy of the station; port 0 asks for a DNS SRV lookup of the address.</summary>
    [Serializable]
    public class Proxy
    {
        [XmlAttribute]
        public string IPAddress { get; set; }

        [XmlAttribute]
        public uint Port { get; set; }

        /// <summary>UDP, TCP or TLS.</summary>
        [XmlAttribute]
        public string Protocol { get; set; }

        /// <summary>A NetworkAddressFamily name, such as AnyV4.</summary>
        [XmlAttribute]
        public string AddressFamily { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Proxy;
            return other != null && other.Port == Port
                   && string.Equals(other.IPAddress, IPAddress, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(other.Protocol, Protocol, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(other.AddressFamily, AddressFamily, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (IPAddress ?? string.Empty).ToLowerInvariant().GetHashCode() ^ (int)Port;
        }
    }
}
