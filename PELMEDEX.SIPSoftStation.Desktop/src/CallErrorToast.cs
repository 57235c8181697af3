/*
 * Defines the callback signature for reporting a call error: a caption plus the error text.
 */
using System.Windows.Forms;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    public delegate void CallErrorToastDelegate(string strCaption, string strErrorText);
}
