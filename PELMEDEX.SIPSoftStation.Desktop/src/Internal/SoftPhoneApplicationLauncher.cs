using System;
using System.Diagnostics;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>Starts a downloaded update with Flag as its arguments.</summary>
    public class SoftPhoneApplicationLauncher
    {
        public string Flag { get; set; }

        /// <summary>Says whether the update at file, the station's update updateFile, started.</summary>
        public bool LaunchApplication(string file, string updateFile)
        {
            try
            {
                TraceTopics.Application.Status("Launching update {} from {} with arguments '{}'.", updateFile, file, Flag);
                using (var process = Process.Start(new ProcessStartInfo(file, Flag ?? string.Empty) { UseShellExecute = false }))
                    return process != null;
            }
            catch (Exception ex)
            {
                TraceTopics.Application.Exception(ex, "The update {} could not be started.", file);
                return false;
            }
        }
    }
}
