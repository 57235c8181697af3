namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// Holds only static ids; the protected constructor allows derivation but prevents direct
    /// creation.
    /// </summary>
    internal abstract class HelpIDs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpIDs"/> class.
        /// </summary>
        protected HelpIDs()
        {
        }

        /// <summary>
        /// These are static fields that are not read-only, so any code can reassign them at run
        /// time.
        /// </summary>
        internal static int MakeCallInterface = 1;
        internal static int ConfigureOptions = 2;
    }
}
