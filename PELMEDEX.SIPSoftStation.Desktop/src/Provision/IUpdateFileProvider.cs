namespace PELMEDEX.SIPSoftStation.Provision
{
    public interface IUpdateFileProvider
    {
        /// <summary>The path of the downloaded update, or null when the download failed.</summary>
        string GetUpdateFile(string url, IProvisionConfig config);
    }
}
