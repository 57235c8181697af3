namespace PELMEDEX.SIPSoftStation.Provision.Persistance
{
    /// <summary>Where the program keeps its local files.</summary>
    public interface ILocalConfiguration
    {
        string CacheFolder { get; }
    }
}
