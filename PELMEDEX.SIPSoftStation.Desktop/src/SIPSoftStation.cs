/*
 * Declares the COM-facing contract of a SIP soft phone and a few supporting types, with no
 * behavior of its own. External clients use the dual interface to read the station name, send
 * DTMF, open the provisioning wizard, dial, hang up, check for an active call and pair Register
 * with Deregister through string GUIDs. Alongside it sit a three-level notification severity, two
 * delegates for showing call windows from another thread, and a single-instance checker contract.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELMEDEX.Windows.Forms;
using System.Media;
using PELMEDEX.SIPSoftStation.Internal.Interop;
using PELMEDEX.Windows.Interop;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using PELMEDEX.SIPSoftStation.Desktop.ProcessChecker;

namespace PELMEDEX.SIPSoftStation.Desktop {
    #region ISIPSoftStation Interface
    /// <summary>
    /// The fixed Guid and dual binding let clients call either through the vtable, which follows
    /// declaration order, or by DispId, so reordering members or changing these values breaks
    /// existing clients.
    /// </summary>
    [Guid("5FBE7F86-DF77-4eb3-A232-4A6BEA187B4B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISIPSoftStation {
        #region Interface Methods
        [Description("Gets the IC station name to which the soft phone is registered.")]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(4)]
        string GetStationName();

        [Description("Sends a DTMF tone to the SIP Soft Phone.")]
        [DispId(5)]
        void SendDTMF(
                [In]
                [MarshalAs(UnmanagedType.BStr)]
                string strDTMF
            );

        [Description("Launches the Auto Provision Wizard.")]
        [DispId(6)]
        void LaunchAutoProvisionWizard();

        [Description("Launches the Auto Provision Wizard centering it on the parent's window handle.")]
        [DispId(7)]
        void LaunchAutoProvisionWizardCentered(int hwndParent);
        #endregion

        #region Interactive Connect Plugin API
        [Description("Returns true if there is a call in progress on the station, false otherwise.")]
        [DispId(10)]
        [return : MarshalAs(UnmanagedType.I1)]
        bool CallInProgress();

        [Description("Dials a call on the SIP Soft Phone.")]
        [DispId(11)]
        void DialCall(
                [In]
                [MarshalAs(UnmanagedType.BStr)]
                string strTargetNumber
            );

        [Description("Disconnects the active call in the SIP Soft Phone.")]
        [DispId(12)]
        void DisconnectActiveCall();

        /// <summary>
        /// The returned string is the value a client later hands to Deregister.
        /// </summary>
        [Description("Returns a new string guid.")]
        [DispId(13)]
        [return : MarshalAs(UnmanagedType.BStr)]
        string Register();

        [Description("Deregisters an existing GUID with the SIP Soft Phone.")]
        [DispId(14)]
        void Deregister(
                [In]
                [MarshalAs(UnmanagedType.BStr)]
                string guid
            );
        #endregion
    }
    #endregion

    /// <summary>
    /// Information is the default value, 0, for an unset field of this type.
    /// </summary>
    public enum NotificationClass {
        Information,
        Warning,
        Error
    }

    #region Cross thread delegates
    /// <summary>
    /// Each delegate carries the owner form along with the call handle and ID; the existing-call
    /// form adds when that call started.
    /// </summary>
    internal delegate void PopIncomingCallDelegate(Form ownerForm, IntPtr callHandle, string incomingCallId);
    internal delegate void PopExistingCallDelegate(Form ownerForm, IntPtr callHandle, string incomingCallId, DateTime callStartTime);
    #endregion

    #region ProcessChecker
    namespace ProcessChecker {
        /// <summary>
        /// Extends IDisposable, so holders are expected to dispose it.
        /// </summary>
        public interface ISingleInstanceChecker : IDisposable {
            #region methods
            bool InstanceRunning();
            void ShowNotification();
            #endregion

            #region events
            void WatchForOtherInstances();
            #endregion
        }
    }
    #endregion
}
