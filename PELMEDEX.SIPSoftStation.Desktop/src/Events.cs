#region Using directives

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace PELMEDEX.SIPSoftStation.Desktop
{
    #region Public Structures and Enumerations


    /// <summary>
    /// This event is called if a device change event was received by the DeviceListener.
    /// </summary>
    internal delegate void DeviceChanged(object sender, DeviceChangedArgs args);

    /// <summary>
    /// Asks the application to show the auto provisioning wizard.
    /// </summary>
    internal delegate void DisplayAutoProvisionWizardDelegate(IWin32Window parentWindow);

    /// <summary>
    /// The kind of change that happened to a device.
    /// </summary>
    internal enum DeviceEventType
    {
        /// <summary>
        /// A device was added to the system.
        /// </summary>
        DeviceAdded,
        /// <summary>
        /// A device was removed from the system.
        /// </summary>
        DeviceRemoved,
    };


    /// <summary>
    /// Enum for all the devices that were added to the system.
    /// </summary>
    [Flags]
    internal enum DeviceAdded
    {
        /// <summary>
        /// The value zero means that nothing was added, so test individual flags with HasFlag or a
        /// mask rather than by equality.
        /// </summary>
        None = 0,

        /// <summary>
        /// A microphone was added.
        /// </summary>
        MicrophoneAdded = 0x01,

        /// <summary>
        /// A set of speakers was added.
        /// </summary>
        SpeakersAdded = 0x02,
    };


    /// <summary>
    /// Enum for all the devices that were removed from the system.
    /// </summary>
    [Flags]
    internal enum DeviceRemoved
    {
        /// <summary>
        /// No devices were removed.
        /// </summary>
        None = 0,

        /// <summary>
        /// A microphone was removed from the system.
        /// </summary>
        MicrophoneRemoved = 0x01,

        /// <summary>
        /// A set of speakers was removed from the system.
        /// </summary>
        SpeakersRemoved = 0x02,
    };


    #endregion


    /// <summary>
    /// <para>
    /// Event interface exposed to all COM clients of the SIPSoftphone.
    /// </para>
    /// </summary>
    [ComVisible(true)]
    [Guid("92ADC5EA-FC69-4280-83F1-7E3EFB76EEE4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISIPSoftPhoneEvents
    {

        /// <summary>
        /// <para>
        /// Event fired when the SIP Soft Phone is quit.
        /// </para>
        /// </summary>
        [DispId(1)]
        [Description("Invoked when the SIP Soft Phone exits.")]
        void OnQuit();

        /// <summary>
        /// <para>
        /// Event fired when the SIP Soft Phone is registered.
        /// </para>
        /// </summary>
        [DispId(2)]
        [Description("Invoked when the SIP Soft Phone completes a station registration.")]
        void OnStationRegistrationComplete([MarshalAs(UnmanagedType.BStr)] string strStationName);

        /// <summary>
        /// <para>
        /// Event fired when a call change's state.
        /// </para>
        /// </summary>
        [DispId(3)]
        [Description("Invoked when a call on the SIP Soft Phone's station changes state.")]
        void OnCallStateChange(
            [MarshalAs(UnmanagedType.BStr)] string strCallInfo);
    }
}
