using System;
using System.Xml.Serialization;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>An engine setting the server passes on as it is.</summary>
    [Serializable]
    public class CustomAttribute
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
