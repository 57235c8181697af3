/*
 * Downloads a station configuration, parses it and records the outcome in LastError. A successful
 * fetch stores the raw XML in the cache, and every configuration that has data becomes the cache's
 * Last. If the download fails, the copy cached for the same URL is parsed instead. If the answer
 * cannot be parsed, null data is returned and the cache is left alone.
 */
using System;
using System.IO;
using System.Text;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Provision.Persistance;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>
    /// Fetches station configurations. A good answer is kept in the cache; when the server can't be
    /// reached, the configuration cached for that URL stands in, with the error code set.
    /// </summary>
    public class SoftPhoneDataProvider : ISoftPhoneDataProvider
    {
        private readonly ProvisionClient _client;
        private readonly IProvisionDataCache _cache;

        public SoftPhoneDataProvider(ProvisionClient client, IProvisionDataCache cache)
        {
            _client = client;
            _cache = cache;
        }

        public ProvisionClientErrorCodes LastError { get; private set; }

        public IProvisionConfig GetConfig(string url)
        {
            using (TraceTopics.Provision.Scope())
            {
                string xml;
                try
                {
                    // Any exception from the download or the decoding leads to the cached
                    // fallback.
                    xml = Decode(_client.Download(url));
                }
                catch (Exception ex)
                {
                    TraceTopics.Provision.Exception(ex, "Unable to fetch {}, using the cached configuration if there is one.", url);
                    LastError = ProvisionClientErrorCodes.Error_ServerUnavailable;
                    var cached = _cache.Get(url);
                    // With nothing cached for this URL, ProvisionData is null and Remember leaves
                    // Last unchanged.
                    return Remember(new ProvisionConfig(cached == null ? null : Provision.FromXml(cached), url));
                }

                Provision data;
                try
                {
                    data = Provision.FromXml(xml);
                }
                catch (InvalidOperationException ex)
                {
                    TraceTopics.Provision.Exception(ex, "The answer from {} is not a station configuration.", url);
                    LastError = ProvisionClientErrorCodes.Error_InvalidResponse;
                    // An unparsable answer neither replaces the cached copy nor falls back to it.
                    return new ProvisionConfig(null, url);
                }

                LastError = ProvisionClientErrorCodes.Error_None;
                // Only text that parsed successfully is cached, and it is cached as downloaded.
                _cache.Put(url, xml);
                return Remember(new ProvisionConfig(data, url));
            }
        }

        public Certificates GetCertificate()
        {
            return Certificates.Instance();
        }

        private IProvisionConfig Remember(IProvisionConfig config)
        {
            // Configurations without data never replace the last good one.
            if (config.ProvisionData != null)
                _cache.Last = config;
            return config;
        }

        private static string Decode(byte[] body)
        {
            // The byte order mark is honoured when present; without one the bytes are read as
            // UTF-8.
            using (var reader = new StreamReader(new MemoryStream(body), Encoding.UTF8, true))
                return reader.ReadToEnd();
        }
    }
}
