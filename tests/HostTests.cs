/*
 * Drives the small desktop windows: the loading dialog's Start/Stop handshake across two threads,
 * placement of the toast and loading dialog beside a taskbar on three edges, and the toast's
 * optional command link. Placement is tested by calling the private DetermineLocation through
 * reflection with a made-up APPBARDATA, so no real taskbar or screen is involved.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELMEDEX.Interop.Windows;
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
            // ShowDialog blocks the test thread in the dialog's message loop while the worker
            // calls Start and Stop. Invoke runs the handle check on that loop. The worker is a
            // background thread so a hang cannot keep the process alive.
            var worker = new Thread(() =>
            {
                dialog.Start();
                shownWhenStarted = (bool)dialog.Invoke(new Func<bool>(() => dialog.IsHandleCreated));
                dialog.Stop();
            }) { IsBackground = true };
            worker.Start();
            dialog.ShowDialog();
            // The ten-second limit turns a Start that never returns into a failure instead of a
            // hung run.
            Assert.True(worker.Join(10000));
            Assert.True(shownWhenStarted);
            Assert.False(dialog.Visible);
        }

        [Fact]
        public void ToastAndLoadingDialogSitOnScreenBesideATaskbarOnAnyEdge()
        {
            const int left = 0, top = 1, right = 2;
            using (var toast = new Toast())
            using (var dialog = new LoadConfigurationDialog())
            {
                foreach (Form form in new Form[] { toast, dialog })
                {
                    var place = form.GetType().GetMethod("DetermineLocation", BindingFlags.NonPublic | BindingFlags.Instance);
                    // Each case yields the form's full bounds: the returned Point combined with
                    // the form's current Size.
                    Func<uint, RECT, Rectangle> at = (edge, rc) => new Rectangle(
                        (Point)place.Invoke(form, new object[] { new APPBARDATA { uEdge = edge, rc = rc } }), form.Size);
                    // Each form must fit this fixed screen and stay clear of the taskbar. For
                    // example, under a top bar whose RECT has cy = 40, the form's top must be at
                    // least 40.
                    var screen = new Rectangle(0, 0, 1920, 1080);
                    var onTop = at(top, new RECT { x = 0, y = 0, cx = 1920, cy = 40 });
                    var onLeft = at(left, new RECT { x = 0, y = 0, cx = 60, cy = 1080 });
                    var onRight = at(right, new RECT { x = 1860, y = 0, cx = 1920, cy = 1080 });
                    Assert.True(screen.Contains(onTop) && onTop.Top >= 40, form.Name + " under a top taskbar at " + onTop);
                    Assert.True(screen.Contains(onLeft) && onLeft.Left >= 60, form.Name + " beside a left taskbar at " + onLeft);
                    Assert.True(screen.Contains(onRight) && onRight.Right <= 1860, form.Name + " beside a right taskbar at " + onRight);
                }
            }
        }

        /// <summary>
        /// Counting Execute calls lets the test check that one click runs the command exactly once.
        /// </summary>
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
                // Calling the protected OnLinkClicked directly simulates a click without mouse
                // input.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                Assert.Equal(1, command.Runs);
            }
            // Without a Command, the link label still exists but stays hidden after Show.
            using (var toast = new Toast { MessageText = "Provisioned" })
            {
                toast.Show();
                Assert.False(toast.Controls.OfType<LinkLabel>().Single().Visible);
            }
        }
    }
}
