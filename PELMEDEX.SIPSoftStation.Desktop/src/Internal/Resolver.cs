using System.Collections.Generic;
using System.Linq;
using System.Net;
using DnsClient;

namespace PELMEDEX.SIPSoftStation.Internal
{
    public static class Resolver
    {
        /// <summary>
        /// Asks that DNS server for the service's SRV records, lowest priority first; the target
        /// names lose their trailing dot.
        /// </summary>
        public static IEnumerable<SRVRecord> SrvLookup(string service, IPAddress dnsServer)
        {
            var client = new LookupClient(dnsServer);
            var response = client.Query(service, QueryType.SRV);
            return response.Answers.SrvRecords()
                .OrderBy(r => r.Priority).ThenByDescending(r => r.Weight)
                .Select(r => new SRVRecord(r.Target.Value.TrimEnd('.'), r.Port, r.Priority, r.Weight))
                .ToList();
        }
    }
}
