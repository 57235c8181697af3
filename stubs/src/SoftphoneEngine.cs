// Host stand-in for the SIP engine (PELMEDEX.Interop.SoftphoneEngine): the engine is not on these
// machines. It keeps stations, lines and calls in memory by handle and sends nothing over the network;
// what only the far end would send is raised by RaiseFromNetwork, for tests and tries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PELMEDEX.Interop.SoftphoneEngine
{
    public delegate void NotifyDelegate(IntPtr data, IntPtr handle, string strEvent, IEnumerable props);
    public delegate void ErrorDelegate(IntPtr data, IntPtr handle, SpeErrorInfo errorInfo);
    public delegate void LibraryNotifyDelegate(IntPtr userData, string evt, IEnumerable properties);
    public delegate void LibraryErrorDelegate(IntPtr userData, SpeErrorInfo errorInfo);

    /// <summary>
    /// The engine's address families; the options page says IPv4/IPv6 for what the client calls
    /// AnyV4/AnyV6, so both names stand for the same values.
    /// </summary>
    public enum NetworkAddressFamily
    {
        Unknown = 0,
        Any = 1,
        AnyV4 = 2,
        IPv4 = AnyV4,
        AnyV6 = 3,
        IPv6 = AnyV6,
    }

    public class SpeProperty
    {
        public string Name { get; set; }
        public ReadOnlyCollection<string> Values { get; set; }
    }

    public class SpeErrorInfo
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorXml { get; set; }
    }

    public class SpeCallbacks
    {
        public NotifyDelegate Notify { get; set; }
        public ErrorDelegate Error { get; set; }
    }

    public class SpeLibraryCallbacks
    {
        public LibraryNotifyDelegate LibraryNotify { get; set; }
        public LibraryErrorDelegate LibraryError { get; set; }
    }

    public static class SoftphoneEngine
    {
        private class Line
        {
            public IntPtr Station;
            public ReadOnlyCollection<SpeProperty> Properties;
            public SpeCallbacks LineCallbacks, CallCallbacks;
            public IntPtr LineData, CallData;
        }

        private class Call
        {
            public IntPtr Line;
            public string Id, Address = string.Empty, Digits = string.Empty;
            public bool Connected, Hold, Mute, Active = true;
        }

        private static readonly object _Lock = new object();
        private static readonly Dictionary<IntPtr, ReadOnlyCollection<SpeProperty>> _Stations = new Dictionary<IntPtr, ReadOnlyCollection<SpeProperty>>();
        private static readonly Dictionary<IntPtr, Line> _Lines = new Dictionary<IntPtr, Line>();
        private static readonly Dictionary<IntPtr, Call> _Calls = new Dictionary<IntPtr, Call>();
        private static long _NextHandle = 0x1000;
        private static int _NextCallId = 50000;

        private static IntPtr NewHandle() { return new IntPtr(++_NextHandle); }

        private static SpeErrorInfo Fail(string code, string message)
        {
            return new SpeErrorInfo { ErrorCode = code, ErrorMessage = message, ErrorXml = "<error code=\"" + code + "\"/>" };
        }

        private static SpeProperty Prop(string name, params string[] values)
        {
            return new SpeProperty { Name = name, Values = Array.AsReadOnly(values) };
        }

        private static string Find(IEnumerable props, string name)
        {
            var prop = props == null ? null : props.OfType<SpeProperty>().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return prop != null && prop.Values != null && prop.Values.Count > 0 ? prop.Values[0] : null;
        }

        private static IEnumerable Empty() { return new ReadOnlyCollection<SpeProperty>(new SpeProperty[0]); }

        public static void spe_initialize(ReadOnlyCollection<SpeProperty> properties, SpeLibraryCallbacks callbacks, IntPtr userData, out SpeErrorInfo errorInfo)
        {
            errorInfo = null;
        }

        public static void spe_shutdown(ReadOnlyCollection<SpeProperty> properties, ref IEnumerable outProps, ref SpeErrorInfo errorInfo)
        {
            lock (_Lock) { _Calls.Clear(); _Lines.Clear(); _Stations.Clear(); }
            outProps = Empty();
            errorInfo = null;
        }

        public static IntPtr spe_create_station(ReadOnlyCollection<SpeProperty> properties, SpeCallbacks callbacks, IntPtr userData, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                var handle = NewHandle();
                _Stations[handle] = properties;
                outProps = Empty();
                errorInfo = null;
                return handle;
            }
        }

        public static void spe_configure_station(IntPtr station, ReadOnlyCollection<SpeProperty> properties, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                outProps = Empty();
                errorInfo = _Stations.ContainsKey(station) ? null : Fail("error.softphoneengine.station.unknown", "Unknown station handle.");
                if (errorInfo == null) _Stations[station] = properties;
            }
        }

        public static void spe_set_current_devices(IntPtr station, ReadOnlyCollection<SpeProperty> properties, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
                errorInfo = _Stations.ContainsKey(station) ? null : Fail("error.softphoneengine.station.unknown", "Unknown station handle.");
        }

        /// <summary>Destroys the station with its lines and their calls.</summary>
        public static void spe_destroy_station(IntPtr station, ReadOnlyCollection<SpeProperty> properties, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                outProps = Empty();
                errorInfo = _Stations.Remove(station) ? null : Fail("error.softphoneengine.station.unknown", "Unknown station handle.");
                foreach (var line in _Lines.Where(l => l.Value.Station == station).Select(l => l.Key).ToList())
                    RemoveLine(line);
            }
        }

        public static IntPtr spe_create_line(IntPtr station, ReadOnlyCollection<SpeProperty> properties, SpeCallbacks lineCallbacks, IntPtr lineData, SpeCallbacks callCallbacks, IntPtr callData, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                outProps = Empty();
                if (!_Stations.ContainsKey(station))
                {
                    errorInfo = Fail("error.softphoneengine.station.unknown", "Unknown station handle.");
                    return IntPtr.Zero;
                }
                var handle = NewHandle();
                _Lines[handle] = new Line { Station = station, Properties = properties, LineCallbacks = lineCallbacks, CallCallbacks = callCallbacks, LineData = lineData, CallData = callData };
                errorInfo = null;
                return handle;
            }
        }

        /// <summary>Answers the properties the line was created with.</summary>
        public static void spe_query_line(IntPtr line, ReadOnlyCollection<SpeProperty> properties, ref IEnumerable outProps, ref SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                Line l;
                if (_Lines.TryGetValue(line, out l)) { outProps = l.Properties; errorInfo = null; }
                else { outProps = Empty(); errorInfo = Fail("error.softphoneengine.line.unknown", "Unknown line handle."); }
            }
        }

        public static void spe_destroy_line(IntPtr line, ReadOnlyCollection<SpeProperty> properties, ref IEnumerable outProps, ref SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                outProps = Empty();
                errorInfo = _Lines.ContainsKey(line) ? null : Fail("error.softphoneengine.line.unknown", "Unknown line handle.");
                RemoveLine(line);
            }
        }

        private static void RemoveLine(IntPtr line)
        {
            _Lines.Remove(line);
            foreach (var call in _Calls.Where(c => c.Value.Line == line).Select(c => c.Key).ToList())
                _Calls.Remove(call);
        }

        public static IntPtr spe_create_call(IntPtr line, ReadOnlyCollection<SpeProperty> properties, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                outProps = Empty();
                if (!_Lines.ContainsKey(line))
                {
                    errorInfo = Fail("error.softphoneengine.line.unknown", "Unknown line handle.");
                    return IntPtr.Zero;
                }
                errorInfo = null;
                return AddCall(line, Find(properties, "callId") ?? (++_NextCallId).ToString());
            }
        }

        private static IntPtr AddCall(IntPtr line, string callId)
        {
            var handle = NewHandle();
            _Calls[handle] = new Call { Line = line, Id = callId };
            return handle;
        }

        /// <summary>Finds the line's call whose id the properties give.</summary>
        public static IntPtr spe_get_call(IntPtr line, IEnumerable properties, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                outProps = Empty();
                var id = Find(properties, "callId");
                var call = _Calls.FirstOrDefault(c => c.Value.Line == line && c.Value.Id == id);
                errorInfo = call.Value == null ? Fail("error.softphoneengine.call.unknown", "No call '" + id + "' on this line.") : null;
                return call.Key;
            }
        }

        public static void spe_query_call(IntPtr callHandle, ReadOnlyCollection<SpeProperty> properties, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                Call call;
                if (!_Calls.TryGetValue(callHandle, out call))
                {
                    outProps = null;
                    errorInfo = Fail("error.softphoneengine.call.unknown", "Unknown call handle.");
                    return;
                }
                outProps = new ReadOnlyCollection<SpeProperty>(new[]
                {
                    Prop("callId", call.Id), Prop("address", call.Address),
                    Prop("connected", call.Connected ? "true" : "false"),
                    Prop("hold", call.Hold ? "true" : "false"), Prop("mute", call.Mute ? "true" : "false"),
                });
                errorInfo = null;
            }
        }

        /// <summary>The ids of the line's calls that are not disconnected, in callIdList.</summary>
        public static void spe_get_active_calls(IntPtr line, ReadOnlyCollection<SpeProperty> properties, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                if (!_Lines.ContainsKey(line))
                {
                    outProps = Empty();
                    errorInfo = Fail("error.softphoneengine.line.unknown", "Unknown line handle.");
                    return;
                }
                var ids = _Calls.Values.Where(c => c.Line == line && c.Active).Select(c => c.Id).ToArray();
                outProps = new ReadOnlyCollection<SpeProperty>(new[] { Prop("callIdList", ids) });
                errorInfo = null;
            }
        }

        /// <summary>
        /// invite, ringing, answer, hold and mute (with a flag property), dtmf and disconnect; answer
        /// and disconnect are confirmed through the line's call callbacks.
        /// </summary>
        public static void spe_control_call(IntPtr callHandle, string command, ReadOnlyCollection<SpeProperty> properties, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            outProps = Empty();
            string confirmation = null;
            Call call;
            lock (_Lock)
            {
                if (!_Calls.TryGetValue(callHandle, out call) || !call.Active)
                {
                    errorInfo = Fail("error.softphoneengine.call.unknown", "Unknown call handle.");
                    return;
                }
                errorInfo = null;
                switch (command)
                {
                    case "invite": call.Address = Find(properties, "address") ?? string.Empty; break;
                    case "ringing": break;
                    case "answer": call.Connected = true; confirmation = "SIPAnswerConfirmation"; break;
                    case "hold": call.Hold = Find(properties, "flag") == "true"; break;
                    case "mute": call.Mute = Find(properties, "flag") == "true"; break;
                    case "dtmf":
                        if (string.IsNullOrEmpty(Find(properties, "digits")))
                            errorInfo = Fail("error.softphoneengine.call.dtmf", "No digits to send.");
                        else
                            call.Digits += Find(properties, "digits");
                        break;
                    case "disconnect": call.Active = false; call.Connected = false; confirmation = "SIPDisconnectConfirmation"; break;
                    default: errorInfo = Fail("error.softphoneengine.call.command", "Unknown command '" + command + "'."); break;
                }
            }
            if (confirmation != null)
                NotifyCall(callHandle, call, confirmation, new SpeProperty[0]);
        }

        public static void spe_destroy_call(IntPtr callHandle, ReadOnlyCollection<SpeProperty> properties, out IEnumerable outProps, out SpeErrorInfo errorInfo)
        {
            lock (_Lock)
            {
                outProps = Empty();
                errorInfo = _Calls.Remove(callHandle) ? null : Fail("error.softphoneengine.call.unknown", "Unknown call handle.");
            }
        }

        private static void NotifyCall(IntPtr callHandle, Call call, string evt, IEnumerable<SpeProperty> props)
        {
            Line line;
            lock (_Lock)
                _Lines.TryGetValue(call.Line, out line);
            if (line == null || line.CallCallbacks == null || line.CallCallbacks.Notify == null) return;
            var all = new List<SpeProperty> { Prop("callId", call.Id) };
            all.AddRange(props);
            line.CallCallbacks.Notify(line.CallData, callHandle, evt, new ReadOnlyCollection<SpeProperty>(all));
        }

        /// <summary>Plays the far end: the DTMF digits it has heard on the call.</summary>
        public static string DigitsHeard(IntPtr callHandle)
        {
            lock (_Lock)
                return _Calls[callHandle].Digits;
        }

        /// <summary>
        /// Plays the far end or the server. On a line handle: SIPInboundIndication makes an incoming
        /// call (with the callId given, or a new one) and raises it with its properties through the
        /// line's callbacks, as does any other line event. On a call handle: the event goes through
        /// the call callbacks; SIPAnswerIndication connects the call and SIPDisconnectIndication ends
        /// it. Returns the handle the event was raised for (the new call for an inbound call).
        /// </summary>
        public static IntPtr RaiseFromNetwork(IntPtr handle, string evt, params SpeProperty[] properties)
        {
            Line line;
            Call call;
            lock (_Lock)
            {
                _Lines.TryGetValue(handle, out line);
                _Calls.TryGetValue(handle, out call);
            }
            if (line != null)
            {
                var props = properties.ToList();
                if (evt == "SIPInboundIndication")
                {
                    var id = Find(props, "callId");
                    lock (_Lock)
                    {
                        if (id == null) props.Add(Prop("callId", id = (++_NextCallId).ToString()));
                        var callHandle = AddCall(handle, id);
                        _Calls[callHandle].Address = Find(props, "fromUrl") ?? string.Empty;
                    }
                }
                if (line.LineCallbacks != null && line.LineCallbacks.Notify != null)
                    line.LineCallbacks.Notify(line.LineData, handle, evt, new ReadOnlyCollection<SpeProperty>(props));
                if (evt == "SIPInboundIndication")
                {
                    IEnumerable unused;
                    SpeErrorInfo error;
                    return spe_get_call(handle, props, out unused, out error);
                }
                return handle;
            }
            if (call == null)
                throw new ArgumentException("Unknown line or call handle.", "handle");
            lock (_Lock)
            {
                if (evt == "SIPAnswerIndication") call.Connected = true;
                if (evt == "SIPDisconnectIndication") { call.Active = false; call.Connected = false; }
            }
            NotifyCall(handle, call, evt, properties);
            return handle;
        }
    }
}
