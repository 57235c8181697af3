/*
 * Exposes a softphone station to COM clients. Call and provisioning requests are forwarded to a
 * SIPSoftstationClient, and three events (quit, station registration complete and call state
 * change) are raised back to COM sinks. Event subscription swaps the backing delegate with a
 * lock-free compare-exchange loop. The Do methods copy the delegate into a local before invoking
 * it. Register and Deregister track handed-out GUID strings in a list. DisconnectAllConnections
 * forcibly cuts COM sinks attached to the call-state event.
 */
namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;


    using PELMEDEX.SIPSoftStation.Desktop;
    using PELMEDEX.SIPSoftStation.Internal;
    using PELMEDEX.Interop.Windows;

    /// <summary>
    /// ComSourceInterfaces publishes this class's events to COM as connection points of
    /// ISIPSoftPhoneEvents, matched by name. With ClassInterfaceType.None, COM callers reach the
    /// class only through the interfaces it implements.
    /// </summary>
    [ComSourceInterfaces(typeof(ISIPSoftPhoneEvents))]
    [ComVisible(true)]
    [Guid("A9AFAD53-0675-43fd-8F49-CDC88AAD8F63")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SIPSoftStationImpl : ISIPSoftStation
    {
        public delegate void QuitEventDelegate();
        public delegate void StationRegistrationCompleteDelegate(string stationName);
        public delegate void CallStateChangeDelegate(string strCallInfo);

        private readonly SIPSoftstationClient _sipSoftStationClient;

        /// <summary>
        /// The backing delegates are null while no handler is attached; GetConnections relies on
        /// that.
        /// </summary>
        private QuitEventDelegate OnQuitEvent;
        private StationRegistrationCompleteDelegate OnStationRegistrationCompleteEvent;
        private CallStateChangeDelegate OnCallStateChangeEvent;

        /// <summary>
        /// Holds every GUID returned by Register and not yet removed by Deregister.
        /// </summary>
        private List<string> _registered = new List<string>();


        /// <summary>
        /// This constructor leaves the client null, so the forwarding methods below work only on
        /// instances built with the client constructor.
        /// </summary>
        public SIPSoftStationImpl()
        {
        }

        public SIPSoftStationImpl(SIPSoftstationClient client)
        {
            _sipSoftStationClient = client;
        }

        public string GetStationName()
        {
            return _sipSoftStationClient.GetStationName();
        }

        public void SendDTMF(string strDTMF)
        {
            _sipSoftStationClient.SendDTMF(strDTMF);
        }

        public bool CallInProgress()
        {
            return _sipSoftStationClient.CallInProgress();
        }

        public void LaunchAutoProvisionWizard()
        {
            _sipSoftStationClient.AutoProvision();
        }

        /// <summary>
        /// COM callers pass the parent window handle as an int, which is wrapped in an IntPtr for
        /// the client.
        /// </summary>
        public void LaunchAutoProvisionWizardCentered(int hwndParent)
        {
            _sipSoftStationClient.AutoProvision(new IntPtr(hwndParent));
        }

        public void DialCall(string strTarget)
        {
            // Null or empty targets are traced and dropped without reaching the client. A
            // whitespace-only string still goes through.
            if (string.IsNullOrEmpty(strTarget))
            {
                TraceTopics.Application.Error("Cannot place call since dial string is invalid.");
                return;
            }

            _sipSoftStationClient.DialCall(strTarget);
        }

        public void DisconnectActiveCall()
        {
            _sipSoftStationClient.DisconnectActiveCall();
        }

        public string Register()
        {
            string guid;

            guid = System.Guid.NewGuid().ToString();
            _registered.Add(guid);

            TraceTopics.Application.Status("Registered new GUID of : {} Registered.Count = {}", guid, _registered.Count);

            return guid;
        }

        public void Deregister(string guid)
        {
            TraceTopics.Application.Status("Attempt to deregister GUID : {}", guid);

            // Null, empty and unknown GUIDs are ignored. List.Remove deletes only the first match.
            if (!string.IsNullOrEmpty(guid) && _registered.Contains(guid))
            {
                _registered.Remove(guid);
            }

            TraceTopics.Application.Status("Registered.Count = {}", _registered.Count);
        }

        public event QuitEventDelegate OnQuit
        {
            // The loop combines the handler into the snapshot, then stores the result only if the
            // field still holds that snapshot. If another thread changed the field meanwhile,
            // CompareExchange returns the newer value and the loop retries from it. For example,
            // two threads adding at once cannot overwrite each other's handler.
            add
            {
                QuitEventDelegate handler = OnQuitEvent;
                QuitEventDelegate original;
                do
                {
                    original = handler;
                    QuitEventDelegate combined = (QuitEventDelegate)Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnQuitEvent, combined, original);
                } while (handler != original);
            }
            // This uses the same retry loop as add. Removing a handler that is not subscribed
            // leaves the delegate unchanged, and removing the last one sets the field to null.
            remove
            {
                QuitEventDelegate handler = OnQuitEvent;
                QuitEventDelegate original;
                do
                {
                    original = handler;
                    QuitEventDelegate remaining = (QuitEventDelegate)Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnQuitEvent, remaining, original);
                } while (handler != original);
            }

        }

        /// <summary>
        /// This follows the same lock-free combine and remove pattern as OnQuit.
        /// </summary>
        public event StationRegistrationCompleteDelegate OnStationRegistrationComplete
        {
            add
            {
                StationRegistrationCompleteDelegate handler = OnStationRegistrationCompleteEvent;
                StationRegistrationCompleteDelegate original;
                do
                {
                    original = handler;
                    StationRegistrationCompleteDelegate combined = (StationRegistrationCompleteDelegate)Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnStationRegistrationCompleteEvent, combined, original);
                } while (handler != original);
            }
            remove
            {
                StationRegistrationCompleteDelegate handler = OnStationRegistrationCompleteEvent;
                StationRegistrationCompleteDelegate original;
                do
                {
                    original = handler;
                    StationRegistrationCompleteDelegate remaining = (StationRegistrationCompleteDelegate)Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnStationRegistrationCompleteEvent, remaining, original);
                } while (handler != original);
            }

        }

        /// <summary>
        /// This follows the same lock-free combine and remove pattern as OnQuit.
        /// </summary>
        public event CallStateChangeDelegate OnCallStateChange
        {
            add
            {
                CallStateChangeDelegate handler = OnCallStateChangeEvent;
                CallStateChangeDelegate original;
                do
                {
                    original = handler;
                    CallStateChangeDelegate combined = (CallStateChangeDelegate)Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnCallStateChangeEvent, combined, original);
                } while (handler != original);
            }
            remove
            {
                CallStateChangeDelegate handler = OnCallStateChangeEvent;
                CallStateChangeDelegate original;
                do
                {
                    original = handler;
                    CallStateChangeDelegate remaining = (CallStateChangeDelegate)Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnCallStateChangeEvent, remaining, original);
                } while (handler != original);
            }
        }

        public void DoQuit()
        {
            // The local copy keeps a concurrent removal from nulling the field between the check
            // and the call. Exceptions from handlers propagate to the caller here.
            QuitEventDelegate handler = OnQuitEvent;
            if (handler != null)
                handler();
        }

        public void DoStationRegistrationComplete(string stationName)
        {
            StationRegistrationCompleteDelegate handler = OnStationRegistrationCompleteEvent;
            if (handler != null)
                handler(stationName);
        }

        public void DoCallStateChange(string callInfo)
        {
            CallStateChangeDelegate handler = OnCallStateChangeEvent;
            if (handler != null)
            {
                // A multicast invocation stops at the first handler that throws, so later
                // subscribers miss this notification. The exception is traced rather than
                // rethrown.
                try
                {
                    handler(callInfo);
                }
                catch (COMException comEx)
                {
                    TraceTopics.Application.Exception(comEx, "The remotely-connected client has likely gone away.");
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        internal bool GetConnections()
        {
            // This is true when at least one of the three events has any handler attached.
            bool hasConnections = OnCallStateChangeEvent != null || OnQuitEvent != null || OnStationRegistrationCompleteEvent != null;
            return hasConnections;
        }

        internal void DisconnectAllConnections()
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    // Only call-state subscribers are walked. Quit and registration subscribers
                    // are not disconnected, and none of the backing delegates are cleared.
                    if (OnCallStateChangeEvent != null)
                    {
                        foreach (Delegate del in OnCallStateChangeEvent.GetInvocationList())
                        {
                            object iface = del.Target;
                            // Handlers on managed objects, and static handlers whose Target is
                            // null, are skipped.
                            if (iface != null && iface.GetType().IsCOMObject)
                            {
                                // GetIUnknownForObject adds a reference to the returned pointer,
                                // released once the object is disconnected.
                                IntPtr pIUnknown = Marshal.GetIUnknownForObject(iface);
                                // CoDisconnectObject tears down the remote connections to the
                                // object. Its second argument is reserved and must be zero.
                                Ole32.CoDisconnectObject(pIUnknown, 0);
                                Marshal.Release(pIUnknown);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one delegate ends the loop for the rest, and it is only traced.
                    TraceTopics.Application.Exception(ex);
                }
            }
        }
    }
}
