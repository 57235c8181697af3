/*
 * Names, by description only, the adapter that NetworkAdapterWatcher reports as removed or no
 * longer up.
 */
using System;

namespace PELMEDEX.SIPSoftStation.Internal
{
    public class NetworkAdapterDisconnectedEventArgs : EventArgs
    {
        public NetworkAdapterDisconnectedEventArgs(string adapterDescription)
        {
            AdapterDescription = adapterDescription;
        }

        public string AdapterDescription { get; private set; }
    }
}
