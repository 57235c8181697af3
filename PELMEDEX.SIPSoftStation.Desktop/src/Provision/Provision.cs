using System;
using System.IO;
using System.Xml.Serialization;
using PELMEDEX.Interop.SoftphoneEngine;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>The station's configuration as the provisioning server serves it.</summary>
    [Serializable]
    [XmlRoot("Provision")]
    public class Provision
    {
        /// <summary>
        /// An unprovisioned station's audio family is Unknown, which the options page reads as "offer
        /// every adapter".
        /// </summary>
        public Provision()
        {
            AudioFamily = NetworkAddressFamily.Unknown.ToString();
        }

        public string StationName { get; set; }
        public string DisplayName { get; set; }
        public string SIPAddress { get; set; }
        public string SIPAuthUserName { get; set; }
        public string SIPAuthPassword { get; set; }
        public string SIPReceivePort { get; set; }
        public int? SIPQosDscpValue { get; set; }
        public int RegisterInterval { get; set; }
        public int MaxRetry { get; set; }
        public int MaxInviteRetry { get; set; }
        public int TCPConnectTimeout { get; set; }
        public int TimerT1 { get; set; }
        public int TimerT2 { get; set; }
        public int DTMFPayload { get; set; }

        [XmlArrayItem("Proxy")]
        public Proxy[] Proxies { get; set; }

        /// <summary>A NetworkAddressFamily name, such as AnyV4.</summary>
        public string AudioFamily { get; set; }

        /// <summary>RTP or SRTP.</summary>
        public string AudioProtocol { get; set; }

        [XmlArrayItem("Codec")]
        public string[] Codecs { get; set; }

        [XmlArrayItem("Range")]
        public string[] RTPPortRanges { get; set; }

        public bool RTPQoSEnabled { get; set; }
        public int? RTPQosDscpValue { get; set; }
        public bool RTPDiagnosticCaptureEnabled { get; set; }

        [XmlArrayItem("Suite")]
        public string[] SRTPCryptoSuites { get; set; }

        /// <summary>The name of the software update the station should run, if any.</summary>
        public string UpdateFile { get; set; }

        [XmlArrayItem("Attribute")]
        public CustomAttribute[] CustomAttributes { get; set; }

        private static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(Provision));

        /// <summary>Reads a configuration; throws InvalidOperationException for text that is not one.</summary>
        public static Provision FromXml(string xml)
        {
            using (var reader = new StringReader(xml))
                return (Provision)_Serializer.Deserialize(reader);
        }
    }
}
