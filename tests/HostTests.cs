using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELMEDEX.Interop.SoftphoneEngine;
using PELMEDEX.SIPSoftStation.Desktop;
using PELMEDEX.SIPSoftStation.Internal;
using Xunit;

namespace PELMEDEX.SIPSoftStation.Tests
{
    public class HostTests
    {
        [Fact]
        public void LoadingDialogStartReturnsOnceShownAndStopClosesIt()
        {
            var dialog = new LoadConfigurationDialog();
            bool shownWhenStarted = false;
            var worker = new Thread(() =>
            {
                dialog.Start();
                shownWhenStarted = (bool)dialog.Invoke(new Func<bool>(() => dialog.IsHandleCreated));
                dialog.Stop();
            }) { IsBackground = true };
            worker.Start();
            dialog.ShowDialog();
            Assert.True(worker.Join(10000));
            Assert.True(shownWhenStarted);
            Assert.False(dialog.Visible);
        }

        private class CountingCommand : ToastCommand
        {
            public int Runs;
            public CountingCommand() : base("Do it") { }
            public override void Execute() { Runs++; }
        }

        [Fact]
        public void AToastShowsItsCommandLinkAndRunsItWhenClicked()
        {
            var command = new CountingCommand();
            using (var toast = new Toast { MessageText = "Station not configured", Command = command })
            {
                toast.Show();
                var link = toast.Controls.OfType<LinkLabel>().Single();
                Assert.True(link.Visible);
                Assert.Equal("Do it", link.Text);
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                Assert.Equal(1, command.Runs);
            }
            using (var toast = new Toast { MessageText = "Provisioned" })
            {
                toast.Show();
                Assert.False(toast.Controls.OfType<LinkLabel>().Single().Visible);
            }
        }

        [Fact]
        public void DialCallWithAnEmptyTargetPlacesNoCall()
        {
            Bootstrapper.Bootstrap();
            using (var client = ServicesManager.Get<SIPSoftstationClient>())
            {
                var station = SoftphoneEngine.spe_create_station(new ReadOnlyCollection<SpeProperty>(new SpeProperty[0]), new SpeCallbacks(), IntPtr.Zero, out _, out _);
                var line = SoftphoneEngine.spe_create_line(station, new ReadOnlyCollection<SpeProperty>(new SpeProperty[0]), new SpeCallbacks(), IntPtr.Zero, new SpeCallbacks(), IntPtr.Zero, out _, out _);
                typeof(SIPSoftstationClient).GetField("_lines", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(client, new Dictionary<string, IntPtr> { { "UDP|5060|AnyV4", line } });
                var impl = new SIPSoftStationImpl(client);

                // A real target goes on to the client's DialCall, which numbers the call through the
                // WPF dial pad and so can't run under Mono; an empty one stops before it.
                impl.DialCall(string.Empty);
                impl.DialCall(null);
                Assert.Empty(ActiveCalls(line));
                SoftphoneEngine.spe_destroy_station(station, null, out _, out _);
            }
        }

        private static IEnumerable<string> ActiveCalls(IntPtr line)
        {
            SoftphoneEngine.spe_get_active_calls(line, null, out IEnumerable props, out _);
            return props.Cast<SpeProperty>().Single(p => p.Name == "callIdList").Values;
        }
    }
}
