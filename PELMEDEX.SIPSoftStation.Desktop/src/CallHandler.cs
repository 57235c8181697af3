using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using PELMEDEX.Internal;
using PELMEDEX.Interop.SoftphoneEngine;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Implements a service used to handle call callback events.
    /// </summary>
    public class CallHandler
    {
        /// <summary>
        /// Created lazily by Instance(); there is no lock, so two threads calling Instance() at the
        /// same moment could each create a handler and subscribers could end up on different
        /// objects.
        /// </summary>
        private static CallHandler _ThisInstance;

        /// <summary>A call has received notification</summary>
        public event NotifyDelegate CallNotify;

        /// <summary>A call has encountered a problem</summary>
        public event ErrorDelegate CallErrorNotify;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallHandler"/> class.
        /// </summary>
        protected CallHandler()
        {
        }

        /// <summary>
        /// Returns the singleton instance of the call handler.
        /// </summary>
        /// <returns>Returns the singleton call handler.</returns>
        public static CallHandler Instance()
        {
            // Every caller gets the same object, so subscribers and the engine callbacks must go
            // through this one handler.
            return _ThisInstance ?? (_ThisInstance = new CallHandler());
        }

        /// <summary>
        /// Fires the event <see cref="CallNotify"/>
        /// </summary>
        /// <param name="data">Provided by the Soft Phone Engine.</param>
        /// <param name="callHandle">Provided by the Soft Phone Engine.</param>
        /// <param name="strEvent">Provided by the Soft Phone Engine.</param>
        /// <param name="props">List of all the properties associated with the generated event and the values.</param>
        public void HandleCall(IntPtr data, IntPtr callHandle, string strEvent, IEnumerable props)
        {
            // Copying the delegate to a local means a listener unsubscribing between the null
            // check and the call cannot cause a null reference.
            var handler = CallNotify;
            if (handler != null)
            {
                // Listeners run synchronously on the engine's calling thread, and an exception
                // thrown by one of them propagates back to the caller.
                handler(data, callHandle, strEvent, props);
            }
        }

        /// <summary>
        /// Fires the event <see cref="CallErrorNotify"/>
        /// </summary>
        /// <param name="data">Provided by the Soft Phone Engine.</param>
        /// <param name="callHandle">Provided by the Soft Phone Engine.</param>
        /// <param name="errorInfo">Provided by the Soft Phone.</param>
        public void HandleCallError(IntPtr data, IntPtr callHandle, SpeErrorInfo errorInfo)
        {
            // Same local copy as in HandleCall, so the null check and the invocation see the same
            // listener list.
            var handler = CallErrorNotify;
            if (handler != null)
            {
                handler(data, callHandle, errorInfo);
            }
        }
    }
}
