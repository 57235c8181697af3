namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Forms;

    using PELMEDEX.Interop.Windows;

    /// <summary>
    /// Event data for a device change: affected device names plus the kind of change. The empty
    /// constructor leaves DeviceNames null.
    /// </summary>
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

        public DeviceChangedArgs() { }
        public DeviceChangedArgs(ReadOnlyCollection<string> DeviceNames, DeviceEventType eventType)
        {
            _DeviceNames = DeviceNames;
            _EventType = eventType;
        }
    }
}
