namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>A fetched configuration and the URL it came from; ProvisionData is null when there is none.</summary>
    public interface IProvisionConfig
    {
        Provision ProvisionData { get; }
        string ConfigurationUrl { get; }
    }
}
