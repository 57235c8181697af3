/*
 * Checks the options dialog's OK path. Edits made on the pages stay pending until OK, and OK
 * commits every page and sets DialogResult.OK. When one page fails validation, here the audio page
 * after its microphone disappears, no page is committed and the dialog stays open.
 */
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.SIPSoftStation.Desktop;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.Windows.Forms;
using Xunit;

namespace PELMEDEX.SIPSoftStation.Tests
{
    public class OptionsDialogTests
    {
        /// <summary>
        /// Pages are registered and added in the order given; the unplugged test relies on the
        /// second list entry being the second page. The form is shown so the pages' controls exist
        /// before tests touch them.
        /// </summary>
        private static ConfigurationForm Dialog(params IPropertyProvider[] pages)
        {
            var form = new ConfigurationForm { ShowInTaskbar = false };
            foreach (var page in pages)
            {
                form.Register(page);
                form.AddPage(page.Page);
            }
            form.Show();
            return form;
        }

        [Fact]
        public void OkCommitsThePages()
        {
            var alerting = new AlertingConfiguration { PlayRinging = true, PopDialPad = false };
            var general = new GeneralConfiguration { LaunchOnStartup = true };
            using (var form = Dialog(alerting, general))
            {
                alerting.Controls.OfType<CheckBox>().Single(c => c.Name == "_PlayRinging").Checked = false;
                alerting.Controls.OfType<CheckBox>().Single(c => c.Name == "_PopCallForm").Checked = true;
                general.Controls.OfType<CheckBox>().Single().Checked = false;
                // The model still holds the old value after the box is unticked; the OK click
                // below is what commits it.
                Assert.True(alerting.PlayRinging);

                ((Button)form.AcceptButton).PerformClick();

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.False(alerting.PlayRinging);
                Assert.True(alerting.PopDialPad);
                Assert.False(general.LaunchOnStartup);
            }
        }

        [Fact]
        public void OkKeepsTheDialogOpenWhileADeviceIsUnplugged()
        {
            var mic = AudioDevice.CreateDevice("USB microphone", System.Guid.NewGuid());
            var speakers = AudioDevice.CreateDevice("USB speakers", System.Guid.NewGuid());
            var devices = new FakeDevices { Inputs = { mic }, Outputs = { speakers } };
            var settings = new AudioSettingsProvider { CurrentInputDevice = mic, CurrentOutputDevice = speakers };
            var audio = new AudioConfiguration(devices, settings);
            var alerting = new AlertingConfiguration { PlayRinging = true };
            using (var form = Dialog(alerting, audio))
            {
                // The current microphone vanishes from the device list before OK, so the audio
                // page fails validation.
                devices.Inputs.Clear();
                alerting.Controls.OfType<CheckBox>().Single(c => c.Name == "_PlayRinging").Checked = false;

                ((Button)form.AcceptButton).PerformClick();

                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                // The alerting page's own edit was dropped too: one failing page stops every page
                // from committing.
                Assert.True(alerting.PlayRinging);

                // The audio page, validated before it was ever shown, lists each device once when opened.
                form.Controls.OfType<ListView>().Single().Items[1].Selected = true;
                Assert.True(audio.Visible);
                // Comparing against a one-element array fails if the speakers are listed twice.
                Assert.Equal(new object[] { speakers }, audio.Controls.OfType<ComboBox>().Single(c => c.Name == "comboBoxOutputDevices").Items.Cast<object>());
            }
        }
    }
}
