// Host stand-in for the Windows API (PELMEDEX.Interop.Windows): Windows is not on these machines.
// The members the program calls keep their Windows SDK constants and signatures and do the plain
// thing that lets the program run here: a taskbar along the bottom of the primary screen, windows
// shown and hidden, no system menu, no window hooks (message boxes keep their own button texts),
// flashing and timers accepted but never firing, no devices, and no running object table.
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PELMEDEX.Interop.Windows
{
    public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int x;
        public int y;
        public int cx;
        public int cy;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct APPBARDATA
    {
        public uint cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public uint uEdge;
        public RECT rc;
        public IntPtr lParam;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DEV_BROADCAST_HDR
    {
        public uint dbch_size;
        public DevBufferType dbch_devicetype;
        public uint dbch_reserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public uint dbcc_size;
        public DevBufferType dbcc_devicetype;
        public uint dbcc_reserved;
        public Guid dbcc_classguid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string dbcc_name;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVINFO_DATA
    {
        public uint cbSize;
        public Guid ClassGuid;
        public uint DevInst;
        public IntPtr Reserved;
    }

    public enum ABMsg : uint { ABM_GETTASKBARPOS = 0x5 }

    public static class WinMessageConstants
    {
        public const uint ABM_GETTASKBARPOS = 0x5;
    }

    [Flags]
    public enum AnimateWindowFlags : uint
    {
        Hide = 0x10000,
        Blend = 0x80000,
    }

    public enum DevBufferType : uint
    {
        DBT_DEVTYP_OEM = 0x0,
        DBT_DEVTYP_DEVNODE = 0x1,
        DBT_DEVTYP_VOLUME = 0x2,
        DBT_DEVTYP_PORT = 0x3,
        DBT_DEVTYP_NET = 0x4,
        DBT_DEVTYP_DEVICEINTERFACE = 0x5,
        DBT_DEVTYP_HANDLE = 0x6,
    }

    [Flags]
    public enum DIGCF : uint
    {
        PRESENT = 0x2,
        DEVICEINTERFACE = 0x10,
    }

    public enum DICFG : uint { CONTROL = 0x0 }

    public enum SPDRP : uint
    {
        DEVICEDESC = 0x0,
        SERVICE = 0x4,
        FRIENDLYNAME = 0xC,
    }

    public enum CM_GETIDLIST : uint { FILTER_BUSRELATIONS = 0x20 }

    public enum COMPUTER_NAME_FORMAT { ComputerNameDnsFullyQualified = 3 }

    public static class CR
    {
        public const int SUCCESS = 0x0;
        public const int NO_SUCH_DEVNODE = 0xD;
    }

    public static class Constants
    {
        public const int WM_DEVICECHANGE = 0x219;
        public const int DBT_DEVNODES_CHANGED = 0x7;
        public const int DBT_CONFIGMGPRIVATE = 0x7FFF;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;
        public const int DBT_CUSTOMEVENT = 0x8006;
        public const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0x0;
        public const uint ABE_LEFT = 0;
        public const uint ABE_TOP = 1;
        public const uint ABE_RIGHT = 2;
        public const uint ABE_BOTTOM = 3;
    }

    public static class Win32
    {
        public const int WmTimer = 0x113;
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TOOLWINDOW = 0x80;
        public const uint FLASHW_ALL = 0x3;
        public const int WH_CBT = 5;
        public const int HCBT_ACTIVATE = 5;
        public const int DM_SETDEFID = 0x401;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>Reports a taskbar 40 pixels high along the bottom of the primary screen.</summary>
        public static IntPtr SHAppBarMessage(uint dwMessage, ref APPBARDATA pData)
        {
            // Unlike Windows, which reports where the taskbar really is, this stub always answers
            // a fixed 40-pixel band along the bottom of the primary screen; every other message
            // gets zero.
            if (dwMessage != WinMessageConstants.ABM_GETTASKBARPOS) return IntPtr.Zero;
            var screen = Screen.PrimaryScreen.Bounds;
            pData.uEdge = Constants.ABE_BOTTOM;
            pData.rc = new RECT { x = screen.Left, y = screen.Bottom - 40, cx = screen.Right, cy = screen.Bottom };
            return new IntPtr(1);
        }

        public static bool AnimateWindow(IntPtr hwnd, int time, uint flags)
        {
            return AnimateWindow(hwnd, time, (AnimateWindowFlags)flags);
        }

        /// <summary>Hides the window for the hide flag, otherwise makes sure it is shown.</summary>
        public static bool AnimateWindow(IntPtr hwnd, int time, AnimateWindowFlags flags)
        {
            var control = Control.FromHandle(hwnd);
            if (control == null) return false;
            // Unlike Windows, nothing is animated: the time and the blend flag are ignored, and
            // showing is queued through BeginInvoke, so true comes back before the window appears.
            if ((flags & AnimateWindowFlags.Hide) != 0)
                control.Visible = false;
            else if (!control.Visible)
                control.BeginInvoke(new MethodInvoker(() => { if (!control.Visible) control.Show(); }));
            return true;
        }

        public static IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert) { return IntPtr.Zero; }
        public static int EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable) { return -1; }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            var form = Control.FromHandle(hWnd) as Form;
            if (form == null) return false;
            form.Activate();
            return true;
        }

        /// <summary>This machine's fully qualified name.</summary>
        public static bool GetComputerNameEx(COMPUTER_NAME_FORMAT nameType, StringBuilder lpBuffer, ref uint lpnSize)
        {
            string name;
            // The name type is ignored here: Windows answers the format asked for, while this stub
            // always gives the DNS host name, resolved when it can be.
            try { name = Dns.GetHostEntry(Dns.GetHostName()).HostName; }
            catch (Exception) { name = Dns.GetHostName(); }
            if (name.Length + 1 > lpnSize)
            {
                lpnSize = (uint)name.Length + 1;
                return false;
            }
            lpBuffer.Clear().Append(name);
            lpnSize = (uint)name.Length;
            return true;
        }

        public static int GetWindowLong(int hWnd, int nIndex) { return 0; }
        public static int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong) { return 0; }
        /// <summary>
        /// Never flashes and always returns false, where Windows returns whether the window was
        /// active before the call.
        /// </summary>
        public static bool FlashWindowEx(ref FLASHWINFO pwfi) { return false; }
        /// <summary>
        /// Returns the event id as Windows does for a window timer, but no WM_TIMER is ever posted.
        /// </summary>
        public static IntPtr SetTimer(IntPtr hWnd, uint nIDEvent, uint uElapse, IntPtr lpTimerFunc) { return new IntPtr(nIDEvent); }
        public static bool KillTimer(IntPtr hWnd, uint uIDEvent) { return true; }

        public static IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId) { return IntPtr.Zero; }
        public static bool UnhookWindowsHookEx(IntPtr hhk) { return false; }
        public static IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam) { return IntPtr.Zero; }
        /// <summary>
        /// Gives the managed thread id, not the operating system thread id that Windows returns.
        /// </summary>
        public static uint GetCurrentThreadId() { return (uint)System.Threading.Thread.CurrentThread.ManagedThreadId; }
        public static IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem) { return IntPtr.Zero; }
        public static bool SetWindowText(IntPtr hWnd, string lpString) { return false; }
        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam) { return IntPtr.Zero; }

        public static IntPtr RegisterDeviceNotificationW(IntPtr hRecipient, IntPtr notificationFilter, uint flags) { return IntPtr.Zero; }
        public static bool UnregisterDeviceNotification(IntPtr handle) { return false; }
        public static IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, DIGCF flags) { return INVALID_HANDLE_VALUE; }
        public static int SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData) { return 0; }
        public static int SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, StringBuilder deviceInstanceId, uint deviceInstanceIdSize, ref uint requiredSize) { return 0; }
        public static int SetupDiGetDeviceRegistryPropertyW(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, SPDRP property, IntPtr propertyRegDataType, IntPtr propertyBuffer, uint propertyBufferSize, ref uint requiredSize) { return 0; }
        public static int SetupDiOpenDeviceInfoW(IntPtr deviceInfoSet, string deviceInstanceId, IntPtr hwndParent, uint openFlags, out SP_DEVINFO_DATA deviceInfoData) { deviceInfoData = new SP_DEVINFO_DATA(); return 0; }
        public static bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet) { return true; }
        public static int CM_Get_Child(out uint pdnDevInst, uint dnDevInst, uint ulFlags) { pdnDevInst = 0; return CR.NO_SUCH_DEVNODE; }
        public static int CM_Get_Sibling(ref uint pdnDevInst, uint dnDevInst, uint ulFlags) { return CR.NO_SUCH_DEVNODE; }
        public static int CM_Get_Device_ID_Size(ref uint pulLen, uint dnDevInst, uint ulFlags) { return CR.NO_SUCH_DEVNODE; }
        public static int CM_Get_Device_ID(uint dnDevInst, StringBuilder buffer, uint bufferLen, uint ulFlags) { return CR.NO_SUCH_DEVNODE; }
        public static int CM_Get_Device_ID_List_Size(ref uint pulLen, string pszFilter, CM_GETIDLIST ulFlags) { return CR.NO_SUCH_DEVNODE; }
        public static int CM_Get_Device_ID_List(string pszFilter, IntPtr buffer, uint bufferLen, CM_GETIDLIST ulFlags) { return CR.NO_SUCH_DEVNODE; }
    }

    /// <summary>The running object table, as far as the program uses it.</summary>
    public interface IRunningObjectTable
    {
        void Revoke(uint dwRegister);
    }

    public static class Ole32
    {
        /// <summary>MK_E_UNAVAILABLE: there is no running object table here.</summary>
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        public static int RegisterActiveObject(object punk, ref Guid rclsid, uint dwFlags, ref uint pdwRegister)
        {
            // Windows registers the object and returns an HRESULT; this stub always throws
            // instead.
            throw new COMException("There is no running object table on this machine.", MK_E_UNAVAILABLE);
        }

        public static int GetRunningObjectTable(uint reserved, out IRunningObjectTable pprot)
        {
            pprot = null;
            return MK_E_UNAVAILABLE;
        }

        public static int CoDisconnectObject(IntPtr pUnk, uint dwReserved) { return 0; }
    }
}

namespace PELMEDEX.Interop.Windows
{
    /// <summary>
    /// Stand-in for the Windows DHCP client API: it answers an option request from the setting
    /// SIPSOFTSTATION_DHCP_OPTION_VALUE (an environment variable, such as a provisioning server URL on
    /// this machine) and otherwise finds nothing.
    /// </summary>
    public static class Dhcpcsvc
    {
        /// <summary>ERROR_SUCCESS, or ERROR_NOT_FOUND when the option has no value.</summary>
        public static int DhcpRequestParams(string adapterName, uint option, out string value)
        {
            value = Environment.GetEnvironmentVariable("SIPSOFTSTATION_DHCP_OPTION_VALUE");
            // The adapter and option are ignored, unlike the Windows DHCP client, which looks up
            // that option for the named adapter: every request gets the same value.
            return string.IsNullOrEmpty(value) ? 1168 : 0;
        }
    }
}
