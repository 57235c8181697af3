using System;

namespace PELMEDEX.SIPSoftStation.Desktop.ProcessChecker
{
    /// <summary>
    /// Class which lives in the Wellknown service and can be called and monitored by clients. 
    /// </summary>
    public class RemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// Static so that handlers subscribed in the serving process fire no matter which remoting
        /// instance receives the call.
        /// </summary>
        static EventHandler _notify;

        /// <summary>
        /// Event which is fired when another instance of this application is called. 
        /// </summary>
        public static event EventHandler Notify
        {
            add
            {
                // Lock-free subscribe: retry until no other thread has swapped _notify between the
                // read and the compare-exchange.
                EventHandler original, current = _notify;
                do
                {
                    original = current;
                    var combined = (EventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _notify, combined, original);
                } while (current != original);
            }
            remove
            {
                // Same compare-exchange loop as add, so concurrent unsubscribes are not lost.
                EventHandler original, current = _notify;
                do
                {
                    original = current;
                    var remaining = (EventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _notify, remaining, original);
                } while (current != original);
            }
        }

        /// <summary>
        /// Call this method from a remote client to notify all other instances that the executable has been called. 
        /// </summary>
        public void NotifyOnConnection()
        {
            // Copying to a local first keeps an unsubscribe on another thread from nulling the
            // delegate between the check and the call.
            var handler = _notify;
            if (handler != null)
                handler(this, new EventArgs());
        }


        /// <summary>
        /// Simple method used by checker to see if this object is alive.  
        /// </summary>
        /// <returns></returns>
        public bool Exists()
        {
            return true;
        }

    }
}
