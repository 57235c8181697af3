using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using PELMEDEX.Interop.SoftphoneEngine;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Implements a singleton service to handle Line callback events.
    /// </summary>
    public class LineHandler
    {
        /// <summary>
        /// Created lazily and without a lock, like CallHandler; concurrent first calls could create
        /// two handlers.
        /// </summary>
        private static LineHandler _Instance;

        /// <summary>The line has received notification</summary>
        public event NotifyDelegate LineNotify;

        /// <summary>The line has encountered an error</summary>
        public event ErrorDelegate LineError;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineHandler"/> class.
        /// </summary>
        protected LineHandler()
        {
        }

        /// <summary>
        /// Returns the singleton instance of the line handler class.
        /// </summary>
        /// <returns>Returns the singleton instance of the line handler class.</returns>
        public static LineHandler Instance()
        {
            // All line callbacks and listeners must share this one instance, otherwise events
            // reach a handler with no subscribers.
            return _Instance ?? (_Instance = new LineHandler());
        }

        /// <summary>
        /// Called anytime a notify event happens.
        /// </summary>
        /// <param name="data">Provided by the Soft Phone Engine.</param>
        /// <param name="lineHandle">Provided by the Soft Phone Engine.</param>
        /// <param name="strEvent">The event of the notify event.</param>
        /// <param name="props">List of all the properties and their values associated with the notify event.</param>
        public void HandleLine(IntPtr data, IntPtr lineHandle, string strEvent, IEnumerable props)
        {
            // A local copy keeps the check and the call on the same delegate if a listener
            // unsubscribes concurrently.
            var handler = LineNotify;
            if (handler != null)
            {
                // Listeners run synchronously on the engine's callback thread, so a slow listener
                // delays the engine and an exception reaches the caller.
                handler(data, lineHandle, strEvent, props);
            }
        }

        /// <summary>
        /// Fires the event <see cref="LineError"/>
        /// </summary>
        /// <param name="userData">Provided by the Soft Phone Engine.</param>
        /// <param name="lineHandle">Provided by the Soft Phone Engine.</param>
        /// <param name="errorInfo">Provided by the Soft Phone Engine.</param>
        public void HandleLineError(IntPtr userData, IntPtr lineHandle, SpeErrorInfo errorInfo)
        {
            // Same local-copy pattern as HandleLine, so a concurrent unsubscribe cannot cause a
            // null call.
            var handler = LineError;
            if (handler != null)
            {
                handler(userData, lineHandle, errorInfo);
            }
        }
    }
}
