using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using PELMEDEX.Interop.SoftphoneEngine;
using PELMEDEX.SIPSoftStation.Desktop;
using PELMEDEX.SIPSoftStation.Internal;
using Xunit;

namespace PELMEDEX.SIPSoftStation.Tests
{
    /// <summary>
    /// The client's own line and call handling against the engine stand-in. Its start-up (OnLoad) and
    /// CreateStation touch the WPF dial pad and can't run under Mono, so the test sets up what they would.
    /// </summary>
    public class CallHandlingTests
    {
        /// <summary>
        /// Writes a private instance field by name; a misspelt name makes GetField return null, so
        /// the test fails with a NullReferenceException instead of going on silently.
        /// </summary>
        private static void Set(SIPSoftstationClient client, string field, object value)
        {
            typeof(SIPSoftstationClient).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, value);
        }

        private static void Run(SIPSoftstationClient client, string method)
        {
            // Invokes a private parameterless method; an exception it throws reaches the test
            // wrapped in a TargetInvocationException.
            typeof(SIPSoftstationClient).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, null);
        }

        private static SpeProperty Prop(string name, string value)
        {
            return new SpeProperty { Name = name, Values = Array.AsReadOnly(new[] { value }) };
        }

        [Fact]
        public void AnIncomingCallRingsAndEndsThroughTheEngineWhileAnEmptyDialPlacesNoCall()
        {
            Bootstrapper.Bootstrap();
            // A fresh station id per run keeps the registry key this test writes apart from any
            // other, and lets finally delete exactly that subtree.
            var stationId = "call-test-" + Guid.NewGuid().ToString("N");
            var client = ServicesManager.Get<SIPSoftstationClient>();
            try
            {
                var impl = new SIPSoftStationImpl(client);
                var states = new List<string>();
                impl.OnCallStateChange += states.Add;
                client.StationId = stationId;
                client.PlayRinging = false;
                client.PopDialPad = false;
                client.Provision = PELMEDEX.SIPSoftStation.Provision.Provision.FromXml(ProvisioningTests.SAMPLE);
                // Fills the fields start-up would otherwise set, ending with a station made
                // directly in the engine stub, before the private CreateLines and
                // SubscribeToSpeMessages run.
                Set(client, "_sipStationImpl", impl);
                Set(client, "_lines", new Dictionary<string, IntPtr>());
                Set(client, "_lineCallbacks", new SpeCallbacks());
                Set(client, "_callCallbacks", new SpeCallbacks());
                Set(client, "_stationHandle", SoftphoneEngine.spe_create_station(new ReadOnlyCollection<SpeProperty>(new SpeProperty[0]), new SpeCallbacks(), IntPtr.Zero, out _, out _));
                Run(client, "CreateLines");
                Run(client, "SubscribeToSpeMessages");

                var line = ((Dictionary<string, IntPtr>)typeof(SIPSoftstationClient).GetField("_lines", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).Single();
                // The sample provisioning must yield exactly one line, keyed by transport, port
                // and address family; Single fails if there are none or several.
                Assert.Equal("UDP|5060|AnyV4", line.Key);
                IEnumerable lineProps = null;
                SpeErrorInfo error = null;
                SoftphoneEngine.spe_query_line(line.Value, null, ref lineProps, ref error);
                Assert.Equal("127.0.0.1:5060", lineProps.Cast<SpeProperty>().Single(p => p.Name == "proxy").Values.Single());
                Assert.Equal("station.example", new RegistryKeyService().GetStationValue<string>(stationId, "Station"));

                // An empty target stops before the client, whose DialCall numbers the call through
                // the WPF dial pad and so can't run under Mono.
                impl.DialCall(string.Empty);
                Assert.False(impl.CallInProgress());

                // The stub adds a call for callId 77 and gives it the fromUrl as its address. It
                // raises the event through the line callbacks and returns the new call handle,
                // which the hold and DigitsHeard steps below use.
                var call = SoftphoneEngine.RaiseFromNetwork(line.Value, "SIPInboundIndication", Prop("lineId", "line1"),
                    Prop("fromUrl", "sip:5551234@pbx.example"), Prop("toUrl", "sip:station.example@pbx.example"),
                    Prop("fromDisplayName", "Alice"), Prop("callId", "77"));
                // The remote number comes from the user part of the fromUrl and the name from
                // fromDisplayName.
                Assert.Equal("RemoteNumber=5551234|RemoteName=Alice|CallState=1|AlertSoundURI=", states.Last());
                Assert.True(impl.CallInProgress());

                // Tones go to a call only while it is not on hold.
                impl.SendDTMF("5");
                // Hold is set on the engine's call directly, and the stub's dtmf command appends
                // digits whatever the hold flag. Hearing only "5" therefore shows that the client
                // itself withheld the second tone.
                SoftphoneEngine.spe_control_call(call, "hold", new ReadOnlyCollection<SpeProperty>(new[] { Prop("flag", "true") }), out _, out _);
                impl.SendDTMF("6");
                Assert.Equal("5", SoftphoneEngine.DigitsHeard(call));

                impl.DisconnectActiveCall();
                // The stub confirms a disconnect synchronously through the call callbacks, so this
                // state is already reported when DisconnectActiveCall returns.
                Assert.Equal("CallState=5", states.Last());
                Assert.False(impl.CallInProgress());

                // An alert-info asking for auto-answer picks the call up, wherever it stands among the properties.
                SoftphoneEngine.RaiseFromNetwork(line.Value, "SIPInboundIndication", Prop("lineId", "line1"),
                    Prop("fromUrl", "sip:5551234@pbx.example"), Prop("alertInfo", "<http://pbx.example>;info=alert-autoanswer"), Prop("callId", "78"));
                // Contains, not Last, so states reported after the pick-up don't fail the check;
                // RemoteName is empty because this call gives no fromDisplayName.
                Assert.Contains("RemoteNumber=5551234|RemoteName=|CallState=2|AlertSoundURI=", states);
            }
            finally
            {
                client.Shutdown();
                client.Dispose();
                // With false, DeleteSubKeyTree does not throw when the key was never written.
                Registry.CurrentUser.DeleteSubKeyTree(RegistryKeyService.ROOT_KEY + @"\" + stationId, false);
            }
        }

        [Fact]
        public void OnResumeTheClientRebuildsItsStationOnceItsAdapterIsUp()
        {
            // Needs an up, non-loopback adapter; First throws when the machine has none, so the
            // test fails before anything starts.
            var adapter = NetworkInterface.GetAllNetworkInterfaces().First(a => a.OperationalStatus == OperationalStatus.Up &&
                                                                                a.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            Bootstrapper.Bootstrap();
            var client = ServicesManager.Get<SIPSoftstationClient>();
            var output = new StringWriter();
            // The client's progress is only visible in its Trace output, so a listener writing to
            // a StringWriter collects it.
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                var info = new NetworkAdapterInfo { Description = adapter.Description, IpFamily = NetworkAddressFamily.AnyV4 };
                Set(client, "_sipAdapterInfo", info);
                Set(client, "_rtpAdapterInfo", info);
                Run(client, "StartWatchingNetworkAdapters");

                // The station handle stays 0, as a suspend leaves it.
                typeof(SIPSoftstationClient).GetMethod("SystemEventsPowerModeChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(client, new object[] { null, new PowerModeChangedEventArgs(PowerModes.Resume) });
                var expected = "Got back our network connection on " + adapter.Description;
                // Polls up to 100 times at 100 ms, giving the message about ten seconds to appear.
                for (int i = 0; i < 100 && !Read(listener, output).Contains(expected); i++)
                    Thread.Sleep(100);
                Assert.Contains(expected, Read(listener, output));
            }
            finally
            {
                // Removed in finally so the listener doesn't outlive the test and keep collecting
                // other tests' trace output.
                Trace.Listeners.Remove(listener);
                client.Shutdown();
                client.Dispose();
            }
        }

        private static string Read(TraceListener listener, StringWriter output)
        {
            // Flushes first, so text still buffered in the listener reaches the StringWriter
            // before it is read.
            listener.Flush();
            return output.ToString();
        }
    }
}
