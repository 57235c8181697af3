using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop.ProcessChecker
{
    /// <summary>
    /// This class detects whether an instance of this application is already running
    /// and notifies that instance if so.
    /// </summary>
    public class OtherInstance :ISingleInstanceChecker, IDisposable
    {
        #region Readonly Fields
        const string GUID = "{e19f0975-f776-40b0-b142-2810316faa8f}";
        const string SOFT_PHONE_URL = @"ipc://MilaNix/PCSoftPhone";
        RemoteObject _remote;
        readonly CrossProcessLock _singleInstanceLock;
        #endregion Readonly Fields

        #region Constructors

        /// <summary>
        /// This is the class whose methods are called to check if the first instance of has been created
        /// </summary>
        public OtherInstance()
        {            
            // Creating the lock here decides first-instance status at construction, so the mutex
            // is held for as long as this object is alive.
            _singleInstanceLock = new CrossProcessLock(GUID);
        }

        #endregion Constructors



        #region IDisposable Members
        /// <summary>
        /// Releases the application mutex when the class is disposed. 
        /// </summary>
        public void Dispose()
        {            
            if(_singleInstanceLock != null)
                _singleInstanceLock.Dispose();
        }

        #endregion IDisposable Members

        #region Public Methods

        /// <summary>
        /// Checks whether we own the mutex.  If we don't, we look to see if the wellknown service type is created. 
        /// </summary>
        /// <returns><see cref="Boolean"/> value of InstanceRunning</returns>
        public bool InstanceRunning()
        {
            // The first instance never builds a remote reference; it is the one that serves the
            // remote object.
            if (!_singleInstanceLock.IsFirstInstance)
            {
                TraceTopics.Application.Status("We are not the first instance");
                if (_remote == null)
                {
                    TraceTopics.Application.Status("We aren't the first instance, create a remote reference");
                    _remote = CreateObject();
                }
            }
            // A second instance counts as running only when the remote object answers; if the
            // owner has not yet called WatchForOtherInstances, this returns false even though the
            // mutex is taken.
            bool instanceRunning = !_singleInstanceLock.IsFirstInstance && _remote != null;
            TraceTopics.Application.Status("InstanceRunning? {}", instanceRunning);
            return instanceRunning;
        }

        /// <summary>
        /// This will try to contact the WellknownService.  If it gets a remoting exception, them it isn'tcreated yet. 
        /// </summary>
        /// <returns><see cref="RemoteObject"/></returns>
        private static RemoteObject CreateObject()
        {
            TraceTopics.Application.Status("Attempting to create a reference to the remote object");

            var channel = new IpcChannel();
            try
            {
                ChannelServices.RegisterChannel(channel, false);
                var obj = (RemoteObject)Activator.GetObject(typeof(RemoteObject), SOFT_PHONE_URL);
                // GetObject only builds a proxy without contacting the server; this call forces a
                // round trip so a missing server surfaces here as an exception.
                obj.Exists();
                return obj;
            }
            catch (RemotingException x)
            {
                TraceTopics.Application.Exception(x);
            }
            catch (SocketException x)
            {
                TraceTopics.Application.Exception(x);
            }
            finally
            {
                // Unregistering, whether or not the server answered, lets a later call register a
                // fresh channel instead of failing on a duplicate registration.
                ChannelServices.UnregisterChannel(channel);
            }
            // Null signals that no serving instance could be reached, which InstanceRunning treats
            // as not running.
            return null;
        }

        /// <summary>
        /// Calls the method to notify the existing instance that the executable was called. 
        /// </summary>
        public void ShowNotification()
        {
            if (_remote == null)
            {
                TraceTopics.Application.Error("_remote is unexpectedly null");
                return;
            }
            // Valid only after InstanceRunning returned true, since that is the only place _remote
            // is set.
            _remote.NotifyOnConnection();
        }

        /// <summary>
        /// Registers a channel on the IPC for this application and registers it to the.
        /// wellknown service type. 
        /// All other instances of this application (the .exe only) will send a notification through the remoting system. 
        /// </summary>
        public void WatchForOtherInstances()
        {
            TraceTopics.Application.Status("Watching for other instances");
            try
            {
                // The port name and the service name registered below must match the host and path
                // in SOFT_PHONE_URL, or other instances cannot connect.
                var chnsvr = new IpcServerChannel("MilaNix");
                ChannelServices.RegisterChannel(chnsvr, false);
                // Singleton mode makes every client call reach the same object, so one
                // subscription to Notify sees all notifications.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteObject), "PCSoftPhone", WellKnownObjectMode.Singleton);
            }
            catch (Exception x)
            {
                TraceTopics.Application.Exception(x);
            }
        }



        #endregion Public Methods
    }
}
