/*
 * Polls an audio device provider on a timer to detect microphones and speakers that appear or
 * disappear, and raises DeviceNotify with the devices involved. The abstract base holds the
 * provider, the selected input and output devices and the event; each subclass implements
 * OnTimerTick and returns true only when that tick raised the event. QueryNewDeviceAdded compares
 * each tick's device lists against a snapshot taken at construction, while QueryOldDeviceRemoved
 * checks whether the selected devices are still listed. Both fire on every tick while the selected
 * input device is the default one, and both log and swallow exceptions, returning false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PELMEDEX.Collections;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// The event arguments carry the changed input and output devices; a subclass passes null for
    /// the side that did not change.
    /// </summary>
    internal delegate void DeviceNotifyHandler(Object sender, DeviceQueryEventArgs deviceQueryEventArgs);

    internal abstract class QueryAudioDevice
    {
        protected IAudioDeviceProvider _audioDevices;
        protected IAudioSettingsProvider _audioSettings;

        /// <summary>
        /// The devices the caller currently uses; QueryOldDeviceRemoved looks them up in fresh
        /// lists, and both subclasses report them directly when the input device is the default.
        /// </summary>
        public AudioDevice SelectedInputDevice { get; set; }
        public AudioDevice SelectedOutputDevice { get; set; }

        protected QueryAudioDevice(
            AudioDevice inputDevice,
            AudioDevice outputDevice,
            IAudioDeviceProvider audioDeviceProvider,
            IAudioSettingsProvider audioSettingsProvider)
        {
            _audioDevices = audioDeviceProvider;
            _audioSettings = audioSettingsProvider;

            SelectedInputDevice = inputDevice;
            SelectedOutputDevice = outputDevice;
        }

        /// <summary>
        /// Called once per timer tick; true means DeviceNotify was raised during this call, false
        /// means no change was found or an exception was logged.
        /// </summary>
        public abstract bool OnTimerTick();

        public event DeviceNotifyHandler DeviceNotify;

        /// <summary>
        /// Gets a list of devices are no longer in the list of lists of choices.
        /// </summary>
        /// <returns>A list of devices that are no longer in the list of choices.</returns>
        protected IList<AudioDevice> FindInputDeviceDifferences(
            IEnumerable<AudioDevice> initialInputDevices)
        {
            IEnumerable<AudioDevice> inputDevices;
            Collection<AudioDevice> changedInputDevices;

            using (TraceTopics.Application.Scope())
            {
                // Each element that CollectionUtilities.SymmetricDifference yields for the current
                // list and the passed snapshot is copied into a new list in the same order;
                // callers report element [0] only, and an empty result means no difference.
                inputDevices = _audioDevices.GetInputDevices();
                changedInputDevices = new Collection<AudioDevice>();

                foreach (var difference in CollectionUtilities.SymmetricDifference(inputDevices, initialInputDevices))
                {
                    TraceTopics.Application.Verbose("New input device '{}'.", difference);
                    changedInputDevices.Add(difference);
                }
                return changedInputDevices;
            }
        }
                       
        /// <summary>
        /// Gets a list of devices are no longer in the list of lists of choices.
        /// </summary>
        /// <returns>A list of devices that are no longer in the list of choices.</returns>
        protected IList<AudioDevice> FindOutputDeviceDifferences(
            IEnumerable<AudioDevice> initialOutputDevices)
        {
            // Same comparison as for inputs, against the output list, without a trace scope.
            IEnumerable<AudioDevice> outputDevices = _audioDevices.GetOutputDevices();

            Collection<AudioDevice> changedOutputDevices = new Collection<AudioDevice>();

            foreach (var difference in CollectionUtilities.SymmetricDifference(outputDevices, initialOutputDevices))
            {
                TraceTopics.Application.Verbose("New output device '{}'.", difference);
                changedOutputDevices.Add(difference);
            }
            return changedOutputDevices;
        }

        protected void FireDeviceNotify(AudioDevice changedInputDevice, AudioDevice changedOutputDevice)
        {
            // Copying the delegate to a local first means a handler unsubscribing between the null
            // check and the call cannot cause a null invocation.
            DeviceNotifyHandler handler = DeviceNotify;

            if (handler != null)
            {
                handler(this, new DeviceQueryEventArgs(changedInputDevice, changedOutputDevice));
            }
        }
    }

    internal class QueryNewDeviceAdded : QueryAudioDevice
    {
        /// <summary>
        /// Set by each firing tick before the event is raised, so handlers can read which kind of
        /// device changed.
        /// </summary>
        public DeviceAdded WhichDeviceAdded { get; set; }

        IEnumerable<AudioDevice> _initialInputDevices;
        IEnumerable<AudioDevice> _initialOutputDevices;

        public QueryNewDeviceAdded(
            AudioDevice inputDevice,
            AudioDevice outputDevice,
            DeviceAdded flags,
            IAudioDeviceProvider audioDeviceProvider,
            IAudioSettingsProvider audioSettingsProvider  
            )
            : base(inputDevice, outputDevice, audioDeviceProvider, audioSettingsProvider)
        {
            WhichDeviceAdded = flags;

            // The snapshot is taken only here; OnTimerTick never refreshes it, so every tick
            // compares against the lists as they were at construction.
            UpdateDeviceLists();
        }

        private void UpdateDeviceLists()
        {
            using (TraceTopics.Application.Scope())
            {
                _initialInputDevices = _audioDevices.GetInputDevices();
                _initialOutputDevices = _audioDevices.GetOutputDevices();
            }
        }
 
        public override bool OnTimerTick()
        {
            bool returnValue = false;

            using (TraceTopics.Application.Scope())
            {
                try
                {

                    // With the default input device selected, the tick skips the list comparison,
                    // marks both kinds as added and fires with the current selection.
                    if (SelectedInputDevice.IsDefaultDevice)
                    {
                        TraceTopics.Application.Verbose("Using default communication device. Firing event to refresh the audio devices.");
                        WhichDeviceAdded = DeviceAdded.MicrophoneAdded | DeviceAdded.SpeakersAdded;
                        FireDeviceNotify(SelectedInputDevice, SelectedOutputDevice);
                        return true;
                    }

                    IList<AudioDevice> newInputDevices = FindInputDeviceDifferences(_initialInputDevices);
                    IList<AudioDevice> newOutputDevices = FindOutputDeviceDifferences(_initialOutputDevices);

                    TraceTopics.Application.Verbose("There are {} new audio input devices.", newInputDevices.Count);
                    TraceTopics.Application.Verbose("There are {} new audio output devices.", newOutputDevices.Count);

                    // Input changes take precedence in the order checked: with both lists
                    // non-empty both flags are set; e.g. a headset adding one microphone and one
                    // speaker fires with those two devices. If either list has several entries,
                    // only the first is passed.
                    if ((newInputDevices.Count > 0) && (newOutputDevices.Count > 0))
                    {
                        WhichDeviceAdded = DeviceAdded.MicrophoneAdded | DeviceAdded.SpeakersAdded;
                        FireDeviceNotify(newInputDevices[0], newOutputDevices[0]);

                        returnValue = true;
                    }
                    else if (newInputDevices.Count > 0)
                    {
                        WhichDeviceAdded = DeviceAdded.MicrophoneAdded;
                        FireDeviceNotify(newInputDevices[0], null);

                        returnValue = true;
                    }
                    else if (newOutputDevices.Count > 0)
                    {
                        WhichDeviceAdded = DeviceAdded.SpeakersAdded;
                        FireDeviceNotify(null, newOutputDevices[0]);

                        returnValue = true;
                    }
                }
                catch (Exception e)
                {
                    TraceTopics.Application.Exception(e);
                }
            }
            return returnValue;
        }
    }

    internal class QueryOldDeviceRemoved : QueryAudioDevice
    {
        /// <summary>
        /// Only OnTimerTick sets it, just before firing, to tell handlers which side disappeared.
        /// </summary>
        public DeviceRemoved WhichDeviceRemoved { get; private set; }

        public QueryOldDeviceRemoved(
            AudioDevice inputDevice,
            AudioDevice outputDevice,
            IAudioDeviceProvider audioDeviceProvider,
            IAudioSettingsProvider audioSettingsProvider  
            )
            : base(inputDevice, outputDevice, audioDeviceProvider, audioSettingsProvider)
        {
        }

        public override bool OnTimerTick()
        {
            bool returnValue = false;

            using (TraceTopics.Application.Scope())
            {
                try
                {
                    IEnumerable<AudioDevice> inputDev = _audioDevices.GetInputDevices();
                    IEnumerable<AudioDevice> outputDev = _audioDevices.GetOutputDevices();

                    // Contains uses the default equality comparer for AudioDevice. Both selected
                    // devices missing, or a default input device selected, counts as both removed
                    // and fires with the current selection.
                    if ((!inputDev.Contains(SelectedInputDevice) && !outputDev.Contains(SelectedOutputDevice)) ||
                        SelectedInputDevice.IsDefaultDevice)       // if the default device has been changed...
                    {
                        WhichDeviceRemoved = DeviceRemoved.MicrophoneRemoved | DeviceRemoved.SpeakersRemoved;
                        FireDeviceNotify(SelectedInputDevice, SelectedOutputDevice);

                        returnValue = true;
                    }
                    else if (!inputDev.Contains(SelectedInputDevice))
                    {
                        WhichDeviceRemoved = DeviceRemoved.MicrophoneRemoved;
                        FireDeviceNotify(SelectedInputDevice, null);

                        returnValue = true;
                    }
                    else if (!outputDev.Contains(SelectedOutputDevice))
                    {
                        WhichDeviceRemoved = DeviceRemoved.SpeakersRemoved;
                        FireDeviceNotify(null, SelectedOutputDevice);

                        returnValue = true;
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including one thrown by a DeviceNotify handler, is logged and
                    // the tick returns false, because returnValue is set only after the event
                    // returns.
                    TraceTopics.Application.Exception(e);
                }
            }
            return returnValue;
        }
    }
}
