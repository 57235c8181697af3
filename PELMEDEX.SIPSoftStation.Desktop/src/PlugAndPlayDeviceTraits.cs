/*
 * Wraps a plug-and-play device GUID in a small traits object. The base class stores the GUID once
 * at construction and exposes it read-only. Each subclass has no state of its own and passes a
 * fixed GUID literal to the base constructor.
 */
namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System;

    internal class PlugAndPlayDeviceTraits
    {
        private Guid _DeviceGuid;

        public Guid DeviceGuid
        {
            get { return _DeviceGuid; }
        }

        /// <summary>
        /// There is no setter, so a traits object always reports the GUID it was constructed with.
        /// </summary>
        public PlugAndPlayDeviceTraits(Guid deviceGuid)
        {
            _DeviceGuid = deviceGuid;
        }
    }
    /// <remarks>http://msdn.microsoft.com/en-us/library/aa519118.aspx</remarks>
    /// <remarks>http://www.osronline.com/article.cfm?id=482</remarks>
    /// <remarks>http://www.microsoft.com/whdc/connect/Rally/audrender_filtarch.mspx</remarks>
    internal class USBPlugAndPlayDeviceTraits : PlugAndPlayDeviceTraits
    {
        /// <summary>
        /// Each subclass differs only in the GUID literal it hands to the base constructor.
        /// </summary>
        public USBPlugAndPlayDeviceTraits()
            : base(new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED"))
        {
        }
    }
    /// <summary>
    /// Traits for general media devices (such as microphones)
    /// </summary>
    internal class MediaPlugAndPlayDeviceTraits : PlugAndPlayDeviceTraits
    {
        public MediaPlugAndPlayDeviceTraits()
            : base(new Guid("4d36e96c-e325-11ce-bfc1-08002be10318"))
        {
        }
    }
    internal class BluetoothPlugAndPlayDeviceTraits : PlugAndPlayDeviceTraits
    {
        public BluetoothPlugAndPlayDeviceTraits()
            : base(new Guid("e0cbf06c-cd8b-4647-bb8a-253b43f0f974"))
        {
        }
    }
}
