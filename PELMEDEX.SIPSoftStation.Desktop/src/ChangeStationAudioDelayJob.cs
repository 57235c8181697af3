/*
 * Polls a device query every 100 ms from a Win32 timer bound to this native window, until the
 * query reports it is done or 30 seconds pass. Start takes a timer id from a counter shared by all
 * jobs, sets the timer and records the start time. WndProc passes only the WM_TIMER messages
 * carrying that id to OnTimerTick, which asks the query and stops on success or timeout. Stop
 * kills the timer and sets a flag, so timer messages already queued are ignored.
 */
using System;
using System.Windows.Forms;
using PELMEDEX.Interop.Windows;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    internal class ChangeStationAudioDelayJob<T> : NativeWindow, IDisposable where T : QueryAudioDevice
    {
        /// <summary>
        /// Timeout in milliseconds, measured from the time recorded in Start.
        /// </summary>
        private const int MAX_TIME = 30000;

        private readonly T _deviceQuery;
        private DateTime _startTime;
        private bool _isStopped;

        /// <summary>
        /// Shared by every job so that concurrent jobs get different timer ids; Start keeps them in
        /// the range 1000 to 1999.
        /// </summary>
        private static uint _TimerId = 1000;
        private uint _timerId = 1;

        public ChangeStationAudioDelayJob(T deviceQuery)
        {
            _deviceQuery = deviceQuery;
            _isStopped = false;
        }

        public AudioDevice SelectedInputDevice { get; set; }
        public AudioDevice SelectedOutputDevice { get; set; }

        private void OnTimerTick()
        {
            using (TraceTopics.Application.Scope())
            {
                try
                {
                    // Ignores ticks that arrive after Stop.
                    if (_isStopped)
                    {
                        return;
                    }

                    var executionTime = DateTime.Now.Subtract(_startTime);

                    TraceTopics.Application.Verbose("{} milliseconds have elapsed since starting this timer.",
                                                    executionTime.TotalMilliseconds);

                    if (executionTime.TotalMilliseconds < MAX_TIME)
                    {
                        // A true result from the query ends polling early.
                        if (_deviceQuery.OnTimerTick())
                        {
                            TraceTopics.Application.Verbose("Stopping timer {}", _timerId);
                            Stop();
                        }
                    }
                    else
                    {
                        TraceTopics.Application.Status("Stopping timer because {} seconds have elapsed.",
                                                       executionTime.Seconds);
                        Stop();
                    }
                }
                catch (Exception e)
                {
                    TraceTopics.Application.Exception(e);
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Win32.WmTimer)
            {
                // Other timers on the same window keep their ids and fall through to base.WndProc.
                if (m.WParam.ToInt32() == _timerId)
                {
                    m.Result = IntPtr.Zero;
                    OnTimerTick();
                }
            }

            base.WndProc(ref m);
        }

        public void Start()
        {
            // Pre-increment, so the first job gets 1001; when the counter reaches 2000 it wraps,
            // e.g. 1999 becomes 2000 and is reset to 1000.
            _timerId = ++_TimerId;
            if (_TimerId%1000 == 0)
            {
                _TimerId = 1000;
                _timerId = _TimerId;
            }

            TraceTopics.Application.Verbose("Starting timer {}.", _timerId);
            // 0x64 is a 100 ms interval; the last argument means no callback, so ticks arrive as
            // WM_TIMER messages.
            Win32.SetTimer(Handle, _timerId, 0x00000064, IntPtr.Zero);

            _startTime = DateTime.Now;
        }

        public void Stop()
        {
            Win32.KillTimer(Handle, _timerId);
            _isStopped = true;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, 
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            ReleaseHandle();
            DestroyHandle();
        }
    }
}
