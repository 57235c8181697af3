/*
 * Runs the provisioning stack end to end against a local HTTP server. A fetched station file is
 * parsed into provision data, and a refetch after the server is gone falls back to the cache with
 * Error_ServerUnavailable. A non-station answer gives Error_InvalidResponse. The registry service
 * is checked for storing and reading station values. Each test starts and stops its own
 * ProvisionClient and gives its provider a fresh temp folder, so cached files never carry over.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Provision;
using PELMEDEX.SIPSoftStation.Provision.Persistance;
using Xunit;

namespace PELMEDEX.SIPSoftStation.Tests
{
    /// <summary>A provisioning server on this machine that answers every request with Body.</summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public LocalServer()
        {
            // Binding port 0 lets the system pick a free port. The number is read back, the probe
            // is released, and the same number goes into the HttpListener prefix.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public int Port { get; private set; }
        public string Body { get; set; }

        /// <summary>
        /// Body is read when each request arrives, so a test may change it while the server runs. A
        /// null Body is sent as an empty response.
        /// </summary>
        private void Serve()
        {
            try
            {
                while (true)
                {
                    // GetContext blocks until a request arrives. Once Dispose closes the listener
                    // it throws, and the catch ends the loop and the thread.
                    var context = _listener.GetContext();
                    var bytes = Encoding.UTF8.GetBytes(Body ?? string.Empty);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public class ProvisioningTests
    {
        /// <summary>The sample station configuration shipped for the server stand-in.</summary>
        internal static readonly string SAMPLE = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "stubs", "provisioning", "station.example", "sipstation.xml"));

        private static SoftPhoneDataProvider NewProvider(ProvisionClient client)
        {
            // A new Guid per call, formatted without hyphens, gives each provider its own cache
            // folder.
            var folder = Path.Combine(Path.GetTempPath(), "provision-test-" + Guid.NewGuid().ToString("N"));
            return new SoftPhoneDataProvider(client, new ProvisionDataCache(new LocalConfiguration(folder)));
        }

        [Fact]
        public void AFetchedConfigurationCarriesTheValuesTheClientReads()
        {
            var client = new ProvisionClient();
            client.Start();
            using (var server = new LocalServer { Body = SAMPLE })
            {
                // GetSipConfigFile turns the station address into a file URL, and the loaded
                // config reports that same URL back.
                var url = ConfigurationFileHelper.GetSipConfigFile("http://127.0.0.1:" + server.Port + "/station.example");
                var config = NewProvider(client).GetConfig(url);
                Assert.Equal(url, config.ConfigurationUrl);
                var data = config.ProvisionData;
                Assert.Equal("station.example", data.StationName);
                var proxy = Assert.Single(data.Proxies);
                // 5060u is needed because boxed values compare with Equals, which treats an int
                // 5060 and a uint 5060 as different.
                Assert.Equal(new object[] { "127.0.0.1", 5060u, "UDP", "AnyV4" }, new object[] { proxy.IPAddress, proxy.Port, proxy.Protocol, proxy.AddressFamily });
                Assert.Equal(new[] { "PCMU", "PCMA" }, data.Codecs);
                Assert.Equal(new[] { "16384-32767" }, data.RTPPortRanges);
                Assert.Equal("5060", data.SIPReceivePort);
                Assert.Null(data.SIPQosDscpValue);
            }
            client.Stop();
        }

        [Fact]
        public void WithTheServerDownTheCachedConfigurationStandsInWithTheErrorCode()
        {
            var client = new ProvisionClient();
            client.Start();
            var provider = NewProvider(client);
            string url;
            using (var server = new LocalServer { Body = SAMPLE })
            {
                // The first fetch succeeds and caches this URL. After the server is disposed, the
                // next fetch of the same URL can no longer reach it.
                url = "http://127.0.0.1:" + server.Port + "/station.example/sipstation.xml";
                provider.GetConfig(url);
                Assert.Equal(ProvisionClientErrorCodes.Error_None, provider.LastError);
            }
            var cached = provider.GetConfig(url);
            Assert.Equal(ProvisionClientErrorCodes.Error_ServerUnavailable, provider.LastError);
            Assert.Equal("station.example", cached.ProvisionData.StationName);

            // Only the fetched URL was cached, so a different station name finds nothing and gets
            // null ProvisionData.
            var unknown = provider.GetConfig(url.Replace("station.example", "other"));
            Assert.Null(unknown.ProvisionData);
            client.Stop();
        }

        [Fact]
        public void AnUnreadableAnswerIsAnInvalidResponse()
        {
            var client = new ProvisionClient();
            client.Start();
            using (var server = new LocalServer { Body = "<html>not a station</html>" })
            {
                var provider = NewProvider(client);
                // The server answers, but HTML is not a station file, so the error is
                // Error_InvalidResponse and no data is returned.
                var config = provider.GetConfig("http://127.0.0.1:" + server.Port + "/x/sipstation.xml");
                Assert.Equal(ProvisionClientErrorCodes.Error_InvalidResponse, provider.LastError);
                Assert.Null(config.ProvisionData);
            }
            client.Stop();
        }

        [Fact]
        public void RegistryValuesRoundTripAndOpenIfExistsCreatesNoStation()
        {
            var service = new RegistryKeyService();
            var station = "test-station-" + Guid.NewGuid().ToString("N");
            try
            {
                // OpenIfExists on a station key that does not exist writes nothing, so the read
                // returns null. CreateNewIfNotFound then creates the key, and the later
                // OpenIfExists writes land in it.
                service.SetStationValue(station, "PopDialPad", true, RegistryKeyCreationMode.OpenIfExists);
                Assert.Null(service.GetStationValue<string>(station, "PopDialPad"));

                service.SetStationValue(station, "PopDialPad", true, RegistryKeyCreationMode.CreateNewIfNotFound);
                // Names and values pair up by position.
                service.SetStationValues(station, new[] { "Host", "ConfigUrl" }, new[] { "server", "http://x/" }, RegistryKeyCreationMode.OpenIfExists);
                service.SetStationValue(station, "Selected Network Adapters", new[] { "eth0|1|AnyV4", "eth0|1|AnyV4" }, RegistryKeyCreationMode.OpenIfExists);

                bool popDialPad;
                // The bool comes back as text, so it must round-trip as a string that
                // bool.TryParse accepts.
                Assert.True(bool.TryParse(service.GetStationValue<string>(station, "PopDialPad"), out popDialPad) && popDialPad);
                // Values come back in the order the names were asked for, with null where a name
                // has no value.
                Assert.Equal(new[] { "http://x/", null, "server" }, service.GetStationValues<string>(station, "ConfigUrl", "Missing", "Host"));
                // The string array is kept as written, duplicates included.
                Assert.Equal(new[] { "eth0|1|AnyV4", "eth0|1|AnyV4" }, service.GetStationValue<string[]>(station, "Selected Network Adapters"));

                service.SetRootValue("TestRootValue", "yes");
                Assert.Equal("yes", service.GetRootValue("TestRootValue"));
            }
            finally
            {
                // Passing false keeps a missing station key from throwing here.
                Registry.CurrentUser.DeleteSubKeyTree(RegistryKeyService.ROOT_KEY + @"\" + station, false);
            }
        }
    }
}
