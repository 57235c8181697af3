using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELMEDEX.SIPSoftStation.Desktop;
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
    }
}
