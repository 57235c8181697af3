/*
 * Carries the data for one device-change notification: the affected device names and the event
 * type. The constructor stores the same names in both name properties and the same type in two
 * backing fields, and the DeviceEventType property reads the second of those fields.
 */
namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Forms;

    using PELMEDEX.Interop.Windows;

    internal class DeviceChangedArgs : EventArgs 
    {
        private ReadOnlyCollection<string> _DeviceNames;
        private DeviceEventType _EventType;

        public ReadOnlyCollection<string> DeviceNames
        {
            get { return _DeviceNames; }
            set { _DeviceNames = value; }
        }
        public DeviceEventType EventType
        {
            get { return _EventType; }
            set { _EventType = value; }
        }

        public ReadOnlyCollection<string> DeviceFriendlyNames { get; private set; }

        public DeviceEventType DeviceEventType
        {
            get { return this._DeviceEventType; }
        }

        /// <summary>
        /// Leaves the names null and the event type at its default value.
        /// </summary>
        public DeviceChangedArgs() { }
        /// <summary>
        /// Both name properties share the one collection reference. Later use of the EventType or
        /// DeviceNames setters changes only those properties, so DeviceEventType and
        /// DeviceFriendlyNames keep the constructor's values.
        /// </summary>
        public DeviceChangedArgs(ReadOnlyCollection<string> deviceNames, DeviceEventType eventType)
        {
            _DeviceNames = deviceNames;
            _EventType = eventType;
            this._DeviceEventType = eventType;
            this.DeviceFriendlyNames = deviceNames;

            this._Devices = DeviceAdded.None;
            this._DeviceStateRemoved = DeviceRemoved.None;
        }

        #region Private Members

        private DeviceEventType _DeviceEventType;
        private DeviceAdded _Devices = DeviceAdded.None;
        private DeviceRemoved _DeviceStateRemoved = DeviceRemoved.None;

        #endregion
    }
}
