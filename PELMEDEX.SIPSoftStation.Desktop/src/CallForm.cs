/*
 * Runs a single softphone call window: a Windows Forms dialog that hosts a WPF dial pad and
 * telephony display and drives the softphone engine through spe_create_call, spe_control_call,
 * spe_get_call and spe_query_call. Outgoing calls start from digits collected in DialText and the
 * Dial button or Enter key. Incoming and already-running calls arrive through PopIncomingCall,
 * PopExistingCall and the engine notifications the form subscribes to in OnLoad and drops in
 * OnClosing. All paths share _callHandle: zero means idle, nonzero means digits go out as DTMF and
 * hold, mute, pickup and disconnect act on that call. Engine callbacks hand UI work to the form's
 * thread with BeginInvoke, and DoDisconnectUpdateUi returns the buttons and display to the idle
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using PELMEDEX.Client.Resources;
using PELMEDEX.Interop.SoftphoneEngine;
using PELMEDEX.Interop.Windows;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Provision;
using PELMEDEX.Windows.Controls;
using PELMEDEX.Windows.Input;
using PELMEDEX.Windows.WindowsApiCodePack.Shell.Taskbar;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    public class CallForm : Form
    {
        #region #PRIVATE#
        /// <summary>
        /// Lock object for the double-checked creation in Instance, so two threads asking at once
        /// cannot both build a form.
        /// </summary>
        private static readonly object _Padlock = new object();
        
        #endregion

        #region #PUBLIC#
        /// <summary>
        /// Shared counter for the "callId" property sent with each outgoing call; MakeCall reads
        /// then increments it, so the first call sends "1000", the next "1001", and so on across
        /// every form instance.
        /// </summary>
        public static int _CallId = 1000;
        #endregion

        #region #PROTECTED#
        #endregion
        #region #CONSTRUCTORS#
        /// <summary>
        /// Protected so callers go through Instance. The dial pad command's can-execute lambda
        /// reads _reloadInProgress, which is why ReloadInProgress also asks WPF to requery
        /// commands.
        /// </summary>
        protected CallForm()
        {
            _pinRemover = ServicesManager.Get<IPinRemover>();
            Icon = SoftPhone.MakeCall.Icon;
            InitializeComponent();
            // The dial pad forwards each key press as a string parameter to DigitPressed; while a
            // reload is running the command reports it cannot execute, so the pad stops accepting
            // digits.
            _dialPadViewModel = new DialPadViewModel(new RelayCommand(DigitPressed, obj => !_reloadInProgress), null, null, null) { HasDialOptions = false };
            _dialPad.DataContext = _dialPadViewModel;
            _timer = new System.Windows.Threading.DispatcherTimer {
                                                                          Interval = new TimeSpan(1000L),
            };
            // Each tick only redraws the elapsed time; the timer runs between a call being placed
            // or answered and DoDisconnectUpdateUi stopping it.
            _timer.Tick += TimerTick;

            _isIncomingCall = false;          
            _telephonyDisplay.ConnectedState = ConnectedState.NoConnection;
        }
        #endregion

        #region #PINVOKE_CONSTANTS#
        #endregion
        #region #PINVOKE#
        #endregion

        #region #PROPERTIES#
        /// <summary>
        /// Set by StartAlerting and cleared by StopAlerting and DoDisconnectUpdateUi; it tracks
        /// whether an offered call has not yet been answered.
        /// </summary>
        private bool _isAlerting;
        private bool _reloadInProgress;
        /// <summary>
        /// Raised while PopExistingCall copies the engine's hold and mute state into the check
        /// boxes, so their CheckedChanged handlers do not send that state back to the engine as a
        /// new command.
        /// </summary>
        private bool _suspendMuteHoldEvents;
        /// <summary>
        /// Engine handle of the call this window controls; IntPtr.Zero means no call, and most
        /// handlers test it before talking to the engine.
        /// </summary>
        private IntPtr _callHandle;
        private readonly System.Windows.Threading.DispatcherTimer _timer;
        private DateTime _callStarted;
        /// <summary>
        /// Set by PopIncomingCall before the first Show so OnLoad can fill the display with the
        /// caller; OnLoad clears it again.
        /// </summary>
        private bool _isIncomingCall;
        /// <summary>
        /// Caller number shown by SetCallerIdDisplay, filled from a fromUrl, contact or caller
        /// argument depending on how the call arrived.
        /// </summary>
        private string _incomingNumber;
        private readonly DialPadViewModel _dialPadViewModel;
        private readonly IPinRemover _pinRemover;

        private System.ComponentModel.IContainer components;
        private DialPad _dialPad;
        private System.Windows.Forms.Button _ButtonDial;
        private System.Windows.Forms.Button _ButtonDisconnect;
        private System.Windows.Forms.Button _ButtonClear;
        private System.Windows.Forms.Button _ButtonPickup;
        private System.Windows.Forms.CheckBox _ButtonHold;
        private System.Windows.Forms.CheckBox _ButtonMute;
        private System.Windows.Forms.Integration.ElementHost _elementHost;
        private System.Windows.Forms.Integration.ElementHost _displayElementHost;
        private TelephonyDisplay _telephonyDisplay;
        
        #endregion

        #region #EVENT_HANDLERS#
        #endregion

        #region #DELEGATES#
        #endregion

        #region #HELPERS#
        private void TimerTick(object sender, EventArgs e)
        {
            SetTime();
        }

        /// <summary>
        /// Formats elapsed time since _callStarted as hh:mm:ss; for a call started 3725 seconds ago
        /// the display reads "01:02:05".
        /// </summary>
        private void SetTime()
        {
            TimeSpan timeDiff = DateTime.Now.Subtract(_callStarted);
            
            _telephonyDisplay.Duration = $"{timeDiff.Hours:D2}:{timeDiff.Minutes:D2}:{timeDiff.Seconds:D2}";
        }

        /// <summary>
        /// Unsubscribes from the engine's line and call handlers, which are process-wide instances;
        /// without this they would keep calling into a closed form after Instance has built a new
        /// one.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            using ( TraceTopics.Application.Scope() )
            {
                CallHandler.Instance().CallNotify -= CallFormCallNotify;
                LineHandler.Instance().LineNotify -= CallFormLineNotify;
                _timer.Stop();
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// Places an outgoing call in two engine steps: create a call object on LineHandle tagged
        /// with a fresh callId, then send "invite" with DialText as the address. The buttons,
        /// display and timer switch to the in-call state only after both steps report no error.
        /// </summary>
        private void MakeCall()
        {
            if (LineHandle == IntPtr.Zero)
            {
                TraceTopics.Application.Warning("Can't make call because LineHandle is zero");
                return;
            }

            //create call
            var properties = new Collection<SpeProperty>();
            // Formats the counter before incrementing it, so the value sent is the one read and
            // the next call gets one higher.
            var callIdProp = new SpeProperty { Name = "callId", Values = new[] { $"{_CallId++:D}" }.ToList().AsReadOnly() };
            properties.Add(callIdProp);
            TraceTopics.Application.Status("Dialing call to {}", DialText);
            // The handle is stored before the error check, and a nonzero handle is what later
            // makes digits go out as DTMF and enables hold, mute and disconnect.
            _callHandle = SoftphoneEngine.spe_create_call(LineHandle, new ReadOnlyCollection<SpeProperty>(properties), out var responseProperties, out var errInfo);
            if (errInfo != null)
            {
                TraceTopics.Application.Error("Create Call error: {}", errInfo.ErrorMessage);
                return;
            }

            //control call to invite
            properties.Clear();
            var addressProp = new SpeProperty();
            var address = DialText;
            addressProp.Name = "address";
            addressProp.Values = new[] { address }.ToList().AsReadOnly();
            properties.Add(addressProp);

            SoftphoneEngine.spe_control_call(_callHandle, "invite", new ReadOnlyCollection<SpeProperty>(properties), out responseProperties, out errInfo);
            if (errInfo != null)
            {
                TraceTopics.Application.Error("Create Call error: {}", errInfo.ErrorMessage);
                return;
            }

            // Dial and Clear are turned off because during a call further digits are DTMF and no
            // second call can be placed from this window.
            _ButtonDial.Enabled = false;
            _ButtonHold.Enabled = true;
            _ButtonDisconnect.Enabled = true;
            _ButtonMute.Enabled = true;
            _ButtonClear.Enabled = false;

            _telephonyDisplay.ConnectedState = ConnectedState.Connected;
            _telephonyDisplay.Destination = address;

            // The duration shown counts from the moment the invite was sent, not from the remote
            // side answering.
            _callStarted = DateTime.Now;
            _timer.Start();
        }

        /// <summary>
        /// Exceptions from the engine calls are logged here so a failed dial leaves the window
        /// open.
        /// </summary>
        private void ButtonDialClick(object sender, EventArgs e)
        {
            using ( TraceTopics.Application.Scope() )
            {
                try
                {
                    MakeCall();
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex,"Exception while making an outgoing call");
                }
            }
        }

        private void ButtonDisconnectClick(object sender, EventArgs e)
        {
            using ( TraceTopics.Application.Scope() )
            {
                try
                {
                    DoDisconnect();
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Handles a dial pad press. The digit is always appended to DialText; if a call exists it
        /// is also sent as a DTMF "digits" command, otherwise only the display is updated. For
        /// example DialText "12" with no call plus "3" gives "123" on the display and enables Dial
        /// and Clear.
        /// </summary>
        private void DigitPressed(object obj)
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    // The pattern match both filters out non-string parameters and binds the digit
                    // text; anything else is ignored.
                    if (!(obj is string digit))
                    {
                        return;
                    }

                    DialText += digit;

                    // A nonzero handle means a call is in progress, so the digit is sent as DTMF
                    // rather than added to the destination on the display.
                    if (_callHandle != IntPtr.Zero)
                    {
                        //if calling and sending DTMF
                        Collection<SpeProperty> properties = new Collection<SpeProperty>();
                        SpeProperty digitsProp = new SpeProperty();
                        digitsProp.Name = "digits";
                        digitsProp.Values = new[] { digit }.ToList().AsReadOnly();
                        properties.Add(digitsProp);
                        TraceTopics.Application.Status("Sending DTMF: {}", digit);
                        SoftphoneEngine.spe_control_call(_callHandle, "dtmf", new ReadOnlyCollection<SpeProperty>(properties), out var responseProperties, out var errInfo);
                        if (errInfo != null)
                        {
                            TraceTopics.Application.Error("Error sending DTMF: {}", errInfo.ErrorMessage);
                        }
                    }
                    else
                    {
                        //just dialing
                        _telephonyDisplay.Destination = DialText;
                        _ButtonClear.Enabled = true;
                        _ButtonDial.Enabled = true;
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Removes the last character from DialText and, when no call is connected, from the
        /// displayed destination too. While connected the display shows the called or calling
        /// party, so only DialText, which holds DTMF digits, is shortened. Nothing happens when
        /// either string is null or empty; for DialText "123" the result is "12".
        /// </summary>
        private void ClearLastDigit()
        {
            var dialedText = _telephonyDisplay.Destination;
            var dialString = DialText;

            if (dialedText != null && dialedText.Length >= 1 && dialString != null && dialString.Length >= 1)
            {
                // While a call is connected the display keeps showing the other party, so it is
                // left untouched.
                if (_telephonyDisplay.ConnectedState != ConnectedState.Connected)
                   _telephonyDisplay.Destination = dialedText.Remove(dialedText.Length - 1);

                DialText = dialString.Remove(dialString.Length - 1);
                // Clear and Dial are enabled only while some destination text remains; Dial stays
                // off while a call is active.
                _ButtonClear.Enabled = !(string.IsNullOrEmpty(_telephonyDisplay.Destination));
                _ButtonDial.Enabled = _callHandle == IntPtr.Zero && !(string.IsNullOrEmpty(_telephonyDisplay.Destination));
            }
        }

        /// <summary>
        /// Wired to the Clear button; removes one digit per click via ClearLastDigit.
        /// </summary>
        private void ButtonClearClick(object sender, EventArgs e)
        {
            using ( TraceTopics.Application.Scope() )
            {
                try
                {
                    ClearLastDigit();
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// KeyPreview is on, so the form sees keys before the focused control. Enter dials only if
        /// the Dial button is enabled, Escape and Delete empty DialText without changing the
        /// display, Backspace removes one digit, and every other key is passed to the dial pad so
        /// it can treat it as a digit press.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            var handled = false;

            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Enter:
                    handled = true;
                    if (_ButtonDial.Enabled)
                    {
                        MakeCall();
                    }

                    break;
                case System.Windows.Forms.Keys.Escape:
                case System.Windows.Forms.Keys.Delete:
                    DialText = string.Empty;
                    handled = true;
                    break;        
                case System.Windows.Forms.Keys.Back:
                    ClearLastDigit();
                    handled = true;            
                    break;
            }

            if (!handled)
            {
                // Lets the dial pad map number and symbol keys, with Shift, to its own buttons and
                // raise DigitPressed.
                _dialPad.HandleKeyDown(e.KeyCode, e.Shift);
            }

            e.Handled = handled;

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Forwarded so the dial pad can release any key it pressed visually on the matching key
        /// down.
        /// </summary>
        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            _dialPad.HandleKeyUp(e.KeyCode, e.Shift);

            base.OnKeyUp(e);
        }

        /// <summary>
        /// Runs once before the form is first shown: sets button images, starts with Dial and Clear
        /// disabled until digits are entered, and subscribes to engine notifications that OnClosing
        /// removes again.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _pinRemover.RemovePin(this);
            _ButtonHold.Image = SoftPhone.PhoneHold.Image16;
            _ButtonDisconnect.Image = SoftPhone.PhoneDisconnect.Image16;
            _ButtonDial.Image = SoftPhone.PhoneCall.Image16;
            _ButtonClear.Image = SoftPhone.Eraser.Image16;
            _ButtonClear.Enabled = false;
            _ButtonDial.Enabled = false;
            _ButtonMute.Image = SoftPhone.PhoneMute.Image16;
            _ButtonPickup.Image = SoftPhone.PhonePickUp.Image16;

            // PopIncomingCall sets this flag before calling Show, so a window opened for an
            // incoming call shows the caller as soon as it loads; the flag is cleared so later
            // loads do not repeat this.
            if (_isIncomingCall)
            {
                _isIncomingCall = false;

                _telephonyDisplay.Destination = _incomingNumber;
                _telephonyDisplay.ConnectedState = ConnectedState.Connected;
            }

            CallHandler.Instance().CallNotify += CallFormCallNotify;
            LineHandler.Instance().LineNotify += CallFormLineNotify;
        }

        /// <summary>
        /// Engine line callback. Only SIPInboundIndication is handled: the caller is taken from the
        /// fromUrl property, the call handle is obtained from the engine with the same properties,
        /// and the alerting UI is queued onto the form's thread with BeginInvoke. Other line events
        /// are only logged.
        /// </summary>
        private void CallFormLineNotify(IntPtr userData, IntPtr handle, string evt, IEnumerable properties)
        {
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("CallForm_LineNotify called. Event = {}", evt);
                try
                {
                    if (String.Equals(evt, "SIPInboundIndication", StringComparison.OrdinalIgnoreCase))
                        {
                        foreach (SpeProperty property in properties)
                            {
                            if (String.Equals(property.Name, "fromUrl", StringComparison.OrdinalIgnoreCase))
                            {
                                // The URL is converted to a dial string for display; only the
                                // first value of the property is used.
                                _incomingNumber = SIPSoftstationClient.UrlToDialString(property.Values[0]);
                                TraceTopics.Application.Verbose("Incoming call from {}", _incomingNumber);
                            }
                        }

                        // The handle is adopted only when the engine returns no error; on failure
                        // the previous _callHandle is kept and no alert is shown.
                        var newCallHandle = SoftphoneEngine.spe_get_call( handle, properties, out var newProps,
                            out var errInfo );
                        if (null == errInfo)
                        {
                            _callHandle = newCallHandle;
                            TraceTopics.Application.Verbose("Setting incoming call handle to '{}'.",
                                _callHandle);
                            BeginInvoke(new MethodInvoker(DoAlerting));
                        }
                        else
                        {
                            TraceTopics.Application.Error("Get Call failed, error: {}.", errInfo.ErrorMessage);
                        }
                    }
                }
                catch ( Exception ex )
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Engine call callback that maps four events to UI actions. Disconnect indication and
        /// confirmation are acted on only for the call this window holds; an indication also sends
        /// a disconnect, while a confirmation only resets the UI. Answer indication reads the
        /// contact and switches to the answered UI; answer confirmation adopts the engine's handle
        /// first.
        /// </summary>
        private void CallFormCallNotify(IntPtr userData, IntPtr callHandle, string evt, IEnumerable properties)
        {
            using (TraceTopics.Call.Scope())
            {
                TraceTopics.Call.Status("CallForm_CallNotify called, Event = {}.", evt);
                try
                {
                    if (String.Equals(evt, "SIPDisconnectIndication", StringComparison.OrdinalIgnoreCase))
                    {
                        TraceTopics.Call.Status("SIPDisconnectIndication, Call Handle = {}", callHandle.ToInt32());
                        // Events for other calls are ignored so a second call's hang-up cannot
                        // clear this window.
                        if (callHandle == _callHandle)
                        {
                            if (InvokeRequired)
                            {
                                // The callback may run off the UI thread; BeginInvoke queues the
                                // work on the form's thread without waiting for it.
                                BeginInvoke(new MethodInvoker(DoDisconnect));
                            }
                            else
                            {
                                DoDisconnect();
                            }
                        }
                    }
                    else if (String.Equals(evt, "SIPDisconnectConfirmation", StringComparison.OrdinalIgnoreCase))
                    {
                        TraceTopics.Call.Status("SIPDisconnectConfirmation, Call Handle = {}", callHandle.ToInt32());

                        if (callHandle == _callHandle)
                        {
                            if (InvokeRequired)
                            {
                                BeginInvoke(new MethodInvoker(DoDisconnectUpdateUi));
                            }
                            else
                            {
                                DoDisconnectUpdateUi();
                            }
                        }
                    }
                    else if (String.Equals(evt, "SIPAnswerIndication", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (SpeProperty property in properties)
                        {
                            if (String.Equals(property.Name, "contact", StringComparison.OrdinalIgnoreCase))
                            {
                                _incomingNumber =
                                    SIPSoftstationClient.UrlToDialString(property.Values[0]);
                                TraceTopics.Application.Verbose("Incoming call from {}",
                                    _incomingNumber);
                            }
                        }

                        // Shows the answered state with the contact as the displayed party and
                        // restarts the duration timer.
                        BeginInvoke(new MethodInvoker(DoPickup));
                    }
                    else if (String.Equals(evt, "SIPAnswerConfirmation", StringComparison.OrdinalIgnoreCase))
                    {
                        TraceTopics.Call.Verbose("We have picked up the call, now change the UI to reflect this.");
                        // Adopting the handle from the event lets hold, mute and disconnect act on
                        // the answered call even if this window was holding a different handle.
                        _callHandle = callHandle;
                        BeginInvoke(new MethodInvoker(DoPickup));
                    }
                }
                catch ( Exception ex )
                {
                    TraceTopics.Call.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Returns the window to idle: clears the handle, disables every call button, unchecks hold
        /// and mute, stops the timer and empties the display and DialText.
        /// </summary>
        private void DoDisconnectUpdateUi()
        {
            using ( TraceTopics.Call.Scope() )
            {
                // The handle is cleared first so unchecking hold and mute below fires their
                // CheckedChanged handlers with a zero handle, which makes them send nothing to the
                // engine.
                _callHandle = IntPtr.Zero;
                _ButtonDisconnect.Enabled = false;
                _ButtonDial.Enabled = false;
                _ButtonClear.Enabled = false;
                _ButtonHold.Enabled = false;
                _ButtonMute.Enabled = false;
                _ButtonHold.Checked = false;
                _ButtonMute.Checked = false;
                _ButtonPickup.Enabled = false;

            if (_isAlerting)
            {
                _isAlerting = false;
            }

            _timer.Stop();
            _telephonyDisplay.Destination = string.Empty;
            _telephonyDisplay.Duration = string.Empty;
            _telephonyDisplay.ConnectedState = ConnectedState.NoConnection;
            DialText = string.Empty;
            }
        }

        /// <summary>
        /// Shared by alerting, pickup and popped calls to show _incomingNumber as the connected
        /// party.
        /// </summary>
        private void SetCallerIdDisplay()
        {
            _telephonyDisplay.Destination = _incomingNumber;
            _telephonyDisplay.ConnectedState = ConnectedState.Connected;
        }

        /// <summary>
        /// Shows an offered call: Pickup and Disconnect are available, Dial and Mute are not until
        /// it is answered.
        /// </summary>
        private void DoAlerting()
        {
            _ButtonPickup.Enabled = true;
            _ButtonMute.Enabled = false;
            _ButtonDial.Enabled = false;
            _ButtonDisconnect.Enabled = true;
            SetCallerIdDisplay();
        }

        /// <summary>
        /// Switches to the answered state; the duration restarts from now, so time spent ringing is
        /// not counted.
        /// </summary>
        private void DoPickup()
        {
            _ButtonPickup.Enabled = false;
            _ButtonDial.Enabled = false;
            _ButtonHold.Enabled = true;
            _ButtonDisconnect.Enabled = true;
            _ButtonMute.Enabled = true;
            SetCallerIdDisplay();

            _callStarted = DateTime.Now;
            StopAlerting();
            _timer.Start();
        }

        /// <summary>
        /// Sends a "disconnect" command with no properties for the current call, then resets the UI
        /// even if the engine reported an error, so the window never stays stuck in a call. Does
        /// nothing when no call is held.
        /// </summary>
        private void DoDisconnect()
        {
            using ( TraceTopics.Application.Scope() )
            {
                if (_callHandle != IntPtr.Zero)
                {
                    SoftphoneEngine.spe_control_call( _callHandle, "disconnect", null, out var properties,
                        out var errInfo );
                    if (null != errInfo)
                    {
                        TraceTopics.Application.Error("Error issuing a disconnect command: {}", errInfo.ErrorMessage);
                    }

                    DoDisconnectUpdateUi();
                }
            }
        }

        /// <summary>
        /// Brings the window up and to the foreground for dialing; the owner argument is not used
        /// by this code.
        /// </summary>
        public void Pop(Form ownerForm)
        {
            using ( TraceTopics.Application.Scope() )
            {
                try
                {
                    this.Show();
                    Win32.SetForegroundWindow(this.Handle);
                }
                catch ( Exception ex )
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Shows a call that was already running before the window opened. The call is marshalled
        /// onto the form's thread, then its connected, hold and mute state is read from the engine
        /// and copied into the buttons, and the timer continues from the given start time.
        /// </summary>
        public void PopExistingCall(Form ownerForm, IntPtr callHandle, string incomingCallId, DateTime callStartTime)
        {
            if (InvokeRequired)
            {
                // Re-enters this method on the UI thread with the same arguments and returns at
                // once.
                BeginInvoke(new PopExistingCallDelegate(PopExistingCall), new object[]
                    {ownerForm, callHandle, incomingCallId, callStartTime});
                return;
            }

            using ( TraceTopics.Application.Scope() )
            {
                try
                {
                    var call_connected   = false;
                    var call_muted       = false;
                    var call_on_hold     = false;

                    StartAlerting();

                    //Updateui
                    SoftphoneEngine.spe_query_call( callHandle, null, out var properties, out var errInfo );

                    // On a query error the three flags stay false, so the window shows the call as
                    // unconnected, with Pickup enabled and Hold and Mute disabled.
                    if (null != errInfo)
                    {
                        TraceTopics.Application.Error("Query Call error: {}", errInfo.ErrorMessage);
                    }
                    else
                    {
                        foreach (SpeProperty property in properties)
                        {
                            if (String.Equals(property.Name, "connected",
                                StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (property.Values.Count > 0)
                                {
                                    // TryParse leaves the flag false for any value that is not a
                                    // recognised boolean.
                                    Boolean.TryParse(property.Values[0], out call_connected);
                                }
                            }
                            else if (String.Equals(property.Name, "hold", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (property.Values.Count > 0)
                                {
                                    Boolean.TryParse(property.Values[0], out call_on_hold);
                                }
                            }
                            else if (String.Equals(property.Name, "mute", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (property.Values.Count > 0)
                                {
                                    Boolean.TryParse(property.Values[0], out call_muted);
                                }
                            }
                        }
                    }

                    _isIncomingCall = false;
                    _callHandle     = callHandle;
                    _callStarted    = callStartTime;
                    _incomingNumber = incomingCallId;
                    SetCallerIdDisplay();

                    // Drawn once now so the display shows the real elapsed time before the first
                    // timer tick.
                    SetTime();
                    _timer.Start();

                    Show();
                    SuspendLayout();
                    // Guards the Checked assignments below; without it setting Checked would fire
                    // the CheckedChanged handlers, which would query the engine and send a
                    // toggling command against the state just copied from it.
                    _suspendMuteHoldEvents = true;
                    _ButtonClear.Enabled   = false;
                    _ButtonDial.Enabled    = false;
                    _ButtonHold.Enabled    = call_connected;
                    _ButtonHold.Checked    = call_on_hold;
                    // An unconnected call is still ringing, so Pickup is offered; once connected,
                    // Hold and Mute take its place.
                    _ButtonPickup.Enabled  = !call_connected;
                    _ButtonMute.Enabled    = call_connected;
                    _ButtonMute.Checked    = call_muted;
                    _ButtonDisconnect.Enabled = true;
                    _suspendMuteHoldEvents    = false;
                    ResumeLayout(true);


                    Visible = true;
                    Refresh();
                }
                catch ( Exception ex )
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Shows a ringing incoming call. Like PopExistingCall it moves onto the UI thread and
        /// queries the engine, but only the connected flag drives the buttons. It sets
        /// _isIncomingCall so OnLoad fills the display on the first Show, then flashes the window.
        /// </summary>
        public void PopIncomingCall(Form ownerForm, IntPtr callHandle, string strIncomingNumber)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PopIncomingCallDelegate(PopIncomingCall), new object[]
                    {ownerForm, callHandle, strIncomingNumber});
                return;
            }
            using (TraceTopics.Application.Scope())
            {
                try
                    {
                    var call_connected = false;
                    StartAlerting();

                        //Updateui
                        SoftphoneEngine.spe_query_call(callHandle, null, out var properties, out var errInfo);

                        if (null != errInfo)
                        {
                            TraceTopics.Application.Error("Query Call error: {}", errInfo.ErrorMessage);
                        }
                        else
                        {
                            foreach (SpeProperty property in properties)
                            {
                                if (String.Equals(property.Name, "connected",
                                    StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (property.Values.Count > 0)
                                    {
                                        Boolean.TryParse(property.Values[0], out call_connected);
                                    }
                                }
                                else if (String.Equals(property.Name, "hold",
                                    StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (property.Values.Count > 0)
                                    {
                                        Boolean.TryParse(property.Values[0], out var call_on_hold);
                                    }
                                }
                                else if (String.Equals(property.Name, "mute",
                                    StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (property.Values.Count > 0)
                                    {
                                        Boolean.TryParse(property.Values[0], out var call_muted);
                                    }
                                }
                            }
                        }

                        // Read by OnLoad, which only runs on the first Show; a window that is
                        // already loaded keeps its previous display text here.
                        _isIncomingCall = true;
                        _incomingNumber = strIncomingNumber;
                        _callHandle     = callHandle;
                        Show();
                        SuspendLayout();
                        _ButtonClear.Enabled      = false;
                        _ButtonDial.Enabled       = false;
                        _ButtonHold.Enabled       = call_connected;
                        _ButtonPickup.Enabled     = !call_connected;
                        _ButtonMute.Enabled       = call_connected;
                        _ButtonDisconnect.Enabled = true;
                        ResumeLayout(true);
                        Visible = true;
                        Refresh();

                        // FlashWindowEx with FLASHW_ALL flashes both the caption and the taskbar
                        // button; uCount gives 10 flashes and dwTimeout sets the flash rate to 500
                        // ms.
                        var finfo = new FLASHWINFO
                        {
                                            hwnd    = Handle,
                                            cbSize  = (uint) System.Runtime.InteropServices.Marshal.SizeOf(typeof(FLASHWINFO)),
                                            dwTimeout = 500,
                                            dwFlags = Win32.FLASHW_ALL,
                                            uCount  = 10,
                                        };

                        Win32.FlashWindowEx(ref finfo);
                    }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }


        /// <summary>
        /// Public hang-up entry point; marshals to the UI thread and only disconnects when the
        /// window is visible.
        /// </summary>
        public void Disconnect()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Disconnect));
                return;
            }
            using ( TraceTopics.Application.Scope() )
            {
                if (Visible)
                {
                    DoDisconnect();
                }
            }
        }

        private void StartAlerting()
        {
            _isAlerting = true;
        }

        private void StopAlerting()
        {
            _isAlerting = false;
        }

        /// <summary>
        /// Sends "answer" for the held call and switches to the answered UI only if the engine
        /// reports no error; with no handle the click does nothing.
        /// </summary>
        private void ButtonPickupClick(object sender, EventArgs e)
        {
            using ( TraceTopics.Application.Scope() )
            {
                try
                {
                    if (_callHandle != IntPtr.Zero)
                    {
                        // incoming call and pickup
                        TraceTopics.Application.Verbose("Issuing a pickup on call handle '{}'.",
                            _callHandle.ToInt32());
                        SoftphoneEngine.spe_control_call( _callHandle, "answer", null, out var properties,
                            out var errInfo );
                        if (null != errInfo)
                        {
                            TraceTopics.Application.Error("Error issuing a PICKUP command: {}", errInfo.ErrorMessage);
                        }
                        else
                        {
                            TraceTopics.Application.Status("Pickup call from {}", _incomingNumber);
                            DoPickup();
                        }
                    }
                }
                catch ( Exception ex )
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        private void ShowHelp()
        {
            System.Windows.Forms.Help.ShowHelp(this, "http://help.example/?p=39417");
        }

        /// <summary>
        /// Shows help when F1 is pressed and marks the event handled so the request goes no
        /// further.
        /// </summary>
        protected override void OnHelpRequested(System.Windows.Forms.HelpEventArgs e)
        {
            ShowHelp();
            e.Handled = true;
        }

        private void CallFormHelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ShowHelp();
        }

        /// <summary>
        /// Toggles hold by asking the engine for the call's current hold state and sending the
        /// opposite as the "flag" property; if the engine reports hold "true", "false" is sent. The
        /// check box state itself is not read. A query error ends the handler without sending a
        /// command.
        /// </summary>
        private void ButtonHoldCheckedChanged(object sender, EventArgs e)
        {
            using ( TraceTopics.Application.Scope() )
            {
                try
                {
                    if (!_suspendMuteHoldEvents)
                    {
                        if (_callHandle != IntPtr.Zero)
                        {
                            var toHold = false;

                            var properties = new Collection<SpeProperty>();
                            var holdProp = new SpeProperty();
                            SoftphoneEngine.spe_query_call(_callHandle, null, out var responseProperties, out var errInfo);
                            if (errInfo != null)
                            {
                                TraceTopics.Application.Error("Error getting the hold status of the call: {}",
                                    errInfo.ErrorMessage);
                                return;
                            }

                            if (responseProperties != null)
                            {
                                foreach (SpeProperty prop in responseProperties)
                                {
                                    // If the engine reports no hold property the value stays
                                    // false, so the command sent is "true".
                                    if (prop.Name == "hold")
                                    {
                                        toHold = prop.Values[0] == "true";
                                    }
                                }
                            }

                            holdProp.Name = "flag";
                            holdProp.Values = new[] { toHold ? "false" : "true" }.ToList().AsReadOnly();

                            properties.Add(holdProp);
                            SoftphoneEngine.spe_control_call(_callHandle, "hold", new ReadOnlyCollection<SpeProperty>(properties), out responseProperties,
                                out errInfo);
                            if (errInfo != null)
                            {
                                TraceTopics.Application.Error("Control Call error: {}", errInfo.ErrorMessage);
                            }
                        }
                    }
                }
                catch ( Exception ex )
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Toggles mute the same way as hold: the current "mute" value from the engine decides the
        /// flag, and its inverse is sent. Here a query error is only logged and the command still
        /// goes out.
        /// </summary>
        private void ButtonMuteCheckedChanged(object sender, EventArgs e)
        {
            using ( TraceTopics.Application.Scope() )
            {
                try
                {
                    if (!_suspendMuteHoldEvents)
                    {
                        if (_callHandle != IntPtr.Zero)
                        {
                            var properties = new Collection<SpeProperty>();
                            var muteProperty = new SpeProperty();

                            SoftphoneEngine.spe_query_call(_callHandle, null, out var responseProperties, out var errInfo);
                            if (errInfo != null)
                            {
                                TraceTopics.Application.Error("Query Call error getting the mute setting of the call: {}",
                                    errInfo.ErrorMessage);
                            }

                            var toMute = false;
                            if (responseProperties != null)
                            {
                                // FirstOrDefault gives false when there is no mute property, so
                                // the call is then muted with "true".
                                toMute = responseProperties.OfType<SpeProperty>()
                                    .Where( prop => prop.Name == "mute" )
                                    .Select( prop => prop.Values[0] == "true" )
                                    .FirstOrDefault();
                            }

                            muteProperty.Name = "flag";
                            muteProperty.Values = new[] { toMute ? "false" : "true" }.ToList().AsReadOnly();

                            properties.Add(muteProperty);
                            SoftphoneEngine.spe_control_call(_callHandle, "mute", new ReadOnlyCollection<SpeProperty>(properties), out responseProperties, out errInfo);
                            if (errInfo != null)
                            {
                                TraceTopics.Application.Error("Error issuing mute command: {}", errInfo.ErrorMessage);
                            }
                        }
                    }
                }
                catch ( Exception ex )
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }
        #endregion

        #region #PUBLIC_STATIC_INTERFACE#

        /// <summary>
        /// Single shared window; Instance builds a new one when none exists or the last one was
        /// disposed, as a modeless form is once closed.
        /// </summary>
        private static CallForm _Instance;
        public static CallForm Instance
        {
            get
            {
                // The unlocked check keeps the common path lock-free; the second check inside the
                // lock stops two threads both creating a form.
                if (_Instance == null || _Instance.IsDisposed)
                {
                    lock (_Padlock)
                    {
                        if (_Instance == null || _Instance.IsDisposed)
                        {
                            _Instance = new CallForm();
                        }
                    }
                }
                return _Instance;
            }
        }
        #endregion

        #region #PUBLIC_INSTANCE_INTERFACE
        
        #endregion

        #region #PROPERTIES# (Public)
        /// <summary>
        /// Digits typed for the destination or sent as DTMF; only this form changes it.
        /// </summary>
        public string DialText { get; private set;  }
        /// <summary>
        /// Engine line used by MakeCall to create calls; a zero handle makes MakeCall log a warning
        /// and return without dialing.
        /// </summary>
        public IntPtr LineHandle { get; set; }
        public IntPtr StationHandle { get; set; }
        #endregion
        #region #INTERNAL#
        /// <summary>
        /// Write-only switch set while configuration reloads. The value is always stored, and the
        /// dial pad command reads it, but the display and buttons are updated only when the window
        /// is visible.
        /// </summary>
        public bool ReloadInProgress
        {
            set
            {
                _reloadInProgress = value;
                if (Visible)
                {
                    DoReloadInProgress(_reloadInProgress);
                }
            }
        }

        /// <summary>
        /// Forces WPF to requery command states so the dial pad picks up the new flag, then shows a
        /// please-wait text and tooltip, or blanks them, and disables or re-enables Dial and Clear.
        /// </summary>
        private void DoReloadInProgress(bool reloadInProgress)
        {
            // ReSharper disable LocalizableElement
            CommandManager.InvalidateRequerySuggested();
            _telephonyDisplay.ConnectedState = ConnectedState.NoConnection;
            _telephonyDisplay.Destination = _reloadInProgress ? Properties.Resources.PleaseWait : string.Empty;
            _telephonyDisplay.ToolTip = _reloadInProgress ? Properties.Resources.ConfigInProgress : string.Empty;
            _ButtonDial.Enabled = !reloadInProgress;
            _ButtonClear.Enabled = !reloadInProgress;
            // ReSharper restore LocalizableElement
        }
        #endregion

        #region #DESIGNER#
        /// <summary>
        /// Releases the designer components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the buttons and the two ElementHosts carrying the WPF dial pad and display,
        /// applies layout and text from the form's resources and wires the click, CheckedChanged
        /// and help handlers. KeyPreview is set so OnKeyDown sees keys before the focused control.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(CallForm));
            _ButtonDial = new System.Windows.Forms.Button();
            _ButtonDisconnect = new System.Windows.Forms.Button();
            _ButtonClear = new System.Windows.Forms.Button();
            _ButtonPickup = new System.Windows.Forms.Button();
            _ButtonHold = new System.Windows.Forms.CheckBox();
            _ButtonMute = new System.Windows.Forms.CheckBox();
            _elementHost = new System.Windows.Forms.Integration.ElementHost();
            _dialPad = new DialPad();
            _displayElementHost = new System.Windows.Forms.Integration.ElementHost();
            _telephonyDisplay = new TelephonyDisplay();
            SuspendLayout();

            resources.ApplyResources(_ButtonDial, "_ButtonDial");
            _ButtonDial.Name = "_ButtonDial";
            _ButtonDial.UseVisualStyleBackColor = true;
            _ButtonDial.Click += ButtonDialClick;

            resources.ApplyResources(_ButtonDisconnect, "_ButtonDisconnect");
            _ButtonDisconnect.Name = "_ButtonDisconnect";
            _ButtonDisconnect.UseVisualStyleBackColor = true;
            _ButtonDisconnect.Click += ButtonDisconnectClick;

            resources.ApplyResources(_ButtonClear, "_ButtonClear");
            _ButtonClear.Name = "_ButtonClear";
            _ButtonClear.UseVisualStyleBackColor = true;
            _ButtonClear.Click += ButtonClearClick;

            resources.ApplyResources(_ButtonPickup, "_ButtonPickup");
            _ButtonPickup.Name = "_ButtonPickup";
            _ButtonPickup.UseVisualStyleBackColor = true;
            _ButtonPickup.Click += ButtonPickupClick;

            resources.ApplyResources(_ButtonHold, "_ButtonHold");
            _ButtonHold.Name = "_ButtonHold";
            _ButtonHold.UseVisualStyleBackColor = true;
            _ButtonHold.CheckedChanged += ButtonHoldCheckedChanged;

            resources.ApplyResources(_ButtonMute, "_ButtonMute");
            _ButtonMute.Name = "_ButtonMute";
            _ButtonMute.UseVisualStyleBackColor = true;
            _ButtonMute.CheckedChanged += ButtonMuteCheckedChanged;

            resources.ApplyResources(_elementHost, "_elementHost");
            _elementHost.Name = "_elementHost";
            _elementHost.Child = _dialPad;

            resources.ApplyResources(_displayElementHost, "_displayElementHost");
            _displayElementHost.Name = "_displayElementHost";
            _displayElementHost.Child = _telephonyDisplay;

            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(_displayElementHost);
            Controls.Add(_elementHost);
            Controls.Add(_ButtonMute);
            Controls.Add(_ButtonHold);
            Controls.Add(_ButtonPickup);
            Controls.Add(_ButtonDisconnect);
            Controls.Add(_ButtonDial);
            Controls.Add(_ButtonClear);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            HelpButton = true;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CallForm";
            HelpButtonClicked += CallFormHelpButtonClicked;
            ResumeLayout(false);
        }
        #endregion
    }
}
