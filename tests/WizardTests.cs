/*
 * Drives the provisioning wizard against a local server and clicks its accept button three times:
 * with an empty server box, with a server body that is not a configuration, and with a sample
 * configuration. Only the last click may set the dialog result to OK. The asserts then check the
 * station name, the derived configuration URL and the request port, and that the adapter passed in
 * is kept.
 */
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.SIPSoftStation.Desktop;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Provision;
using Xunit;

namespace PELMEDEX.SIPSoftStation.Tests
{
    public class WizardTests
    {
        [Fact]
        public void FinishFetchesTheStationsConfigurationOrStaysOpen()
        {
            Bootstrapper.Bootstrap();
            ServicesManager.Get<ProvisionClient>().Start();
            var adapter = new NetworkAdapterInfo { Name = "eth0" };
            using (var server = new LocalServer())
            using (var wizard = new ProvisioningWizardForm { SipSoftPhoneId = "station.example", SipAdapterInfo = adapter, ShowInTaskbar = false })
            {
                wizard.Show();
                // Single() fails the test unless the form holds exactly one TextBox among its
                // top-level controls.
                var serverBox = wizard.Controls.OfType<TextBox>().Single();
                var finish = (Button)wizard.AcceptButton;

                // The server box is still empty, so this click must not yield OK.
                finish.PerformClick();
                Assert.NotEqual(DialogResult.OK, wizard.DialogResult);

                serverBox.Text = "127.0.0.1:" + server.Port;
                server.Body = "no configuration here";
                finish.PerformClick();
                Assert.NotEqual(DialogResult.OK, wizard.DialogResult);

                server.Body = ProvisioningTests.SAMPLE;
                finish.PerformClick();
                Assert.Equal(DialogResult.OK, wizard.DialogResult);
                Assert.Equal("station.example", wizard.ProvisionData.StationName);
                Assert.Equal("http://127.0.0.1:" + server.Port + "/station.example/sipstation.xml", wizard.ConfigurationUrl);
                Assert.Equal(server.Port, wizard.RequestUri.Port);
                Assert.Same(adapter, wizard.SipAdapterInfo);
            }
        }
    }
}
