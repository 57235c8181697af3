#region Using directives

using PELMEDEX.Interop.Windows;

#endregion

namespace PELMEDEX.SIPSoftStation.Desktop
{
using PELMEDEX.SIPSoftStation.Internal;

    /// <summary>
    /// Arguments of a device query notification.
    /// </summary>
    internal partial class DeviceQueryEventArgs
    {

        #region Properties

        /// <summary>
        /// If true, cancel is requested.
        /// </summary>
        public bool Cancel
        {
            get { return this._Cancel; }
            set { this._Cancel = value; }
        }


        /// <summary>
        /// If true, this is a message to have the app audio enummerator disable its device handling things (Windows7+).
        /// </summary>
        public bool ForceSafe { get; set; }

        #endregion

        /// <summary>
        /// Sets the defaults to the preferred defaults.
        /// </summary>
        public void DefaultsForEvent()
        {
            using (TraceTopics.Application.Scope())
            {
                // Here the preferred default is to cancel.
                this._Cancel = true;
            }
        }


        #region Private Members

        private bool _Cancel;

        #endregion
    }
}
