/*
 * Tracks the machine's non-loopback adapters and reports changes to them. StartWatching takes a
 * first snapshot and hooks the framework's address and availability events. Each of those events
 * runs Compare, which swaps in a new snapshot under the lock and then raises arrival, removal,
 * connected and disconnected events by comparing the old snapshot with the new one.
 * WaitForAdapterEnabled polls separately for one adapter and raises Connected once it is up.
 * Events are raised on the thread that detected the change, outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using PELMEDEX.Interop.SoftphoneEngine;
using PELMEDEX.SIPSoftStation.Internal.Tasks;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>
    /// Watches the framework's network change events and tells which adapters came, went, connected
    /// or disconnected, comparing each change with the adapters seen before it.
    /// </summary>
    public class NetworkAdapterWatcher
    {
        /// <summary>
        /// One shared watcher; Instance always returns this object.
        /// </summary>
        private static readonly NetworkAdapterWatcher _Instance = new NetworkAdapterWatcher();
        private readonly object _lock = new object();
        /// <summary>
        /// The last snapshot, keyed by adapter Id. It is null until StartWatching runs and is
        /// replaced whole on every Compare.
        /// </summary>
        private Dictionary<string, NetworkInterface> _adapters;
        private bool _watching;

        /// <summary>How long WaitForAdapterEnabled waits at most.</summary>
        private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(30);

        public static NetworkAdapterWatcher Instance()
        {
            return _Instance;
        }

        public event EventHandler<NetworkAdapterConnectedEventArgs> NetworkAdapterArrival;
        public event EventHandler<NetworkAdapterDisconnectedEventArgs> NetworkAdapterRemoval;
        public event EventHandler<NetworkAdapterConnectedEventArgs> NetworkAdapterConnected;
        public event EventHandler<NetworkAdapterDisconnectedEventArgs> NetworkAdapterDisconnected;

        public void StartWatching()
        {
            lock (_lock)
            {
                // A second call returns here, so the framework handlers are added only once. They
                // are never removed.
                if (_watching) return;
                _watching = true;
                _adapters = Snapshot();
            }
            // The handlers are added after _adapters is set, so Compare always has a previous
            // snapshot to compare against.
            NetworkChange.NetworkAddressChanged += (s, e) => Compare();
            NetworkChange.NetworkAvailabilityChanged += (s, e) => Compare();
        }

        /// <summary>
        /// Waits off the caller's thread, up to WaitTimeout, until the adapter with that description is up,
        /// then raises NetworkAdapterConnected for it.
        /// </summary>
        public void WaitForAdapterEnabled(string description)
        {
            ClientTask.Factory.StartNew(() =>
            {
                // Polls every 500 ms for up to 30 s, which is about 60 tries, before giving up
                // with a warning.
                var end = DateTime.UtcNow + WaitTimeout;
                while (true)
                {
                    // The description must match ignoring case, and the adapter must be Up; a
                    // matching adapter that is down keeps the loop waiting.
                    var adapter = Snapshot().Values.FirstOrDefault(a => a.OperationalStatus == OperationalStatus.Up &&
                                                                        string.Equals(a.Description, description, StringComparison.OrdinalIgnoreCase));
                    if (adapter != null)
                    {
                        RaiseConnected(NetworkAdapterConnected, adapter);
                        return;
                    }
                    if (DateTime.UtcNow >= end)
                    {
                        TraceTopics.Application.Warning("Network adapter {} is still not enabled.", description);
                        return;
                    }
                    Thread.Sleep(500);
                }
            });
        }

        private static Dictionary<string, NetworkInterface> Snapshot()
        {
            // Two entries with the same Id keep only the first, so ToDictionary cannot fail on a
            // duplicate key.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => a.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First());
        }

        private void Compare()
        {
            // The snapshot is taken before the lock, so the lock is held only for the swap.
            Dictionary<string, NetworkInterface> before, now = Snapshot();
            lock (_lock)
            {
                before = _adapters;
                _adapters = now;
            }
            // Ids that are no longer present raise Removal whatever their last status was, using
            // the description from the old snapshot.
            foreach (var gone in before.Keys.Except(now.Keys))
                Raise(NetworkAdapterRemoval, new NetworkAdapterDisconnectedEventArgs(before[gone].Description));
            foreach (var adapter in now.Values)
            {
                NetworkInterface old;
                bool up = adapter.OperationalStatus == OperationalStatus.Up;
                // A new adapter is reported as an arrival only if it is already Up. A new adapter
                // that is down raises nothing now, and Connected later when it comes up.
                if (!before.TryGetValue(adapter.Id, out old))
                {
                    if (up) RaiseConnected(NetworkAdapterArrival, adapter);
                }
                else if (up && old.OperationalStatus != OperationalStatus.Up)
                    RaiseConnected(NetworkAdapterConnected, adapter);
                else if (!up && old.OperationalStatus == OperationalStatus.Up)
                    Raise(NetworkAdapterDisconnected, new NetworkAdapterDisconnectedEventArgs(adapter.Description));
            }
        }

        /// <summary>Raised once for each address of the adapter, with its family.</summary>
        private void RaiseConnected(EventHandler<NetworkAdapterConnectedEventArgs> handler, NetworkInterface adapter)
        {
            // IPv6 link-local addresses are skipped; an adapter left with no address raises
            // nothing at all.
            foreach (var address in adapter.GetIPProperties().UnicastAddresses.Where(a => !a.Address.IsIPv6LinkLocal))
            {
                var family = address.Address.AddressFamily == AddressFamily.InterNetworkV6 ? NetworkAddressFamily.AnyV6 : NetworkAddressFamily.AnyV4;
                Raise(handler, new NetworkAdapterConnectedEventArgs(adapter.Description, address.Address.ToString(), family));
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            // Callers pass the event's current delegate, so an event with no subscribers is
            // skipped.
            if (handler != null)
                handler(this, args);
        }
    }
}
