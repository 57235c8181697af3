#region Using directives

using System;

#endregion

namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Argument class for devices that are either added to or removed from the system.
    /// </summary>
    internal class DeviceChangedArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// This may be empty, but it is never null when created by DeviceListener.
        /// </summary>
        public ReadOnlyCollection<string> DeviceFriendlyNames { get; private set; }

        public DeviceEventType DeviceEventType
        {
            get { return this._DeviceEventType; }
        }

        #endregion

        /// <summary>
        /// Constructs an instance of the argument class.
        /// </summary>
        /// <param name="deviceFriendlyNames">A list of friendly names of the device that was added to or removed from the system.</param>
        /// <param name="deviceEventType">The event that occurred for the device in question.</param>
        public DeviceChangedArgs(
            ReadOnlyCollection<string> deviceFriendlyNames,
            DeviceEventType deviceEventType)
        {
            this._DeviceEventType = deviceEventType;
            this.DeviceFriendlyNames = deviceFriendlyNames;

            // These flag fields are set to None on every path and nothing here reads them.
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
