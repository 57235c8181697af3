/*
 * Event data naming the input and output audio devices that changed.
 */
using System;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    internal partial class DeviceQueryEventArgs : EventArgs
    {
        public DeviceQueryEventArgs(AudioDevice changedInputDevice, AudioDevice changedOutputDevice)
        {
            ChangedInputDevice = changedInputDevice;
            ChangedOutputDevice = changedOutputDevice;
        }

        /// <summary>
        /// Leaves both devices null so the caller can set them later.
        /// </summary>
        public DeviceQueryEventArgs()
        {
        }

        public AudioDevice ChangedInputDevice { get; set; }

        public AudioDevice ChangedOutputDevice { get; set; }
    }
}
