namespace PELMEDEX.SIPSoftStation.Provision.Persistance
{
    /// <summary>The configurations last fetched, per URL, kept on disk for when the server can't be reached.</summary>
    public interface IProvisionDataCache
    {
        /// <summary>The configuration text last fetched from the URL, or null.</summary>
        string Get(string url);

        void Put(string url, string configuration);

        /// <summary>The configuration last fetched from any URL.</summary>
        IProvisionConfig Last { get; set; }
    }
}
