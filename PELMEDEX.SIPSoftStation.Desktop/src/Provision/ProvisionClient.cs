using System;
using System.Net.Http;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>The HTTP client that fetches configurations and updates from the provisioning server.</summary>
    public class ProvisionClient : IProvisionClient
    {
        private readonly object _lock = new object();
        private HttpClient _http;

        public void Start()
        {
            lock (_lock)
            {
                if (_http == null)
                    _http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_http != null) _http.Dispose();
                _http = null;
            }
        }

        /// <summary>The body of a successful answer; throws when the client is stopped or the request fails.</summary>
        public byte[] Download(string url)
        {
            HttpClient http;
            lock (_lock)
                http = _http;
            if (http == null)
                throw new InvalidOperationException("The provisioning client is not started.");
            TraceTopics.Provision.Status("Requesting {}.", url);
            return http.GetByteArrayAsync(url).GetAwaiter().GetResult();
        }
    }
}
