/*
 * Watches one window's messages for Windows device-change broadcasts about a single device
 * interface class, and turns device arrivals and completed removals into DeviceChanged events that
 * carry the display names of the affected devices. AssignHandle must be called first: it attaches
 * to an existing window and registers for notifications filtered by the traits' DeviceGuid, and
 * DestroyHandle undoes that registration. WndProc routes WM_DEVICECHANGE to HandleDeviceChange,
 * which dispatches on the event code and only traces the codes it does not act on. Names are
 * resolved through SetupAPI and the configuration manager from the interface path in the
 * broadcast, descending into USB composite devices to collect the names of their child devices.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using PELMEDEX.Interop.Windows;
using PELMEDEX.Windows.Forms;

#endregion

namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System.Collections.ObjectModel;
    using System.Text;

    using PELMEDEX.SIPSoftStation.Internal;

    /// <summary>
    /// <para>
    /// A window for listening to messages about changes in the underlying hardware.
    /// </para>
    /// <para>
    /// This class provides method to listen to messages that are sent
    /// when audio devices are added or removed from the system.
    /// The aim is that no messages should be missed.
    /// For example, the .net 1.1 framework doesn't technically support dynamically changing audio devices.
    /// </para>
    /// </summary>
    internal class DeviceListener<T> : NativeWindow
        where T : PlugAndPlayDeviceTraits
    {
        /// <summary>
        /// Window handle passed to AssignHandle, recorded alongside the notification handle.
        /// </summary>
        private IntPtr _HwndParent;
        /// <summary>
        /// Holds the handle returned by RegisterDeviceNotificationW in AssignHandle, which
        /// DestroyHandle passes to UnregisterDeviceNotification; it stays IntPtr.Zero until
        /// AssignHandle runs.
        /// </summary>
        private IntPtr _DeviceNotification;
        /// <summary>
        /// Supplies DeviceGuid, which serves both as the interface class filter for the
        /// notification registration and as the class passed to SetupDiGetClassDevs when names are
        /// resolved.
        /// </summary>
        private T _DeviceTraits;

        /// <summary>
        /// Occurs when a device change event was received.
        /// </summary>
        public event DeviceChanged DeviceChanged;

        /// <summary>
        /// Constructs an instance for the specified device.
        /// </summary>
        /// <param name="DeviceTraits">The device we're listening for changes for.</param>
        public DeviceListener(T DeviceTraits)
        {
            // Only stores the traits: no window is attached and no broadcasts arrive until
            // AssignHandle is called.
            this._DeviceTraits = DeviceTraits;
        }

        /// <summary>
        /// Assigns a handle for the current window.
        /// </summary>
        /// <param name="hwnd">The window handle.</param>
        public void AssignHandle(IntPtr hwnd)
        {
            using (TraceTopics.Application.Scope())
            {
                // Subclasses the existing window so that its messages pass through WndProc; this
                // class never creates a window of its own.
                base.AssignHandle(hwnd);

                // Register for device change notifications.
                DEV_BROADCAST_DEVICEINTERFACE deviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
                // dbcc_size must hold the native size of the structure so that the system knows
                // how much of the filter to read.
                deviceInterface.dbcc_size =
                    (uint) Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
                // Device-interface type plus class GUID limits the broadcasts to interfaces of the
                // traits' class instead of every device in the system.
                deviceInterface.dbcc_devicetype = DevBufferType.DBT_DEVTYP_DEVICEINTERFACE;
                deviceInterface.dbcc_classguid = this._DeviceTraits.DeviceGuid;

                // Marshal the structure into a pointer.
                IntPtr pDevice = Marshal.AllocCoTaskMem(
                    Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)));
                Marshal.StructureToPtr(deviceInterface, pDevice, true);

                // DestroyHandle hands the returned handle to UnregisterDeviceNotification.
                _DeviceNotification = Win32.RegisterDeviceNotificationW(hwnd, pDevice, Constants.DEVICE_NOTIFY_WINDOW_HANDLE);
                // The filter block is only needed for the registration call, so it is released
                // straight after, whether or not registration succeeded.
                Marshal.FreeCoTaskMem(pDevice);

                _HwndParent = hwnd;
            }
        }


        /// <summary>
        /// Handles the WM_DEVICECHANGE message and passes all messages on to the base class.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Only WM_DEVICECHANGE is inspected; every message, handled or not, still reaches
            // base.WndProc after the switch.
            switch (m.Msg)
            {
                case Constants.WM_DEVICECHANGE:
                    using (TraceTopics.Application.Scope())
                    {
                        HandleDeviceChange(m.WParam, m.LParam);

                        // Signal that this was handled.
                        m.Result = new IntPtr(1);
                    }
                    break;
            }

            // Default to message to base class for unhandled messages.
            base.WndProc(ref m);
        }


        /// <summary>
        /// wParam carries a DBT_* event code rather than a pointer, and lParam points to a
        /// DEV_BROADCAST_* block or is zero. Only an arrival or a completed removal raises
        /// DeviceChanged; every other code goes to HandleDefaultDeviceMessage, which just traces
        /// the payload.
        /// </summary>
        private void HandleDeviceChange(IntPtr wParam, IntPtr lParam)
        {
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Verbose(
                    "Reporting device change for device class {}.", this._DeviceTraits.DeviceGuid);

                int eventType = wParam.ToInt32();

                switch (eventType)
                {
                        // New device has just arrived.
                    case (Constants.DBT_DEVICEARRIVAL):
                    {
                        // Arrival is one of the two codes that notify subscribers, with
                        // DeviceEventType.DeviceAdded.
                        HandleDeviceArrival(lParam);
                    }

                        break;

                        // Device removal is pending (DBT_DEVICEREMOVEPENDING)
                    case 0x8003:
                    {
                        // A pending removal is only traced; subscribers hear of the removal when
                        // DBT_DEVICEREMOVECOMPLETE arrives.
                        this.HandleDefaultDeviceMessage(lParam);
                    }

                        break;

                        // Device type specific event
                    case (Constants.DBT_DEVICETYPESPECIFIC):
                    {
                        TraceTopics.Application.Status("Received DBT_DEVICETYPESPECIFIC");
                        this.HandleDefaultDeviceMessage(lParam);
                    }

                        break;

                        // Custom event
                    case (Constants.DBT_CUSTOMEVENT):
                    {
                        TraceTopics.Application.Status("Received DBT_CUSTOMEVENT");
                        this.HandleDefaultDeviceMessage(lParam);
                    }

                        break;

                        // Permission to remove a device is requested
                    case (Constants.DBT_DEVICEQUERYREMOVE):
                    {
                        TraceTopics.Application.Status("Received DBT_DEVICEQUERYREMOVE");
                        this.HandleDefaultDeviceMessage(lParam);
                    }

                        break;

                    case (Constants.DBT_DEVICEQUERYREMOVEFAILED):
                    {
                        TraceTopics.Application.Status("Received DBT_DEVICEQUERYERMOVEFAILED");
                        HandleDefaultDeviceMessage(lParam);
                    }

                        break;

                        // Device has been removed
                    case (Constants.DBT_DEVICEREMOVECOMPLETE):
                    {
                        TraceTopics.Application.Status("Recevied DBT_DEVICEREMOVECOMPLETE");
                        // The completed removal raises DeviceChanged with
                        // DeviceEventType.DeviceRemoved, using the interface path in lParam for
                        // the name lookup.
                        this.HandleDeviceRemoval(lParam);
                    }

                        break;

                        // Config private event
                    case (Constants.DBT_CONFIGMGPRIVATE):
                    {
                        TraceTopics.Application.Status("Received DBT_CONFIGMGPRIVATE");
                        this.HandleDefaultDeviceMessage(lParam);
                    }

                        break;

                        // Devices added to or removed from the Device Node
                    case (Constants.DBT_DEVNODES_CHANGED):
                    {
                        TraceTopics.Application.Status("Received DBT_DEVNODES_CHANGED");
                        this.HandleDefaultDeviceMessage(lParam);
                    }

                        break;

                    default:
                        // Unlisted codes are traced in hexadecimal, so a wParam of 255 is written
                        // as FF, and their payload is still inspected.
                        TraceTopics.Application.Status("Received unknown device message ({}).", string.Format("{0:X}", wParam.ToInt32()));
                        this.HandleDefaultDeviceMessage(lParam);
                        break;
                }
            }
        }

        /// <summary>
        /// Inspects a payload for tracing only: nothing is raised and nothing is returned. A zero
        /// pointer is ignored, and device types not listed in the switch fall through silently.
        /// </summary>
        private void HandleDefaultDeviceMessage(IntPtr p)
        {
            using (TraceTopics.Application.Scope())
            {
                // Do nothing if an unknown parameter was sent in lParam
                if (p != IntPtr.Zero)
                {
                    // Only the common header is read at first, because every DEV_BROADCAST_*
                    // structure begins with it and dbch_devicetype tells which larger layout the
                    // pointer really holds.
                    DEV_BROADCAST_HDR pHdr = (DEV_BROADCAST_HDR) Marshal.PtrToStructure(
                        p, typeof(DEV_BROADCAST_HDR));

                    switch (pHdr.dbch_devicetype)
                    {
                        case (DevBufferType.DBT_DEVTYP_DEVICEINTERFACE):
                        {
                            DEV_BROADCAST_DEVICEINTERFACE deviceInterface =
                                (DEV_BROADCAST_DEVICEINTERFACE) Marshal.PtrToStructure(
                                    p, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                            // Names are resolved here only for the trace lines below; the list is
                            // not passed on.
                            ReadOnlyCollection<string> deviceNames = GetDeviceFriendlyNames(deviceInterface);
                            foreach (string name in deviceNames)
                            {
                                TraceTopics.Application.Status("Device friendly name is ({}).", name);
                            }
                        }
                            break;
                        case (DevBufferType.DBT_DEVTYP_VOLUME):
                        {
                            TraceTopics.Application.Verbose("Recevied DBT_DEVTYP_VOLUME");
                        }
                            break;
                        case (DevBufferType.DBT_DEVTYP_PORT):
                        {
                            TraceTopics.Application.Verbose("Recevied DBT_DEVTYP_PORT");
                        }
                            break;
                        case (DevBufferType.DBT_DEVTYP_NET):
                        {
                            TraceTopics.Application.Verbose("Received DBT_DEVTYP_NET");
                        }
                            break;
                        case (DevBufferType.DBT_DEVTYP_HANDLE):
                        {
                            TraceTopics.Application.Verbose("Received DBT_DEVTYP_HANDLE");
                        }
                            break;
                        case (DevBufferType.DBT_DEVTYP_DEVNODE):
                        {
                            TraceTopics.Application.Verbose("Received DBT_DEVTYP_DEVNODE");
                        }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Expects a nonzero lParam, since it is read as a header straight away. Only
        /// device-interface payloads raise DeviceChanged, passing whatever names
        /// GetDeviceFriendlyNames found, which may be none.
        /// </summary>
        private void HandleDeviceArrival(IntPtr p)
        {
            using (TraceTopics.Application.Scope())
            {
                DEV_BROADCAST_HDR pHdr = (DEV_BROADCAST_HDR) Marshal.PtrToStructure(
                    p, typeof(DEV_BROADCAST_HDR));

                if (pHdr.dbch_devicetype == DevBufferType.DBT_DEVTYP_DEVICEINTERFACE)
                {
                    DEV_BROADCAST_DEVICEINTERFACE deviceInterface = (DEV_BROADCAST_DEVICEINTERFACE) Marshal.PtrToStructure(
                        p, typeof(DEV_BROADCAST_DEVICEINTERFACE));

                    ReadOnlyCollection<string> deviceNames = GetDeviceFriendlyNames(deviceInterface);

                    // Copying the delegate to a local means a subscriber removed on another thread
                    // between the null check and the call cannot cause a NullReferenceException.
                    DeviceChanged handler = this.DeviceChanged;
                    if (handler != null)
                    {
                        handler(this, new DeviceChangedArgs(deviceNames, DeviceEventType.DeviceAdded));
                    }
                }
                else
                {
                    // Arrivals of other payload types, such as volumes or ports, only log their
                    // device type.
                    TraceTopics.Application.Status("Handling device type = {}.", pHdr.dbch_devicetype);
                }
            }
        }

        /// <summary>
        /// Counterpart of HandleDeviceArrival for DBT_DEVICEREMOVECOMPLETE; it expects the same
        /// nonzero lParam and raises DeviceChanged with DeviceRemoved.
        /// </summary>
        private void HandleDeviceRemoval(IntPtr p)
        {
            using (TraceTopics.Application.Scope())
            {
                DEV_BROADCAST_HDR pHdr = (DEV_BROADCAST_HDR) Marshal.PtrToStructure(
                    p, typeof(DEV_BROADCAST_HDR));

                if (pHdr.dbch_devicetype == DevBufferType.DBT_DEVTYP_DEVICEINTERFACE)
                {
                    DEV_BROADCAST_DEVICEINTERFACE deviceInterface = (DEV_BROADCAST_DEVICEINTERFACE) Marshal.PtrToStructure(
                        p, typeof(DEV_BROADCAST_DEVICEINTERFACE));

                    ReadOnlyCollection<string> deviceNames = GetDeviceFriendlyNames(deviceInterface);

                    DeviceChanged handler = this.DeviceChanged;
                    if (handler != null)
                    {
                        handler(this, new DeviceChangedArgs(deviceNames, DeviceEventType.DeviceRemoved));
                    }
                }
                else
                {
                    TraceTopics.Application.Status("Handling device type = {}.", pHdr.dbch_devicetype);
                }
            }
        }

        /// <summary>
        /// Returns a device registry property as provided by the Windows registry.
        /// </summary>
        /// <returns>The property value, or null if it could not be read.</returns>
        private string GetDeviceRegistryProperty(IntPtr hDevInfo, ref SP_DEVINFO_DATA DevInfoData, SPDRP flag)
        {
            using (TraceTopics.Application.Scope())
            {
                // Uses the two-call pattern: this first call passes no buffer and a size of 0, so
                // buffersize receives the number of bytes the property needs; its return value is
                // overwritten below.
                uint buffersize = 0;
                int nError = Win32.SetupDiGetDeviceRegistryPropertyW(hDevInfo, ref DevInfoData, flag ,
                    IntPtr.Zero, IntPtr.Zero, 0, ref buffersize);

                // Allocates some memory to pass to SetupDiGetDeviceRegistryProperty()
                IntPtr bufferData = Marshal.AllocCoTaskMem((int)buffersize);

                // The second call fills the buffer. A nonzero return is the Win32 TRUE for
                // success, and only then is the buffer read.
                nError = Win32.SetupDiGetDeviceRegistryPropertyW(hDevInfo,
                    ref DevInfoData,
                    flag,
                    IntPtr.Zero,
                    bufferData,
                    buffersize,
                    ref buffersize);

                TraceTopics.Application.Verbose(
                    "SetupDiGetDeviceRegistryPropertyW returns {}.", nError);

                string name = null;
                if (nError != 0)
                {
                    // PtrToStringUni reads UTF-16 characters up to the first zero character.
                    name = Marshal.PtrToStringUni(bufferData);
                }
                // The buffer is freed on both outcomes before returning. A null result means
                // failure, which callers use to fall back to another property.
                Marshal.FreeCoTaskMem(bufferData);

                return name;
            }
        }


        /// <summary>
        /// Returns the Device Friendly Name as provided by the Windows registry
        /// on a list of hardware device IDs.
        /// This function assumes that the device enumeration type has already
        /// been specified as filter.
        /// </summary>
        /// <returns>The Device Friendly Name</returns>
        private ReadOnlyCollection<string> GetDeviceFriendlyNames(DEV_BROADCAST_DEVICEINTERFACE dev)
        {
            using (TraceTopics.Application.Scope())
            {
                // strDeviceName holds the name looked up most recently and only feeds the final
                // trace; the result is collectedStrings, where each name is added once and null or
                // empty names are skipped.
                string strDeviceName = string.Empty;
                string strDevName = dev.dbcc_name;
                Collection<string> collectedStrings = new Collection<string>();

                // Any exception inside, whether from string parsing or a native call, is traced,
                // and the names found so far are returned, so callers get a collection rather than
                // an exception.
                try
                {
                    int nPos = 0;
                    // Turns the interface path into a device instance ID. For
                    // \\?\USB#VID_1234&PID_5678#SN01#{guid}, Remove cuts from the last '#' to give
                    // \\?\USB#VID_1234&PID_5678#SN01, Substring(4) drops the four-character \\?\
                    // prefix, and Replace gives USB\VID_1234&PID_5678\SN01. A path with no '#'
                    // makes LastIndexOf return -1, so Remove throws and the catch returns an empty
                    // list.
                    nPos = strDevName.LastIndexOf("#");
                    strDevName = strDevName.Remove(nPos);
                    strDevName = strDevName.Substring(4);
                    strDevName = strDevName.Replace("#", @"\");

                    // The text before the first backslash (USB in the example) is the enumerator
                    // that narrows the device set.
                    nPos = strDevName.IndexOf(@"\");
                    string strEnum = strDevName.Substring(0, nPos);

                    // SetupDiGetClassDevs takes the GUID by reference, hence the local copy.
                    Guid guid = _DeviceTraits.DeviceGuid;

                    // Builds the set of present devices that expose an interface of the traits'
                    // class under that enumerator; the set is walked below and released by
                    // SetupDiDestroyDeviceInfoList.
                    IntPtr hDevInfo = Win32.SetupDiGetClassDevs(ref guid, strEnum, IntPtr.Zero,
                        DIGCF.PRESENT | DIGCF.DEVICEINTERFACE);

                    // INVALID_HANDLE_VALUE is -1.
                    if (hDevInfo.ToInt64() != -1)
                    {
                        SP_DEVINFO_DATA info = new SP_DEVINFO_DATA();
                        // cbSize must be set to the structure's size before SetupDiEnumDeviceInfo
                        // will fill it.
                        info.cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA));

                        // SetupDiEnumDeviceInfo returns zero once nIndex passes the last device,
                        // which ends the loop; the same info structure is refilled on each pass.
                        for (uint nIndex = 0;
                            Win32.SetupDiEnumDeviceInfo(hDevInfo, nIndex, ref info) != 0;
                            nIndex++)
                        {
                            uint nRequiredSize = 0;
                            uint buffersize = 256;
                            // 256 characters are offered for the instance ID. An ID that needs
                            // more makes the call return zero, and that device is then skipped
                            // without a comparison.
                            StringBuilder strDevID = new StringBuilder((int) buffersize);

                            // Gets the device ID. 0 (FALSE) indicates failure
                            if (Win32.SetupDiGetDeviceInstanceId(
                                hDevInfo, ref info, strDevID, buffersize, ref nRequiredSize) != 0)
                            {
                                // Compare the device with
                                // the device ID that the system sends back
                                if (0 == string.Compare(strDevName, strDevID.ToString(), true))
                                {
                                    // The driver service name; it may be null when it can't be read.
                                    string deviceParentName = GetDeviceRegistryProperty(
                                        hDevInfo,
                                        ref info,
                                        SPDRP.SERVICE);
                                    // With ignoreCase true, string.Compare ranks a null service
                                    // name below usbccgp, so a device whose service cannot be read
                                    // takes the plain-name branch.
                                    if (string.Compare(deviceParentName, "usbccgp", true) == 0)
                                    {
                                        // this means it's a USB composite device that can contain other devices.
                                        TraceTopics.Application.Status("Device {} is a USB Composite Device so we need to enumerate its interfaces.", strDevName);

                                        int result = 0;
                                        uint childDevice;
                                        // Asks the configuration manager for the first child node
                                        // of the composite device; if that fails, the
                                        // bus-relations list of the instance ID is tried instead.
                                        result = Win32.CM_Get_Child(out childDevice, info.DevInst, 0);
                                        if (result == CR.SUCCESS)
                                        {
                                            // firstChild is the cursor of the sibling walk:
                                            // CM_Get_Sibling overwrites it with the next sibling,
                                            // and the loop stops on the first nonzero return, when
                                            // no sibling is left or the call fails.
                                            uint firstChild = childDevice;

                                            do
                                            {
                                                // Only the success of this size query is checked;
                                                // the ID itself is read into a fixed buffer of 260
                                                // characters.
                                                result = Win32.CM_Get_Device_ID_Size(
                                                    ref nRequiredSize,
                                                    childDevice,
                                                    0); // this value is reserved and must be zero.
                                                if (result == CR.SUCCESS)
                                                {
                                                    StringBuilder deviceId = new StringBuilder(260);
                                                    uint buffer = 260;
                                                    // Reads the instance ID of the node held in
                                                    // firstChild, which starts as the first child and
                                                    // moves to each sibling on later passes.
                                                    result = Win32.CM_Get_Device_ID(
                                                        firstChild,
                                                        deviceId,
                                                        buffer,
                                                        0); // this value is reserved and must be zero.

                                                    TraceTopics.Application.Status(
                                                        "The child device id = {}.",
                                                        deviceId.ToString());
                                                    // The child is looked up by instance ID in the same
                                                    // device set; a null or empty name, or one already
                                                    // collected, is not added.
                                                    strDeviceName = DeviceIDToFriendlyName(hDevInfo, deviceId.ToString());
                                                    if (strDeviceName != null
                                                        && strDeviceName != string.Empty
                                                        && !collectedStrings.Contains(strDeviceName))
                                                    {
                                                        collectedStrings.Add(strDeviceName);
                                                    }
                                                }
                                                else
                                                {
                                                    TraceTopics.Application.Warning(
                                                        "CM_Get_Device_ID_Size returns {}.", result);
                                                }
                                            }
                                            while (Win32.CM_Get_Sibling(ref firstChild, firstChild, 0 /* ULONG, reserved */) == 0);
                                        }
                                        else
                                        {
                                            TraceTopics.Application.Warning(
                                                "CM_Get_Child returns {}.", result);

                                            // Fallback when no child node is reported. It uses two
                                            // calls again, first for the list length in characters
                                            // and then for the list itself, both filtered to the
                                            // bus relations of strDevName.
                                            uint listSize = 0;
                                            result = Win32.CM_Get_Device_ID_List_Size(
                                                ref listSize,
                                                strDevName,
                                                CM_GETIDLIST.FILTER_BUSRELATIONS);
                                            if (result == CR.SUCCESS)
                                            {
                                                // listSize is counted in UTF-16 characters of two
                                                // bytes each.
                                                IntPtr buffer = Marshal.AllocCoTaskMem((int)listSize * 2);
                                                TraceTopics.Application.Verbose(
                                                    "CM_Get_Device_ID_List_Size returns a required list size of {} characters.",
                                                    listSize);
                                                try
                                                {
                                                    result = Win32.CM_Get_Device_ID_List(
                                                        strDevName,
                                                        buffer,
                                                        listSize,
                                                        CM_GETIDLIST.FILTER_BUSRELATIONS);
                                                    if (result == CR.SUCCESS)
                                                    {
                                                        // it's a list of null terminated strings with 2 null
                                                        // chars at the end.
                                                        // E.g.(string1+'\0')+(string2+'\0')+...+(stringn+'\0')+'\0'
                                                        char[] deviceIds = new char[listSize];
                                                        Collection<string> childDeviceIds = new Collection<string>();
                                                        // Marshal.Copy into a char array moves listSize
                                                        // UTF-16 characters, which is the whole list
                                                        // including both final zero characters.
                                                        Marshal.Copy(buffer, deviceIds, 0, (int) listSize);
                                                        uint  start =0;
                                                        // For A\0B\0\0, listSize is 5: at i=1 A is added and
                                                        // start becomes 2, at i=3 B is added and start
                                                        // becomes 4, and at i=4 an empty entry is added, so
                                                        // the trace reports 3 child devices.
                                                        for (uint i=0; i<listSize; i++)
                                                        {
                                                            // Each entry ends at a zero character. A trailing empty
                                                            // entry is also added for the final terminator; it
                                                            // resolves to no name.
                                                            if (deviceIds[i] == '\0')
                                                            {
                                                                childDeviceIds.Add(new string(deviceIds, (int)start, (int)(i-start)));
                                                                start = i + 1;
                                                            }
                                                        }
                                                        TraceTopics.Application.Status(
                                                            "We found {} child devices for {}.",
                                                            childDeviceIds.Count, strDevName);
                                                        // Each listed ID is resolved like a child node; the
                                                        // empty trailing entry and any duplicate names are
                                                        // dropped by the checks below.
                                                        foreach (string childDeviceId in childDeviceIds)
                                                        {
                                                            strDeviceName = DeviceIDToFriendlyName(hDevInfo, childDeviceId);
                                                            TraceTopics.Application.Status(
                                                                "Resolved {} into friendly name {}.",
                                                                childDeviceId, strDeviceName);
                                                            if (strDeviceName != null
                                                                && strDeviceName != string.Empty
                                                                && !collectedStrings.Contains(strDeviceName))
                                                            {
                                                                collectedStrings.Add(strDeviceName);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        TraceTopics.Application.Warning(
                                                            "CM_Get_Device_ID_List returns {}.", result);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // A failure here is traced and the names gathered so
                                                    // far are kept; the finally block still frees the
                                                    // list buffer.
                                                    TraceTopics.Application.Exception(e);
                                                }
                                                finally
                                                {
                                                    if (buffer != IntPtr.Zero)
                                                    {
                                                        Marshal.FreeCoTaskMem(buffer);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For an ordinary device, the FRIENDLYNAME property is
                                        // preferred and DEVICEDESC is the fallback when that
                                        // property cannot be read.
                                        strDeviceName = GetDeviceRegistryProperty(
                                            hDevInfo,
                                            ref info,
                                            SPDRP.FRIENDLYNAME);
                                        if (strDeviceName == null)
                                        {
                                            strDeviceName = GetDeviceRegistryProperty(
                                                hDevInfo,
                                                ref info,
                                                SPDRP.DEVICEDESC);
                                        }

                                        // Applies the same null, empty and duplicate filter as the
                                        // composite branches, so each name appears once.
                                        if (strDeviceName != null
                                            && strDeviceName != string.Empty
                                            && !collectedStrings.Contains(strDeviceName))
                                        {
                                            collectedStrings.Add(strDeviceName);
                                        }
                                    }

                                    TraceTopics.Application.Status(
                                        "Returning the device friendly name for {} as {}.",
                                        strDevName, strDeviceName);
                                    // Only the first device whose instance ID matches is used, and
                                    // break ends the enumeration; for a composite device the
                                    // traced name is the last child name looked up.
                                    break;
                                }
                            }
                        }
                        // Releases the device set built by SetupDiGetClassDevs once the loop ends
                        // or breaks.
                        Win32.SetupDiDestroyDeviceInfoList(hDevInfo);
                    }
                }
                catch (Exception e)
                {
                    TraceTopics.Application.Exception(e);
                }

                // The list is wrapped read-only so that DeviceChanged handlers cannot change it;
                // it is empty when nothing matched or parsing failed.
                return new ReadOnlyCollection<string>(collectedStrings);
            }
        }

        /// <summary>
        /// Resolves one device instance ID to a display name within a device set owned by
        /// GetDeviceFriendlyNames, and returns null when neither name property can be read.
        /// </summary>
        private string DeviceIDToFriendlyName(
            IntPtr hDevInfo,
            string strDeviceID)
        {
            using (TraceTopics.Application.Scope())
            {
                string strDeviceName = string.Empty;
                SP_DEVINFO_DATA strucDevInfo = new SP_DEVINFO_DATA();
                strucDevInfo.cbSize = (uint) Marshal.SizeOf(typeof(SP_DEVINFO_DATA));

                // Opens the device by instance ID within hDevInfo so that its registry properties
                // can be read; the return code and the last Win32 error are only traced, and the
                // property reads run regardless.
                int nError = Win32.SetupDiOpenDeviceInfoW(
                    hDevInfo, strDeviceID, IntPtr.Zero, (uint)DICFG.CONTROL, out strucDevInfo);

                TraceTopics.Application.Status(
                    "SetupDiOpenDeviceInterfaceW returns {}, Error = {}.",
                    nError, Marshal.GetLastWin32Error());

                // Tries FRIENDLYNAME first and DEVICEDESC as the fallback, the same order used for
                // ordinary devices in GetDeviceFriendlyNames.
                strDeviceName = GetDeviceRegistryProperty(
                    hDevInfo, ref strucDevInfo, SPDRP.FRIENDLYNAME);
                if (strDeviceName == null)
                {
                    strDeviceName = GetDeviceRegistryProperty(
                        hDevInfo, ref strucDevInfo, SPDRP.DEVICEDESC);
                }

                return strDeviceName;
            }
        }


        /// <summary>
        /// Destroys the window resources.
        /// </summary>
        public override void DestroyHandle()
        {
            // Cancels the notification registration before base.DestroyHandle releases the window,
            // so no further device broadcasts are routed here.
            Win32.UnregisterDeviceNotification(this._DeviceNotification);
            base.DestroyHandle();
        }
    }
}
