using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Provision;
using PELMEDEX.Interop.Windows;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// Dialog that needs to be displayed when we're getting our configuration from CIC as the process is 
    /// pretty lengthy and nobody likes to sit there waiting for things to happen (and wondering if something
    /// is even happening).
    /// </summary>
    public partial class LoadConfigurationDialog : Form, IProgressCallback
    {
        /// <summary>
        /// Win32 system command for closing a window.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;

        /// <summary>
        /// Win32 menu item flag for a greyed item.
        /// </summary>
        private const uint MF_GRAYED = 0x1;

        /// <summary>
        /// Win32 menu item flag for a disabled item.
        /// </summary>
        private const uint MF_DISABLED = 0x2;

        /// <summary>
        /// Win32 animation flag for a fade effect.
        /// </summary>
        private const uint AW_BLEND = 0x80000;

        /// <summary>
        /// Win32 animation flag for hiding the window.
        /// </summary>
        private const uint AW_HIDE = 0x10000;

        /// <summary>
        /// What gets triggered to let us know that we can proceed.
        /// </summary>
        private ManualResetEvent _Event;

        /// <summary>
        /// Whether or not the load was successful.
        /// </summary>
        private bool _LoadSuccessful;
        
        /// <summary>
        /// Whether or not the load was successful.
        /// </summary>
        public bool LoadSuccessful
        {
            get { return _LoadSuccessful; }
            set { _LoadSuccessful = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadConfigurationDialog()
        {
            InitializeComponent();

            _LoadSuccessful = false;

            // Starts unsignalled, so Start blocks until OnLoad has run and the dialog is on
            // screen.
            _Event = new ManualResetEvent(false);
        }

        /// <summary>
        /// When the background needs painting.
        /// </summary>
        /// <param name="e">Event arguments about the form.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// When the dialog needs to be painted.  Draws a nice gradient background and a 3D raised border.
        /// </summary>
        /// <param name="e">Event arguments about the form.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, Color.Yellow, Color.LightYellow, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }

            ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Raised);
        }

        /// <summary>
        /// When the form has been loaded and is about to be shown.
        /// </summary>
        /// <param name="e">Event arguments about the form.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The system menu needs a window handle, which exists by the time OnLoad runs.
            DisableCloseBox();

            var appBarData = new APPBARDATA();
            // SHAppBarMessage reads cbSize to know the structure layout, so it must be set before
            // the call.
            appBarData.cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA));

            _WaitLoader.Visible = true;
            // Fills appBarData.rc with the taskbar rectangle that DetermineLocation uses to place
            // the dialog.
            Win32.SHAppBarMessage((uint)ABMsg.ABM_GETTASKBARPOS, ref appBarData);
            Location = DetermineLocation(appBarData);
            // Fades the window in over 1000 ms; this call returns only when the animation has
            // finished.
            Win32.AnimateWindow(Handle, 1000, AW_BLEND);

            // Signalled only after the fade-in, so a caller blocked in Start resumes once the
            // dialog is visible.
            _Event.Set();
        }

        /// <summary>
        /// Where on the screen the dialog needs to be.
        /// </summary>
        /// <param name="appBarData">Information about the task bar, will tell us where it is on the screen.</param>
        /// <returns>Where to put this form on the screen.</returns>
        private Point DetermineLocation(APPBARDATA appBarData)
        {
            // With the taskbar at the bottom, rc.cx is used as its right edge, so the dialog sits 8
            // pixels in from it. For example, with rc.cx 1920 and Width 300, x is 1612.
            int x = appBarData.rc.cx - (Width + 8);

            if (RightToLeft == RightToLeft.Yes)
            {
                // In right-to-left layouts the dialog is anchored 8 pixels in from the taskbar's
                // left edge instead.
                x = appBarData.rc.x + 8;
            }

            // Places the dialog just above the taskbar.
            int y = appBarData.rc.y - Height;

            // A taskbar docked at the top has the dialog just below it; one docked at the left or
            // right has it beside the taskbar's bottom end.
            switch (appBarData.uEdge)
            {
                case Constants.ABE_TOP:
                    y = appBarData.rc.cy;
                    break;
                case Constants.ABE_LEFT:
                    x = appBarData.rc.cx + 8;
                    y = appBarData.rc.cy - Height;
                    break;
                case Constants.ABE_RIGHT:
                    x = appBarData.rc.x - (Width + 8);
                    y = appBarData.rc.cy - Height;
                    break;
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Disables the close box in the upper right-hand corner of the form, this prevents pesky users from
        /// closing the parent and the orphaned child window remaining open (or doing it via ALT+F4).
        /// </summary>
        private void DisableCloseBox()
        {
            IntPtr dlgMenu = Win32.GetSystemMenu(Handle, false);

            // GREY, MF_GRAYED == 1 in winuser.h
            uint flags = MF_GRAYED | MF_DISABLED;

            // Greys out Close on the system menu, which stops both the close box and ALT+F4 from
            // closing the dialog.
            Win32.EnableMenuItem(dlgMenu, SC_CLOSE, flags);
        }

        /// <summary>
        /// When the form is about to be closed.
        /// </summary>
        /// <param name="e">Event arguments about the form.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Fades the window out over 1000 ms; closing is delayed until the fade completes.
            Win32.AnimateWindow(Handle, 1000, AW_BLEND | AW_HIDE);
        }

        /// <summary>
        /// Just waits for the event to be triggered for us to continue.
        /// </summary>
        public void Start()
        {
            // Blocks the calling thread until OnLoad sets the event, so it must not be called on
            // the thread that shows this dialog.
            _Event.WaitOne();
        }

        /// <summary>
        /// Stops displaying the child window (this dialog) and returns to the parent.
        /// </summary>
        public void Stop()
        {
            if (InvokeRequired)
            {
                // Close must run on the thread that owns the form, so calls from other threads are
                // marshalled there and then return.
                Invoke(new MethodInvoker(Stop));
                return;
            }

            Close();
        }

        /// <summary>
        /// Must implement to satisfy the IProgressCallback interface, we don't do anything with this.
        /// </summary>
        /// <param name="progress">The progress to set.</param>
        public void SetProgress(int progress)
        {
        }

        /// <summary>
        /// Must implement to satisfy the IProgressCallback interface, we don't do anything with this
        /// </summary>
        /// <param name="lower">The lower end of the range over which to change progress.</param>
        /// <param name="upper">The upper end of the range over which to change progress.</param>
        public void SetRange(int lower, int upper)
        {
        }

        /// <summary>
        /// Must implement to satisfy the IProgressCallback interface, we don't do anything with this.
        /// </summary>
        /// <param name="strText">The string to set the text to.</param>
        public void SetProgressText(string strText)
        {
        }
    }
}
