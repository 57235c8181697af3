using System.Collections.Generic;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>Lists the audio devices that are present now.</summary>
    public interface IAudioDeviceProvider
    {
        IEnumerable<AudioDevice> GetInputDevices();
        IEnumerable<AudioDevice> GetOutputDevices();
    }
}
