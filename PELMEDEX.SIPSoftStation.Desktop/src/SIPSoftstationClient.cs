/*
 * Runs a hidden notification-area window that drives a native softphone engine through
 * SoftphoneEngine calls: it loads the station id, audio devices and settings from the registry,
 * fetches provisioning data, then creates one engine station and one line for each protocol, port
 * and address-family group of proxies. During load a background task does the engine and
 * provisioning work while a modal progress dialog keeps the UI thread pumping messages. Engine,
 * network adapter, USB and power callbacks arrive on other threads and reach the UI through
 * BeginInvoke or the captured UI scheduler. The state every path shares is the station handle
 * (zero means no station), the _lines map of line handles, the chosen SIP and RTP adapters and
 * Provision. A station is always torn down lines first, and it is rebuilt after network loss,
 * resume, reload or provisioning, while call state is reported to COM clients through the object
 * registered in the Running Object Table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using static PELMEDEX.Client.Resources.SoftPhone;
using PELMEDEX.Components;
using PELMEDEX.Diagnostics;
using PELMEDEX.Interop.SoftphoneEngine;
using PELMEDEX.Interop.Windows;
using PELMEDEX.SIPSoftStation.Desktop.Properties;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Internal.Tasks;
using PELMEDEX.SIPSoftStation.Provision;
using PELMEDEX.Windows.Forms;
using PELMEDEX.Windows.Media;
using PELMEDEX.Windows.WindowsApiCodePack.Shell.Taskbar;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// The main Soft Phone application window.
    /// </summary>
    public class SIPSoftstationClient
                : Form
    {
        /// <summary>
        /// Key that groups proxies into lines, in the form protocol|port|family. For example,
        /// protocol "udp", port 5060 and family "AnyV4" give "udp|5060|AnyV4", and CreateLine later
        /// splits that key on '|' to recover the protocol and the family. The D format writes the
        /// port as plain decimal digits, so two proxies that share a protocol, port and family
        /// always produce the same key.
        /// </summary>
        private const string PROXY_KEY_FORMAT = "{0}|{1:D}|{2}";
        /// <summary>
        /// Name of the root registry value that remembers the path of a downloaded update file, so
        /// that a later UpdateIfRequired pass with no update pending can find the leftover file and
        /// delete it.
        /// </summary>
        private const string UPDATE_FILE_PATH = "UpdateFilePath";
        /// <summary>
        /// Per-user Windows Run key; a value stored under it makes Windows start the named
        /// executable at logon. GetLaunchOnStartupFromRegistry reads it, and
        /// SaveLaunchOnStartupConfiguration writes or deletes the value.
        /// </summary>
        private const string WINDOWS_STARTUP_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Name of this application's value under the Run key. Its presence alone, whatever its
        /// data, is what GetLaunchOnStartupFromRegistry treats as launch on startup being switched
        /// on.
        /// </summary>
        private const string SOFTPHONE_STARTUP_KEY_VALUE = "PureCloud Softphone";

        /// <summary>
        /// Discovery service that probes one network adapter at a time for a provisioning server;
        /// both ServerHasAutoDiscovery and AutoDiscoverUri call Discover with an adapter id.
        /// </summary>
        private readonly IDiscoveryService _discoveryService;
        /// <summary>
        /// Its Value is read only when the options dialog opens, where it is applied to the new
        /// configuration form.
        /// </summary>
        private readonly LazyComponent<IPinRemover> _pinRemover;
        /// <summary>
        /// Registry access for root values and for per-station values stored under StationId;
        /// almost every persisted setting in this form goes through it.
        /// </summary>
        private readonly IRegistryKeyService _registryKeyService;
        /// <summary>
        /// Enumerates the audio input and output devices that are present right now; device
        /// matching and the fallbacks after a removal all read from it.
        /// </summary>
        private readonly IAudioDeviceProvider _audioDevices;
        /// <summary>
        /// Holds the current input and output device selection. SetDevicesToSoftPhoneEngine only
        /// tells the engine which devices to use and never writes here, so this keeps naming the
        /// devices the user selected even while the engine runs on a fallback.
        /// </summary>
        private readonly IAudioSettingsProvider _audioDeviceSettings;
        /// <summary>
        /// Non-null only while the options dialog is open; DisplayOptionsDialog uses it to bring
        /// the open dialog forward instead of opening a second one, and clears it in its finally
        /// block.
        /// </summary>
        private ConfigurationForm _configurationForm;
        /// <summary>
        /// Engine station handle. IntPtr.Zero means that no station exists; audio device changes,
        /// call enumeration and reconfiguration all check it, and HandleNetworkAdapterAvailable
        /// rebuilds the station only while it is zero.
        /// </summary>
        private IntPtr _stationHandle = IntPtr.Zero;
        /// <summary>
        /// Line callbacks and call callbacks passed to every spe_create_line call. CreateLines
        /// fills in their Error and Notify delegates before it creates any line.
        /// </summary>
        private SpeCallbacks _lineCallbacks;
        private SpeCallbacks _callCallbacks;
        /// <summary>
        /// COM-visible station object created in OnLoad. It is registered in the Running Object
        /// Table and pushes registration, call state and quit notifications to connected client
        /// applications.
        /// </summary>
        private SIPSoftStationImpl _sipStationImpl;
        /// <summary>
        /// Cookie returned by RegisterActiveObject; RemoveFromRunningObjectTable hands it back to
        /// Revoke.
        /// </summary>
        private uint _registerCookie;
        /// <summary>
        /// Engine line handles keyed by the PROXY_KEY_FORMAT key of the proxy group each one
        /// serves. It is emptied by DestroyLines and before lines are rebuilt, so Dictionary.Add in
        /// CreateLine never meets a key left over from an earlier station.
        /// </summary>
        private Dictionary<string, IntPtr> _lines;
        /// <summary>
        /// Snapshot of the adapters that were up and not loopback when it was filled, holding one
        /// entry per unicast address other than IPv6 link-local; AssignNetworkAdapters searches it.
        /// </summary>
        private readonly Collection<NetworkAdapterInfo> _availableNetworkAdapters;
        /// <summary>
        /// Counter for line ids. It is incremented before use and never reset, so the first line
        /// created is "line1" and lines rebuilt later keep counting upward.
        /// </summary>
        private int _lineIndex;
        /// <summary>
        /// Dial string of the remote party of the latest incoming or answered call, taken from the
        /// fromUrl or contact property. It is reported to COM clients and passed to the call form.
        /// </summary>
        private string _incomingCallId;
        /// <summary>
        /// Listens for USB plug and play arrivals and removals through this form's window handle;
        /// SubscribeToUsbDeviceMessages attaches it, and OnClosing releases and destroys the
        /// handle.
        /// </summary>
        private readonly DeviceListener<USBPlugAndPlayDeviceTraits> _usbDeviceListener = new DeviceListener<USBPlugAndPlayDeviceTraits>(new USBPlugAndPlayDeviceTraits());
        /// <summary>
        /// Configuration URL of the provisioned station. It stays null until a configuration has
        /// been loaded, provisioned or discovered, and Shutdown uses that null to skip persisting
        /// station settings.
        /// </summary>
        private string _configurationUrl;
        /// <summary>
        /// Set when an answer is indicated or confirmed and cleared when a call is disconnected.
        /// PopCallForm uses it to choose between the existing-call view, which also receives
        /// _callStartTime, and the incoming-call view.
        /// </summary>
        private bool _existingCall;
        private DateTime _callStartTime;
        /// <summary>
        /// Scheduler bound to the thread that constructed the form; HandleNetworkAdapterUnavailable
        /// runs its UI step on it.
        /// </summary>
        private TaskScheduler _uiScheduler;
        /// <summary>
        /// Provisioning client; it is started at the beginning of the load task and stopped in
        /// Shutdown.
        /// </summary>
        private IProvisionClient _provisionClient;
        private readonly IUpdateFileProvider _updateFileProvider;
        /// <summary>
        /// Result of the most recent configuration lookup made by ConfigurationExistsOnServer.
        /// </summary>
        private IProvisionConfig _provisionConfig;
        private ISoftPhoneDataProvider _dataProvider;
        /// <summary>
        /// Base address of the provisioning server; CreateUpdateUrl uses only its scheme, host and
        /// port. It is set from the registry ConfigUrl, from discovery or from the provisioning
        /// wizard.
        /// </summary>
        private Uri _serverUri;
        /// <summary>
        /// Root registry value UpdateFile, read in CheckForProvisioning and written to the trace by
        /// UpdateIfRequired.
        /// </summary>
        private string _updateFile;
        /// <summary>
        /// Path of a previously downloaded update file, read back from the registry;
        /// RemoveUpdateFilePath parses it and deletes the file.
        /// </summary>
        private string _updateFilePath;
        /// <summary>
        /// Registration cookie from RegisterTypeForComClients. The value -1 means the type was
        /// never registered, and RemoveFromRunningObjectTable unregisters only when the cookie
        /// differs from -1.
        /// </summary>
        private int _activeObjectInTable = -1;
        /// <summary>
        /// Plays the ring-in sound in a loop from StartAlerting until StopAlert, which runs when a
        /// call is disconnected and when an answer is confirmed.
        /// </summary>
        private SoundPlayer _soundPlayer;
        /// <summary>
        /// Line on which the last inbound call arrived; MakeCall hands it to the call form when
        /// active calls exist.
        /// </summary>
        private IntPtr _activeLineHandle = IntPtr.Zero;
        /// <summary>
        /// Handle of the WH_CBT hook installed just before a message box is shown; the hook
        /// procedures remove it on the first window activation they see.
        /// </summary>
        private IntPtr _messageBoxHook = IntPtr.Zero;
        // Keeps the hook's delegate alive while the native hook may call it.
        private HookProc _messageBoxHookProc;
        /// <summary>
        /// SIP signalling adapter. It starts empty and is replaced by AssignNetworkAdapters, the
        /// options dialog or the provisioning wizard. Its Description is matched against adapter
        /// events, and its Name goes into the networkInterface line property.
        /// </summary>
        private NetworkAdapterInfo _sipAdapterInfo = new NetworkAdapterInfo();
        /// <summary>
        /// RTP media adapter, replaced along the same paths as the SIP adapter; its IPAddress
        /// becomes the station's rtpAddressLocal property.
        /// </summary>
        private NetworkAdapterInfo _rtpAdapterInfo = new NetworkAdapterInfo();

        #region Windows Designer Generated Code

        private System.Windows.Forms.NotifyIcon _NotifyIcon;
        private System.ComponentModel.IContainer components;
        private ContextMenuStrip _ContextMenu;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem _ProvisionToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem _HelpToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem _AboutToolStripMenuItem;
        private ToolStripMenuItem configureToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Polling timer with a 500 ms interval, started by a SIPCheckSyncNotifyIndication. Each
        /// tick reloads the configuration only once no call is in progress.
        /// </summary>
        private System.Windows.Forms.Timer m_ReconfigureTimer;
        private ToolStripMenuItem makeCallToolStripMenuItem;

        #endregion

        /// <summary>
        /// Culture name such as "en-US". SaveLanguage stores it in the root Language value, and
        /// after the options dialog it is compared with the current UI culture to decide whether a
        /// restart prompt is needed.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Mirrors whether the Run key value exists; SaveLaunchOnStartupConfiguration keeps the two
        /// in step.
        /// </summary>
        public bool LaunchOnStartup { get; set; }

        /// <summary>
        /// When true, every inbound call opens the call form before the engine is told to ring or
        /// answer.
        /// </summary>
        public bool PopDialPad { get; set; }

        /// <summary>
        /// When true, every inbound call starts the looping ring sound.
        /// </summary>
        public bool PlayRinging { get; set; }

        /// <summary>
        /// Host name of the proxy of the most recently created line, resolved by GetHostName and
        /// saved in the station's Host registry value.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Current provisioning data. It is replaced as a whole after a load, a discovery, the
        /// wizard or a reload, and it is read every time station and line properties are built.
        /// </summary>
        public PELMEDEX.SIPSoftStation.Provision.Provision Provision { get; set; }

        public bool IsProvisioned { get; set; }

        /// <summary>
        /// Registry key name under which per-station values are kept. It is empty until
        /// LoadStationId runs, and AutoProvision fills it in from the computer's fully qualified
        /// name if it is still empty.
        /// </summary>
        public string StationId { get; set; }

        /// <summary>
        /// Certificate store instance handed to the provisioning wizard.
        /// </summary>
        public Certificates Certificates { get; set; }

        /// <summary>
        /// Creates an instance of <see cref="SIPSoftstationClient"/>.
        /// </summary>
        public SIPSoftstationClient(IDiscoveryService service, LazyComponent<IPinRemover> pinRemover, IRegistryKeyService registryKeyService, IProvisionClient provisionClient, IUpdateFileProvider updateFileProvider, ISoftPhoneDataProvider softPhoneDataProvider)
        {
            // Creates the designer controls; it has to come first because _ContextMenu and the
            // menu items are used right after it.
            InitializeComponent();

            // Captured during construction, so the form has to be constructed on the UI thread for
            // later UI steps scheduled here to run there.
            _uiScheduler = ClientTaskScheduler.FromCurrentSynchronizationContext();

            // Gives the tray context menu the same reading direction as the form.
            _ContextMenu.RightToLeft = RightToLeft;
            // ToolStripManager is static, so this setting applies to every tool strip in the
            // process, not only to this menu.
            ToolStripManager.VisualStylesEnabled = false;

            _availableNetworkAdapters = new Collection<NetworkAdapterInfo>();
            // The audio services come from the service locator rather than from constructor
            // parameters.
            _audioDevices = ServicesManager.Get<IAudioDeviceProvider>();
            _audioDeviceSettings = ServicesManager.Get<IAudioSettingsProvider>();

            _discoveryService = service;
            _pinRemover = pinRemover;
            _registryKeyService = registryKeyService;
            _provisionClient = provisionClient;
            _updateFileProvider = updateFileProvider;
            _dataProvider = softPhoneDataProvider;
            // The ring sound is loaded once and reused for every incoming call.
            _soundPlayer = new SoundPlayer(Resources.RingIn);
        }

        /// <summary>
        /// Turns a device string stored in the registry back into a device. If an equal device is
        /// available now, that device is returned; otherwise the first available one is used, which
        /// is null for an empty list. A null list gives AudioDevice.Default. For example, a stored
        /// headset that is unplugged falls back to the first listed device.
        /// </summary>
        private AudioDevice MatchDevice(string device, IEnumerable<AudioDevice> availableDevices)
        {
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Verbose("Looking for a matching device for '{}'.", device);
                if (availableDevices == null)
                    return AudioDevice.Default;
                var deviceFromString = AudioDevice.CreateDeviceFromRegistry(device);
                return availableDevices.Any(dev => dev.Equals(deviceFromString))
                    ? deviceFromString
                    : availableDevices.FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the input and output audio devices from registry.
        /// </summary>
        private void GetAudioDevicesFromRegistry()
        {
            // Reads both stored selections in a single registry call and matches each against the
            // devices present. Any exception from enumeration, tracing or matching is logged and
            // leaves the current selections untouched. OnLoad calls this before the engine
            // connects, so the station's first device setup in CreateStation already uses these
            // choices.
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    var availableAudioInputDevices = _audioDevices.GetInputDevices();
                    var availableAudioOutputDevices = _audioDevices.GetOutputDevices();

                    TraceAvailableAudioDevices(availableAudioInputDevices, availableAudioOutputDevices);

                    // Values come back in key order, so index 0 is the input device and index 1 is
                    // the output device.
                    var registryValues = _registryKeyService.GetStationValues<string>(StationId,
                        "Selected Audio Input Device", "Selected Audio Output Device");
                    var selectedInputDevice = registryValues[0];
                    var selectedOutputDevice = registryValues[1];
                    TraceTopics.Application.Verbose("Registry Values: Input = {}, Output = {}.", selectedInputDevice, selectedOutputDevice);

                    // An empty value means that nothing was stored, so the current setting is left
                    // as it is rather than replaced with a fallback.
                    if (!string.IsNullOrEmpty(selectedInputDevice))
                    {
                        _audioDeviceSettings.CurrentInputDevice = MatchDevice(selectedInputDevice, availableAudioInputDevices);
                    }
                    if (!string.IsNullOrEmpty(selectedOutputDevice))
                    {
                        _audioDeviceSettings.CurrentOutputDevice = MatchDevice(selectedOutputDevice,
                            availableAudioOutputDevices);
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Opens the online help on F1 and marks the event handled, so the base class does not run
        /// its own help handling as well.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs helpEvent)
        {
            using (TraceTopics.Application.Scope())
            {
                Help.ShowHelp(this, "http://help.softphone-vendor.example/?p=39417");
                helpEvent.Handled = true;
            }
        }

        /// <summary>
        /// Reads the current extended style and ORs in WS_EX_TOOLWINDOW, keeping the other style
        /// bits; a tool window is left out of the Alt+Tab list. Reading Handle creates the window
        /// handle if it does not exist yet.
        /// </summary>
        private void ChangeWindowStyle()
        {
            var exWindowStyle = Win32.GetWindowLong(Handle.ToInt32(), Win32.GWL_EXSTYLE);
            exWindowStyle |= Win32.WS_EX_TOOLWINDOW;
            Win32.SetWindowLong(this.Handle, Win32.GWL_EXSTYLE, exWindowStyle);
        }

        /// <summary>
        /// Lists only the modules of the executing assembly, not every loaded assembly, and returns
        /// at once unless verbose tracing is on, so normal runs skip the enumeration.
        /// </summary>
        private void TraceLoadedModules()
        {
            if (!TraceTopics.Application.ShouldTrace(TraceLevel.Verbose))
                return;
            var assemblies = Assembly.GetExecutingAssembly().GetModules(false);
            foreach (var asm in assemblies)
            {
                TraceTopics.Application.Verbose("Assembly: {}.", asm.FullyQualifiedName);
            }
        }

        /// <summary>
        /// Formats the full device lists only at verbose level, while the status lines are always
        /// written and report the first enumerated device of each kind as the default.
        /// </summary>
        private void TraceAvailableAudioDevices(IEnumerable<AudioDevice> availableAudioInputDevices, IEnumerable<AudioDevice> availableAudioOutputDevices)
        {
            if (TraceTopics.Application.ShouldTrace(TraceLevel.Verbose))
            {
                TraceTopics.Application.Verbose("Available audio input devices - {}.", I3Trace.format_collection(availableAudioInputDevices));
            }

            TraceTopics.Application.Status("The default audio input device is {}.", availableAudioInputDevices.FirstOrDefault().ToString());

            if (TraceTopics.Application.ShouldTrace(TraceLevel.Verbose))
            {
                TraceTopics.Application.Verbose("Available audio output devices - {}.", I3Trace.format_collection(availableAudioOutputDevices));
            }

            TraceTopics.Application.Status("The default audio output device is {}.", availableAudioOutputDevices.FirstOrDefault().ToString());
        }

        /// <summary>
        /// Index 0 holds PopDialPad and index 1 holds PlayRinging. bool.TryParse accepts "true" or
        /// "false" in any letter case; anything else, including a missing value, fails the parse,
        /// so PopDialPad falls back to false and PlayRinging to true.
        /// </summary>
        private void GetAlertingConfigFromRegistry()
        {
            var values = _registryKeyService.GetStationValues<string>(StationId,
                "PopDialPad", "PlayRinging");

            bool popDialPad;
            if (bool.TryParse(values[0], out popDialPad))
            {
                PopDialPad = popDialPad;
            }
            else
            {
                TraceTopics.Application.Warning(@"PlayRinging not set. Defaulting to false");
                PopDialPad = false;
            }

            bool playRinging;
            if (bool.TryParse(values[1], out playRinging))
            {
                PlayRinging = playRinging;
            }
            else
            {
                TraceTopics.Application.Warning(@"PlayRinging not set. Defaulting to true");
                PlayRinging = true;
            }
        }

        /// <summary>
        /// Gets the launch on startup setting from the registry. If not found, we set it to true.
        /// </summary>
        private void GetLaunchOnStartupFromRegistry()
        {
            var currentUser = Registry.CurrentUser;
            RegistryKey startupKey = null;
            // The RunOnce root value records that the first run has already happened. While it is
            // empty, this is the first run: launch on startup is switched on, the marker is
            // written, and the method returns without reading the Run key.
            var runOnce = _registryKeyService.GetRootValue("RunOnce");
            try
            {
                if (string.IsNullOrEmpty(runOnce))
                {
                    TraceTopics.Application.Always(@"This is the first run so we need to set the default value for Launch On Startup to true");
                    SaveLaunchOnStartupConfiguration(true);
                    _registryKeyService.SetRootValue("RunOnce", "Yes");
                    return; // we're here for the first time.
                }

                // Opened read-only. LaunchOnStartup is only ever set to true here, so a missing
                // key or a missing value leaves it at its default of false.
                startupKey = currentUser.OpenSubKey(WINDOWS_STARTUP_KEY);
                if (startupKey == null)
                {
                    TraceTopics.Application.Note(@"startupKey is null");
                    return;
                }
                var stationKey = startupKey.GetValue(SOFTPHONE_STARTUP_KEY_VALUE);
                if (stationKey == null)
                {
                    TraceTopics.Application.Note(@"stationKey is null");
                    return;
                }
                TraceTopics.Application.Note(@"Setting LaunchOnStartup to true because the registry key has a value");
                LaunchOnStartup = true;
            }
            catch (Exception ex)
            {
                TraceTopics.Application.Exception(ex);
            }
            finally
            {
                // Closing in finally releases the key on the early returns and after an exception
                // as well.
                if (startupKey != null) startupKey.Close();
            }
        }



        /// <summary>
        /// Startup sequence. The form hides itself, registers the COM station object, and loads the
        /// station id, devices, alerting and startup settings and the adapter list on the UI
        /// thread. It then starts a background task that starts the provisioning client,
        /// initializes the engine and runs OnLoadImpl, while ShowDialog at the end keeps the UI
        /// thread in a modal message loop. Engine initialization therefore always comes before
        /// station creation.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {

            base.OnLoad(e);

            using (TraceTopics.Application.Scope())
            {

                // Minimized, out of the taskbar and invisible: the application lives only in its
                // notification area icon.
                WindowState = FormWindowState.Minimized;
                ShowInTaskbar = false;
                Visible = false;
                // Use an icon from the SoftPhone client resource library for this application.
                this.Icon = SoftPhoneApp.Icon;

                // Created before AddToRunningObjectTable, which registers this instance.
                _sipStationImpl = new SIPSoftStationImpl(this);

                ChangeWindowStyle();
                TraceLoadedModules();

                // These members are set up here rather than in the constructor, so nothing may use
                // _lines, Provision or the callbacks before OnLoad has run.
                StationId = string.Empty;
                _lines = new Dictionary<string, IntPtr>();
                _incomingCallId = string.Empty;
                Provision = new PELMEDEX.SIPSoftStation.Provision.Provision();

				// using an icon from the client resources library, so we can theme it appropriately!
				_HelpToolStripMenuItem.Image = PELMEDEX.Client.Resources.Generic.Help.Image16;
				makeCallToolStripMenuItem.Image = PELMEDEX.Client.Resources.SoftPhone.MakeCall.Image16;
				_ProvisionToolStripMenuItem.Image = PELMEDEX.Client.Resources.SoftPhone.Configuration.Image16;
				configureToolStripMenuItem.Image = PELMEDEX.Client.Resources.SoftPhone.Options.Image16;

                // Every session starts with the disconnected icon; SetConnectedIcon swaps it once
                // a line is created.
                this._NotifyIcon.Text = Resources.Disconnected;
				this._NotifyIcon.Icon = SoftPhoneDisconnected.Icon;
                // Empty callback sets; CreateLines fills in their delegates before the first line
                // is created.
                _lineCallbacks = new SpeCallbacks();
                _callCallbacks = new SpeCallbacks();
                Certificates = Certificates.Instance();

                // Instantiate an instance of this to help in auto-answer calls, but we never access it!
                _ = CallForm.Instance;

                // Setup events
                _NotifyIcon.DoubleClick += NotifyIconDoubleClick;

                // Register ourselves in the Running Object Table
                // This has to be executed before initializing the SPE else
                // callbacks could occur before we've populated the ROT

                AddToRunningObjectTable();

                // Load our StationId from the registry or create one...
                LoadStationId();

                // Get the audio devices from the registry before we connect to the SIP Engine.

                GetAudioDevicesFromRegistry();

                // Get the alerting settings from the registry

                GetAlertingConfigFromRegistry();

                // Get the launch on start up setting from the registry.

                GetLaunchOnStartupFromRegistry();


                // Get available Network Adpater list.
                LoadAvailableNetworkAdapters();

                // The dialog object is shared with the load task, where CheckForProvisioning
                // starts it, sets LoadSuccessful on success and stops it in its finally block.
                var loadConfigurationDialog = new LoadConfigurationDialog();

                // The load work runs off the UI thread, so OnLoadImpl and everything it calls
                // reaches UI elements through InvokeRequired checks and BeginInvoke.
                var task = ClientTask.Factory.StartNew(() =>
                {

                    _provisionClient.Start();

                    //connecting to the SIP Engine is expensive operation, so,
                    //placing it in new thread.

                    InitializeSoftphoneEngine();

                    OnLoadImpl(loadConfigurationDialog);
                });

                // Only a faulted task is logged; AggregateException.InnerException is the first
                // exception the task threw.
                task.ContinueWith(t => TraceTopics.Application.Exception(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);

                // Blocks here in a modal loop until the dialog closes. Messages are still pumped,
                // so BeginInvoke calls posted by the load task run in the meantime.
                loadConfigurationDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Handles the DoubleClick event of the NotifyIcon control.
        /// </summary>
        private void NotifyIconDoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the tray icon opens the call form, just like the Make Call menu
            // item.
            MakeCall();
        }

        /// <summary>
        /// Called when [load implementation].
        /// </summary>
        private void OnLoadImpl(LoadConfigurationDialog dialog)
        {
            // Runs on the load task's thread. The provisioning check comes first so that
            // dialog.LoadSuccessful is settled before the branch below reads it.
            CheckForProvisioning(dialog);

            // These subscriptions happen whether or not the station is provisioned, so later
            // network adapter, USB and power events are handled in both cases.
            SubscribeToSpeMessages();

            SubscribeToUsbDeviceMessages();

            StartWatchingNetworkAdapters();

            SubscribeToPowerModeChanges();

            // An unprovisioned station tries auto-provisioning; a provisioned one picks its
            // adapters from the registry and then creates the station.
            if (!dialog.LoadSuccessful)
            {
                HandleUnprovisionedInitialStation();
            }
            else
            {
                // AssignNetworkAdapters reads the address families from Provision, which
                // CheckForProvisioning has just filled in.
                AssignNetworkAdapters();
                TraceTopics.Application.Status("Station is provisioned, go ahead and connect to the SIP Engine.");
                CreateStation();
            }
        }

        /// <summary>
        /// Fetches the file named by Provision.UpdateFile from the server's update path, records
        /// its local path in the registry and launches it; when the launch succeeds the form
        /// closes. It returns false only when no file could be obtained. Once a file path exists it
        /// returns true whether or not the launch worked, and callers take true as the signal to
        /// stop their own follow-up work.
        /// </summary>
        private bool DownloadAndApplyUpdate()
        {
            using (TraceTopics.Application.Scope())
            {
                IProvisionConfig config = ServicesManager.Get<IProvisionConfig>();
                string url = CreateUpdateUrl();

                var updateFile = _updateFileProvider.GetUpdateFile(url, config);
                if (string.IsNullOrEmpty(updateFile))
                {
                    TraceTopics.Application.Status("No update file provided so we cannot update.");
                    return false;
                }

                // Recorded before the launch, so that a later start with no update pending can
                // remove the file through RemoveUpdateFilePath.
                _registryKeyService.SetRootValue(UPDATE_FILE_PATH, updateFile);

                var launcher = new SoftPhoneApplicationLauncher {Flag = " "};
                if (launcher.LaunchApplication(updateFile, Provision.UpdateFile))
                {
                    TraceTopics.Application.Status("Updates being applied. Time to close.");
                    Close();
                }
                else
                {
                    TraceTopics.Application.Error("User tried to apply updates but launching of the update failed.");
                }

                return true;
            }
        }

        private string CreateUpdateUrl()
        {
            var baseUrl = string.Format("{0}://{1}:{2}", _serverUri.Scheme, _serverUri.DnsSafeHost, _serverUri.Port);
            return string.Format("{0}/{1}/{2}/{3}", baseUrl, "softwareupdate", ConfigurationFileHelper.GetLocalHostFqdn(), Provision.UpdateFile);
        }

        /// <summary>
        /// Subscribes to spe messages.
        /// </summary>
        private void SubscribeToSpeMessages()
        {
            // Attaches to the shared CallHandler and LineHandler instances, whose Handle methods
            // CreateLines installs as engine callbacks, so engine events reach this form through
            // these events. Shutdown detaches the notify and line error handlers.
            CallHandler.Instance().CallNotify += HandleCallNotify;
            CallHandler.Instance().CallErrorNotify += HandleCallError;
            LineHandler.Instance().LineNotify += HandleLineNotify;
            LineHandler.Instance().LineError += HandleLineError;
        }

        /// <summary>
        /// Subscribes to USB device messages.
        /// </summary>
        private void SubscribeToUsbDeviceMessages()
        {
            // The handler is attached before the window handle is assigned, so the first device
            // message already finds a handler.
            _usbDeviceListener.DeviceChanged += DeviceListenerDeviceChanged;
            // Device notifications arrive as window messages on this form's handle.
            _usbDeviceListener.AssignHandle(Handle);
        }

        private void StartWatchingNetworkAdapters()
        {
            // Arrival and connected events share HandleNetworkAdapterAvailable, and removal and
            // disconnected events share HandleNetworkAdapterUnavailable. All four handlers are
            // attached before StartWatching, so no early event is missed.
            NetworkAdapterWatcher.Instance().NetworkAdapterArrival += OnNetworkAdapterArrival;
            NetworkAdapterWatcher.Instance().NetworkAdapterRemoval += OnNetworkAdapterRemoval;
            NetworkAdapterWatcher.Instance().NetworkAdapterDisconnected += SipSoftstationClientNetworkAdapterDisconnected;
            NetworkAdapterWatcher.Instance().NetworkAdapterConnected += SipSoftstationClientNetworkAdapterConnected;
            NetworkAdapterWatcher.Instance().StartWatching();
        }

        private void SubscribeToPowerModeChanges()
        {
            // SystemEvents.PowerModeChanged is a static event; suspend and resume are handled in
            // SystemEventsPowerModeChanged.
            SystemEvents.PowerModeChanged += SystemEventsPowerModeChanged;
        }

        private void HandleUnprovisionedInitialStation()
        {
            // Auto-provisioning needs all three conditions. They are evaluated left to right and
            // stop at the first false one, so ConfigurationExistsOnServer, which loads Provision
            // and _configurationUrl, only runs after the cheaper checks pass. For example, two
            // active adapters make ComputerHasSingleNIC false, no discovery is attempted, and the
            // not-provisioned toast is shown.
            TraceTopics.Application.Status("Station is not provisioned, display a balloon tip to the user.");
            if (ComputerHasSingleNIC() && ServerHasAutoDiscovery() && ConfigurationExistsOnServer())
            {
                var fqdn = ConfigurationFileHelper.GetLocalHostFqdn();
                // Falls back to the local fully qualified name only when no station id was loaded
                // from the registry.
                if (string.IsNullOrEmpty(StationId))
                {
                    StationId = fqdn;
                }
                // The adapters are persisted before the station is created, so they are saved even
                // if creation fails.
                SetNetworkAdaptersToRegistry();
                if (!CreateStation())
                {
                    DisplayNotProvisionedBalloon();
                }
                else
                {
                    DisplayAutoProvisionedBalloon();
                }
            }
            else
            {
                DisplayNotProvisionedBalloon();
            }
        }

        private void InitializeSoftphoneEngine()
        {
            // Initializes the engine library once, with an empty property set and library-level
            // error and notify callbacks. The engine reports failure through a non-null
            // SpeErrorInfo, the same pattern every engine call in this form follows. A failure
            // here is only logged, and loading continues.
            var libraryCallbacks = new SpeLibraryCallbacks();
            var properties = new Collection<SpeProperty>();

            libraryCallbacks.LibraryError = OnSpeLibraryError;
            libraryCallbacks.LibraryNotify = OnSpeLibraryNotify;

            SpeErrorInfo errorInfo;
            var readOnlyProperties = new ReadOnlyCollection<SpeProperty>(properties);
            SoftphoneEngine.spe_initialize(readOnlyProperties, libraryCallbacks, IntPtr.Zero, out errorInfo);

            if (errorInfo != null)
            {
                TraceTopics.Application.Error("Unable to initialize the Soft Phone Engine.\nError = {} [{}]", errorInfo.ErrorCode, errorInfo.ErrorMessage);
            }
        }

        /// <summary>
        /// Suspend ends every call and destroys the station, which leaves the station handle zero.
        /// Resume only waits for the chosen adapters; the station is rebuilt by
        /// HandleNetworkAdapterAvailable, which acts only while the handle is zero.
        /// </summary>
        private void SystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            using (TraceTopics.Application.Scope())
            {
                if (e.Mode == PowerModes.Suspend)
                {
                    TraceTopics.Application.Status("The system is about to be suspended so shut down SIP and audio connections.");
                    DisconnectAllCalls();
                    DestroyStation();
                }
                else if (e.Mode == PowerModes.Resume)
                {
                    // When SIP and RTP share an adapter, one wait is enough; otherwise the RTP
                    // adapter is waited for first and then the SIP adapter.
                    if (_sipAdapterInfo.Description.Equals(_rtpAdapterInfo.Description, StringComparison.OrdinalIgnoreCase))
                    {
                        NetworkAdapterWatcher.Instance().WaitForAdapterEnabled(_sipAdapterInfo.Description);
                    }
                    else
                    {
                        NetworkAdapterWatcher.Instance().WaitForAdapterEnabled(_rtpAdapterInfo.Description);
                        NetworkAdapterWatcher.Instance().WaitForAdapterEnabled(_sipAdapterInfo.Description);
                    }
                }
                else
                {
                    // The remaining mode is a power status change, which is only logged.
                    TraceTopics.Application.Status("The system is about to resume from a suspended state so restore the SIP and audio connections.");
                }
            }
        }

        private void HandleNetworkAdapterAvailable(string adapter, string address, NetworkAddressFamily ipFamily)
        {
            // Rebuilds the station when the SIP or RTP adapter returns and no station exists. A
            // new address is taken only when the event's IP family matches the family stored for
            // that adapter, so an event for the other family cannot overwrite an IPv4 address with
            // an IPv6 one, or the reverse.
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("The network adapter {} is now available.", adapter);
                TraceTopics.Application.Verbose("The SIP Network adapter is '{}'.", _sipAdapterInfo.Description);
                TraceTopics.Application.Verbose("The RTP Network adapter is '{}'.", _rtpAdapterInfo.Description);

                // Adapters are matched by Description, ignoring case.
                var isSipAdapter = string.Equals(_sipAdapterInfo.Description, adapter, StringComparison.OrdinalIgnoreCase);
                var isSipIpFamilyMatch = (_sipAdapterInfo.IpFamily == ipFamily);
                var isRtpAdapter = string.Equals(_rtpAdapterInfo.Description, adapter, StringComparison.OrdinalIgnoreCase);
                var isRtpIpFamilyMatch = (_rtpAdapterInfo.IpFamily == ipFamily);

                if ((isSipAdapter || isRtpAdapter))
                {
                    // A station that already exists is left alone. For example, when SIP and RTP
                    // use two adapters that both come back, the first event rebuilds the station
                    // and the second finds a non-zero handle and does nothing.
                    if (_stationHandle == IntPtr.Zero)
                    {
                        TraceTopics.Application.Always("Got back our network connection on {}, so recreate the station and lines.", adapter);

                        if (isRtpAdapter)
                        {
                            if (isRtpIpFamilyMatch)
                            {
                                TraceTopics.Application.Note("Found RTP adapter with correct IP family");
                                // Takes the adapter's current address, which may have changed
                                // while it was down; CreateStationConfigurationParameters sends
                                // this address as rtpAddressLocal.
                                _rtpAdapterInfo.IPAddress = address;
                            }
                        }

                        if (isSipAdapter)
                        {
                            if (isSipIpFamilyMatch)
                            {
                                TraceTopics.Application.Note("Found SIP adapter with correct IP family");
                                _sipAdapterInfo.IPAddress = address;
                            }
                        }

                        DisplayAdapterAvailableBalloon(adapter);
                        // A failed rebuild falls back to the not-provisioned toast.
                        if (!CreateStation())
                        {
                            DisplayNotProvisionedBalloon();
                        }
                    }
                }
            }
        }

        private void DisplayAdapterAvailableBalloon(string adapter)
        {
            // Called from adapter event threads, so it reposts itself to the UI thread with
            // BeginInvoke and returns; the same pattern guards every UI helper in this form. The
            // balloon asks for a 10 second display.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(DisplayAdapterAvailableBalloon), adapter);
                return;
            }
            var informationTipTitle = Resources.NetworkAdapterTitle;
            var informationTipText = string.Format(Resources.NetworkAdapterAvailable, adapter);
            _NotifyIcon.ShowBalloonTip(10000, informationTipTitle, informationTipText, ToolTipIcon.Info);
        }

        private void HandleNetworkAdapterUnavailable(string adapter)
        {
            // Acts only when the lost adapter is the SIP or RTP adapter. The UI step, which ends
            // the call form's call and shows the balloon, runs on the UI scheduler. The station is
            // destroyed in a continuation that runs only if that step completed without error, so
            // a failure in the UI step leaves the station in place.
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("The network adapter {} is now unavailable.", adapter);
                TraceTopics.Application.Verbose("The SIP Network adapter is '{}'.", _sipAdapterInfo.Description);
                TraceTopics.Application.Verbose("The RTP Network adapter is '{}'.", _rtpAdapterInfo.Description);

                if (String.Equals(_sipAdapterInfo.Description, adapter, StringComparison.OrdinalIgnoreCase) || String.Equals(_rtpAdapterInfo.Description, adapter, StringComparison.OrdinalIgnoreCase))
                {
                    ClientTask.Factory.StartNew(() => DisconnectAndDisplayBalloon(adapter),
                                              CancellationToken.None,
                                              TaskCreationOptions.None,
                                              _uiScheduler).ContinueWith(t => DestroyOnNetworkUnavailable(adapter), TaskContinuationOptions.OnlyOnRanToCompletion);
                }
            }
        }

        private void DestroyOnNetworkUnavailable(string adapter)
        {
            // Destroying the station also destroys every line and leaves the handle zero, which is
            // what lets HandleNetworkAdapterAvailable rebuild it when the adapter returns.
            TraceTopics.Application.Always("Lost our network connection on {}, shutting down station and lines.", adapter);
            DestroyStation();
        }


        private void DisconnectAndDisplayBalloon(string adapter)
        {
            // The call form's call is ended first so its display matches the lost connection
            // before the balloon appears.
            TraceTopics.Application.Status("Disconnect any on-going call in the dial pad so it can update its UI.");
            DisconnectCallForm();

            DisplayDisconnectedBalloon(adapter);
        }

        private void DisconnectCallForm()
        {
            // CallForm is a single shared instance, so its Disconnect has to run on the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(DisconnectCallForm));
                return;
            }
            CallForm.Instance.Disconnect();
        }

        private void DisplayDisconnectedBalloon(string adapter)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(DisplayDisconnectedBalloon), adapter);
                return;
            }
            // Besides the error balloon, the tray icon and its text go back to the disconnected
            // state that SetConnectedIcon replaced.
            var informationTipTitle = Resources.NetworkAdapterTitle;
            var informationTipText = string.Format(Resources.NetworkAdapterUnavailable, adapter);
            _NotifyIcon.ShowBalloonTip(10000, informationTipTitle, informationTipText, ToolTipIcon.Error);
            _NotifyIcon.Text = Resources.Disconnected;
			this._NotifyIcon.Icon = SoftPhoneDisconnected.Icon;
        }

        private void SipSoftstationClientNetworkAdapterConnected(object sender, NetworkAdapterConnectedEventArgs args)
        {
            using (TraceTopics.Application.Scope())
            {
                // The try block keeps an exception from escaping into the watcher that raised the
                // event; it is logged instead.
                try
                {
                    HandleNetworkAdapterAvailable(args.AdapterDescription, args.AdapterIpAddress, args.AdapterIpFamily);
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        private void SipSoftstationClientNetworkAdapterDisconnected(object sender, NetworkAdapterDisconnectedEventArgs args)
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    HandleNetworkAdapterUnavailable(args.AdapterDescription);
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Adapter arrival is handled exactly like an adapter connecting.
        /// </summary>
        private void OnNetworkAdapterArrival(object sender, NetworkAdapterConnectedEventArgs args)
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    HandleNetworkAdapterAvailable(args.AdapterDescription, args.AdapterIpAddress, args.AdapterIpFamily);
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Adapter removal is handled exactly like an adapter disconnecting.
        /// </summary>
        private void OnNetworkAdapterRemoval(object sender, NetworkAdapterDisconnectedEventArgs args)
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    HandleNetworkAdapterUnavailable(args.AdapterDescription);
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        private void DeviceListenerDeviceChanged(object sender, DeviceChangedArgs args)
        {
            // Each device change starts a query job bound to this form's window handle, and the
            // job reports through DeviceNotify. Every event type other than DeviceAdded is treated
            // as a removal.
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    if (args.EventType != DeviceEventType.DeviceAdded)
                    {
                        // The query is given the current selections, so it can tell whether the
                        // device that went away was one of them.
                        var oldDeviceRemoved = new QueryOldDeviceRemoved(_audioDeviceSettings.CurrentInputDevice,
                            _audioDeviceSettings.CurrentOutputDevice, _audioDevices, _audioDeviceSettings);
                        oldDeviceRemoved.DeviceNotify += OldDeviceRemovedDeviceNotify;
                        var job = new ChangeStationAudioDelayJob<QueryOldDeviceRemoved>(oldDeviceRemoved);
                        job.AssignHandle(Handle);
                        job.Start();
                    }
                    else
                    {
                        if (args.DeviceNames.Count > 0 && TraceTopics.Application.ShouldTrace(TraceLevel.Verbose))
                        {
                            TraceTopics.Application.Verbose("Added devices = {}.", I3Trace.format_collection(args.DeviceNames));
                        }
                        TraceTopics.Application.Status(
                            @"Kicking off a job to see if the device being added is our selected input/output device.");
                        // Both flags are passed, so the query considers microphones and speakers
                        // alike.
                        var deviceAdded = new QueryNewDeviceAdded(_audioDeviceSettings.CurrentInputDevice, _audioDeviceSettings.CurrentOutputDevice, DeviceAdded.MicrophoneAdded | DeviceAdded.SpeakersAdded, _audioDevices, _audioDeviceSettings);
                        deviceAdded.DeviceNotify += ChangeAudioJobDevicesAvailable;
                        var job = new ChangeStationAudioDelayJob<QueryNewDeviceAdded>(deviceAdded);
                        job.AssignHandle(Handle);
                        job.Start();
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        private void OldDeviceRemovedDeviceNotify(object sender, DeviceQueryEventArgs e)
        {
            // Moves the engine to a replacement when a selected device disappears: a lost
            // microphone is replaced by the first available input while the output stays, and a
            // lost speaker the other way round. When both are gone, both are replaced, but only if
            // each kind still has at least one device. If nothing is available the engine keeps
            // its old setting.
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    var oldDeviceRemoved = sender as QueryOldDeviceRemoved;
                    if (oldDeviceRemoved == null)
                        return;
                    var availableInputDevices = _audioDevices.GetInputDevices();
                    var availableOutputDevices = _audioDevices.GetOutputDevices();
                    if (TraceTopics.Application.ShouldTrace(TraceLevel.Verbose))
                    {
                        TraceTopics.Application.Verbose("Available audio input devices - {}.", I3Trace.format_collection(availableInputDevices));
                        TraceTopics.Application.Verbose("Available audio output devices - {}.", I3Trace.format_collection(availableOutputDevices));
                    }

                    // The combined case matches only when both flags are set; a single removed
                    // device hits one of the single cases.
                    switch (oldDeviceRemoved.WhichDeviceRemoved)
                    {
                        case DeviceRemoved.MicrophoneRemoved:
                            if (availableInputDevices.Count() > 0)
                            {
                                SetDevicesToSoftPhoneEngine(availableInputDevices.FirstOrDefault(),
                                    _audioDeviceSettings.CurrentOutputDevice);
                            }
                            break;
                        case DeviceRemoved.SpeakersRemoved:
                            if (availableOutputDevices.Count() > 0)
                            {
                                SetDevicesToSoftPhoneEngine(_audioDeviceSettings.CurrentInputDevice,
                                    availableOutputDevices.FirstOrDefault());
                            }
                            break;
                        case DeviceRemoved.MicrophoneRemoved | DeviceRemoved.SpeakersRemoved:
                            if (availableInputDevices.Count() > 0 && availableOutputDevices.Count() > 0)
                            {
                                SetDevicesToSoftPhoneEngine(availableInputDevices.FirstOrDefault(),
                                    availableOutputDevices.FirstOrDefault());
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }

                // Outside the try block, so the handler is removed even after an exception, and
                // the query never calls this form again.
                var disposableDevice = sender as QueryOldDeviceRemoved;
                if (disposableDevice != null)
                    disposableDevice.DeviceNotify -= OldDeviceRemovedDeviceNotify;
            }
        }

        private void ChangeAudioJobDevicesAvailable(object sender, DeviceQueryEventArgs e)
        {
            // Switches the engine back only when the device that arrived equals the one selected
            // when the query was created. For example, a headset that the removal handler replaced
            // with the first listed microphone becomes the engine's input again when it is plugged
            // back in, because _audioDeviceSettings still names it.
            if (InvokeRequired)
            {
                BeginInvoke(new DeviceNotifyHandler(ChangeAudioJobDevicesAvailable), sender, e);
                return;
            }

            using (TraceTopics.Application.Scope())
            {
                try
                {
                    var deviceAdded = sender as QueryNewDeviceAdded;

                    if (deviceAdded != null)
                    {
                        switch (deviceAdded.WhichDeviceAdded)
                        {
                            case DeviceAdded.MicrophoneAdded:
                                // A microphone that is not the selected one is only logged, and
                                // the current input stays.
                                if (e.ChangedInputDevice != null && e.ChangedInputDevice.Equals(deviceAdded.SelectedInputDevice))
                                {
                                    SetDevicesToSoftPhoneEngine(e.ChangedInputDevice,
                                        _audioDeviceSettings.CurrentOutputDevice);
                                    TraceTopics.Application.Status("Changing the microphone to {}.", e.ChangedInputDevice.ToString());
                                }
                                else if (e.ChangedInputDevice != null)
                                {
                                    TraceTopics.Application.Status("A new microphone has become available.");
                                }
                                break;
                            case DeviceAdded.SpeakersAdded:
                                // A speaker event without a changed output device returns right
                                // away.
                                if (e.ChangedOutputDevice == null)
                                {
                                    TraceTopics.Application.Warning("The changed speaker device is null, this should not happen.");
                                    return;
                                }
                                if (e.ChangedOutputDevice.Equals(deviceAdded.SelectedOutputDevice))
                                {
                                    SetDevicesToSoftPhoneEngine(_audioDeviceSettings.CurrentInputDevice,
                                        deviceAdded.SelectedOutputDevice);
                                    TraceTopics.Application.Status("Changing the speakers to {}.", deviceAdded.SelectedOutputDevice.ToString());
                                }
                                else
                                {
                                    TraceTopics.Application.Status("A new speaker device has become available.");
                                }
                                break;
                            // Both devices have to match their selections before either is
                            // switched; otherwise both new devices are only logged.
                            case DeviceAdded.MicrophoneAdded | DeviceAdded.SpeakersAdded:
                                if (e.ChangedOutputDevice == null || e.ChangedInputDevice == null)
                                {
                                    TraceTopics.Application.Warning("Both the changed speakers and microphone devices are null, this should not happen.");
                                    return;
                                }
                                if (e.ChangedInputDevice.Equals(deviceAdded.SelectedInputDevice) && e.ChangedOutputDevice.Equals(deviceAdded.SelectedOutputDevice))
                                {
                                    SetDevicesToSoftPhoneEngine(e.ChangedInputDevice, e.ChangedOutputDevice);
                                    TraceTopics.Application.Status("Changing the speakers to {} and the microphone to {}.", e.ChangedOutputDevice.ToString(), deviceAdded.SelectedInputDevice.ToString());
                                }
                                else
                                {
                                    TraceTopics.Application.Status("New speakers = {}, New microphone = {}.", e.ChangedOutputDevice.Description, e.ChangedInputDevice.Description);
                                }
                                break;
                        }
                        // Removes the handler once this query has been handled.
                        deviceAdded.DeviceNotify -= ChangeAudioJobDevicesAvailable;
                    }
                    else
                    {
                        TraceTopics.Application.Error("Selected input device and selected output device are null!");
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        private void AnimateWindow()
        {
            // Flashes the window caption and taskbar button 5 times at 500 ms intervals, then
            // shows a short balloon repeating the current tray text.
            var flashWindowInfo = new FLASHWINFO
            {
                hwnd = Handle,
                cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)),
                dwTimeout = 500,
                dwFlags = Win32.FLASHW_ALL,
                uCount = 5
            };
            Win32.FlashWindowEx(ref flashWindowInfo);
            
            var title = Resources.AppName;
            _NotifyIcon.ShowBalloonTip(500, title, _NotifyIcon.Text, ToolTipIcon.Info);
        }

        public void RemoteObject_Pop(object sender, EventArgs e)
        {
            // Called from a client of the single running instance to draw the user's attention to
            // it.
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("Popping the one and only instance of the SIP Soft Phone.");

                // this method will be called by the remoting thread
                if (IsHandleCreated)
                {
                    // BeginInvoke needs a window handle, so a request that arrives before the
                    // handle exists is ignored.
                    BeginInvoke(new MethodInvoker(AnimateWindow));
                }
            }
        }

        /// <summary>
        /// Destroys the station.
        /// </summary>
        private void DestroyStation()
        {
            // Lines are created on the station, so they are destroyed before it.
            DestroyLines();
            if (_stationHandle != IntPtr.Zero)
            {
                SpeErrorInfo errorInfo;
                IEnumerable outProps;
                SoftphoneEngine.spe_destroy_station(_stationHandle, null, out outProps, out errorInfo);
                if (errorInfo != null)
                {
                    TraceTopics.Application.Error("An error occurred calling destroy station. \nError = {} [{}]",
                        errorInfo.ErrorCode, errorInfo.ErrorMessage);
                }
                // Reset even when the engine reports an error, so the rest of the form treats the
                // station as gone.
                _stationHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Destroys the lines.
        /// </summary>
        private void DestroyLines()
        {
            SpeErrorInfo errorInfo = null;
            // One empty property collection is reused for every destroy call.
            var unusedProps = new Collection<SpeProperty>();
            IEnumerable outProps = null;
            foreach (var line in _lines)
            {
                SoftphoneEngine.spe_destroy_line(line.Value, new ReadOnlyCollection<SpeProperty>(unusedProps), ref outProps,
                    ref errorInfo);
                if (errorInfo != null)
                {
                    TraceTopics.Application.Error("An error occurred calling destroy line. \nError = {} [{}]",
                        errorInfo.ErrorCode, errorInfo.ErrorMessage);
                }
            }
            // The map is cleared even when some destroy calls reported errors.
            _lines.Clear();
        }

        /// <summary>
        /// Creates the station.
        /// </summary>
        private bool CreateStation()
        {
            // Builds a complete station: it destroys any existing one, creates a new one from the
            // provisioned properties, sends the audio devices, creates the lines, notifies COM
            // clients and signals readiness, and then gives the call form its handles. It returns
            // false when the engine rejects the station or anything throws; callers show the
            // not-provisioned toast on false.
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("Creating station...");
                try
                {
                    // Only one station exists at a time, so recreating one always tears down the
                    // old station and its lines first.
                    if (_stationHandle != IntPtr.Zero)
                    {
                        DestroyStation();
                    }
                    var callbacks = new SpeCallbacks();
                    var properties = CreateStationConfigurationParameters();
                    IEnumerable outProps;
                    SpeErrorInfo errorInfo;
                    _stationHandle = SoftphoneEngine.spe_create_station(new ReadOnlyCollection<SpeProperty>(properties),
                        callbacks, IntPtr.Zero, out outProps, out errorInfo);

                    if (errorInfo != null)
                    {
                        TraceTopics.Application.Error("Unable to create a station. \nError = {} [{}]", errorInfo.ErrorCode,
                            errorInfo.ErrorMessage);
                        // No lines are created for a station the engine rejected.
                        return false;
                    }

                    // Has to follow station creation, because SetDevicesToSoftPhoneEngine does
                    // nothing while the station handle is zero.
                    SetDevicesToSoftPhoneEngine(_audioDeviceSettings.CurrentInputDevice,
                        _audioDeviceSettings.CurrentOutputDevice);

                    CreateLines();

                    // Client notification is skipped if the COM station object does not exist yet.
                    if (_sipStationImpl != null)
                    {
                        _sipStationImpl.DoStationRegistrationComplete(Provision.StationName);
                        SignalSoftPhoneReady();
                    }

					// The call form gets the station and the first non-zero line handle in the
					// dictionary's enumeration order.
					CallForm.Instance.StationHandle = _stationHandle;
					foreach (var line in _lines)
					{
						if (line.Value != IntPtr.Zero)
						{
							CallForm.Instance.LineHandle = line.Value;
							break;
						}
					}

                    return true;
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                    return false;
                }
            }
        }

        private void SignalSoftPhoneReady()
        {
            // Opens a named event that another process may have created and sets it to report that
            // this process is up. When no such event exists, nothing is signalled.
            EventWaitHandle eventWaitHandle = null;

            try
            {
                eventWaitHandle = EventWaitHandle.OpenExisting("SoftPhoneClientConnection", EventWaitHandleRights.FullControl);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                TraceTopics.Application.Verbose("No existing client connection event");
            }
            catch (UnauthorizedAccessException e)
            {
                TraceTopics.Application.Warning("Unauthorized access to event handle: {}", e.Message);
            }

            if (eventWaitHandle != null)
            {
                TraceTopics.Application.Verbose("Signaling that the process is up, registered in the Running Object Table, and registered with the server.");
                eventWaitHandle.Set();
                // Closes only this process's handle to the event, right after it has been set.
                eventWaitHandle.SafeWaitHandle.Dispose();
            }
        }

        /// <summary>
        /// Creates the station configuration parameters.
        /// </summary>
        private Collection<SpeProperty> CreateStationConfigurationParameters()
        {
            // Station-level engine properties, each a name with string values. Booleans go through
            // ToString and become "True" or "False". Crypto suites are added only when at least
            // one is configured, the DSCP value only when one is provisioned, and custom
            // attributes last under their own names. DisplayOptionsDialog reuses this list to
            // reconfigure a live station.
            var properties = new Collection<SpeProperty>();

            //RTP QoS Enabled
            var rtpQosEnabled = new SpeProperty {Name = "rtpQosEnabled", Values = Array.AsReadOnly(new[]{Provision.RTPQoSEnabled.ToString()})};

            //Display Name
            var displayName = new SpeProperty {Name = "displayName", Values = Array.AsReadOnly(new[] {Provision.DisplayName})};

            //RTP Diagnostics
            var rtpDiagnostics = new SpeProperty {Name = "rtpDiagnosticCaptureEnabled", Values = Array.AsReadOnly(new[]
                                  {
                                      Provision.RTPDiagnosticCaptureEnabled.ToString()
                                  })};
            
            //RTP Interface Address
            var rtpAddress = new SpeProperty { Name = "rtpAddressLocal", Values = Array.AsReadOnly(new[] { _rtpAdapterInfo.IPAddress }) };

            //RTP Port Range
            var rtpPortRange = new SpeProperty {Name = "rtpPortRange", Values = Array.AsReadOnly(Provision.RTPPortRanges)};

            //Crypto Suites
            if (Provision.SRTPCryptoSuites != null && Provision.SRTPCryptoSuites.Length > 0)
            {
                // Added ahead of the fixed properties, and only when at least one suite is
                // configured.
                var cryptoSuites = new SpeProperty { Name = "srtpCryptoSuites", Values = Array.AsReadOnly(Provision.SRTPCryptoSuites) };
                properties.Add(cryptoSuites);
            }

            //Audio Family
            var audioFamily = new SpeProperty
                                  {Name = "rtpAddressLocalType", Values = Array.AsReadOnly(new[] {Provision.AudioFamily})};

            // The remote-facing RTP address is the RTP adapter's current IPAddress, so adapter
            // changes reach the engine through this list.
            properties.Add(rtpQosEnabled);
            properties.Add(displayName);
            properties.Add(rtpDiagnostics);
            properties.Add(rtpAddress);
            properties.Add(rtpPortRange);
            properties.Add(audioFamily);

            //RTP QoS DSCP Value - it's optional, paramater will be missing if no value supplied
            if (Provision.RTPQosDscpValue != null)
            {
                // Omitted entirely when no DSCP value is provisioned.
                var rtpQosDscpValue = new SpeProperty { Name = "rtpQosDscpValue", Values = Array.AsReadOnly(new[] { Provision.RTPQosDscpValue.ToString() }) };
                properties.Add(rtpQosDscpValue);
            }

            if (Provision.CustomAttributes != null)
            {
                // Each custom attribute becomes a property named after the attribute with its
                // single value.
                foreach (var custom in Provision.CustomAttributes)
                {
                    var customSetting = new SpeProperty { Name = custom.Name, Values = Array.AsReadOnly(new[] { custom.Value }) };
                    properties.Add(customSetting);
                }
            }

            return properties;
        }



        /// <summary>
        /// Creates the lines.
        /// </summary>
        private void CreateLines()
        {
            // Groups proxies by protocol, port and address family, so each group becomes one
            // engine line carrying all its proxies.
            var proxies = new Dictionary<string, Collection<Proxy>>();

            foreach (var proxy in Provision.Proxies)
            {
                // A proxy with an explicit port is grouped directly; a proxy with port 0 is
                // resolved through DNS SRV records, whose ports set the grouping instead.
                if (proxy.Port > 0)
                {
                    // For example, two UDP proxies on port 5060 in the IPv4 family both produce
                    // "udp|5060|AnyV4" and end up on the same line.
                    var proxyKey = string.Format(PROXY_KEY_FORMAT, proxy.Protocol, proxy.Port, proxy.AddressFamily);
                    TraceTopics.Application.Note("Proxy key is {}", proxyKey);
                    if (!proxies.ContainsKey(proxyKey))
                    {
                        proxies.Add(proxyKey, new Collection<Proxy>());
                    }
                    Collection<Proxy> proxyCollection;
                    if (proxies.TryGetValue(proxyKey, out proxyCollection))
                    {
                        proxyCollection.Add(proxy);
                    }
                }
                else if (proxy.Port == 0)
                {
                    DoSrvLookup(proxy, proxies);
                }
            }

            // The callback delegates have to be set before CreateLine passes these objects to
            // spe_create_line.
            _lineCallbacks.Error = LineHandler.Instance().HandleLineError;
            _lineCallbacks.Notify = LineHandler.Instance().HandleLine;
            _callCallbacks.Error = CallHandler.Instance().HandleCallError;
            _callCallbacks.Notify = CallHandler.Instance().HandleCall;

            foreach (var proxyInfo in proxies)
            {
                TraceTopics.Application.Note("Creating a line for the protocol/port pair ({}).", proxyInfo.Key);
                // Creates one line per key. A failed line is logged inside CreateLine and does not
                // stop the lines that follow.
                CreateLine(proxyInfo.Key, proxyInfo.Value);
            }
        }

        /// <summary>
        /// Do the SRV record lookup for the Service Name (as an FQDN) passed in. This should be
        /// in the form of
        ///   _sip._udp.domain.com
        /// </summary>
        /// <param name="p"></param>
        /// <param name="proxies"></param>
        private void DoSrvLookup(Proxy p, Dictionary<string, Collection<Proxy>> proxies)
        {
            // Builds the SRV service name from the protocol: tcp gives "_sip._tcp.<host>", udp
            // gives "_sip._udp.<host>", and tls gives "_sips._tcp.<host>". Any other protocol
            // leaves the name without a prefix.
            var serviceName = new StringBuilder();

            if (string.Equals(p.Protocol, "tcp", StringComparison.OrdinalIgnoreCase))
            {
                serviceName.Append("_sip._tcp.").Append(p.IPAddress);
            }
            else if (string.Equals(p.Protocol, "udp", StringComparison.OrdinalIgnoreCase))
            {
                serviceName.Append("_sip._udp.").Append(p.IPAddress);
            }
            else if (string.Equals(p.Protocol, "tls", StringComparison.OrdinalIgnoreCase))
            {
                serviceName.Append("_sips._tcp.").Append(p.IPAddress);
            }

            // Only look up through the network adapter selected for SIP
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only the DNS servers of the adapter chosen for SIP are asked, and only while
                // that adapter is up; loopback adapters are skipped.
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;

                if (nic.OperationalStatus != OperationalStatus.Up)
                    continue;

                if (!string.Equals(nic.Name, _sipAdapterInfo.Name, StringComparison.OrdinalIgnoreCase))
                    continue;

                var nicProps = nic.GetIPProperties();
                // Every DNS server of that adapter is queried in turn. An exception from one
                // server is logged and the next server is still tried.
                foreach (var dnsaddr in nicProps.DnsAddresses)
                {
                    TraceTopics.Application.Status("DNS SRV record lookup for service = {} on Server = {}.", serviceName.ToString(), dnsaddr.ToString());
                    try
                    {
                        var recs = Resolver.SrvLookup(serviceName.ToString(), dnsaddr);
                        foreach (var rec in recs)
                        {
                            TraceTopics.Application.Status("DNS Server returns: {}", rec.ToString());
                            // The key uses the port from the SRV record, so records returning
                            // different ports create different lines.
                            var proxyKey = string.Format(PROXY_KEY_FORMAT, p.Protocol, rec.Port, p.AddressFamily);
                            TraceTopics.Application.Note("DNS Srv Proxy key is {}", proxyKey);

                            if (!proxies.ContainsKey(proxyKey))
                            {
                                proxies.Add(proxyKey, new Collection<Proxy>());
                            }
                            Collection<Proxy> proxyCollection;
                            if (proxies.TryGetValue(proxyKey, out proxyCollection))
                            {
                                AddToProxyCollection(p, rec, proxyCollection);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        TraceTopics.Application.Exception(e);
                    }
                }
            }
        }

        private void AddToProxyCollection(Proxy proxy, SRVRecord rec, Collection<Proxy> proxyCollection)
        {
            // Resolves the SRV target's name and keeps it only if at least one address is in the
            // proxy's family. For example, a target with one IPv4 and one IPv6 address yields one
            // IPv4-family entry when the proxy asks for "AnyV4". Enum.Parse throws on a family
            // string that is not an enum name, and DoSrvLookup logs that exception.
            var ips = Dns.GetHostAddresses(rec.DomainName);
            var proxyAddressFamily = (NetworkAddressFamily)Enum.Parse(typeof(NetworkAddressFamily), proxy.AddressFamily);

            foreach (var ip in ips)
            {
                var ipFamily = (ip.AddressFamily == AddressFamily.InterNetworkV6) ? NetworkAddressFamily.AnyV6 : NetworkAddressFamily.AnyV4;
                if (ipFamily == proxyAddressFamily)
                {
                    // The proxy keeps the target's domain name, not the resolved address, together
                    // with the record's port.
                    var p = new Proxy {AddressFamily = proxy.AddressFamily, IPAddress = rec.DomainName, Protocol = proxy.Protocol, Port = (uint)rec.Port};
                    if (!proxyCollection.Contains(p))
                    {
                        proxyCollection.Add(p);
                    }
                }
            }
        }

        private void CreateLine(string protocolPortFamily, IEnumerable<Proxy> proxies)
        {
            // Builds the full line property set for one proxy group and asks the engine for a line
            // on the current station. On success it stores the handle under the group key, updates
            // the tray text and saves host, station and configuration URL to the registry.
            // Failures are logged and leave no entry in _lines.
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("Creating a line...");
                try
                {
                    // The lineId comes from ++_lineIndex. For example, a first station with two
                    // groups gets "line1" and "line2", and after a reload the new lines become
                    // "line3" and "line4".
                    var properties = new Collection<SpeProperty>();

                    // Create each value to add to our properties
                    var lineProp = new SpeProperty
                    {
                        Name = "lineId",
                        Values = Array.AsReadOnly(new[] { "line" + String.Format("{0:D}", ++_lineIndex) })
                    };

                    var dtmfPayload = new SpeProperty { Name = "DTMFPayload", Values = Array.AsReadOnly(new[] { Provision.DTMFPayload.ToString() }) };

                    // The combined call limit is a fixed value here, not a provisioned one.
                    var maxCombinedCalls = new SpeProperty
                    {
                        Name = "maxCombinedCalls",
                        Values = Array.AsReadOnly(new[] { "10" })
                    };

                    var maxInviteRetry = new SpeProperty
                    {
                        Name = "maxInviteRetry",
                        Values = Array.AsReadOnly(new[] { Provision.MaxInviteRetry.ToString() })
                    };

                    var maxRetry = new SpeProperty
                    {
                        Name = "maxRetry",
                        Values = Array.AsReadOnly(new[] { Provision.MaxRetry.ToString() })
                    };

                    properties.Add(lineProp);
                    properties.Add(dtmfPayload);
                    properties.Add(maxCombinedCalls);
                    properties.Add(maxInviteRetry);
                    properties.Add(maxRetry);

                    // The line is bound to the SIP adapter by name.
                    if (_sipAdapterInfo != null)
                    {
                        var networkInterface = new SpeProperty
                                                  {
                                                      Name = "networkInterface",
                                                      Values = Array.AsReadOnly(new[] {_sipAdapterInfo.Name})
                                                  };
                        properties.Add(networkInterface);
                    }

                    // Recovers the protocol and family from the group key built with
                    // PROXY_KEY_FORMAT.
                    var splitStrings = protocolPortFamily.Split(new[] { '|' });
                    var protocol = splitStrings[0];
                    var port = splitStrings[1];
                    var addressFamily = splitStrings[2];

                    var protocolProp = new SpeProperty {Name = "protocol", Values = Array.AsReadOnly(new[] {protocol})};
                    properties.Add(protocolProp);

                    // The local SIP port comes from Provision.SIPReceivePort.
                    var portProp = new SpeProperty { Name = "port", Values = Array.AsReadOnly(new[] { Provision.SIPReceivePort }) };
                    properties.Add(portProp);

                    var proxyProperty = new SpeProperty {Name = "proxy"};
                    var proxyList = new Collection<string>();
                    // Each proxy is formatted by IpAddressParser; a proxy that fails to parse is
                    // logged and left out, so the line can end up with fewer proxies than its
                    // group.
                    foreach (var proxy in proxies)
                    {
                        StringBuilder proxyAddress;
                        try
                        {
                            var parser = new IpAddressParser(proxy.IPAddress, proxy.Port.ToString());
                            proxyAddress = parser.GetFormattedProxyAddress();
                        }
                        catch (Exception e)
                        {
                            TraceTopics.Application.Exception(e);
                            continue;
                        }
                        proxyList.Add(proxyAddress.ToString());
                    }

                    // The family part of the key restricts the line to that IP family.
                    var supportedIPFamilies = new SpeProperty {Name = "supportedIpFamilies", Values = Array.AsReadOnly(new[] {addressFamily})};
                    properties.Add(supportedIPFamilies);

                    proxyProperty.Values = new ReadOnlyCollection<string>(proxyList);
                    properties.Add(proxyProperty);

                    var registerInterval = new SpeProperty { Name = "registrarInterval", Values = Array.AsReadOnly(new[] { Provision.RegisterInterval.ToString() }) };

                    var sipAddress = new SpeProperty { Name = "sipAddress", Values = Array.AsReadOnly(new[] { Provision.SIPAddress }) };

                    properties.Add(registerInterval);
                    properties.Add(sipAddress);

                    if (Provision.SIPQosDscpValue != null)
                    {
                        var sipQosDscpValue = new SpeProperty() { Name = "sipQosDscpValue", Values = Array.AsReadOnly(new[] { Provision.SIPQosDscpValue.ToString() }) };
                        properties.Add(sipQosDscpValue);
                    }

                    var tcpConnectTimeout = new SpeProperty { Name = "tcpConnectTimeout", Values = Array.AsReadOnly(new[] { Provision.TCPConnectTimeout.ToString() }) };

                    var timerT1 = new SpeProperty { Name = "timerT1", Values = Array.AsReadOnly(new[] { Provision.TimerT1.ToString() }) };

                    var timerT2 = new SpeProperty { Name = "timerT2", Values = Array.AsReadOnly(new[] { Provision.TimerT2.ToString() }) };

                    // The SIP authentication username and password from the provisioning data are
                    // passed to the engine as line properties.
                    var sipAuthUserName = new SpeProperty { Name = "sipAuthUsername", Values = Array.AsReadOnly(new[] { Provision.SIPAuthUserName }) };

                    var sipAuthPassword = new SpeProperty { Name = "sipAuthPassword", Values = Array.AsReadOnly(new[] { Provision.SIPAuthPassword }) };

                    var audioProtocol = new SpeProperty { Name = "audioProtocol", Values = Array.AsReadOnly(new[] { Provision.AudioProtocol }) };


                    properties.Add(tcpConnectTimeout);
                    properties.Add(timerT1);
                    properties.Add(timerT2);
                    properties.Add(sipAuthUserName);
                    properties.Add(sipAuthPassword);
                    properties.Add(audioProtocol);

                    if (proxyList.Count > 0)
                    {
                        GetHostName(proxyList[0]);
                    }

                    // Certificate files are added when signalling uses TLS or media uses SRTP,
                    // with the letter case of either value ignored.
                    if (String.Equals(protocol, "TLS", StringComparison.OrdinalIgnoreCase) || String.Equals(Provision.AudioProtocol, "SRTP", StringComparison.OrdinalIgnoreCase))
                    {
                        var rootCertificateFileValues = new Collection<string>();
                        var privateKeyFileValues = new Collection<string>();
                        var certificateFileValues = new Collection<string>();

                        // One certificate set is taken from the data provider and passed as the
                        // trusted root, private key and certificate file paths.
                        var certificate = _dataProvider.GetCertificate();
                        rootCertificateFileValues.Add(certificate.TrustedCertificatePath);
                        privateKeyFileValues.Add(certificate.PrivateKeyPath);
                        certificateFileValues.Add(certificate.CertificatePath);

                        if (rootCertificateFileValues.Count > 0 && privateKeyFileValues.Count > 0 &&
                            certificateFileValues.Count > 0)
                        {
                            var rootCertificateFiles = new string[rootCertificateFileValues.Count];
                            var privateKeyFiles = new string[privateKeyFileValues.Count];
                            var certificateFiles = new string[certificateFileValues.Count];

                            rootCertificateFileValues.CopyTo(rootCertificateFiles, 0);
                            privateKeyFileValues.CopyTo(privateKeyFiles, 0);
                            certificateFileValues.CopyTo(certificateFiles, 0);

                            var rootCertificateFile = new SpeProperty {Name = "rootCertificateFiles", Values = Array.AsReadOnly(rootCertificateFiles)};
                            var privateKeyFile = new SpeProperty { Name = "privateKeyFile", Values = Array.AsReadOnly(privateKeyFiles) };
                            var certificateFile = new SpeProperty { Name = "certificateFile", Values = Array.AsReadOnly(certificateFiles) };

                            properties.Add(rootCertificateFile);
                            properties.Add(privateKeyFile);
                            properties.Add(certificateFile);
                        }
                    }

                    // The provisioned codec list is passed through as it is.
                    var prop = new SpeProperty {Name = "codecs", Values = new ReadOnlyCollection<string>(Provision.Codecs)};
                    properties.Add(prop);

                    var lineHandle = SoftphoneEngine.spe_create_line(_stationHandle,
                    new ReadOnlyCollection<SpeProperty>(properties), _lineCallbacks, IntPtr.Zero, _callCallbacks, IntPtr.Zero, out IEnumerable outProp,
                        out SpeErrorInfo errorInfo);

                    if (errorInfo != null)
                    {
                        TraceTopics.Application.Error("Unable to create a line.\nError = {} [{}]", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                    }
                    else
                    {
                        // Keyed by the group key; since keys are unique within one CreateLines
                        // pass and _lines is emptied before lines are rebuilt, this Add does not
                        // meet a duplicate.
                        _lines.Add(protocolPortFamily, lineHandle);
                        var notifyIconText = Resources.Connected;
                        var proxyAddress = string.Empty;
                        var stationValues = new StringBuilder();
                        IEnumerable lineProps = null;
                        // Reads the line back so the tray text and registry can show the proxy the
                        // engine actually uses.
                        SoftphoneEngine.spe_query_line(lineHandle, null, ref lineProps, ref errorInfo);
                        if (errorInfo == null)
                        {
                            foreach (SpeProperty l in lineProps)
                            {
                                if (l.Name == "proxy")
                                {
                                    // The first value of the first proxy property is resolved to a
                                    // host name and becomes ServerName.
                                    proxyAddress = l.Values[0];
                                    ServerName = GetHostName(proxyAddress);
                                    break;
                                }
                            }

                            TraceTopics.Application.Status("Successfully created a line connected to {}", proxyAddress);

                            // The tray text becomes the connected resource text, " - " and the
                            // station name; SetConnectedIcon shortens it if needed.
                            stationValues.Append(notifyIconText).Append(@" - ").Append(Provision.StationName);

                            SetConnectedIcon(stationValues);

                            var stationKeys = new[]
                                                  {
                                                      "Host", "Station",
                                                      "ConfigUrl"
                                                  };
                            var stationValue = new[] { ServerName, Provision.StationName, _configurationUrl };
                            // Station keys are created if missing, so a first successful line
                            // always leaves Host, Station and ConfigUrl in the registry.
                            _registryKeyService.SetStationValues(StationId, stationKeys, stationValue, RegistryKeyCreationMode.CreateNewIfNotFound);

                            // Make Call is enabled only after a line has been created and queried
                            // successfully.
                            makeCallToolStripMenuItem.Enabled = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Sets the connected icon.
        /// </summary>
        /// <param name="notifyIconText">The notify icon text.</param>
        private void SetConnectedIcon(StringBuilder notifyIconText)
        {
            // Called from the load task and other worker threads, so it reposts itself to the UI
            // thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<StringBuilder>(SetConnectedIcon), notifyIconText);
                return;
            }
			// Texts of 64 or more characters are cut to their first 63; for example, a
			// 70-character station text keeps 63 characters.
			_NotifyIcon.Text = notifyIconText.Length >= 64 ? notifyIconText.ToString().Substring(0, 63) : notifyIconText.ToString();
			_NotifyIcon.Icon = SoftPhoneConnected.Icon;
        }

        private void AddToRunningObjectTable()
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    // The GUID is derived from the station type, so clients looking up that type
                    // find this instance.
                    var guid = Marshal.GenerateGuidForType(typeof(SIPSoftStationImpl));
                    Ole32.RegisterActiveObject(_sipStationImpl, ref guid, 0, ref _registerCookie);

                    var reg = new RegistrationServices();

                    // Also registers the type for out-of-process COM clients; the returned cookie
                    // lets RemoveFromRunningObjectTable unregister it.
                    _activeObjectInTable = reg.RegisterTypeForComClients(typeof(SIPSoftStationImpl),
                        RegistrationClassContext.LocalServer,
                        RegistrationConnectionType.MultipleUse);
                }
                catch (Exception ex)
                {
                    // A registration failure is logged and startup continues without COM clients.
                    TraceTopics.Application.Exception(ex);
                }
            }
    }

        private void RemoveFromRunningObjectTable()
        {
            using (TraceTopics.Application.Scope())
            {
                // A zero result means the table was obtained; any other value is an HRESULT that
                // is traced with its message.
                var result = Ole32.GetRunningObjectTable(0, out var activeObject);
                if (result == 0)
                {
                    TraceTopics.Application.Status("Removing {} from the Running Object Table", $"{_registerCookie:D}");

                    // Removes this instance using the cookie saved at registration.
                    activeObject.Revoke(_registerCookie);

                    if (_activeObjectInTable != -1)
                    {
                        var reg = new RegistrationServices();

                        reg.UnregisterTypeForComClients(_activeObjectInTable);
                    }

                    // Releases the table reference obtained above.
                    Marshal.ReleaseComObject(activeObject);
                }
                else
                {
                    TraceTopics.Application.Warning("Error accessing the running object table. Error={} [{}]",
                        result, Marshal.GetExceptionForHR(result).Message);
                }
            }
        }

        /// <summary>
        /// Handles the line notify.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="handle">The handle.</param>
        /// <param name="strEvent">The event name.</param>
        /// <param name="props">The properties.</param>
        private void HandleLineNotify(IntPtr data, IntPtr handle, string strEvent, IEnumerable props)
        {
            // Handles line events from the engine. An inbound call is logged, optionally pops the
            // call form and starts ringing, and is then either answered at once, when its
            // alertInfo asks for auto-answer, or sent a ringing response; either way COM clients
            // get a call state change. A sync notification starts the reload timer instead.
            using (TraceTopics.Line.Scope())
            {
                TraceTopics.Line.Status("HandleLineNotify is called, Event= {}", strEvent);
                try
                {
                    var strBuilder = new StringBuilder();
                    var isAutoAnswer = false;

                    // The property set is enumerated several times below, so it has to be a
                    // collection that can be walked more than once.
                    foreach (SpeProperty property in props)
                    {
                        strBuilder.Append(property.Name + " : ");
                        foreach (var value in property.Values)
                        {
                            strBuilder.Append(value + ",");
                        }
                        strBuilder.Append(Environment.NewLine);
                    }
                    TraceTopics.Line.Status("Receiving a {} event.", strEvent);
                    TraceTopics.Line.Verbose("Properties: {}", strBuilder.ToString());

                    if (string.Equals(strEvent, "SIPInboundIndication", StringComparison.OrdinalIgnoreCase))
                    {
                        var lineId = String.Empty;
                        // Remembers the line of the latest inbound call for MakeCall.
                        _activeLineHandle = handle;
                        foreach (SpeProperty prop in props)
                        {
                            if (string.Equals(prop.Name, "lineId", StringComparison.OrdinalIgnoreCase))
                            {
                                lineId = prop.Values[0];
                            }
                            if (string.Equals(prop.Name, "alertInfo", StringComparison.OrdinalIgnoreCase) && prop.Values.Count > 0)
                            {
                                // alertInfo is split on ';', and any part containing
                                // "alert-autoanswer" marks the call for auto-answer; for example,
                                // "<uri>;info=alert-autoanswer" does.
                                var alertParams = prop.Values[0];
                                var parameters = alertParams.Split(';');
                                foreach (var param in parameters)
                                {
                                    TraceTopics.Application.Verbose("Param: {}", param);
                                    if (param.Contains("alert-autoanswer"))
                                    {
                                        isAutoAnswer = true;
                                        break;
                                    }
                                }
                            }
                        }

                        var origin = string.Empty;
                        var callerName = string.Empty;

                        // The cast requires the engine's property set to be an IEnumerable of
                        // SpeProperty.
                        var displayName = FindProperty("fromDisplayName", (IEnumerable<SpeProperty>)props);
                        if (displayName != null && displayName.Values.Count > 0)
                        {
                            callerName = displayName.Values[0];
                        }

                        var fromUrl = FindProperty("fromUrl", (IEnumerable<SpeProperty>)props);
                        if (fromUrl != null && fromUrl.Values.Count > 0)
                        {
                            // For example, a fromUrl of "sip:1001@host" gives the dial string
                            // "1001".
                            origin = UrlToDialString(fromUrl.Values[0]);
                        }

                        var toUrl = FindProperty("toUrl", (IEnumerable<SpeProperty>)props);
                        var destination = string.Empty;

                        if (toUrl != null)
                        {
                            destination = UrlToDialString(toUrl.Values[0]);
                        }

                        TraceTopics.Line.Status("Incoming call from {} to {}.", origin, destination);

                        _incomingCallId = origin;

                        var callId = String.Empty;
                        var callIdProperty = FindProperty("callId", (IEnumerable<SpeProperty>)props);
                        if (callIdProperty != null && callIdProperty.Values.Count > 0)
                        {
                            callId = callIdProperty.Values[0];
                        }

                        // The line id stays in the trace context until the end of this block.
                        using var lineScope = TraceContext.LineId.Create(lineId);
                        TraceTopics.Line.Status("Incoming call on line {}.", lineId);

                        // The engine resolves the alerting call from the event's own properties.
                        var callHandle = SoftphoneEngine.spe_get_call(handle, props, out var outProps, out var errorInfo);

                        // The call form pops before the ring or answer command is sent to the
                        // engine.
                        if (PopDialPad)
                        {
                            PopCallForm(callHandle);
                        }

                        if (PlayRinging)
                        {
                            StartAlerting();
                        }

                        if (errorInfo != null)
                        {
                            TraceTopics.Line.Error("An error occurred getting an incoming call. \nError = {} [{}]",
                                errorInfo.ErrorCode, errorInfo.ErrorMessage);
                        }
                        else
                        {
                            TraceTopics.Application.Status("Call {} is now alerting.", callId);
                        }

                        var builder = new StringBuilder();
                        // The state string is pipe-separated key=value pairs. For example, number
                        // "1001" and name "Caller" give "RemoteNumber=1001|RemoteName=Caller|",
                        // and one of the CallState endings below is appended.
                        builder.AppendFormat("RemoteNumber={0}|RemoteName={1}|", _incomingCallId, callerName);
                        
                        // Auto-answer calls are answered at once and reported with CallState 2;
                        // all other calls are sent a ringing response and reported with CallState
                        // 1.
                        if (isAutoAnswer)
                        {
                            TraceTopics.Application.Status("A SIPInboundIndication with auto-answer set was sent so we pickup the call here..",
                                callId);
                            SoftphoneEngine.spe_control_call(callHandle, "answer", null, out outProps, out errorInfo);
                            if (errorInfo != null)
                            {
                                TraceTopics.Call.Error("Answer failed. Error: {}", errorInfo.ErrorMessage);
                            }
                            _sipStationImpl.DoCallStateChange(builder + "CallState=2|AlertSoundURI=");
                        }
                        else
                        {
                            SoftphoneEngine.spe_control_call(callHandle, "ringing", null, out outProps, out errorInfo);
                            if (errorInfo != null)
                            {
                                TraceTopics.Line.Error("An error occurred sending ringing event. \nError = {} [{}]",
                                    errorInfo.ErrorCode, errorInfo.ErrorMessage);
                            }
                            _sipStationImpl.DoCallStateChange(builder + "CallState=1|AlertSoundURI=");
                        }
                    }
                    else if (String.Equals(strEvent, "SIPCheckSyncNotifyIndication", StringComparison.OrdinalIgnoreCase))
                    {
                        // A sync notification starts polling; each timer tick reloads the
                        // configuration only once no call is in progress.
                        StartReloadTimer();
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Line.Exception(ex);
                }
            }
        }

        private void StartAlerting()
        {
            using (TraceTopics.Application.Scope())
            {
                // Loops until StopAlert; a call that is already ringing restarts the same sound.
                _soundPlayer.PlayLooping();
            }
        }

        private void StopAlert()
        {
            using (TraceTopics.Application.Scope())
            {
                _soundPlayer.Stop();
            }
        }

        private void StartReloadTimer()
        {
            // A Windows Forms timer has to be started on the UI thread, so calls from engine
            // threads are reposted.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(StartReloadTimer));
                return;
            }
            m_ReconfigureTimer.Start();
        }

        /// <summary>
        /// Gets all active calls.
        /// </summary>
        /// <returns>A list of call handles.</returns>
        private ReadOnlyCollection<IntPtr> GetActiveCallHandles()
        {
            // Collects a handle for every active call on every line. A call the engine cannot
            // resolve is logged and skipped.
            var handles = new Collection<IntPtr>();
            using (TraceTopics.Application.Scope())
            {
                foreach (var value in _lines)
                {
                    var calls = GetActiveCalls(value.Value);
                    foreach (var id in calls)
                    {
                        var properties = new Collection<SpeProperty>();
                        var callIdProp = new SpeProperty();
                        callIdProp.Name = "callId";
                        callIdProp.Values = Array.AsReadOnly(new[] {id});
                        properties.Add(callIdProp);
                        var handle = SoftphoneEngine.spe_get_call(value.Value,
                            new ReadOnlyCollection<SpeProperty>(properties), out var outProps, out var errorInfo);
                        if (errorInfo != null)
                        {
                            TraceTopics.Call.Error("Get Call failed. Error: ({}) {}", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                        }
                        else
                        {
                            handles.Add(handle);
                        }
                    }
                }
            }
            return new ReadOnlyCollection<IntPtr>(handles);
        }

        /// <summary>
        /// Sends the DTMF.
        /// </summary>
        /// <param name="strDTMF">The STR DTMF.</param>
        public void SendDTMF(string strDTMF)
        {
            // Sends the digits to the first call that is not on hold, looking through lines in
            // dictionary order, and then returns. A call whose query returns no properties is
            // skipped.
            using (TraceTopics.Application.Scope())
            {
                foreach (var line in _lines)
                {
                    var callIDs = GetActiveCalls(line.Value);
                    foreach (var id in callIDs)
                    {
                        var properties = new Collection<SpeProperty>();
                        var callIdProp = new SpeProperty();
                        var dtmfSent = false;
                        var onHold = false;
                        callIdProp.Name = "callId";
                        callIdProp.Values = Array.AsReadOnly(new[] {id});
                        properties.Add(callIdProp);
                        var callHandle = SoftphoneEngine.spe_get_call(line.Value,
                            new ReadOnlyCollection<SpeProperty>(properties), out var outProps, out var errorInfo);
                        if (errorInfo != null)
                        {
                            TraceTopics.Call.Error("Get call failed. Error: ({}) {}", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                            // A failed lookup stops scanning this line's calls and moves on to the
                            // next line.
                            break;
                        }
                        SoftphoneEngine.spe_query_call(callHandle, null, out outProps, out errorInfo);
                        if (outProps != null)
                        {
                            foreach (SpeProperty prop in outProps)
                            {
                                if (prop.Name == "hold")
                                {
                                    // A call counts as held only when its hold property is exactly
                                    // "true".
                                    onHold = prop.Values[0] == "true";
                                }
                            }

                            if (!onHold)
                            {
                                var digitsSet = new Collection<SpeProperty>();
                                var digitsProp = new SpeProperty();
                                digitsProp.Name = "digits";
                                digitsProp.Values = Array.AsReadOnly(new[] {strDTMF});
                                digitsSet.Add(digitsProp);
                                SoftphoneEngine.spe_control_call(callHandle, "dtmf",
                                    new ReadOnlyCollection<SpeProperty>(digitsSet), out var dtmfOutProps, out errorInfo);
                                if (errorInfo != null)
                                {
                                    TraceTopics.Application.Error("Control Call error: {} - {}", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                                }
                                dtmfSent = true;
                            }
                        }
                        // Digits go to one call only, even when several calls are active.
                        if (dtmfSent)
                            return;
                    }
                }
            }
        }

        private void ShowCallErrorToast(string strCaption, string strErrorText)
        {
            // Shows an error toast; the callers post it to the UI thread through BeginInvoke.
            var toast = new Toast {NotificationType = NotificationClass.Error, MessageText = strErrorText, Text = strCaption};
            toast.Show();
        }

        private void HandleLineError(IntPtr data, IntPtr callHandle, SpeErrorInfo errorInfo)
        {
            // Called on an engine thread. Every line error is logged and shown as a call creation
            // failure toast posted to the UI thread.
            using (TraceTopics.Line.Scope())
            {
                TraceTopics.Line.Error("Error Message = {}, XML = {}", errorInfo.ErrorMessage, errorInfo.ErrorXml);

                var strCaption = Resources.UnableToCreateCall;
                var strText = Resources.MakeCallError;
                BeginInvoke(new CallErrorToastDelegate(ShowCallErrorToast), strCaption, strText);
            }
        }

        private void HandleCallError(IntPtr data, IntPtr callHandle, SpeErrorInfo errorInfo)
        {
            // Only the three audio resource error codes below produce a toast, each with its own
            // text; all other call errors are only logged.
            using (TraceTopics.Call.Scope())
            {
                TraceTopics.Call.Error("Error Message = {}, XML = {}.", errorInfo.ErrorMessage, errorInfo.ErrorXml);

                //Special handling for 'sound card in use"
                var strCaption = Resources.NoCallAudio;
                var strText = string.Empty;

                var showError = false;
                if (String.Equals(errorInfo.ErrorCode, "error.softphoneengine.audioresource.createresource", StringComparison.OrdinalIgnoreCase))
                {
                    showError = true;
                    strText = Resources.ErrorAudioResource;
                }
                else if (String.Equals(errorInfo.ErrorCode, "error.softphoneengine.specall.create_endpoint", StringComparison.OrdinalIgnoreCase))
                {
                    showError = true;
                    strText = Resources.ErrorAudioCreate;
                }
                else if (String.Equals(errorInfo.ErrorCode, "error.softphoneengine.specall.set_endpoint_data", StringComparison.OrdinalIgnoreCase))
                {
                    showError = true;
                    strText = Resources.ErrorAudioConfiguration;
                }

                if (showError)
                {
                    BeginInvoke(new CallErrorToastDelegate(ShowCallErrorToast), strCaption, strText);
                }
            }
        }

        private void HandleCallNotify(IntPtr data, IntPtr callHandle, string strEvent, IEnumerable props)
        {
            // Puts the call id into the trace context for everything this notification logs, then
            // acts on disconnect, third-party talk and answer events; other events are only
            // logged.
            uint id = 0;

            // Determine the call id property from the list of properties
            var callIdProperty = FindProperty("callId", (IEnumerable<SpeProperty>)props);
            if (callIdProperty != null && callIdProperty.Values.Count > 0)
            {
                // The call id is parsed as an unsigned integer; without a callId property the
                // trace context uses 0.
                id = uint.Parse(callIdProperty.Values[0]);
            }

            using (TraceContext.CallId.Create(id))
            {
                using (TraceTopics.Call.Scope())
                {
                    TraceTopics.Call.Status("HandleCallNotify called, Event = {}.", strEvent);
                    try
                    {
                        var builder = new StringBuilder();
                        foreach (SpeProperty property in props)
                        {
                            builder.Append(property.Name);
                            builder.Append(": ");

                            foreach (var val in property.Values)
                            {
                                builder.Append(val).Append(",");
                            }

                            builder.Append(Environment.NewLine);

                            TraceTopics.Call.Status("Call Properties: \n {}", builder.ToString());
                        }

                        if (String.Equals(strEvent, "SIPDisconnectIndication", StringComparison.OrdinalIgnoreCase))
                        {
                            TraceTopics.Call.Status("SIPDisconnectIndication, Call ID= {}", id);
                            // Indication and confirmation of a disconnect end the call the same
                            // way.
                            DisconnectCall(callHandle);
                        }
                        else if (String.Equals(strEvent, "SIPDisconnectConfirmation", StringComparison.OrdinalIgnoreCase))
                        {
                            TraceTopics.Call.Status("SIPDisconnectConfirmation, Call ID = {}", id);
                            DisconnectCall(callHandle);
                        }
                        else if (String.Equals(strEvent, "SIP3PCCIndication", StringComparison.OrdinalIgnoreCase))
                        {
                            TraceTopics.Call.Status("SIP3PCCIndication, Call ID = {}", id);
                            var property = FindProperty("thirdPartyCCEvent", (IEnumerable<SpeProperty>)props);
                            if (property != null && property.Values.Count > 0)
                            {
                                // A third-party Talk request answers the call and reports
                                // CallState 3; other third-party events are only logged.
                                if (string.Equals(property.Values[0], "Talk", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Means to pick up a call. That is take off hold.
                                    TraceTopics.Application.Status("A 'Talk' event has been received for call '{}' so we will " +
                                                                      "answer the call here.", id);

                                    SoftphoneEngine.spe_control_call(callHandle, "answer", null, out var outProps, out var errorInfo);
                                    if (errorInfo != null)
                                    {
                                        TraceTopics.Call.Error("Answer failed. Error: {}", errorInfo.ErrorMessage);   
                                    }
                                    _sipStationImpl.DoCallStateChange("CallState=3");
                                }
                                else
                                {
                                    TraceTopics.Call.Status("We currently don't support the SIP3PCCIndication '{}'.",
                                                            property.Values[0]);
                                }
                            }
                            else
                            {
                                TraceTopics.Call.Warning("No value was received for this SIP3PCCIndication so this must be an " +
                                                           "improperly-formed indication.");
                            }
                        }
                        else if (string.Equals(strEvent, "SIPAnswerConfirmation", StringComparison.OrdinalIgnoreCase))
                        {
                            TraceTopics.Call.Status("SIPAnswerConfirmation, Call ID = {}", id);
                            // Marks the call as existing and starts its timer so a later call form
                            // pop shows the call in progress, then stops ringing.
                            _existingCall = true;
                            _callStartTime = DateTime.Now;
                            _sipStationImpl.DoCallStateChange("CallState=3");
                            StopAlert();
                        }
                        else if (string.Equals(strEvent, "SIPAnswerIndication", StringComparison.OrdinalIgnoreCase))
                        {
                            TraceTopics.Call.Status("SIPAnswerIndication, Call ID = {}.", id);
                            _existingCall = true;
                            _callStartTime = DateTime.Now;
                            foreach (SpeProperty prop in props)
                            {
                                // Takes the remote number from the first contact property and
                                // reports it with CallState 3; without a contact property nothing
                                // is reported.
                                if (!string.Equals(prop.Name, "contact", StringComparison.OrdinalIgnoreCase)) continue;
                                var origin = UrlToDialString(prop.Values[0]);
                                TraceTopics.Application.Verbose("Incoming call from {}", origin);
                                _incomingCallId = origin;
                                _sipStationImpl.DoCallStateChange(string.Format("RemoteNumber={0}|CallState=3", origin));
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceTopics.Call.Exception(ex);
                    }
                }
            }
        }

        private void DisconnectCall(IntPtr callHandle)
        {
            // Stops ringing, destroys the call in the engine and reports CallState 5 to COM
            // clients; an engine error is logged and the state change is still sent.
            StopAlert();
            SoftphoneEngine.spe_destroy_call(callHandle, null, out var outProps, out var errorInfo);
            if (errorInfo != null)
            {
                TraceTopics.Application.Error("Destroy call error : {}", errorInfo.ErrorMessage);
            }

            _existingCall = false;

            // Finally tell the world that the call has been terminated
            TraceTopics.Call.Verbose("Issuing Call State Change event for interested clients.");
            _sipStationImpl.DoCallStateChange("CallState=5");
        }

        /// <summary>
        /// Saves the language.
        /// </summary>
        private void SaveLanguage()
        {
            // The language is stored as a root value, shared by every station key.
            using (TraceTopics.Application.Scope())
            {
                _registryKeyService.SetRootValue("Language", Language);
            }
        }

        private void SavePopDialPadConfiguration()
        {
            // Stored under the station's key, which is created if it does not exist.
            _registryKeyService.SetStationValue(StationId, "PopDialPad", PopDialPad, RegistryKeyCreationMode.CreateNewIfNotFound);
        }

        private void SavePlayRingingConfiguration()
        {
            _registryKeyService.SetStationValue(StationId, "PlayRinging", PlayRinging, RegistryKeyCreationMode.CreateNewIfNotFound);
        }

        private void SaveLaunchOnStartupConfiguration(bool launchOnStartup)
        {
            // Updates the property first, then adds or removes the Run value. The value holds the
            // executable path in double quotes, so a path with spaces is read as one command. A
            // missing Run key is logged, and any registry exception is caught and logged.
            LaunchOnStartup = launchOnStartup;
            RegistryKey startupKey = null;

            if (launchOnStartup)
            {
                try
                {
                    startupKey = Registry.CurrentUser.OpenSubKey(WINDOWS_STARTUP_KEY, true);
                    if (startupKey != null)
                    {
                        startupKey.SetValue(SOFTPHONE_STARTUP_KEY_VALUE, '"' + System.Windows.Forms.Application.ExecutablePath + '"');
                    }
                    else
                    {
                        TraceTopics.Application.Warning(@"Unable to set launch on startup value");
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
                finally
                {
                    if (startupKey != null) startupKey.Close();
                }

            }
            else
            {
                try
                {
                    startupKey = Registry.CurrentUser.OpenSubKey(WINDOWS_STARTUP_KEY, true);
                    if (startupKey != null)
                    {
                        // DeleteValue throws when the value does not exist; the catch below logs
                        // it.
                        startupKey.DeleteValue(SOFTPHONE_STARTUP_KEY_VALUE);
                    }
                    else
                    {
                        TraceTopics.Application.Warning(@"Unable to delete launch on startup value");
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
                finally
                {
                    if (startupKey != null)
                        startupKey.Close();
                }
            }
        }

        public void Shutdown()
        {
            // Saves state, detaches events and tears down the engine objects. Station settings are
            // saved only once a configuration URL is known, and the lines and station are
            // destroyed before the engine is shut down.
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("Shutting down connection to SIP Engine...");
                try
                {
                    IEnumerable outProps = default;
                    SpeErrorInfo errorInfo = default;
                    var unusedProps = new Collection<SpeProperty>();

                    SaveLanguage();

                    // If the system shuts down before our station is provisioned,
                    // we will not have a configuration URL, but we should still shutdown.
                    if (_configurationUrl != null)
                    {
                        // OpenIfExists writes into existing station keys only.
                        _registryKeyService.SetStationValue(StationId, "ConfigUrl", _configurationUrl, RegistryKeyCreationMode.OpenIfExists);
                        SetNetworkAdaptersToRegistry();
                        SetDevicesToRegistry();
                    }

                    // The provisioning client is stopped before the engine objects are released.
                    _provisionClient.Stop();

                    _NotifyIcon.DoubleClick -= NotifyIconDoubleClick;

                    CallHandler.Instance().CallNotify -= HandleCallNotify;
                    LineHandler.Instance().LineNotify -= HandleLineNotify;
                    LineHandler.Instance().LineError -= HandleLineError;
                    foreach (var line in _lines)
                    {
                        SoftphoneEngine.spe_destroy_line(line.Value, new ReadOnlyCollection<SpeProperty>(unusedProps), ref outProps, ref errorInfo);
                        if (errorInfo != null)
                        {
                            TraceTopics.Application.Error("An error occurred calling destroy line. \nError = {} [{}]", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                        }
                    }

                    // The engine shutdown runs only when a station exists.
                    if (_stationHandle != IntPtr.Zero)
                    {
                        SoftphoneEngine.spe_destroy_station(_stationHandle, null, out outProps, out errorInfo);
                        if (errorInfo != null)
                        {
                            TraceTopics.Application.Error("An error occurred calling destroy station. \nError = {} [{}]", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                        }

                        SoftphoneEngine.spe_shutdown(new ReadOnlyCollection<SpeProperty>(unusedProps), ref outProps, ref errorInfo);
                        if (errorInfo != null)
                        {
                            TraceTopics.Application.Error("Spe Shutdown: Error = {} [{}].", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Loads the configuration.
        /// </summary>
        /// <returns></returns>
        private bool LoadConfiguration()
        {
            // Reloads provisioning on a pool thread while a modal dialog keeps the UI thread
            // pumping, then reassigns adapters against the new data and returns whether the load
            // succeeded.
            using (TraceTopics.Application.Scope())
            {
                var loadConfigurationDialog = new LoadConfigurationDialog();
                ThreadPool.QueueUserWorkItem(CheckForProvisioning, loadConfigurationDialog);

                loadConfigurationDialog.ShowDialog();

                // Adapters are reassigned even when the load failed.
                AssignNetworkAdapters();

                return loadConfigurationDialog.LoadSuccessful;
            }
        }

        /// <summary>
        /// Loads the available network adapters.
        /// </summary>
        private void LoadAvailableNetworkAdapters()
        {
            // Rebuilds the adapter snapshot from scratch: one entry per unicast address on each
            // adapter that is up and not loopback, skipping IPv6 link-local addresses. For
            // example, an adapter with one IPv4 and one global IPv6 address produces two entries,
            // one of each family.
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    _availableNetworkAdapters.Clear();
                    foreach (var networkAdapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        try
                        {
                            if (networkAdapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                                continue;

                                if (networkAdapter.OperationalStatus == OperationalStatus.Up)
                                {
                                    TraceTopics.Application.Verbose("Adapter Id = {}.", networkAdapter.Id);
                                    foreach (var uniCastIpAddressInformation in networkAdapter.GetIPProperties().UnicastAddresses)
                                    {
                                        // Link-local IPv6 addresses are left out.
                                        if (uniCastIpAddressInformation.Address.IsIPv6LinkLocal)
                                            continue;
                                        var networkAdapterInfo = new NetworkAdapterInfo
                                                                     {
                                                                         Name = networkAdapter.Name,
                                                                         IPAddress = uniCastIpAddressInformation.Address.ToString(),
                                                                         Identifier =networkAdapter.Id,
                                                                         Description=networkAdapter.Description,
                                                                         IpFamily = uniCastIpAddressInformation.Address.AddressFamily == AddressFamily.InterNetworkV6 ? NetworkAddressFamily.AnyV6 : NetworkAddressFamily.AnyV4
                                                                     };
                                        _availableNetworkAdapters.Add(networkAdapterInfo);
                                        TraceTopics.Application.Status(
                                            "Adding available network adapter {} with Ip Address of {} " +
                                            "IpFamily of {}.",
                                            networkAdapterInfo.ToString(), networkAdapterInfo.IPAddress,
                                            networkAdapterInfo.IpFamily);
                                    }
                                }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one adapter is logged and the enumeration continues
                            // with the next.
                            TraceTopics.Application.Exception(ex, "While getting information about this network " +
                                                               "adapter, continue the enumeration.");
                            continue;
                        }

                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Assigns network adapters.
        /// </summary>
        private void AssignNetworkAdapters()
        {
            // Chooses the SIP and RTP adapters from the registry entry "Selected Network
            // Adapters", where index 0 describes SIP and index 1 describes RTP; only the part
            // before the first '|' is compared with an adapter name. SIP must also match the first
            // proxy's family, and RTP must match Provision.AudioFamily.
            using (TraceTopics.Application.Scope())
            {
                if (_availableNetworkAdapters.Count <= 0)
                {
                    TraceTopics.Application.Warning("There are no available network adapters!!");
                    // With no adapters at all, the current choices stay as they are.
                    return;
                }

                // Get network adapters from registry
                var sipAdapterSetInRegistry = false;
                var mediaAdapterSetInRegistry = false;
                var addressFamily = NetworkAddressFamily.AnyV4; // Default to IPv4 until we get it from the server

                // The SIP family comes from the first provisioned proxy; without proxies IPv4 is
                // assumed.
                if (Provision.Proxies != null)
                {
                    addressFamily = (NetworkAddressFamily)Enum.Parse(typeof(NetworkAddressFamily), Provision.Proxies[0].AddressFamily);
                }
                try
                {
                    var selectedNetworkAdapters = _registryKeyService.GetStationValue<string[]>(StationId, "Selected Network Adapters");
                    // The early return still runs the finally block, so a missing or one-element
                    // entry leaves both adapters at their defaults.
                    if (selectedNetworkAdapters == null || selectedNetworkAdapters.Length <= 1)
                    {
                        // Invalid registry entry
                        return;
                    }

                    foreach (var networkAdapterInfo in _availableNetworkAdapters)
                    {
                        var values = selectedNetworkAdapters[0].Split(new[] { '|' });
                        // For example, an entry beginning "Ethernet|" matches an adapter named
                        // "ethernet" whose address is in the SIP family.
                        if (String.Equals(networkAdapterInfo.Name, values[0], StringComparison.OrdinalIgnoreCase) && networkAdapterInfo.IpFamily == addressFamily)
                        {
                            sipAdapterSetInRegistry = true;
                            _sipAdapterInfo = networkAdapterInfo;
                            TraceTopics.Application.Note("Setting SIP Network Adapter to {}.", _sipAdapterInfo);
                        }

                        values = selectedNetworkAdapters[1].Split(new[] {'|'});
                        if (String.Equals(networkAdapterInfo.Name, values[0], StringComparison.OrdinalIgnoreCase) && networkAdapterInfo.IpFamily == (NetworkAddressFamily)Enum.Parse(typeof(NetworkAddressFamily), Provision.AudioFamily))
                        {
                            mediaAdapterSetInRegistry = true;
                            _rtpAdapterInfo = networkAdapterInfo;
                            TraceTopics.Application.Note("Setting RTP Network Adapter to {}.", _rtpAdapterInfo);
                        }
                        // The search stops as soon as both adapters are found.
                        if (mediaAdapterSetInRegistry && sipAdapterSetInRegistry)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
                finally
                {
                    // Any adapter not found falls back to the first adapter in the SIP family, or
                    // to the first adapter of any family when none is in that family; both
                    // fallbacks filter by the SIP family.
                    var defaultAdaptersByFamily = _availableNetworkAdapters.Where(adapter => adapter.IpFamily == addressFamily).ToList();
                    if (!mediaAdapterSetInRegistry)
                    {
                        _rtpAdapterInfo = defaultAdaptersByFamily.Count > 0 ? defaultAdaptersByFamily.First() : _availableNetworkAdapters[0];
                        TraceTopics.Application.Status("No match found setting default RTP Network Adapter to {}.",
                            _rtpAdapterInfo);
                    }

                    if (!sipAdapterSetInRegistry)
                    {
                        _sipAdapterInfo = defaultAdaptersByFamily.Count > 0 ? defaultAdaptersByFamily.First() : _availableNetworkAdapters[0];
                        TraceTopics.Application.Status("No match found setting default SIP Network Adapter to {}.",
                            _sipAdapterInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Checks for provisioning.
        /// </summary>
        private void CheckForProvisioning(object o)
        {
            // The parameter is an object so the method can be queued with QueueUserWorkItem;
            // OnLoadImpl calls it directly.
            var dialog = o as LoadConfigurationDialog;
            if (dialog != null)
            {
                // Starting the dialog here pairs with the Stop in the finally block, so the dialog
                // is always stopped on every path.
                dialog.Start();
            }
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    // The configuration URL is read from the station's key; without one the
                    // station counts as unprovisioned and LoadSuccessful stays unset.
                    var configUrl = _registryKeyService.GetStationValue<string>(StationId, "ConfigUrl");
                    _updateFile = _registryKeyService.GetRootValue("UpdateFile");

                    if (string.IsNullOrEmpty(configUrl))
                    {
                        TraceTopics.Application.Status(@"No registry entry for {}", StationId);
                        return;
                    }

                    TraceTopics.Application.Status("The URL of our configuration file is {}.", configUrl);

                    // A malformed URL throws here, and the exception is logged.
                    _serverUri = new Uri(configUrl);

                    var config = _dataProvider.GetConfig(configUrl);

                    if (config.ProvisionData == null)
                    {
                        TraceTopics.Application.Note(@"ProvisionData is null");
                        return;
                    }
                    // Any error other than none or invalid response shows a warning toast, but the
                    // returned configuration is still used.
                    if (_dataProvider.LastError !=  ProvisionClientErrorCodes.Error_None && _dataProvider.LastError != ProvisionClientErrorCodes.Error_InvalidResponse)
                    {
                        TraceTopics.Application.Warning("Houston we've had a problem");
                        DisplayProvisionWarningBalloon();
                    }

                    // A SIP address containing the marker string checked here means a provisional
                    // configuration, so nothing is applied and the user has to run the wizard.
                    if (config.ProvisionData.SIPAddress.Contains("ininprov"))
                    {
                        TraceTopics.Application.Note(@"Received a provisional station config. User needs to use provision wizard.");
                        return;
                    }

                    TraceTopics.Application.Status(@"Configuration file content: {}", config.ProvisionData);

                    Provision = config.ProvisionData;
                    _configurationUrl = config.ConfigurationUrl;

                    if (dialog != null)
                    {
                        // Success is recorded before any update runs, so an update that closes the
                        // form does not change the result.
                        dialog.LoadSuccessful = true;
                    }

                    UpdateIfRequired();
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
                finally
                {
                    if (dialog != null)
                    {
                        dialog.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Updates if required. Returns true if the client application is updating (closing).
        /// </summary>
        /// <returns></returns>
        private bool UpdateIfRequired()
        {
            using (TraceTopics.Application.Scope())
            {
                // A provisioned update file is downloaded and launched right away. Otherwise any
                // file left by an earlier update is cleaned up. Returns true only when
                // DownloadAndApplyUpdate reports that an update was obtained.
                if (!string.IsNullOrEmpty(Provision.UpdateFile))
                {
                    TraceTopics.Application.Status("Provision.UpdateFile is {} and registry value is {}",
                                                      Provision.UpdateFile, _updateFile);
                    return DownloadAndApplyUpdate();
                }

                _updateFilePath = _registryKeyService.GetRootValue(UPDATE_FILE_PATH);
                if (!string.IsNullOrEmpty(_updateFilePath))
                {
                    RemoveUpdateFilePath();
                }

                return false;
            }
        }

        private void RemoveUpdateFilePath()
        {
            try
            {
                // A plain path such as a drive-letter path parses as a file URI, and LocalPath
                // gives the plain path back.
                var uri = new Uri(_updateFilePath);
                var directory = Path.GetDirectoryName(uri.LocalPath);
                // The file is deleted and the registry value cleared only when its folder still
                // exists; otherwise the value is kept.
                if (Directory.Exists(directory))
                {
                    TraceTopics.Application.Status("Cleaning up update file {}", uri.LocalPath);
                    File.Delete(uri.LocalPath);
                    _registryKeyService.SetRootValue(UPDATE_FILE_PATH, string.Empty);
                }
            }
            catch (Exception ex)
            {
                TraceTopics.Application.Exception(ex);
            }
        }

        /// <summary>
        /// Reloads the configuration.
        /// </summary>
        private void ReloadConfiguration()
        {
            // Always runs on the UI thread. The call form's reload flag is set during the rebuild,
            // the station is destroyed, the configuration is loaded again, and the station is
            // recreated on success; on failure the tray shows the disconnected state and an error
            // balloon.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ReloadConfiguration));
                return;
            }
            using (TraceTopics.Application.Scope())
            {
                // Tells the shared call form that a reload is under way until the end of this
                // method.
                CallForm.Instance.ReloadInProgress = true;
                if (_stationHandle != IntPtr.Zero)
                {
                    TraceTopics.Application.Status("Destroying our existing station.");
                    DestroyStation();
                }

                TraceTopics.Application.Verbose("Attempting to reload the configuration file.");

                if (LoadConfiguration())
                {
                    TraceTopics.Application.Status("We successfully loaded our configuration...recreate the station.");
                    CreateStation();
                    // The call form gets the new station handle even if CreateStation failed.
                    CallForm.Instance.StationHandle = _stationHandle;
                    _NotifyIcon.ShowBalloonTip(15000, Resources.ConfigCompleteTitle, Resources.ConfigComplete,
                                                 ToolTipIcon.Info);
                }
                else
                {
                    _NotifyIcon.Text = Resources.Disconnected;
					this._NotifyIcon.Icon = SoftPhoneDisconnected.Icon;
                    TraceTopics.Application.Status("Station is not provisioned, display a balloon tip to the user.");
                    DisplayLoadConfigurationError();
                }

                CallForm.Instance.ReloadInProgress = false;
            }
        }

        private void DisplayLoadConfigurationError()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(DisplayLoadConfigurationError));
                return;
            }
            // Error balloon with a 3 second display request.
            _NotifyIcon.ShowBalloonTip(3000, Resources.ReloadFailedTitle, Resources.ReloadFailed, ToolTipIcon.Error);
        }

        private void DisplayNotProvisionedBalloon()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(DisplayNotProvisionedBalloon));
                return;
            }
            // The toast carries a command that launches the provisioning wizard for this form.
            var toast = new Toast
            {
                MessageText = Resources.StationNotConfigured,
                Text = Resources.StationNotConfiguredTitle,
                Command = new NotProvisionedToastCommand(this, Resources.LaunchProvisionWizard),
                NotificationType = NotificationClass.Warning
            };

            toast.Show();
        }

        private void DisplayAutoProvisionedBalloon()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(DisplayAutoProvisionedBalloon));
                return;
            }
            var toast = new Toast
            {
                MessageText = Resources.OptionsStationProvisioned,
                Text = Resources.LaunchProvisionWizard,
                NotificationType = NotificationClass.Information
            };

            toast.Show();
        }

        private void DisplayProvisionWarningBalloon()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(DisplayProvisionWarningBalloon));
                return;
            }
            var toast = new Toast
            {
                MessageText = Resources.UsingExistingConfig,
                Text = Resources.LaunchProvisionWizard,
                NotificationType = NotificationClass.Warning
            };

            toast.Show();
        }

        internal void AutoProvision(IntPtr hwndParent)
        {
            // Wraps a native window handle so it can own the wizard as a dialog parent.
            var window = new NativeWindow();
            window.AssignHandle(hwndParent);
            AutoProvision(window);
        }

        internal void AutoProvision(IWin32Window parentWindow)
        {
            // Always runs the wizard on the UI thread; calls from other threads are reposted with
            // BeginInvoke.
            if (!InvokeRequired)
            {
                using (TraceTopics.Application.Scope())
                {
                    try
                    {
                        var provisioningWizard = new ProvisioningWizardForm();
                        // A station without an id takes the computer's fully qualified DNS name,
                        // read into a 256-character buffer; a failure is logged and the buffer's
                        // contents are used anyway.
                        if (StationId == string.Empty)
                        {
                            var fqdn = new StringBuilder(256);
                            var nSize = 256u;
                            if (!Win32.GetComputerNameEx(COMPUTER_NAME_FORMAT.ComputerNameDnsFullyQualified, fqdn, ref nSize))
                            {
                                TraceTopics.Application.Error("Failed to get the computer's fully-qualified domain name!");
                            }
                            TraceTopics.Application.Status("Setting our station id to ({}).", fqdn.ToString());
                            StationId = fqdn.ToString();
                        }
                        provisioningWizard.StartPosition = FormStartPosition.CenterParent;
                        provisioningWizard.SipSoftPhoneId = StationId ;
                        provisioningWizard.ProvisionData = Provision;
                        provisioningWizard.RtpAdapterInfo = _rtpAdapterInfo;
                        provisioningWizard.SipAdapterInfo = _sipAdapterInfo;
                        provisioningWizard.Certificates = Certificates;
                        provisioningWizard.Icon = Configuration.Icon;

                        // Only OK applies the wizard's results; any other result leaves everything
                        // unchanged.
                        if (provisioningWizard.ShowDialog(parentWindow) == DialogResult.OK)
                        {
                            Provision = provisioningWizard.ProvisionData;
                            _configurationUrl = provisioningWizard.ConfigurationUrl;

                            TraceTopics.Application.Status("Setting SIP Network Adapter to {}.", provisioningWizard.SipAdapterInfo);
                            TraceTopics.Application.Status("Setting RTP Network Adapter to {}.", provisioningWizard.RtpAdapterInfo);
                            _sipAdapterInfo = provisioningWizard.SipAdapterInfo;
                            // The wizard's adapter choices replace the current ones and are saved
                            // before the station is rebuilt.
                            _rtpAdapterInfo = provisioningWizard.RtpAdapterInfo;

                            _serverUri = provisioningWizard.RequestUri;

                            SetNetworkAdaptersToRegistry();

                            // An update that was started ends the method here, since the form is
                            // closing.
                            if (UpdateIfRequired())
                            {
                                //The application is going to close so there is nothing further to do here
                                return;
                            }

                            CreateStation();

                        }
                    }
                    catch (Exception ex)
                    {
                        TraceTopics.Application.Exception(ex);
                    }
                }
            }
            else
            {
                BeginInvoke(new DisplayAutoProvisionWizardDelegate(AutoProvision), parentWindow);
            }
        }

        /// <summary>
        /// Discover, and then look in the directory provided along with <see cref="IDiscoveryService.DiscoveredUri" /> 
        /// for our configuration file.
        /// </summary>
        /// <returns></returns>
        private bool ConfigurationExistsOnServer()
        {
            // Discovers the provisioning server, builds this computer's configuration address from
            // it and fetches the configuration. On success it sets _serverUri, Provision and
            // _configurationUrl and returns true; a failed discovery, a missing configuration or a
            // provisional one returns false.
            var uri = AutoDiscoverUri();

            if (uri == null)
            {
                TraceTopics.Application.Always("Auto discovery failed");
                return false;
            }

            _serverUri = uri;

            // Only the scheme, host and port of the discovered URI are kept; the local FQDN
            // becomes the path, and ConfigurationFileHelper builds the final file URL from it.
            var url = ConfigurationFileHelper.GetSipConfigFile(uri.Scheme + "://" + uri.Host + ":" + uri.Port + '/' + ConfigurationFileHelper.GetLocalHostFqdn());
            _provisionConfig = _dataProvider.GetConfig(url);
            
            if (_provisionConfig.ProvisionData == null)
            {
                return false;
            }

            if (_provisionConfig.ProvisionData.SIPAddress.Contains("ininprov"))
            {
                TraceTopics.Application.Note(@"Received a provisional station config. User needs to use provision wizard.");
                return false;
            }

            Provision = _provisionConfig.ProvisionData;
            _configurationUrl = _provisionConfig.ConfigurationUrl;

            return true;
        }

        private bool ComputerHasSingleNIC()
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            // Counts adapters that are up and not loopback; the answer is true only for exactly
            // one.
            var count = nics.Count(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            return (count == 1);
        }

        /// <summary>
        /// Discover the Uri if we can find it.
        /// </summary>
        /// <returns></returns>
        private Uri AutoDiscoverUri()
        {
            // Returns true if we discover a configuration URL, otherwise false
            var bFoundDiscoveryServer = false;
            // Tries each adapter that is up, in enumeration order, and returns the URI from the
            // first successful discovery, or null when none succeeds. A failure on one adapter is
            // logged and the search moves on.
            Uri uri = null;

            using (TraceTopics.Provision.Scope())
            {
                try
                {
                    var adapters = NetworkInterface.GetAllNetworkInterfaces();

                    foreach (var adapter in adapters)
                    {
                        TraceTopics.Provision.Verbose("Performing a discovery search on network adapter ({}).", adapter.Id);
                        if (adapter.OperationalStatus != OperationalStatus.Up)
                        {
                            continue;
                        }

                        try
                        {
                            if (_discoveryService.Discover(adapter.Id))
                            {
                                uri = _discoveryService.DiscoveredUri;
                                bFoundDiscoveryServer = true;
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            TraceTopics.Provision.Exception(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    TraceTopics.Provision.Exception(e);
                }

                if (!bFoundDiscoveryServer)
                {
                    TraceTopics.Provision.Error("No provisioning servers found via the discovery mechanism.");
                }
            }

            return uri;
        }

        // Discover on all connected NICs for a valid IPv4 address.
        // We are only handling IPv4 since the Discover() function is IPv4 only
        // at the moment.
        private bool ServerHasAutoDiscovery()
        {
            // Returns true as soon as discovery succeeds on an adapter that is up, not loopback
            // and has at least one IPv4 address; adapters without IPv4 are skipped with a warning.
            var discovered = false;

            using (TraceTopics.Provision.Scope())
            {
                try
                {
                    var networkInterfaceArray = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (var adapter in networkInterfaceArray)
                    {
                        TraceTopics.Provision.Verbose("Performing a discovery mechanism search on network adapter ({}).", adapter.Name);
                        if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        {
                            continue;
                        }

                        var adapterUnicastIpInformation = adapter.GetIPProperties().UnicastAddresses;

                        var isAdapterAnIPv4 =  adapterUnicastIpInformation.Any(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);
                        if (isAdapterAnIPv4)
                        {
                            try
                            {
                                if (_discoveryService.Discover(adapter.Id))
                                {
                                    TraceTopics.Provision.Status("Discovery on adapter ({})", adapter.Id);
                                    discovered = true;
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                TraceTopics.Provision.Status(e.Message);
                            }
                        }
                        else
                        {
                            TraceTopics.Provision.Warning("No valid IPv4 addresses found for this adapter ({})...skipping.", adapter.Name);
                            continue;
                        }

                        if (discovered)
                            break;
                    }
                }
                catch (Exception e)
                {
                    TraceTopics.Provision.Exception(e);
                }
            }

            return discovered;
        }

        /// <summary>
        /// External interface to allow us to run the auto provision wizard form
        /// outside of this class.
        /// </summary>
        internal void AutoProvision()
        {
            // Uses this form as the owner of the wizard.
            AutoProvision(this);
        }

        /// <summary>
        /// See if the machine name provided already exists in the registry and if it matches our current machine
        /// name. If so, then we will use this registry key rather than the one generated from Environment.MachineName.
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        private bool ComputerNameMatch(string strName)
        {
            // Case-insensitive comparison with the local fully qualified name.
            return String.Equals(strName, ConfigurationFileHelper.GetLocalHostFqdn(), StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Loads the station id from HKCU 
        /// </summary>
        private void LoadStationId()
        {
            // Each subkey of the product key under the current user's Software key is a station
            // name. A subkey is used only when its name equals the local FQDN ignoring case, so
            // the result always equals the FQDN up to letter case; taking the subkey keeps the
            // casing already stored in the registry. The product key is created if it does not
            // exist.
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    var currentUser = Registry.CurrentUser;
                    var stationId = string.Empty;

                    var fqdn = ConfigurationFileHelper.GetLocalHostFqdn();
                    // Create a registry key under our product name
                    using (var stationKey = currentUser.CreateSubKey(@"Software\Interactive Intelligence\PureCloud Softphone"))
                    {
                        if (stationKey != null)
                        {
                            // Get sub-keys of this key. These are our station names.
                            var subKeys = stationKey.GetSubKeyNames();
                            TraceTopics.Application.Verbose("Found {} registrations", subKeys.Length);

                            // A single subkey is used only if it matches; otherwise the phone
                            // counts as unprovisioned for that name.
                            if (subKeys.Length == 1)
                            {
                                if (ComputerNameMatch(subKeys[0]))
                                {
                                    using (var stationNameKey = stationKey.OpenSubKey(subKeys[0], true))
                                    {
                                        if (stationNameKey != null)
                                            stationId = subKeys[0];
                                    }
                                }
                                else
                                {
                                    TraceTopics.Application.Status("Our computer name does not match '{}', so the phone " +
                                        "must be provisioned.", subKeys[0]);
                                }
                            }
                            else if (subKeys.Length > 1)
                            {
                                // With several subkeys, the first one that matches and opens is
                                // used.
                                foreach (var subkeyName in subKeys.Where(ComputerNameMatch))
                                {
                                    if (subkeyName != null)
                                    {
                                        TraceTopics.Application.Note("Found {} registry keys with a computer name matching {}.", subkeyName, fqdn);
                                        using (var stationNameKey = stationKey.OpenSubKey(subkeyName, true))
                                        {
                                            if (stationNameKey != null)
                                            {
                                                stationId = subkeyName;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                TraceTopics.Application.Status("There are no sub-keys created for '{}'.", stationKey.Name);
                            }
                        }
                    
                        // With no match, the FQDN itself becomes the station id.
                        if (stationId == string.Empty)
                        {
                            TraceTopics.Application.Status(
                                "Setting our station identifier to our fully-qualified domain name ({}).", fqdn);

                            stationId = fqdn;
                        }
                        StationId = stationId;
                        TraceTopics.Application.Verbose("Retrieving station id as {}", StationId);
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Converts a host or IP address to a fully qualified domain name. This is done 
        /// by a reverse-DNS lookup of the address then using the first matching FQDN 
        /// in the list of names returned. If a match is not found, we'll return the 
        /// original value since it is presumably already a valid FQDN.
        /// </summary>
        /// <param name="internetAddress"></param>
        /// <returns></returns>
        public static string GetHostName(string internetAddress)
        {
            // Addresses that are not IP literals are returned unchanged. An IP literal is looked
            // up in DNS, and the first address for which IpAddressToFqdn reports a match supplies
            // the name. Without a match, or after any exception, which is logged, the input is
            // returned.
            bool match = false;

            string sRet = internetAddress;

            using (TraceTopics.Application.Scope())
            {
                try
                {
                    if (!IPAddress.TryParse(internetAddress, out _))
                    {
                        return internetAddress;
                    }

                    var hostEntry = Dns.GetHostEntry(internetAddress);

                    foreach (var ip in hostEntry.AddressList)
                    {
                        // The match flag is set by the helper; the loop stops at the first match.
                        var fqdn = Network.IpAddressToFqdn(ip, ref match);
                        if (match)
                        {
                            sRet = fqdn;
                            break;
                        }
                    }
                }
                catch (SocketException ex)
                {
                    TraceTopics.Application.Error("Socket Exception!");
                    TraceTopics.Application.Exception(ex);
                }
                catch (FormatException ex)
                {
                    TraceTopics.Application.Error("Format Exception!");
                    TraceTopics.Application.Exception(ex);
                }
                catch (ArgumentNullException ex)
                {
                    TraceTopics.Application.Error("Argument Null Exception!");
                    TraceTopics.Application.Exception(ex);
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }

            }

            TraceTopics.Application.Verbose("Resolving {} to {}", internetAddress, sRet);

            return sRet;

        }

        private bool PromptForRestart()
        {
            // Asks whether to restart after a language change. The hook renames OK to the restart
            // text and Cancel to the exit text and makes OK the default button; Cancel returns
            // false.
            var text = Resources.ChangedLanguage;
            var caption = Resources.AppName;

            // The hook has to be installed before the message box is shown, because it acts when
            // the box is activated; the delegate is stored in the field so the native hook keeps a
            // live target.
            _messageBoxHook = Win32.SetWindowsHookEx(Win32.WH_CBT, _messageBoxHookProc = OnPromptExitMessageBox, IntPtr.Zero, Win32.GetCurrentThreadId());
            var result = LocalizedMessageBox.Show(this, text, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            if (result == DialogResult.Cancel)
                return false;

            TraceTopics.Application.Always("Restarting the SIP Soft Phone.");

            return true;
        }

        /// <summary>
        /// Displays the help dialog.
        /// </summary>
        private void DisplayHelpDialog()
        {
            // Opens the same help page as F1.
            Help.ShowHelp(this, "http://help.softphone-vendor.example/?p=39417");
        }

        /// <summary>
        /// Show the options dialog
        /// </summary>
        private void DisplayOptionsDialog()
        {
            // Reentrancy guard: while the dialog is open, a second request only brings it forward.
            if (_configurationForm != null)
            {
                _configurationForm.BringToFront();
                return;
            }

            try
            {
                using (TraceTopics.Application.Scope())
                {
                    // Stored in the field before the dialog opens, so the guard above holds for
                    // the whole time it is shown.
                    var configurationForm = new ConfigurationForm();
                    _configurationForm = configurationForm;
                    _pinRemover.Value.RemovePin(configurationForm);

                    var alertingConfiguration = new AlertingConfiguration
                    {
                        PlayRinging = PlayRinging,
                        PopDialPad = PopDialPad
                    };
                    var generalConfiguration = new GeneralConfiguration { LaunchOnStartup = LaunchOnStartup };

                    var networkAdapterConfigurationView = new NetworkAdapterConfiguration();
                    networkAdapterConfigurationView.ProvisionData = Provision;

                    var languageConfiguration = new LanguageConfiguration();

                    var audioConfiguration = ServicesManager.Get<AudioConfiguration>();

                    // Each page is registered and then added, in display order: network, language,
                    // audio, alerting and general.
                    configurationForm.Register(networkAdapterConfigurationView);
                    configurationForm.AddPage(networkAdapterConfigurationView);

                    configurationForm.Register(languageConfiguration);
                    configurationForm.AddPage(languageConfiguration);

                    configurationForm.Register(audioConfiguration);
                    configurationForm.AddPage(audioConfiguration);

                    configurationForm.Register(alertingConfiguration);
                    configurationForm.AddPage(alertingConfiguration);

                    configurationForm.Register(generalConfiguration);
                    configurationForm.AddPage(generalConfiguration);

                    configurationForm.Icon = Options.Icon;
                    configurationForm.Text = Resources.MenuItemOptions;

                    // The old SIP adapter is captured before SetNetworkAdapters replaces the
                    // field, so the IP address check further down compares the old choice with the
                    // new one.
                    var previousSipAdapter = _sipAdapterInfo;
                    networkAdapterConfigurationView.SipAdapterInfo = _sipAdapterInfo;

                    // The desired SIP family comes from the first proxy, falling back to IPv4 when
                    // there are no proxies; the RTP family comes from Provision.AudioFamily.
                    networkAdapterConfigurationView.DesiredSipIpFamily = (Provision.Proxies != null) ? (NetworkAddressFamily)Enum.Parse(typeof(NetworkAddressFamily), Provision.Proxies[0].AddressFamily) : NetworkAddressFamily.AnyV4;

                    networkAdapterConfigurationView.RtpAdapterInfo = _rtpAdapterInfo;
                    networkAdapterConfigurationView.DesiredRtpIpFamily = (NetworkAddressFamily)Enum.Parse(typeof(NetworkAddressFamily), Provision.AudioFamily);

                    languageConfiguration.Language = Language;
                    TraceTopics.Application.Verbose("Setting language to '{}'.", Language);

                    configurationForm.StartPosition = FormStartPosition.CenterScreen;
                    // Anything but OK discards every change made in the dialog.
                    if (configurationForm.ShowDialog(this) != DialogResult.OK)
                        return;

                    //If there is a change in the language, prompt the user to save it because we have to restart the application for it to work.
                    var newLanguage = languageConfiguration.Language;
                    // Compares the chosen culture name with the current UI culture, ignoring case.
                    // A change is saved at once, and the application restarts only when the user
                    // accepts the restart prompt.
                    if (!Thread.CurrentThread.CurrentUICulture.ToString().Equals(newLanguage, StringComparison.OrdinalIgnoreCase))
                    {
                        TraceTopics.Application.Status("The user changed the language from {} to {}.", Thread.CurrentThread.CurrentUICulture.ToString(), newLanguage);
                        Language = newLanguage;
                        SaveLanguage();

                        if (PromptForRestart())
                        {
                            System.Windows.Forms.Application.Restart();
                            return;
                        }
                    }


                    // The chosen devices are saved and sent to the engine; the engine part is
                    // skipped while no station exists.
                    SetDevicesToRegistry();
                    SetDevicesToSoftPhoneEngine(_audioDeviceSettings.CurrentInputDevice, _audioDeviceSettings.CurrentOutputDevice);

                    // The new adapter choices are resolved against the live adapters and saved.
                    SetNetworkAdapters(networkAdapterConfigurationView);
                    SetNetworkAdaptersToRegistry();

                    PopDialPad = alertingConfiguration.PopDialPad;
                    SavePopDialPadConfiguration();
                    PlayRinging = alertingConfiguration.PlayRinging;
                    SavePlayRingingConfiguration();

                    SaveLaunchOnStartupConfiguration(generalConfiguration.LaunchOnStartup);

                    // Without a station, only the saved settings change.
                    if (_stationHandle == IntPtr.Zero)
                        return;

                    // A live station is reconfigured with freshly built station properties, which
                    // include the new RTP address.
                    var props = CreateStationConfigurationParameters();
                    IEnumerable outProps;
                    SoftphoneEngine.spe_configure_station(_stationHandle, new ReadOnlyCollection<SpeProperty>(props), out outProps, out var error);

                    if (error != null)
                    {
                        TraceTopics.Application.Error("Error reported by Configure Station. Error = ({}) - {}", error.ErrorCode, error.ErrorMessage);
                    }

                    // A changed SIP address means the lines must bind to the new adapter, so every
                    // line is destroyed and created again, and the new lines take the next line
                    // numbers.
                    if (!String.Equals(previousSipAdapter.IPAddress, _sipAdapterInfo.IPAddress, StringComparison.OrdinalIgnoreCase))
                    {
                        var networkAdapters = new Collection<SpeProperty>();
                        var networkAdapterName = new SpeProperty {Name = "networkInterface", Values = Array.AsReadOnly(new[] {_sipAdapterInfo.Name})};
                        var ipFamily = _sipAdapterInfo.IpFamily.ToString();
                        var supportedAddressFamily = new SpeProperty {Name = "supportedIpFamilies", Values = Array.AsReadOnly(new[] {ipFamily})};
                        networkAdapters.Add(networkAdapterName);
                        networkAdapters.Add(supportedAddressFamily);

                        foreach (var line in _lines)
                        {
                            SoftphoneEngine.spe_destroy_line(line.Value, new ReadOnlyCollection<SpeProperty>(networkAdapters), ref outProps, ref error);

                            if (error != null)
                            {
                                TraceTopics.Application.Error("Configure Line returns an error: ({}) - {}.", error.ErrorCode, error.ErrorMessage);
                            }
                        }
                        _lines.Clear();
                        CreateLines();

                        // The call form is given the first valid line handle from the new set.
                        foreach (var line in _lines.Where(line => line.Value != IntPtr.Zero))
                        {
                            CallForm.Instance.LineHandle = line.Value;
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                TraceTopics.Application.Exception(ex);
            }
            finally
            {
                // Cleared on every exit path so the dialog can be opened again.
                _configurationForm = null;
            }
        }

        private void SetNetworkAdapters(NetworkAdapterConfiguration networkAdapterConfiguration)
        {
            // Resolves the adapters chosen in the dialog to live addresses in the desired
            // families.
            using (TraceTopics.Application.Scope())
            {
                _sipAdapterInfo = GetAdapterInfo(networkAdapterConfiguration.SipAdapterInfo, networkAdapterConfiguration.DesiredSipIpFamily);
                TraceTopics.Application.Note("SIP Adapter Info is {}", _sipAdapterInfo.ToIdString());

                _rtpAdapterInfo = GetAdapterInfo(networkAdapterConfiguration.RtpAdapterInfo, networkAdapterConfiguration.DesiredRtpIpFamily);
                TraceTopics.Application.Note("RTP Adapter Info is {}", _rtpAdapterInfo.ToIdString());

            }
        }

        private NetworkAdapterInfo GetAdapterInfo(NetworkAdapterInfo adapterInfo, NetworkAddressFamily networkAddressFamily)
        {
            // Searches the live adapters for one that is up, not loopback and has the chosen name,
            // and returns its first non-link-local address whose family matches, or any such
            // address when the family is Any. When nothing matches, the chosen info is returned
            // unchanged and an error is logged.
            foreach (var networkAdapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkAdapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;

                if (networkAdapter.OperationalStatus != OperationalStatus.Up)
                    continue;

                var adapterName = networkAdapter.Name;
                if (!string.Equals(adapterName, adapterInfo.Name, StringComparison.OrdinalIgnoreCase))
                    continue;

                foreach (var uniCastIpAddressInformation in networkAdapter.GetIPProperties().UnicastAddresses)
                {
                    var ipAddress = uniCastIpAddressInformation.Address;
                    if (ipAddress.IsIPv6LinkLocal)
                        continue;

                    var networkAdapterInfo = new NetworkAdapterInfo
                    {
                        Name = adapterName,
                        IPAddress = uniCastIpAddressInformation.Address.ToString(),
                        Description = networkAdapter.Description,
                        Identifier = networkAdapter.Id,
                        IpFamily = ipAddress.AddressFamily == AddressFamily.InterNetworkV6 ? NetworkAddressFamily.AnyV6 : NetworkAddressFamily.AnyV4
                    };

                    TraceTopics.Application.Note("DesiredSipIpFamily is {}", networkAddressFamily);
                    if (networkAdapterInfo.IpFamily == networkAddressFamily || networkAddressFamily == NetworkAddressFamily.Any)
                    {
                        TraceTopics.Application.Note("Network adapter with matching Address Family found");
                        return networkAdapterInfo;
                    }
                }
            }
            TraceTopics.Application.Error("The selected Network Adapter does not have an address that matches the Address Family configured for this station. Setting adapter anyway.");
            return adapterInfo;
        }

        private void SetNetworkAdaptersToRegistry()
        {
            using (TraceTopics.Application.Scope())
            {
                // Saves both adapters as id strings, SIP first and RTP second, which is the order
                // AssignNetworkAdapters reads them back in.
                _registryKeyService.SetStationValue(StationId, "Selected Network Adapters", new[] { _sipAdapterInfo.ToIdString(), _rtpAdapterInfo.ToIdString() }, RegistryKeyCreationMode.OpenIfExists);
            }
        }

        private void SetDevicesToSoftPhoneEngine(AudioDevice input, AudioDevice output)
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    // Device changes are only passed on while a station exists; otherwise a
                    // warning is logged.
                    if (_stationHandle != IntPtr.Zero)
                    {
                        SendAudioDevicesToSpe(input, output);
                    }
                    else
                    {
                        TraceTopics.Application.Warning("The station handle is (null). We cannot set the audio devices at this time.");
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        private void SendAudioDevicesToSpe(AudioDevice inputDevice, AudioDevice outputDevice)
        {
            // Both devices are required; if either is null the engine is not called.
            if (inputDevice == null || outputDevice == null)
            {
                return;
            }

            TraceTopics.Application.Status("Changing audio input device to {} and output device to {}.", inputDevice.ToRegistryKeyString(), outputDevice.ToRegistryKeyString());

            // The engine receives each device id as a single-value property.
            SoftphoneEngine.spe_set_current_devices(_stationHandle,
                new ReadOnlyCollection<SpeProperty>(new Collection<SpeProperty>
                {
                    new SpeProperty { Name = "audioInputDeviceIds", Values = Array.AsReadOnly(new[] { inputDevice.GetDeviceId() }) },
                    new SpeProperty { Name = "audioOutputDeviceIds", Values = Array.AsReadOnly(new[] { outputDevice.GetDeviceId() }) }
                }), out var error);

            if (error != null)
            {
                TraceTopics.Station.Error("An error occurred setting the audio devices (intput {} and output {}). " +
                                          "Error = {}", inputDevice.ToRegistryKeyString(), outputDevice.ToRegistryKeyString(), error.ErrorMessage);
            }
        }

        private void SetDevicesToRegistry()
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    // Both selections are saved as registry strings under the station's existing
                    // key.
                    var keys = new[] {"Selected Audio Input Device", "Selected Audio Output Device"};

                    var value = new[] { _audioDeviceSettings.CurrentInputDevice.ToRegistryKeyString(), _audioDeviceSettings.CurrentOutputDevice.ToRegistryKeyString() };

                    _registryKeyService.SetStationValues(StationId, keys, value, RegistryKeyCreationMode.OpenIfExists);
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        private bool HasRemoteClientConnections()
        {
            // Asks the COM station object whether any client application is connected; an
            // exception is logged and counts as no connections.
            bool retVal = false;

            try
            {
                using (TraceTopics.Application.Scope())
                {
                    if (_sipStationImpl != null)
                    {
                        retVal = _sipStationImpl.GetConnections();

                    }
                }
            }
            catch (Exception e)
            {
                TraceTopics.Application.Exception(e);
            }

            return retVal;

        }

        private IntPtr OnMessageBox(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Hook for the remote-clients message box: on activation it renames OK to the exit
            // text, makes Cancel the default button and removes itself. Other hook codes are
            // passed on to the next hook.
            if (nCode == Win32.HCBT_ACTIVATE)
            {
                var hwnd = wParam;
                var button = Win32.GetDlgItem(hwnd, 1);
                if (button != IntPtr.Zero)
                {
                    Win32.SetWindowText(button, Resources.MenuItemExit);
                }
                Win32.SendMessage(hwnd, Win32.DM_SETDEFID, new IntPtr(2), IntPtr.Zero);
                Win32.UnhookWindowsHookEx(_messageBoxHook);
            }
            else
            {
                Win32.CallNextHookEx(_messageBoxHook, nCode, wParam, lParam);
            }

            return IntPtr.Zero;
        }

        private IntPtr OnPromptExitMessageBox(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Hook for the restart and library-error prompts: on activation it renames OK to the
            // restart text and Cancel to the exit text, makes OK the default button and removes
            // itself.
            if (nCode == Win32.HCBT_ACTIVATE)
            {
                var hwnd = wParam;
                var button1 = Win32.GetDlgItem(hwnd, 1);
                if (button1 != IntPtr.Zero)
                {
                    Win32.SetWindowText(button1, Resources.MenuItemRestart);
                }
                var button2 = Win32.GetDlgItem(hwnd, 2);
                if (button2 != IntPtr.Zero)
                {
                    Win32.SetWindowText(button2, Resources.MenuItemExit);
                }
                Win32.SendMessage(hwnd, Win32.DM_SETDEFID, new IntPtr(1), IntPtr.Zero);
                Win32.UnhookWindowsHookEx(_messageBoxHook);
            }
            else
            {
                Win32.CallNextHookEx(_messageBoxHook, nCode, wParam, lParam);
            }

            return IntPtr.Zero;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // If a call is active, the user confirms first; No cancels the close, and Yes
            // disconnects every call before shutdown continues.
            if (CallInProgress())
            {
                string statement = Resources.PromptBeforeExit;
                string caption = Resources.AppName;
                if (LocalizedMessageBox.Show(this, statement, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    e.Cancel = true;
                    base.OnClosing(e);
                    return;
                }
                else
                {
                    DisconnectAllCalls();
                }
            }

            var hasRemoteClients = HasRemoteClientConnections();
            // Connected COM clients trigger a second prompt; its button reads exit and Cancel is
            // the default, and Cancel aborts the close.
            if (hasRemoteClients)
            {
                _messageBoxHook = Win32.SetWindowsHookEx(Win32.WH_CBT, _messageBoxHookProc = OnMessageBox, IntPtr.Zero, Win32.GetCurrentThreadId());
                if (LocalizedMessageBox.Show(this, Resources.ConnectedApplications, Resources.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (_sipStationImpl != null)
            {
                try
                {
                    // Tells clients that the application is quitting. A COMException here is
                    // expected when a client has already gone away, and the connections are
                    // dropped in every case.
                    _sipStationImpl.DoQuit();
                }
                catch (COMException ex)
                {
                    TraceTopics.Application.Exception(ex, "It appears an application that was connected to us has exited. Just continue on with exiting.");
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
                finally
                {
                    _sipStationImpl.DisconnectAllConnections();
                }
            }
            // The order is: engine shutdown, Running Object Table removal, release of the USB
            // listener's handle, then application exit.
            Shutdown();
            RemoveFromRunningObjectTable();
            _usbDeviceListener.ReleaseHandle();
            _usbDeviceListener.DestroyHandle();
            System.Windows.Forms.Application.Exit();
            base.OnClosing(e);
        }

        private void ExitToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Runs the same OnClosing path as closing the window.
            Close();
        }

        private void ProvisionToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // Opens the wizard with the current station, provisioning data and adapters. On OK
                // its results replace them, the adapters are saved, and either an update starts or
                // the station is rebuilt.
                var provisioningWizard = new ProvisioningWizardForm
                {
                    SipSoftPhoneId = StationId,
                    StartPosition = FormStartPosition.CenterScreen,
                    ProvisionData = Provision,
                    SipAdapterInfo = _sipAdapterInfo,
                    RtpAdapterInfo = _rtpAdapterInfo,
                    Certificates = Certificates,
                    Icon = Configuration.Icon
                };

                if (provisioningWizard.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                Provision = provisioningWizard.ProvisionData;
                _configurationUrl = provisioningWizard.ConfigurationUrl;

                TraceTopics.Application.Status("Setting SIP Network adapter to {}.", _sipAdapterInfo);
                TraceTopics.Application.Status("Setting RTP Network adapter to {}.", _rtpAdapterInfo);

                _sipAdapterInfo = provisioningWizard.SipAdapterInfo;
                _rtpAdapterInfo = provisioningWizard.RtpAdapterInfo;
                _serverUri = provisioningWizard.RequestUri;
                SetNetworkAdaptersToRegistry();

                if (UpdateIfRequired())
                {
                    TraceTopics.Station.Status("Software update is required. Soft phone will restart so no need to continue.");
                    return;
                }
                CreateStation();
            }
            catch (Exception ex)
            {
                TraceTopics.Application.Exception(ex);
            }
        }

        private void HelpToolStripMenuItemClick(object sender, EventArgs e)
        {
            DisplayHelpDialog();
        }

        private void MakeCallToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Opens the call form through the same path as double-clicking the tray icon.
            MakeCall();
        }

        internal void DisconnectActiveCall()
        {
            using (TraceTopics.Application.Scope())
            {
                // Disconnects every active call on every line.
                DisconnectAllCalls();
            }
        }

        internal bool DialCall(string strTarget)
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {

                    var properties = new Collection<SpeProperty>();
                    // The call id comes from the call form's shared counter, written in decimal
                    // and incremented on every dial.
                    var prop = new SpeProperty { Name = "callId", Values = Array.AsReadOnly(new[] { String.Format("{0:D}", CallForm._CallId++) }) };

                    properties.Add(prop);

                    TraceTopics.Application.Status("Dialing call to {}", strTarget);

                    // Get active lines
                    var lineHandle = IntPtr.Zero;
                    // Calls always go out on the first line in the dictionary's enumeration order.
                    if (_lines.Count > 0)
                    {
                        foreach (var line in _lines)
                        {
                            lineHandle = line.Value;
                            break;
                        }

                        /* Create the call */
                        var callHandle = SoftphoneEngine.spe_create_call(lineHandle,
                            new ReadOnlyCollection<SpeProperty>(properties), out var outProps, out var errorInfo);
                        if (errorInfo != null)
                        {
                            TraceTopics.Application.Error("Create Call error: {}", errorInfo.ErrorMessage);
                            return false;
                        }

                        properties.Clear();

                        var addressProp = new SpeProperty();
                        addressProp.Name = "address";
                        addressProp.Values = Array.AsReadOnly(new[] { strTarget });
                        properties.Add(addressProp);

                        SoftphoneEngine.spe_control_call(callHandle, "invite",
                            new ReadOnlyCollection<SpeProperty>(properties), out outProps, out errorInfo);
                        if (errorInfo != null)
                        {
                            TraceTopics.Application.Error("Create Call error: {}", errorInfo.ErrorMessage);
                            return false;
                        }
                    }
                    else
                    {
                        TraceTopics.Application.Warning("There are no available SIP lines to make this call.");
                        return false;
                    }
                }

                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                    return false;
                }
                return true;
            }
        }

        private void MakeCall()
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    //Remote press of make call from toolstrip
                    CallForm.Instance.StartPosition = FormStartPosition.CenterScreen;

                    // With active calls, the first active call is shown and the call form uses the
                    // line of the last inbound call; with no calls, the form opens to dial on the
                    // first line.
                    var callHandle = IntPtr.Zero;

                    //If more than 1 line existed at startup, don't launch to last line of map
                    var activeCallHandles = GetActiveCallHandles();
                    if (activeCallHandles.Count > 0)
                    {
                        callHandle = activeCallHandles[0];
                    }

                    if (activeCallHandles.Count > 0 && _activeLineHandle != IntPtr.Zero)
                    {
                        CallForm.Instance.LineHandle = _activeLineHandle;
                    }
                    else
                    {
                        foreach (var line in _lines)
                        {
                            CallForm.Instance.LineHandle = line.Value;
                            break;
                        }
                    }

                    PopCallForm(callHandle);
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Popthe call form. Call form is a litle form that lets the user dial a call.
        /// </summary>
        private void PopCallForm(IntPtr callHandle)
        {
            // A zero call handle opens the plain dial pad; otherwise the existing-call or
            // incoming-call view is chosen from _existingCall.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<IntPtr>(PopCallForm), callHandle);
                return;
            }

            CallForm.Instance.StationHandle = _stationHandle;
            if (callHandle == IntPtr.Zero)
            {
                CallForm.Instance.Pop(this);
            }
            else
            {
                if (_existingCall)
                {
                    CallForm.Instance.PopExistingCall(this, callHandle, _incomingCallId, _callStartTime);
                }
                else
                {
                    CallForm.Instance.PopIncomingCall(this, callHandle, _incomingCallId);
                }
            }

        }

        internal bool CallInProgress()
        {
            using (TraceTopics.Application.Scope())
            {
                // True when any line reports a non-empty first value in callIdList. Without a
                // station the answer is false, and any engine error also returns false at once.
                var retVal = false;

                if (_stationHandle != IntPtr.Zero)
                {
                    foreach (var value in _lines)
                    {
                        SoftphoneEngine.spe_get_active_calls(value.Value, null, out var props, out var errorInfo);
                        if (errorInfo != null)
                        {
                            TraceTopics.Call.Error("Get Activate Calls failed. Error: ({}) {}", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                            return false;
                        }

                        var callIdList = string.Empty;

                        foreach (SpeProperty property in props)
                        {
                            if (string.Equals(property.Name, "callIdList", StringComparison.OrdinalIgnoreCase) && property.Values.Count > 0)
                            {
                                callIdList = property.Values[0];
                                break;
                            }
                        }

                        if (callIdList != string.Empty)
                        {
                            retVal = true;
                            break;
                        }

                    }
                }

                return retVal;
            }
        }

        private IEnumerable<string> GetActiveCalls(IntPtr line)
        {
            // Returns every value of the line's callIdList property; an engine error is logged and
            // yields an empty list.
            var callIDs = new Collection<string>();
            using (TraceTopics.Application.Scope())
            {
                SoftphoneEngine.spe_get_active_calls(line, null, out var outProps, out var errorInfo);
                if (errorInfo == null)
                {
                    foreach (SpeProperty property in outProps)
                    {
                        if (!string.Equals(property.Name, "callIdList", StringComparison.OrdinalIgnoreCase)||property.Values.Count<=0) continue;
                        foreach (var callId in property.Values)
                        {
                            callIDs.Add(callId);
                        }
                        break;
                    }
                }
                else
                {
                    TraceTopics.Call.Error("Get Active Calls failed. Error: ({}) {}", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                }
            }
            return new ReadOnlyCollection<string>(callIDs);
        }

        private void DisconnectAllCalls()
        {
            using (TraceTopics.Application.Scope())
            {
                // Sends disconnect to every active call on every line while a station exists. A
                // call that cannot be resolved stops the scan of its line, and a failed disconnect
                // is logged before moving on.
                try
                {
                    if (_stationHandle != IntPtr.Zero)
                    {
                        foreach (var value in _lines)
                        {
                            var callIDs = GetActiveCalls(value.Value);
                            foreach (var id in callIDs)
                            {
                                var properties = new Collection<SpeProperty>
                                {
                                    new SpeProperty
                                    {
                                        Name = "callId",
                                        Values = Array.AsReadOnly(new[] {id})
                                    }
                                };

                                var callHandle = SoftphoneEngine.spe_get_call(value.Value, new ReadOnlyCollection<SpeProperty>(properties), out _,
                                    out var errorInfo);
                                if (errorInfo != null)
                                {
                                    TraceTopics.Call.Error("Get Call failed. Error: ({}) {}", errorInfo.ErrorCode, errorInfo.ErrorMessage);
                                    break;
                                }

                                SoftphoneEngine.spe_control_call(callHandle, "disconnect", null, out _, out errorInfo);
                                if (errorInfo != null)
                                {
                                    TraceTopics.Application.Error("Control Call error issuing a disconnect command: {}", errorInfo.ErrorMessage);
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                }
            }
        }

        /// <summary>
        /// This function returns a SpeProperty found from a given property set based on the provided
        /// property name to match 
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertySet"></param>
        /// <returns></returns>
        private SpeProperty FindProperty(string propertyName, IEnumerable<SpeProperty> propertySet)
        {
            // Returns the first property whose name matches, ignoring case, or null when the set
            // is null or has no match.
            SpeProperty retProp = null;


            if (propertySet != null)
            {
                retProp = propertySet.FirstOrDefault(prop => string.Equals(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            }


            return retProp;
        }

        /// <summary>
        /// This function strips "sip" off of the URL that is recieved from the SIP provider indicating a 
        /// a destination of the call
        /// </summary>
        /// <param name="strUrl"></param>
        /// <returns></returns>
        public static string UrlToDialString(string strUrl)
        {

            // Keeps the text between the first ':' and the first '@' after it. For example,
            // "sip:1001@host" gives "1001", "tel:5551234" gives "5551234", and a string without
            // ':' comes back unchanged.
            int first = strUrl.IndexOf(':');
            if (first != -1)
            {
                string subBuf = strUrl.Substring(++first);
                first = subBuf.IndexOf('@');
                if (first != -1)
                {
                    subBuf = subBuf.Remove(first);
                }
                return subBuf;
            }

            return strUrl;
        }

        private void HandleSpeLibraryError(SpeErrorInfo errorInfo)
        {
            // Asks the user after the engine library reports an error: the restart answer restarts
            // the application and the exit answer exits. The same button hook as the language
            // prompt relabels the box.
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Error("Error from SPE library: {}", errorInfo.ErrorMessage);

                _messageBoxHook = Win32.SetWindowsHookEx(Win32.WH_CBT, _messageBoxHookProc = OnPromptExitMessageBox, IntPtr.Zero, Win32.GetCurrentThreadId());

                // The library is aborting
                var caption = Resources.AppName;
                var message = Resources.LibraryError;
                var result = LocalizedMessageBox.Show(this, message, caption, MessageBoxButtons.OKCancel,
                                                      MessageBoxIcon.Hand);


                if (result == DialogResult.Cancel)
                {
                    System.Windows.Forms.Application.Exit();
                }
                else
                {
                    TraceTopics.Application.Always("Restarting the SIP Soft Phone.");

                    System.Windows.Forms.Application.Restart();
                }
            }
        }

        /// <summary>
        /// Lets BeginInvoke pass the user data and error info as two arguments.
        /// </summary>
        private delegate void SpeLibraryErrorAction(IntPtr userData, SpeErrorInfo errorInfo);

        private void OnSpeLibraryError(IntPtr userData, SpeErrorInfo errorInfo)
        {
            using (TraceTopics.Application.Scope())
            {
                // Engine library errors may arrive on any thread, so the prompt always runs on the
                // UI thread.
                if (InvokeRequired)
                {
                    SpeLibraryErrorAction action = (data, error) => HandleSpeLibraryError(error);
                    BeginInvoke(action, userData, errorInfo);
                }
                else
                {
                    HandleSpeLibraryError(errorInfo);
                }
            }
        }

        private void OnSpeLibraryNotify(IntPtr userData, string evt, IEnumerable properties)
        {
            using (TraceTopics.Application.Scope())
            {
                // Library notifications are only traced.
                TraceTopics.Application.Verbose("SPE Library notification: {}.", evt);
            }
        }

        private void WriteToApplicationEventLog(string text, string appName, EventLogEntryType eventType)
        {
            // Creates the event source under the Application log if it does not exist yet, then
            // writes the entry with the given type.
            var appLog = new EventLog();
            if (!EventLog.SourceExists(appName))
            {
                EventLog.CreateEventSource(appName, "Application");
            }
            appLog.Source = appName;
            appLog.WriteEntry(text, eventType);
        }

        public string GetStationName()
        {
            // Reads the name from the current provisioning data.
            return Provision.StationName;
        }

        private void AboutToolStripMenuItemClick(object sender, EventArgs e)
        {
            var about = new About
            {
                ProductName = Resources.AppName,
                Flags =
                    AboutDialogFlags.ProductName | AboutDialogFlags.ProductVersion | AboutDialogFlags.CopyrightText |
                    AboutDialogFlags.TrademarkInformation,
                ProductVersion = About.DefaultProductVersion
            };

            AboutDialog dialog = new AboutDialog
            {
                EICAbout = about
            };
            dialog.ShowDialog(this); 
        }

        private void ConfigureToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Opens the options dialog, or brings the open one forward.
            DisplayOptionsDialog();
        }

        private void ReconfigureTimerTick(object sender, EventArgs e)
        {
            using(TraceTopics.Application.Scope())
            {
                try
                {
                    // While a call is active the timer keeps ticking and nothing happens. Once no
                    // call is active, the timer stops, fresh data is fetched from the saved
                    // configuration URL, and either an update starts or the station is reloaded.
                    // Any exception stops the timer so the failure is not repeated every 500 ms.
                    if (!CallInProgress())
                    {
                        m_ReconfigureTimer.Stop();
                        Provision = _dataProvider.GetConfig(_configurationUrl).ProvisionData;
                        if (UpdateIfRequired())
                        {
                            return;
                        }
                        ReloadConfiguration();
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Application.Exception(ex);
                    m_ReconfigureTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container owns the tray icon, context menu and timer, so disposing it
            // releases them.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Designer generated code

        /// <summary>
        /// Builds the tray icon and its context menu, wires each menu item to its click handler,
        /// and sets up the reconfigure timer at 500 ms. Text and images come from the form's
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SIPSoftstationClient));
            this._NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this._ContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._ProvisionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.configureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._HelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._AboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ReconfigureTimer = new System.Windows.Forms.Timer(this.components);
            this.makeCallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._ContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // _NotifyIcon
            // 
            this._NotifyIcon.ContextMenuStrip = this._ContextMenu;
            resources.ApplyResources(this._NotifyIcon, "_NotifyIcon");
            // 
            // _ContextMenu
            // 
            this._ContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._ProvisionToolStripMenuItem,
            this.toolStripMenuItem1,
            this.configureToolStripMenuItem,
            this.toolStripSeparator1,
            this.makeCallToolStripMenuItem,
            this._HelpToolStripMenuItem,
            this._AboutToolStripMenuItem,
            this.toolStripMenuItem4,
            this.exitToolStripMenuItem});
            this._ContextMenu.Name = "_ContextMenu";
            resources.ApplyResources(this._ContextMenu, "_ContextMenu");
            // 
            // _ProvisionToolStripMenuItem
            // 
            this._ProvisionToolStripMenuItem.Name = "_ProvisionToolStripMenuItem";
            resources.ApplyResources(this._ProvisionToolStripMenuItem, "_ProvisionToolStripMenuItem");
            this._ProvisionToolStripMenuItem.Click += new System.EventHandler(this.ProvisionToolStripMenuItemClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // configureToolStripMenuItem
            // 
            this.configureToolStripMenuItem.Name = "configureToolStripMenuItem";
            resources.ApplyResources(this.configureToolStripMenuItem, "configureToolStripMenuItem");
            this.configureToolStripMenuItem.Click += new System.EventHandler(this.ConfigureToolStripMenuItemClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // _HelpToolStripMenuItem
            // 
            this._HelpToolStripMenuItem.Name = "_HelpToolStripMenuItem";
            resources.ApplyResources(this._HelpToolStripMenuItem, "_HelpToolStripMenuItem");
            this._HelpToolStripMenuItem.Click += new System.EventHandler(this.HelpToolStripMenuItemClick);
            // 
            // _AboutToolStripMenuItem
            // 
            this._AboutToolStripMenuItem.Name = "_AboutToolStripMenuItem";
            resources.ApplyResources(this._AboutToolStripMenuItem, "_AboutToolStripMenuItem");
            this._AboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItemClick);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitToolStripMenuItemClick);
            // 
            // m_ReconfigureTimer
            // 
            this.m_ReconfigureTimer.Interval = 500;
            this.m_ReconfigureTimer.Tick += new System.EventHandler(this.ReconfigureTimerTick);
            // 
            // makeCallToolStripMenuItem
            // 
            resources.ApplyResources(this.makeCallToolStripMenuItem, "makeCallToolStripMenuItem");
            this.makeCallToolStripMenuItem.Name = "makeCallToolStripMenuItem";
            this.makeCallToolStripMenuItem.Click += new System.EventHandler(this.MakeCallToolStripMenuItemClick);
            // 
            // SIPSoftstationClient
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SIPSoftstationClient";
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this._ContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
