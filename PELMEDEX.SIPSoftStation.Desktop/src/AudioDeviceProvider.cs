/*
 * Lists the DirectSound capture and playback devices as AudioDevice values, each built from the
 * device's description and GUID, with a new DirectSoundAudio created per call.
 */
using System.Collections.Generic;
using System.Linq;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.Windows.Audio;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    public class AudioDeviceProvider : IAudioDeviceProvider
    {
        #region IAudioDeviceProvider Members

        public IEnumerable<AudioDevice> GetInputDevices()
        {
            var audio = new DirectSoundAudio();
            // Select is deferred, so the mapping runs only when the caller enumerates the result.
            return audio.InputDevices.Select(input => AudioDevice.CreateDevice(input.Description, input.Guid));
        }

        public IEnumerable<AudioDevice> GetOutputDevices()
        {
            var audio = new DirectSoundAudio();
            return audio.OutputDevices.Select(output => AudioDevice.CreateDevice(output.Description, output.Guid));
        }

        #endregion IAudioDeviceProvider Members
    }
}
