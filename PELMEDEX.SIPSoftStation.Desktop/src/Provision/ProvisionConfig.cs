/*
 * Pairs a parsed station configuration with the URL it was requested from. ProvisionData is null
 * when no configuration could be obtained.
 */
namespace PELMEDEX.SIPSoftStation.Provision
{
    public class ProvisionConfig : IProvisionConfig
    {
        public ProvisionConfig(Provision provisionData, string configurationUrl)
        {
            ProvisionData = provisionData;
            ConfigurationUrl = configurationUrl;
        }

        public Provision ProvisionData { get; private set; }
        public string ConfigurationUrl { get; private set; }
    }
}
