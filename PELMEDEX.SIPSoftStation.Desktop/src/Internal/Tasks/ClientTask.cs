using System.Threading.Tasks;

namespace PELMEDEX.SIPSoftStation.Internal.Tasks
{
    /// <summary>Where the program starts its background tasks.</summary>
    public static class ClientTask
    {
        public static readonly TaskFactory Factory = new TaskFactory(TaskScheduler.Default);
    }
}
