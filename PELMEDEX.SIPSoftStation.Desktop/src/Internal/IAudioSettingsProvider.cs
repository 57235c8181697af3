namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>The audio devices the station uses.</summary>
    public interface IAudioSettingsProvider
    {
        AudioDevice CurrentInputDevice { get; set; }
        AudioDevice CurrentOutputDevice { get; set; }
    }
}
