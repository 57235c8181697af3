namespace PELMEDEX.SIPSoftStation.Desktop.Properties
{
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        /// <summary>
        /// Stays null until ResourceManager is first read, and from then on holds the single
        /// manager that every property of this class uses.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// While this is null, each lookup falls back to the current thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // ReferenceEquals is used so that the check never depends on an overloaded
                // equality operator.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The manager is created lazily on first access and is not locked, so two
                    // threads may each build one. That is harmless, because both look up the same
                    // embedded resource set and the later assignment simply wins.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELMEDEX.SIPSoftStation.Desktop.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                // Setting this changes the culture of every later lookup made through this class,
                // on all threads, because the field is static.
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.IO.UnmanagedMemoryStream.
        /// </summary>
        internal static System.IO.UnmanagedMemoryStream _3RingBack
        {
            get
            {
                // GetStream returns null when the resource cannot be found for this culture or its
                // fallbacks, so callers must check before they play it.
                return ResourceManager.GetStream("_3RingBack", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Alerting Devices.
        /// </summary>
        internal static string AlertingTitle
        {
            get
            {
                // Every string property returns null when its key is missing from the resource
                // set. Callers that format the result, or measure its length, must allow for that.
                return ResourceManager.GetString("AlertingTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Interaction Phone ({0}).
        /// </summary>
        internal static string AppName
        {
            get
            {
                // The text contains a {0} placeholder, so it has to go through string.Format. Any
                // caller that uses it directly will show the braces literally.
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audio Devices.
        /// </summary>
        internal static string AudioConfigTitle
        {
            get
            {
                return ResourceManager.GetString("AudioConfigTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Microphone has been unplugged..
        /// </summary>
        internal static string AudioInputUnpluggedValidationError
        {
            get
            {
                return ResourceManager.GetString("AudioInputUnpluggedValidationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Speakers have been unplugged..
        /// </summary>
        internal static string AudioOutputUnpluggedValidationError
        {
            get
            {
                return ResourceManager.GetString("AudioOutputUnpluggedValidationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to *** Changed language from {0} to {1}.
        /// </summary>
        internal static string ChangedLanguage
        {
            get
            {
                // This text expects two arguments, the old language and then the new one. Passing
                // fewer makes string.Format throw.
                return ResourceManager.GetString("ChangedLanguage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configuration complete.
        /// </summary>
        internal static string ConfigComplete
        {
            get
            {
                return ResourceManager.GetString("ConfigComplete", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finished Configuring.
        /// </summary>
        internal static string ConfigCompleteTitle
        {
            get
            {
                return ResourceManager.GetString("ConfigCompleteTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configuring Audio Resources.
        /// </summary>
        internal static string ConfigInProgress
        {
            get
            {
                return ResourceManager.GetString("ConfigInProgress", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connected.
        /// </summary>
        internal static string Connected
        {
            get
            {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connected Applications.
        /// </summary>
        internal static string ConnectedApplications
        {
            get
            {
                return ResourceManager.GetString("ConnectedApplications", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disconnected.
        /// </summary>
        internal static string Disconnected
        {
            get
            {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to update audio configuration, error details: {0}..
        /// </summary>
        internal static string ErrorAudioConfiguration
        {
            get
            {
                return ResourceManager.GetString("ErrorAudioConfiguration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to create audio resources. Use &apos;PELMEDEX SIP Soft Station&apos; from the programs menu to restart the application or reboot the computer. 
        ///
        ///If the problem persists contact technical support, include support code:
        ///{0}.
        /// </summary>
        internal static string ErrorAudioCreate
        {
            get
            {
                // The support code is substituted at {0}. The text also spans several lines, so
                // the dialog that shows it has to allow wrapping.
                return ResourceManager.GetString("ErrorAudioCreate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to obtain/update audio configuration resource, error details: {0}..
        /// </summary>
        internal static string ErrorAudioResource
        {
            get
            {
                return ResourceManager.GetString("ErrorAudioResource", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to General Settings.
        /// </summary>
        internal static string GeneralConfigTitle
        {
            get
            {
                return ResourceManager.GetString("GeneralConfigTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Launch Provision Wizard.
        /// </summary>
        internal static string LaunchProvisionWizard
        {
            get
            {
                return ResourceManager.GetString("LaunchProvisionWizard", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to load or initialize the configuration.
        /// </summary>
        internal static string LibraryError
        {
            get
            {
                return ResourceManager.GetString("LibraryError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to make call.
        /// </summary>
        internal static string MakeCallError
        {
            get
            {
                return ResourceManager.GetString("MakeCallError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to E&amp;xit.
        /// </summary>
        internal static string MenuItemExit
        {
            get
            {
                // The ampersand sets the mnemonic key of the menu item, so translations should
                // keep exactly one.
                return ResourceManager.GetString("MenuItemExit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to O&amp;ptions....
        /// </summary>
        internal static string MenuItemOptions
        {
            get
            {
                return ResourceManager.GetString("MenuItemOptions", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to &amp;Restart.
        /// </summary>
        internal static string MenuItemRestart
        {
            get
            {
                return ResourceManager.GetString("MenuItemRestart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Network Adapter Available.
        /// </summary>
        internal static string NetworkAdapterAvailable
        {
            get
            {
                return ResourceManager.GetString("NetworkAdapterAvailable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Network Adapter Status.
        /// </summary>
        internal static string NetworkAdapterTitle
        {
            get
            {
                return ResourceManager.GetString("NetworkAdapterTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar To configure the Interaction Phone you already installed. Do you want to run the &apos;{0}&apos; now?
        ///NOTE:  the Interaction Phone application must run within your PC&apos;s network for configuration.
        ///If you currently do not have network access, then please disconnect and cancel this wizard. After reaching your network, invoke this wizard from the Start Menu.
        ///.
        /// </summary>
        internal static string NetworkAdapterUnavailable
        {
            get
            {
                // The wizard's name is substituted at {0}, and the text ends with a trailing line
                // break.
                return ResourceManager.GetString("NetworkAdapterUnavailable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Found new audio device(s).
        /// </summary>
        internal static string NewAudioDevice
        {
            get
            {
                return ResourceManager.GetString("NewAudioDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to WARNING: Failure occurred while attempting to initialize all audio devices.
        /// </summary>
        internal static string NoAvailableAudioDevices
        {
            get
            {
                return ResourceManager.GetString("NoAvailableAudioDevices", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to WARNING: Unable to find an audio device for input (microphone capturing).
        /// </summary>
        internal static string NoAvailableAudioInput
        {
            get
            {
                return ResourceManager.GetString("NoAvailableAudioInput", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to WARNING: Unable to find an audio device for output (speakers playback).
        /// </summary>
        internal static string NoAvailableAudioOutput
        {
            get
            {
                return ResourceManager.GetString("NoAvailableAudioOutput", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to play audio for call..
        /// </summary>
        internal static string NoCallAudio
        {
            get
            {
                return ResourceManager.GetString("NoCallAudio", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        internal static string OptionLanguage
        {
            get
            {
                return ResourceManager.GetString("OptionLanguage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The station &apos;{0}&apos; has been provisioned using the Interaction phone&apos;s configration settings..
        /// </summary>
        internal static string OptionsStationProvisioned
        {
            get
            {
                return ResourceManager.GetString("OptionsStationProvisioned", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please wait....
        /// </summary>
        internal static string PleaseWait
        {
            get
            {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to exit &apos;{0}&apos;?.
        /// </summary>
        internal static string PromptBeforeExit
        {
            get
            {
                return ResourceManager.GetString("PromptBeforeExit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to WARNING: The &apos;{0}&apos; could not be reloaded. It will continue to run un-updated..
        /// </summary>
        internal static string ReloadFailed
        {
            get
            {
                return ResourceManager.GetString("ReloadFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reload Failure.
        /// </summary>
        internal static string ReloadFailedTitle
        {
            get
            {
                return ResourceManager.GetString("ReloadFailedTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Restore device {0}.
        /// </summary>
        internal static string RestoreDevice
        {
            get
            {
                return ResourceManager.GetString("RestoreDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to devices.
        /// </summary>
        internal static string RestoreDevices
        {
            get
            {
                return ResourceManager.GetString("RestoreDevices", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Restore microphone device to &apos;{0}&apos;.
        /// </summary>
        internal static string RestoreMicrophoneDevice
        {
            get
            {
                return ResourceManager.GetString("RestoreMicrophoneDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Restore speaker device to &apos;{0}&apos;.
        /// </summary>
        internal static string RestoreSpeakerDevice
        {
            get
            {
                return ResourceManager.GetString("RestoreSpeakerDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.IO.UnmanagedMemoryStream.
        /// </summary>
        internal static System.IO.UnmanagedMemoryStream RingIn
        {
            get
            {
                // The ringtone is read as a stream in the same way as _3RingBack, and the caller
                // owns it and must dispose it.
                return ResourceManager.GetStream("RingIn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Station &apos;{0}&apos; could not be configured. Make sure the Interaction phone has a valid station configured and user settings enabled..
        /// </summary>
        internal static string StationNotConfigured
        {
            get
            {
                return ResourceManager.GetString("StationNotConfigured", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Configuration Error.
        /// </summary>
        internal static string StationNotConfiguredTitle
        {
            get
            {
                return ResourceManager.GetString("StationNotConfiguredTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Call activation failed (station &apos;{0}&apos; not registered).
        /// </summary>
        internal static string UnableToCreateCall
        {
            get
            {
                return ResourceManager.GetString("UnableToCreateCall", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An unhandled error has occurred..
        /// </summary>
        internal static string UnhandledError
        {
            get
            {
                return ResourceManager.GetString("UnhandledError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An unhandled error has occurred, exception: {0}.
        /// </summary>
        internal static string UnhandledErrorVerbose
        {
            get
            {
                return ResourceManager.GetString("UnhandledErrorVerbose", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        internal static string UpdateAvailableCommandText
        {
            get
            {
                return ResourceManager.GetString("UpdateAvailableCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to We would like to let you know that version {0} is now available..
        /// </summary>
        internal static string UpdateAvailableMessageText
        {
            get
            {
                return ResourceManager.GetString("UpdateAvailableMessageText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Application update available.
        /// </summary>
        internal static string UpdateAvailableText
        {
            get
            {
                return ResourceManager.GetString("UpdateAvailableText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Using default device as &apos;Sound Mapper&apos;..
        /// </summary>
        internal static string UseDefaultDevice
        {
            get
            {
                return ResourceManager.GetString("UseDefaultDevice", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Using previously configured settings, delete the &apos;Configuration Wizard&apos; menu item and re-run the application to prompt for setting configuration..
        /// </summary>
        internal static string UsingExistingConfig
        {
            get
            {
                return ResourceManager.GetString("UsingExistingConfig", resourceCulture);
            }
        }
    }
}
