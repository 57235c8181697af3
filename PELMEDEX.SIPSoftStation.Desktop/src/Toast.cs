/*
 * Shows a small notification window with a message, an optional error or warning icon and an
 * optional link that runs a ToastCommand. On load, the form queries the taskbar position with
 * SHAppBarMessage, places itself beside the taskbar and fades in with AnimateWindow. Closing fades
 * it out. Clicking the link closes the window and then runs the command.
 */
namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using PELMEDEX.Client.Resources;
    using PELMEDEX.Interop.Windows;

    public class Toast : Form
    {
        private NotificationClass _notificationType;
        private IContainer components;
        private Label _LabelImage;
        private Label _LabelPrompt;
        private LinkLabel _LinkLabel;

        public Toast()
        {
            InitializeComponent();
            // A null command hides the link, so Command must be assigned before the form loads for
            // the link to appear.
            Command = null;
        }

        public ToastCommand Command { get; set; }

        /// <summary>
        /// Gets/sets the text displayed in the message window
        /// </summary>
        [Description("Gets/sets the text displayed in the message window")]
        [Category("Appearance")]
        public string MessageText
        {
            get { return _LabelPrompt.Text; }
            set { _LabelPrompt.Text = value; }
        }
        /// <summary>
        /// Gets or sets the class of notification
        /// </summary>
        [Description("Gets or sets the class of notification")]
        [Category("Behavior")]
        public NotificationClass NotificationType
        {
            get { return _notificationType; }
            set { _notificationType = value; }
        }
        protected override void OnLoad(EventArgs e)
        {
            Image icon = null;
            // Information and any other value keep whatever image the resources gave the label.
            switch (_notificationType)
            {
                case NotificationClass.Error:
                    icon = Generic.Error.Image;
                    break;

                case NotificationClass.Warning:
                    icon = Generic.Warning.Image;
                    break;

                case NotificationClass.Information:
                    break;

                default:
                    break;
            }

            if (icon != null)
                _LabelImage.Image = icon;

            // This is read once at load, so a command assigned after the form is shown does not
            // reveal the link.
            if(Command != null)
            {
                _LinkLabel.Text = Command.CommandText;
            }
            else
            {
                _LinkLabel.Visible = false;
            }

            // The base call raises the Load event before the window is positioned and animated.
            base.OnLoad(e);

            APPBARDATA barData = new APPBARDATA();
            // SHAppBarMessage requires cbSize to hold the structure's size before the call.
            barData.cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA));
            Win32.SHAppBarMessage(WinMessageConstants.ABM_GETTASKBARPOS, ref barData);

            Location = DetermineLocation(barData);

            // This blocks for 1000 ms while the window blends in.
            Win32.AnimateWindow(Handle, 1000, AnimateWindowFlags.Blend);
        }
        private Point DetermineLocation(APPBARDATA appBarData)
        {
            // With the taskbar at the bottom, rc.cx is used as the right edge: the window sits 8
            // pixels in from it, e.g. 1920 - (300 + 8) = 1612, and directly above rc.y.
            int x = appBarData.rc.cx - (Width + 8);
            // A right-to-left layout puts the window 8 pixels in from the taskbar's left end
            // instead, e.g. rc.x 0 gives x 8.
            if (RightToLeft == RightToLeft.Yes)
            {
                x = appBarData.rc.x + 8;
            }
            int y = appBarData.rc.y - Height;

            // A taskbar docked at the top has the window just below it; one docked at the left or
            // right has it beside the taskbar's bottom end.
            switch (appBarData.uEdge)
            {
                case Constants.ABE_TOP:
                    y = appBarData.rc.cy;
                    break;
                // Left and right docking replace x even for right-to-left layouts. For example, a
                // left taskbar with rc.cx 60 gives x 68.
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
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // This blocks for 1000 ms while the window fades out and is hidden.
            Win32.AnimateWindow(Handle, 1000, AnimateWindowFlags.Blend | AnimateWindowFlags.Hide);
        }
        private void LinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The toast is dismissed before the command runs, so the command executes with the
            // window already closing.
            Close();
            if(Command != null)
            {
                Command.Execute();
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Toast));
            this._LabelImage = new System.Windows.Forms.Label();
            this._LabelPrompt = new System.Windows.Forms.Label();
            this._LinkLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // _LabelImage
            // 
            resources.ApplyResources(this._LabelImage, "_LabelImage");
            this._LabelImage.Name = "_LabelImage";
            // 
            // _LabelPrompt
            // 
            this._LabelPrompt.ForeColor = System.Drawing.Color.DodgerBlue;
            resources.ApplyResources(this._LabelPrompt, "_LabelPrompt");
            this._LabelPrompt.Name = "_LabelPrompt";
            // 
            // _LinkLabel
            // 
            resources.ApplyResources(this._LinkLabel, "_LinkLabel");
            this._LinkLabel.Name = "_LinkLabel";
            this._LinkLabel.TabStop = true;
            this._LinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelLinkClicked);
            // 
            // Toast
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this._LinkLabel);
            this.Controls.Add(this._LabelPrompt);
            this.Controls.Add(this._LabelImage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Toast";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }
    }
}
