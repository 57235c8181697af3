/*
 * Holds one SRV answer's target host, port, priority and weight exactly as given. ToString shows
 * them as, for example, "pbx:5061 (priority 10, weight 20)".
 */
namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>One answer of a DNS SRV lookup.</summary>
    public class SRVRecord
    {
        public SRVRecord(string domainName, int port, int priority, int weight)
        {
            DomainName = domainName;
            Port = port;
            Priority = priority;
            Weight = weight;
        }

        public string DomainName { get; private set; }
        public int Port { get; private set; }
        public int Priority { get; private set; }
        public int Weight { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}:{1} (priority {2}, weight {3})", DomainName, Port, Priority, Weight);
        }
    }
}
