using System;
using System.Diagnostics;
using System.Text;

namespace PELMEDEX.Diagnostics
{
    /// <summary>
    /// A named trace topic. Messages use "{}" placeholders, filled in order by the arguments, and
    /// are written through System.Diagnostics.Trace when the topic's switch lets their level through.
    /// </summary>
    public class TraceTopic
    {
        private readonly TraceSwitch _switch;

        /// <summary>
        /// The switch is named after the topic; without configuration it lets Info and above through.
        /// </summary>
        public TraceTopic(string name)
        {
            Name = name;
            _switch = new TraceSwitch(name, name + " trace topic", TraceLevel.Info.ToString());
        }

        public string Name { get; private set; }

        public TraceLevel Level
        {
            get { return _switch.Level; }
            set { _switch.Level = value; }
        }

        public bool ShouldTrace(TraceLevel level)
        {
            return level != TraceLevel.Off && _switch.Level >= level;
        }

        /// <summary>
        /// Traces entry now and exit on dispose, naming the calling method.
        /// </summary>
        public IDisposable Scope()
        {
            string method = Impl.GetTraceFunctionNameFromStackFrame(new StackFrame(1, false));
            Write(TraceLevel.Verbose, "Enter " + method);
            return new Disposer(() => Write(TraceLevel.Verbose, "Exit " + method));
        }

        public void Always(string format, params object[] args) { Write(TraceLevel.Off, Format(format, args)); }
        public void Error(string format, params object[] args) { Write(TraceLevel.Error, Format(format, args)); }
        public void Warning(string format, params object[] args) { Write(TraceLevel.Warning, Format(format, args)); }
        public void Status(string format, params object[] args) { Write(TraceLevel.Info, Format(format, args)); }
        public void Note(string format, params object[] args) { Write(TraceLevel.Info, Format(format, args)); }
        public void Verbose(string format, params object[] args) { Write(TraceLevel.Verbose, Format(format, args)); }

        public void Exception(Exception exception)
        {
            Write(TraceLevel.Error, Impl.GetExceptionMessage(exception));
        }

        public void Exception(Exception exception, string format, params object[] args)
        {
            Write(TraceLevel.Error, Format(format, args) + Environment.NewLine + Impl.GetExceptionMessage(exception));
        }

        /// <summary>
        /// Fills each "{}" with the next argument; placeholders without an argument stay as they are.
        /// </summary>
        internal static string Format(string format, object[] args)
        {
            if (format == null) return string.Empty;
            if (args == null || args.Length == 0) return format;
            var sb = new StringBuilder(format.Length + 32);
            int next = 0, pos = 0;
            while (pos < format.Length)
            {
                int at = format.IndexOf("{}", pos, StringComparison.Ordinal);
                if (at < 0 || next >= args.Length)
                {
                    sb.Append(format, pos, format.Length - pos);
                    break;
                }
                sb.Append(format, pos, at - pos);
                sb.Append(args[next] == null ? "(null)" : args[next].ToString());
                next++;
                pos = at + 2;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Off stands for Always: such messages are written whatever the switch says.
        /// </summary>
        private void Write(TraceLevel level, string message)
        {
            Impl.init_module_registrations();
            if (level != TraceLevel.Off && !ShouldTrace(level)) return;
            Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} [{1}] {2}{3}{4}",
                DateTime.Now, Name, level == TraceLevel.Off ? "Always" : level.ToString(), TraceContext.Describe(), ": " + message));
        }

        private sealed class Disposer : IDisposable
        {
            private Action _onDispose;
            public Disposer(Action onDispose) { _onDispose = onDispose; }
            public void Dispose()
            {
                var action = _onDispose;
                _onDispose = null;
                if (action != null) action();
            }
        }

        internal static IDisposable OnDispose(Action action)
        {
            return new Disposer(action);
        }
    }
}
