using System;
using System.Net;

namespace PELMEDEX.SIPSoftStation.Provision
{
    public static class ConfigurationFileHelper
    {
        /// <summary>The name of a station's file in its folder on the provisioning server.</summary>
        public const string SIP_CONFIG_FILE = "sipstation.xml";

        /// <summary>This machine's fully qualified name, which is also the default station id.</summary>
        public static string GetLocalHostFqdn()
        {
            try
            {
                return Dns.GetHostEntry(Dns.GetHostName()).HostName;
            }
            catch (Exception)
            {
                return Dns.GetHostName();
            }
        }

        /// <summary>The URL of the station's file under baseUrl, the station's folder on the server.</summary>
        public static string GetSipConfigFile(string baseUrl)
        {
            return baseUrl.TrimEnd('/') + "/" + SIP_CONFIG_FILE;
        }
    }
}
