/*
 * Downloads an update file into a new folder under the temporary path and returns the file's full
 * path. It returns null if anything fails. The configuration is used only to name the station in
 * the trace.
 */
using System;
using System.IO;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>Downloads a software update into a temporary folder.</summary>
    public class UpdateFileProvider : IUpdateFileProvider
    {
        private readonly ProvisionClient _client;

        public UpdateFileProvider(ProvisionClient client)
        {
            _client = client;
        }

        public string GetUpdateFile(string url, IProvisionConfig config)
        {
            try
            {
                // A new GUID folder (32 hex digits) for each call keeps downloads from overwriting
                // one another.
                var folder = Path.Combine(Path.GetTempPath(), "SIPSoftStationUpdate", Guid.NewGuid().ToString("N"));
                var file = Path.Combine(folder, Path.GetFileName(new Uri(url).LocalPath));
                var body = _client.Download(url);
                // The folder is created only after the download succeeds, so a failed download
                // leaves no folder behind.
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(file, body);
                TraceTopics.Provision.Status("Downloaded update {} for station {} to {}.", url,
                    config != null && config.ProvisionData != null ? config.ProvisionData.StationName : null, file);
                return file;
            }
            catch (Exception ex)
            {
                TraceTopics.Provision.Exception(ex, "Unable to download the update {}.", url);
                // Any failure returns null, including a malformed URL or a failed write.
                return null;
            }
        }
    }
}
