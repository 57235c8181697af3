/*
 * Tests the desktop helpers one at a time: the device-arrival and device-removal pollers, the
 * registry text form of an audio device, the language page, proxy address formatting, an SRV
 * lookup against a one-shot DNS responder on loopback, and SIP URL to dial string conversion. No
 * poller runs on a timer here. Each OnTimerTick call is one poll, and the test edits FakeDevices
 * between calls to decide what that poll sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using PELMEDEX.SIPSoftStation.Desktop;
using PELMEDEX.SIPSoftStation.Internal;
using Xunit;

namespace PELMEDEX.SIPSoftStation.Tests
{
    /// <summary>Devices that a test changes between ticks.</summary>
    internal class FakeDevices : IAudioDeviceProvider
    {
        /// <summary>
        /// Public lists let a test add or clear devices between ticks. Each Get call returns a
        /// ToList copy, so a result taken earlier does not change when these lists are edited.
        /// </summary>
        public List<AudioDevice> Inputs = new List<AudioDevice>();
        public List<AudioDevice> Outputs = new List<AudioDevice>();
        public IEnumerable<AudioDevice> GetInputDevices() { return Inputs.ToList(); }
        public IEnumerable<AudioDevice> GetOutputDevices() { return Outputs.ToList(); }
    }

    public class HelperTests
    {
        private static readonly AudioDevice HEADSET_MIC = AudioDevice.CreateDevice("Headset microphone", Guid.NewGuid());
        private static readonly AudioDevice HEADSET_SPEAKERS = AudioDevice.CreateDevice("Headset speakers", Guid.NewGuid());

        [Fact]
        public void QueryNewDeviceAddedReportsTheDeviceThatCameAndAlwaysFiresForTheDefault()
        {
            var devices = new FakeDevices();
            // Neither device is listed yet, so the first tick returns false. Adding only the
            // microphone makes the next tick return true, with just the microphone flag and a null
            // output device in the event.
            var query = new QueryNewDeviceAdded(HEADSET_MIC, HEADSET_SPEAKERS, DeviceAdded.None, devices, new AudioSettingsProvider());
            var reported = new List<DeviceQueryEventArgs>();
            query.DeviceNotify += (s, e) => reported.Add(e);

            Assert.False(query.OnTimerTick());
            devices.Inputs.Add(HEADSET_MIC);
            Assert.True(query.OnTimerTick());
            Assert.Equal(DeviceAdded.MicrophoneAdded, query.WhichDeviceAdded);
            Assert.Equal(HEADSET_MIC, reported.Single().ChangedInputDevice);
            Assert.Null(reported.Single().ChangedOutputDevice);

            // With AudioDevice.Default on both sides, the first tick already returns true with
            // both flags, even though FakeDevices holds only the headset microphone and no
            // outputs.
            var defaults = new QueryNewDeviceAdded(AudioDevice.Default, AudioDevice.Default, DeviceAdded.None, devices, new AudioSettingsProvider());
            Assert.True(defaults.OnTimerTick());
            Assert.Equal(DeviceAdded.MicrophoneAdded | DeviceAdded.SpeakersAdded, defaults.WhichDeviceAdded);
        }

        [Fact]
        public void QueryOldDeviceRemovedReportsTheDeviceThatWent()
        {
            var devices = new FakeDevices { Inputs = { HEADSET_MIC }, Outputs = { HEADSET_SPEAKERS } };
            var query = new QueryOldDeviceRemoved(HEADSET_MIC, HEADSET_SPEAKERS, devices, new AudioSettingsProvider());
            DeviceQueryEventArgs reported = null;
            query.DeviceNotify += (s, e) => reported = e;

            Assert.False(query.OnTimerTick());
            devices.Outputs.Clear();
            Assert.True(query.OnTimerTick());
            Assert.Equal(DeviceRemoved.SpeakersRemoved, query.WhichDeviceRemoved);
            Assert.Equal(HEADSET_SPEAKERS, reported.ChangedOutputDevice);
            devices.Inputs.Clear();
            Assert.True(query.OnTimerTick());
            // Once the inputs are cleared as well, the flags name both devices, since neither is
            // listed any more.
            Assert.Equal(DeviceRemoved.MicrophoneRemoved | DeviceRemoved.SpeakersRemoved, query.WhichDeviceRemoved);
        }

        [Fact]
        public void AudioDevicesRoundTripThroughTheRegistryForm()
        {
            // ToRegistryKeyString and CreateDeviceFromRegistry must stay inverses. Text that
            // cannot be parsed gives the default device instead of an exception.
            var stored = HEADSET_MIC.ToRegistryKeyString();
            var restored = AudioDevice.CreateDeviceFromRegistry(stored);
            Assert.Equal(HEADSET_MIC, restored);
            Assert.Equal("Headset microphone", restored.ToString());
            Assert.True(AudioDevice.CreateDeviceFromRegistry("garbage").IsDefaultDevice);
        }

        [Fact]
        public void LanguagePageListsTheInstalledLanguagesAndCommitsTheChosenOne()
        {
            // This is the per-user key the language page lists its languages from. The test
            // deletes it midway to cover the empty case, and again in finally so a failed
            // assertion leaves nothing behind.
            const string path = @"SOFTWARE\Interactive Intelligence\InteractionClient\1.0\Languages";
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(path))
                {
                    key.SetValue("de-DE", "1");
                    key.SetValue("fr-FR", "1");
                }
                var page = new LanguageConfiguration { Language = "de-DE" };
                // The page is shown inside a form before its controls are inspected. The combo
                // then holds exactly the two value names, with the current Language preselected.
                using (var host = Host(page))
                {
                    var combo = page.Controls.OfType<ComboBox>().Single();
                    Assert.True(combo.Enabled);
                    Assert.Equal(2, combo.Items.Count);
                    Assert.Equal("de-DE", combo.SelectedItem.ToString());
                    // fr-FR is found by its text because item order is not asserted. CommitChanges
                    // then copies the selection into Language.
                    combo.SelectedIndex = combo.Items.Cast<object>().ToList().FindIndex(c => c.ToString() == "fr-FR");
                    page.CommitChanges();
                    Assert.Equal("fr-FR", page.Language);
                }

                Registry.CurrentUser.DeleteSubKeyTree(path, false);
                var empty = new LanguageConfiguration { Language = "de-DE" };
                using (var host = Host(empty))
                {
                    // With no languages key the combo is disabled, and CommitChanges leaves the
                    // preset Language as it was.
                    Assert.False(empty.Controls.OfType<ComboBox>().Single().Enabled);
                    empty.CommitChanges();
                    Assert.Equal("de-DE", empty.Language);
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
            }
        }

        /// <summary>
        /// The caller owns the returned form, and disposing it also disposes the hosted page.
        /// </summary>
        internal static Form Host(Control page)
        {
            var host = new Form { ShowInTaskbar = false };
            host.Controls.Add(page);
            host.Show();
            return host;
        }

        [Fact]
        public void ProxyAddressesAreFormattedAndBadOnesRefused()
        {
            // IPv4 addresses and host names are joined to the port with a colon. The IPv6 address
            // is bracketed so its own colons stay apart from the port. An unparsable host or a
            // non-numeric port raises FormatException.
            Assert.Equal("10.0.0.5:5060", new IpAddressParser("10.0.0.5", "5060").GetFormattedProxyAddress().ToString());
            Assert.Equal("[fe80::1]:5061", new IpAddressParser("fe80::1", "5061").GetFormattedProxyAddress().ToString());
            Assert.Equal("sip.example.com:5060", new IpAddressParser("sip.example.com", "5060").GetFormattedProxyAddress().ToString());
            Assert.Throws<FormatException>(() => new IpAddressParser("not an address!", "5060").GetFormattedProxyAddress());
            Assert.Throws<FormatException>(() => new IpAddressParser("10.0.0.5", "port").GetFormattedProxyAddress());
        }

        [Fact]
        public void SrvLookupAsksTheGivenServerAndReadsTheRecords()
        {
            // The socket binds UDP port 53 on loopback, so the lookup pointed at
            // IPAddress.Loopback reaches it. The responder answers a single query and then ends.
            using (var dns = new UdpClient(new IPEndPoint(IPAddress.Loopback, 53)))
            {
                var answering = Task.Run(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var query = dns.Receive(ref from);
                    // The walk skips the 12-byte header, then steps over the question name one
                    // length-prefixed label at a time. For _sip._udp.example.com it visits 12, 17,
                    // 22, 30 and 34, where it stops on the zero byte. Adding 5 covers that byte
                    // and the four after it, giving 39.
                    int end = 12;
                    while (query[end] != 0) end += query[end] + 1;
                    end += 5;
                    // The reply starts as a copy of the query through the end of its question, so
                    // the id and question match. Some header bytes are overwritten before one
                    // answer record is appended.
                    var reply = new List<byte>(query.Take(end));
                    reply[2] = 0x81; reply[3] = 0x80;
                    reply[6] = 0; reply[7] = 1; reply[10] = 0; reply[11] = 0;
                    var target = new List<byte>();
                    // The target is encoded in the same label form the walk above reads: a length
                    // byte before each label and a zero byte at the end.
                    foreach (var label in "pbx.example.com".Split('.'))
                    {
                        target.Add((byte)label.Length);
                        target.AddRange(Encoding.ASCII.GetBytes(label));
                    }
                    target.Add(0);
                    // The length byte is 6 + target.Count: the six bytes before the name plus the
                    // name itself. For pbx.example.com that is 6 + 17 = 23.
                    reply.AddRange(new byte[] { 0xC0, 0x0C, 0, 33, 0, 1, 0, 0, 0, 60, 0, (byte)(6 + target.Count), 0, 10, 0, 5, 0x13, 0xC4 });
                    reply.AddRange(target);
                    dns.Send(reply.ToArray(), reply.Count, from);
                });
                // The lookup runs on the test thread while the responder waits in Receive. Waiting
                // on the task afterwards surfaces any exception thrown inside the responder.
                var record = Resolver.SrvLookup("_sip._udp.example.com", IPAddress.Loopback).Single();
                answering.Wait();
                Assert.Equal("pbx.example.com", record.DomainName);
                Assert.Equal(5060, record.Port);
            }
        }

        [Fact]
        public void UrlToDialStringKeepsTheUserPart()
        {
            // Only the user part is kept: the scheme and any host after @ are dropped, and a bare
            // number passes through unchanged.
            Assert.Equal("1234", SIPSoftstationClient.UrlToDialString("sip:1234@pbx.example.com"));
            Assert.Equal("1234", SIPSoftstationClient.UrlToDialString("sip:1234"));
            Assert.Equal("1234", SIPSoftstationClient.UrlToDialString("1234"));
        }
    }
}
