/*
 * Covers start-up pieces: the service container built by Bootstrapper, the single-instance check
 * that lets a second instance notify the first, the fallback for a stored language that is not a
 * culture, and TraceTopic formatting and level filtering. Tests that change process-wide state put
 * it back in finally; that state is the Notify event, the Language root value and Trace.Listeners.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using PELMEDEX.Diagnostics;
using PELMEDEX.SIPSoftStation.Desktop;
using PELMEDEX.SIPSoftStation.Desktop.ProcessChecker;
using PELMEDEX.SIPSoftStation.Internal;
using Xunit;

namespace PELMEDEX.SIPSoftStation.Tests
{
    public class StartupTests
    {
        [Fact]
        public void BootstrapBuildsANewClientPerResolveSharingTheAudioSettings()
        {
            Bootstrapper.Bootstrap();
            using (var first = ServicesManager.Get<SIPSoftstationClient>())
            using (var second = ServicesManager.Get<SIPSoftstationClient>())
            {
                // Each Get builds a new client, while both share one audio settings object,
                // checked by reference through reflection.
                Assert.NotSame(first, second);
                var field = typeof(SIPSoftstationClient).GetField("_audioDeviceSettings", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Same(field.GetValue(first), field.GetValue(second));
            }
        }

        [Fact]
        public void ASecondInstanceFindsTheFirstAndNotifiesIt()
        {
            int notified = 0;
            EventHandler count = (s, e) => notified++;
            // Notify is static, so the counter is detached in finally to stop it counting in other
            // tests.
            RemoteObject.Notify += count;
            try
            {
                using (var first = new OtherInstance())
                {
                    // With no other instance yet, the first instance reports none and starts
                    // watching. The second, created while the first still lives, finds it.
                    Assert.False(first.InstanceRunning());
                    first.WatchForOtherInstances();
                    using (var second = new OtherInstance())
                    {
                        Assert.True(second.InstanceRunning());
                        second.ShowNotification();
                    }
                }
                // One ShowNotification call raises Notify exactly once.
                Assert.Equal(1, notified);
            }
            finally
            {
                RemoteObject.Notify -= count;
            }
        }

        [Fact]
        public void AnUnknownLanguageSettingStartsInTheHostLanguage()
        {
            var registry = new RegistryKeyService();
            // The current value is saved and written back in finally because the Language value is
            // per-user and outlives the test.
            var saved = registry.GetRootValue("Language");
            try
            {
                registry.SetRootValue("Language", "not-a-culture");
                var language = typeof(Program).GetMethod("GetLanguage", BindingFlags.NonPublic | BindingFlags.Static);
                // GetLanguage is private and static, so it is invoked through reflection with no
                // arguments. An unparsable name gives the current UI culture.
                Assert.Equal(CultureInfo.CurrentUICulture, language.Invoke(null, null));
            }
            finally
            {
                registry.SetRootValue("Language", saved);
            }
        }

        [Fact]
        public void TracingFillsPlaceholdersFormatsExceptionsAndHonoursTheLevel()
        {
            var topic = new TraceTopic("TestTopic");
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                // Placeholders are filled in order, and one without an argument stays as written:
                // "{} then {} and {}" with "one" and 2 becomes "one then 2 and {}".
                topic.Status("{} then {} and {}", "one", 2);
                topic.Exception(new InvalidOperationException("boom"), "while {}", "testing");
                topic.Level = TraceLevel.Info;
                // At Info level, Verbose messages are dropped and never reach the listener.
                Assert.False(topic.ShouldTrace(TraceLevel.Verbose));
                topic.Verbose("hidden message");
                topic.Level = TraceLevel.Verbose;
                topic.Verbose("shown message");
                // Flushing makes buffered text reach the StringWriter before it is read.
                listener.Flush();
            }
            finally
            {
                // Trace.Listeners is global, so the listener is removed even when a trace call
                // throws.
                Trace.Listeners.Remove(listener);
            }
            var text = output.ToString();
            Assert.Contains("one then 2 and {}", text);
            Assert.Contains("while testing", text);
            Assert.Contains("Type=System.InvalidOperationException", text);
            Assert.Contains("Message=boom", text);
            Assert.DoesNotContain("hidden message", text);
            Assert.Contains("shown message", text);
        }
    }
}
