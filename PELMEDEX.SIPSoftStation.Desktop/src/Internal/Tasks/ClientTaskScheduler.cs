using System.Threading;
using System.Threading.Tasks;

namespace PELMEDEX.SIPSoftStation.Internal.Tasks
{
    public static class ClientTaskScheduler
    {
        /// <summary>The scheduler of the calling thread's context, or the default one where the thread has none.</summary>
        public static TaskScheduler FromCurrentSynchronizationContext()
        {
            return SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
        }
    }
}
