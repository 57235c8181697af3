/*
 * Sets per-thread trace values for the span of a using scope and renders them for trace messages.
 * LineId.Create and CallId.Create each save the current value, put in the new one and return an
 * object whose disposal restores the saved value. Scopes therefore nest, and they must be disposed
 * in reverse order of creation. Describe reads whatever values are open on the calling thread.
 */
using System;

namespace PELMEDEX.Diagnostics
{
    /// <summary>
    /// Values that go into every trace message of this thread while their scope is open.
    /// </summary>
    public static class TraceContext
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so a scope opened on one thread is never
        /// seen by another.
        /// </summary>
        [ThreadStatic] private static string _lineId;
        [ThreadStatic] private static uint? _callId;

        public static class LineId
        {
            public static IDisposable Create(string lineId)
            {
                var previous = _lineId;
                _lineId = lineId;
                // The lambda writes the field of whichever thread disposes it, so dispose on the
                // thread that opened the scope.
                return TraceTopic.OnDispose(() => _lineId = previous);
            }
        }

        public static class CallId
        {
            public static IDisposable Create(uint callId)
            {
                var previous = _callId;
                _callId = callId;
                return TraceTopic.OnDispose(() => _callId = previous);
            }
        }

        internal static string Describe()
        {
            // With line "L1" and call 7 this gives " line=L1 call=7", each part with a leading
            // space; with neither set it stays empty.
            string text = string.Empty;
            if (_lineId != null) text += " line=" + _lineId;
            if (_callId.HasValue) text += " call=" + _callId.Value;
            return text;
        }
    }
}
