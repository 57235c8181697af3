/*
 * Lets the user choose the audio input and output devices, either the primary-driver defaults or
 * custom picks from two drop-down lists. SetDefaults fills the lists from IAudioDeviceProvider and
 * sets the primary-driver device aside as the default. It then selects the entry that matches the
 * current setting from IAudioSettingsProvider and checks a radio button. SetDefaults runs once per
 * instance, from OnLoad or PropertySettingsValid, whichever comes first. Choices made in the lists
 * go into static fields shared by every instance. PropertySettingsValid checks those choices
 * against fresh device lists and shows error icons, and CommitChanges writes either the defaults
 * or the choices back to the settings provider.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static PELMEDEX.Client.Resources.SoftPhone;
using PELMEDEX.SIPSoftStation.Internal;
using WinForms = System.Windows.Forms;

namespace PELMEDEX.SIPSoftStation.Desktop
{

    public class AudioConfiguration : PELMEDEX.Windows.Forms.PropertyPage, Windows.Forms.IPropertyProvider, Windows.Forms.IPropertyPageValidator
    {
        /// <summary>
        /// Static, so a selection made on one instance of this page carries over to later instances
        /// within the same process.
        /// </summary>
        private static AudioDevice _SelectedInputDevice;
        private static AudioDevice _SelectedOutputDevice;

        private readonly IAudioDeviceProvider _audioDeviceService;
        private readonly IAudioSettingsProvider _audioSettingsService;
        private readonly System.Collections.ObjectModel.Collection<PELMEDEX.Windows.Forms.IPropertyProvider>
            _children;

        private readonly System.Drawing.Image _image;

        /// <summary>
        /// Guards SetDefaults, because PopulateComboBox only adds items and never clears them; a
        /// second fill would list every device twice.
        /// </summary>
        private bool _loaded;
        private RadioButton radioButtonUseDefault;
        private RadioButton radioButtonUseCustom;
        private ComboBox comboBoxOutputDevices;
        private ComboBox comboBoxInputDevices;
        private Label comboBoxOutputDevicesLabel;
        private Label comboBoxInputDevicesLabel;
        private PictureBox AudioOutputUnpluggedErrorIcon;
        private PictureBox AudioInputUnpluggedErrorIcon;

        /// <summary>
        /// Set by PopulateComboBox to the device carrying the primary-driver Guid; stays null when
        /// no listed device has that Guid.
        /// </summary>
        private AudioDevice _defaultInputDevice;
        private AudioDevice _defaultOutputDevice;

        public AudioConfiguration(IAudioDeviceProvider audioDeviceProvider, IAudioSettingsProvider audioSettingsProvider)
        {
            InitializeComponent();

            _audioDeviceService = audioDeviceProvider;
            _audioSettingsService = audioSettingsProvider;
            _children = new System.Collections.ObjectModel.Collection<PELMEDEX.Windows.Forms.IPropertyProvider>();
            _image = PELMEDEX.Client.Resources.SoftPhone.AudioTuningWizard.Image16;
        }

        protected override void OnLoad(EventArgs e)
        {
            SuspendLayout();

            // A validation pass before the page is shown has filled the combo boxes already; set
            // before loading so PropertySettingsValid does not fill them a second time.
            if (!_loaded)
            {
                _loaded = true;
                SetDefaults();
            }
            // Runs on every load, after SetDefaults, and hides both icons. Icons that a validation
            // pass showed before the page was displayed are therefore hidden again when the page
            // loads.
            SetValidationErrorIcons();

            // Passing true performs the layout that was held back while the lists and radio
            // buttons changed.
            ResumeLayout(true);

            base.OnLoad(e);
        }

        private void SetDefaults()
        {
            // Lists must be filled first, because SetDefaultComboBoxItem looks up the current
            // device among the combo box items.
            PopulateComboBox(comboBoxInputDevices, _audioDeviceService.GetInputDevices(), ref _defaultInputDevice, _audioSettingsService.CurrentInputDevice);
            PopulateComboBox(comboBoxOutputDevices, _audioDeviceService.GetOutputDevices(), ref _defaultOutputDevice, _audioSettingsService.CurrentOutputDevice);

            SetDefaultComboBoxItem(comboBoxInputDevices, ref _SelectedInputDevice, _audioSettingsService.CurrentInputDevice);
            SetDefaultComboBoxItem(comboBoxOutputDevices, ref _SelectedOutputDevice, _audioSettingsService.CurrentOutputDevice);

            // The default radio button is chosen only when both input and output match their
            // primary-driver devices; otherwise custom is shown.
            if (_audioSettingsService.CurrentInputDevice.Equals(_defaultInputDevice) && _audioSettingsService.CurrentOutputDevice.Equals(_defaultOutputDevice))
                radioButtonUseDefault.Checked = true;
			else
				radioButtonUseCustom.Checked = true;

        }

        /// <summary>
        /// Both icons start hidden. Only PropertySettingsValid shows them, and a new choice in the
        /// matching list hides them again.
        /// </summary>
        private void SetValidationErrorIcons()
        {
            // Initial AudioOutput error icon config.
            AudioOutputUnpluggedErrorIcon.Image =
                PELMEDEX.Client.Resources.InteractionClient.Config.PageError.Bitmap16;
            AudioOutputUnpluggedErrorIcon.Visible = false;
            var outputToolTip = new ToolTip();
            outputToolTip.SetToolTip(AudioOutputUnpluggedErrorIcon, Properties.Resources.AudioOutputUnpluggedValidationError);

            // Initial AudioInput error icon config.
            AudioInputUnpluggedErrorIcon.Image =
                PELMEDEX.Client.Resources.InteractionClient.Config.PageError.Bitmap16;
            AudioInputUnpluggedErrorIcon.Visible = false;
            var inputToolTip = new ToolTip();
            inputToolTip.SetToolTip(AudioInputUnpluggedErrorIcon, Properties.Resources.AudioInputUnpluggedValidationError);
        }

        private void PopulateComboBox(WinForms.ComboBox cb, System.Collections.Generic.IEnumerable<AudioDevice> audioDevices, ref AudioDevice defaultDevice, AudioDevice currentDevice)
        {
            foreach (var device in audioDevices)
            {
                // The primary driver device is kept out of the list and stored as the default,
                // because the "use default" radio button stands for it.
                if (device.Guid.Equals(AudioDevice.PrimaryDriverGuid))
                {
                    // A repeat of the stored default is skipped, while a different device with the
                    // primary Guid replaces it, so the last such device wins. For the list [P, A,
                    // B] with P primary, the default becomes P and the list shows A and B.
                    if(device.Equals(defaultDevice))
                        continue;
                    defaultDevice = device;
                    continue;
                }
                // When SelectedItem is set, the combo box raises SelectedIndexChanged, and its
                // handler writes the static selection. The static field can therefore already hold
                // the current device before SetDefaultComboBoxItem runs.
                cb.Items.Add(device);
                if(device.Equals(currentDevice))
                    cb.SelectedItem = device;
            }
            
        }

        /// <summary>
        /// For example, suppose the current setting is Headset, the earlier choice is Speakers, and
        /// the list is [Speakers, USB]. Headset is not listed, Speakers is, so Speakers is
        /// selected. Because device is a ref to a static field, the first visit stores the current
        /// device there.
        /// </summary>
        private void SetDefaultComboBoxItem(WinForms.ComboBox cb, ref AudioDevice device, AudioDevice currentDevice)
        {
            // A selection kept from an earlier visit wins; the stored current device fills in only
            // the first time.
            device = device ?? currentDevice;

            // Tried in order: the current setting, then the earlier selection, then the first
            // entry; with an empty list nothing is selected.
            if (cb.Items.Contains(currentDevice))
                cb.SelectedItem = currentDevice;
            else if (cb.Items.Contains(device))
                cb.SelectedItem = device;
            else if (cb.Items.Count > 0)
                cb.SelectedItem = cb.Items[0];
        }


        #region IPropertyProvider Members

        System.Collections.ObjectModel.Collection<PELMEDEX.Windows.Forms.IPropertyProvider>
            PELMEDEX.Windows.Forms.IPropertyProvider.Children
        {
            get { return _children; }
        }

        public void CommitChanges()
        {
            // CommitChanges can be called after the page's controls have been disposed; nothing is
            // read then.
            if(radioButtonUseDefault.IsDisposed)
                return;
            using (TraceTopics.Application.Scope())
            {
                // In default mode the list choices are ignored, so a custom choice is kept in the
                // static fields and still applies if custom is chosen later.
                if (radioButtonUseDefault.Checked)
                {
                    _audioSettingsService.CurrentInputDevice = _defaultInputDevice;
                    _audioSettingsService.CurrentOutputDevice = _defaultOutputDevice;
                }
                else
                {
                    _audioSettingsService.CurrentInputDevice = _SelectedInputDevice;
                    _audioSettingsService.CurrentOutputDevice = _SelectedOutputDevice;
                }
            }
        }


        public PELMEDEX.Windows.Forms.PropertyPage Page
        {
            get { return this; }
        }

        string PELMEDEX.Windows.Forms.IPropertyProvider.Name
        {
            get { return PELMEDEX.SIPSoftStation.Desktop.Properties.Resources.AudioConfigTitle; }
        }

        public Image Image
        {
            get { return _image; }
        }

        /// <summary>
        /// Both radio buttons are wired to this handler. It reads only radioButtonUseDefault, so
        /// the result depends on that box alone, whichever button raised the event.
        /// </summary>
        private void RadioButtonCheckChanged(object sender, EventArgs e)
        {
            // Device choices only matter in custom mode, so the lists are disabled while default
            // is chosen.
            if (radioButtonUseDefault.Checked)
            {
                comboBoxOutputDevicesLabel.Enabled = false;
                comboBoxOutputDevices.Enabled = false;
                comboBoxInputDevicesLabel.Enabled = false;
                comboBoxInputDevices.Enabled = false;
            }
            else
            {
                comboBoxOutputDevicesLabel.Enabled = true;
                comboBoxOutputDevices.Enabled = true;
                comboBoxInputDevicesLabel.Enabled = true;
                comboBoxInputDevices.Enabled = true;
            }
        }

        private void ComboBoxOutputDevicesSelectedIndexChanged(object sender, EventArgs e)
        {
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("Combo Box for audio output changing to ({}).",
                                               comboBoxOutputDevices.SelectedItem.ToString());
                AudioOutputUnpluggedErrorIcon.Visible = false;
                // Picking a new device hides the unplugged error until the next validation pass.
                _SelectedOutputDevice = comboBoxOutputDevices.SelectedItem as AudioDevice;
            }
        }

        private void ComboBoxInputDevicesSelectedIndexChanged(object sender, EventArgs e)
        {
            using (TraceTopics.Application.Scope())
            {
                TraceTopics.Application.Status("Combo Box for audio input changing to ({}).",
                                               comboBoxInputDevices.SelectedItem.ToString());
                AudioInputUnpluggedErrorIcon.Visible = false;
                // Every item in the list was added by PopulateComboBox as an AudioDevice, so the
                // cast yields that device.
                _SelectedInputDevice = comboBoxInputDevices.SelectedItem as AudioDevice;
            }
        }

        #endregion // IPropertyProvider Members

        /// <summary>
        /// This method is called by the parent Properties Dialog to determine whether or not we 
        /// can close the dialog without user intervention. If there are invalid settings, we get a false return value.
        /// </summary>
        public bool PropertySettingsValid()
        {
            // Validation can run before the page is ever shown; filling the lists then, once, sets
            // the static selections being checked.
            if (!_loaded)
            {
                _loaded = true;
                SetDefaults();
            }

            bool valid = true;

            // A selection is invalid when the device no longer appears in the live list, for
            // example after it was unplugged.
            if (!_audioDeviceService.GetInputDevices().Any(device => device.Equals(_SelectedInputDevice)))
            {
                // The icon stays visible until the user picks another input device or the page
                // loads again.
                AudioInputUnpluggedErrorIcon.Visible = true;
                valid = false;
            }

            // The output is checked even when the input has already failed, so both icons can show
            // at once and the result is false if either check fails.
            if (!_audioDeviceService.GetOutputDevices().Any(device => device.Equals(_SelectedOutputDevice)))
            {
                AudioOutputUnpluggedErrorIcon.Visible = true;
                valid = false;
            }

            return valid;
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires both radio buttons to RadioButtonCheckChanged and each list to its own selection
        /// handler. Both lists use DropDownList style, so only devices already in a list can be
        /// chosen.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AudioConfiguration));
            this.radioButtonUseDefault = new System.Windows.Forms.RadioButton();
            this.radioButtonUseCustom = new System.Windows.Forms.RadioButton();
            this.comboBoxOutputDevices = new System.Windows.Forms.ComboBox();
            this.comboBoxInputDevices = new System.Windows.Forms.ComboBox();
            this.comboBoxOutputDevicesLabel = new System.Windows.Forms.Label();
            this.comboBoxInputDevicesLabel = new System.Windows.Forms.Label();
            this.AudioOutputUnpluggedErrorIcon = new System.Windows.Forms.PictureBox();
            this.AudioInputUnpluggedErrorIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.AudioOutputUnpluggedErrorIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.AudioInputUnpluggedErrorIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // radioButtonUseDefault
            // 
            resources.ApplyResources(this.radioButtonUseDefault, "radioButtonUseDefault");
            this.radioButtonUseDefault.Name = "radioButtonUseDefault";
            this.radioButtonUseDefault.TabStop = true;
            this.radioButtonUseDefault.UseVisualStyleBackColor = true;
            this.radioButtonUseDefault.CheckedChanged += new System.EventHandler(this.RadioButtonCheckChanged);
            // 
            // radioButtonUseCustom
            // 
            resources.ApplyResources(this.radioButtonUseCustom, "radioButtonUseCustom");
            this.radioButtonUseCustom.Name = "radioButtonUseCustom";
            this.radioButtonUseCustom.TabStop = true;
            this.radioButtonUseCustom.UseVisualStyleBackColor = true;
            this.radioButtonUseCustom.CheckedChanged += new System.EventHandler(this.RadioButtonCheckChanged);
            // 
            // comboBoxOutputDevices
            // 
            resources.ApplyResources(this.comboBoxOutputDevices, "comboBoxOutputDevices");
            this.comboBoxOutputDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOutputDevices.FormattingEnabled = true;
            this.comboBoxOutputDevices.Name = "comboBoxOutputDevices";
            this.comboBoxOutputDevices.SelectedIndexChanged += new System.EventHandler(this.ComboBoxOutputDevicesSelectedIndexChanged);
            // 
            // comboBoxInputDevices
            // 
            resources.ApplyResources(this.comboBoxInputDevices, "comboBoxInputDevices");
            this.comboBoxInputDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxInputDevices.FormattingEnabled = true;
            this.comboBoxInputDevices.Name = "comboBoxInputDevices";
            this.comboBoxInputDevices.SelectedIndexChanged += new System.EventHandler(this.ComboBoxInputDevicesSelectedIndexChanged);
            // 
            // comboBoxOutputDevicesLabel
            // 
            resources.ApplyResources(this.comboBoxOutputDevicesLabel, "comboBoxOutputDevicesLabel");
            this.comboBoxOutputDevicesLabel.Name = "comboBoxOutputDevicesLabel";
            // 
            // comboBoxInputDevicesLabel
            // 
            resources.ApplyResources(this.comboBoxInputDevicesLabel, "comboBoxInputDevicesLabel");
            this.comboBoxInputDevicesLabel.Name = "comboBoxInputDevicesLabel";
            // 
            // AudioOutputUnpluggedErrorIcon
            // 
            resources.ApplyResources(this.AudioOutputUnpluggedErrorIcon, "AudioOutputUnpluggedErrorIcon");
            this.AudioOutputUnpluggedErrorIcon.Name = "AudioOutputUnpluggedErrorIcon";
            this.AudioOutputUnpluggedErrorIcon.TabStop = false;
            // 
            // AudioInputUnpluggedErrorIcon
            // 
            resources.ApplyResources(this.AudioInputUnpluggedErrorIcon, "AudioInputUnpluggedErrorIcon");
            this.AudioInputUnpluggedErrorIcon.Name = "AudioInputUnpluggedErrorIcon";
            this.AudioInputUnpluggedErrorIcon.TabStop = false;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.AudioInputUnpluggedErrorIcon);
            this.Controls.Add(this.AudioOutputUnpluggedErrorIcon);
            this.Controls.Add(this.comboBoxInputDevicesLabel);
            this.Controls.Add(this.comboBoxOutputDevicesLabel);
            this.Controls.Add(this.comboBoxInputDevices);
            this.Controls.Add(this.radioButtonUseDefault);
            this.Controls.Add(this.comboBoxOutputDevices);
            this.Controls.Add(this.radioButtonUseCustom);
            this.Name = "AudioConfiguration";
            ((System.ComponentModel.ISupportInitialize)(this.AudioOutputUnpluggedErrorIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.AudioInputUnpluggedErrorIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
