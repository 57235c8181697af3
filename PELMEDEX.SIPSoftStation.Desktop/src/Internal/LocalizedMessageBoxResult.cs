/*
 * The two answers LocalizedMessageBox.ShowDialog can give. No is also the answer when a dialog has
 * no buttons.
 */
namespace PELMEDEX.SIPSoftStation.Internal
{
    public enum LocalizedMessageBoxResult
    {
        Yes,
        No,
    }
}
