using PELMEDEX.Interop.SoftphoneEngine;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>One address of a network adapter.</summary>
    public class NetworkAdapterInfo
    {
        public NetworkAdapterInfo()
        {
            Name = string.Empty;
            IPAddress = string.Empty;
            Description = string.Empty;
            Identifier = string.Empty;
        }

        public string Name { get; set; }
        public string IPAddress { get; set; }
        public string Description { get; set; }
        public string Identifier { get; set; }
        public NetworkAddressFamily IpFamily { get; set; }

        /// <summary>"name|identifier|family", the form kept in the registry; the name comes first.</summary>
        public string ToIdString()
        {
            return Name + "|" + Identifier + "|" + IpFamily;
        }

        /// <summary>What the adapter list shows.</summary>
        public override string ToString()
        {
            return Name + " (" + IPAddress + ")";
        }
    }
}
