using PELMEDEX.Diagnostics;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>
    /// The trace topics of the program. Each topic's level is a TraceSwitch of the same name, set in
    /// the program's .config file.
    /// </summary>
    public static class TraceTopics
    {
        public static readonly TraceTopic Application = new TraceTopic("Application");
        public static readonly TraceTopic Call = new TraceTopic("Call");
        public static readonly TraceTopic Line = new TraceTopic("Line");
        public static readonly TraceTopic Provision = new TraceTopic("Provision");
        public static readonly TraceTopic Station = new TraceTopic("Station");
    }
}
