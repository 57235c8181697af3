/*
 * Keeps the selected input and output audio devices in memory as plain settable properties.
 */
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    public class AudioSettingsProvider : IAudioSettingsProvider
    {
        public AudioSettingsProvider()
        {
            // Both selections start as AudioDevice.Default, so neither is null until a caller
            // assigns one.
            CurrentInputDevice = AudioDevice.Default;
            CurrentOutputDevice = AudioDevice.Default;
        }

        #region IAudioSettingsProvider Members

        public AudioDevice CurrentInputDevice { get; set; }

        public AudioDevice CurrentOutputDevice { get; set; }

        #endregion IAudioSettingsProvider Members
    }
}
