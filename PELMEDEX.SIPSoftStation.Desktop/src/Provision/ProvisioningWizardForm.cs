/*
 * A dialog that shows the station id and asks for the provisioning server address. Finish checks
 * and normalises the address and builds the station's configuration URL from it. It then fetches
 * the configuration through the registered ISoftPhoneDataProvider. The result properties are set,
 * and the dialog closes with OK, only when a configuration comes back; every other path leaves a
 * message and keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>
    /// Shows the station id and asks for the provisioning server. Finish fetches the station's
    /// configuration and closes with OK; without a server or a configuration the wizard stays open
    /// and says why.
    /// </summary>
    public class ProvisioningWizardForm : Form
    {
        private readonly Label _stationLabel = new Label { Name = "_StationLabel", Bounds = new Rectangle(12, 12, 396, 20) };
        private readonly TextBox _serverTextBox = new TextBox { Name = "_ServerTextBox", Bounds = new Rectangle(12, 58, 396, 22) };
        private readonly Label _messageLabel = new Label { Name = "_MessageLabel", Bounds = new Rectangle(12, 88, 396, 40), ForeColor = Color.Firebrick };
        private readonly Button _finishButton = new Button { Name = "_FinishButton", Text = "Finish", Bounds = new Rectangle(252, 136, 75, 26) };

        public ProvisioningWizardForm()
        {
            Text = "Provision";
            ClientSize = new Size(420, 174);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            var serverLabel = new Label { Text = "Provisioning server (for example http://server:8080):", Bounds = new Rectangle(12, 38, 396, 18) };
            // Its DialogResult closes the modal dialog with Cancel without running Finish.
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(333, 136, 75, 26) };
            _finishButton.Click += (s, e) => Finish();
            // Pressing Enter runs Finish, and Escape acts as Cancel.
            AcceptButton = _finishButton;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { _stationLabel, serverLabel, _serverTextBox, _messageLabel, _finishButton, cancel });
        }

        public string SipSoftPhoneId { get; set; }
        public Provision ProvisionData { get; set; }
        public string ConfigurationUrl { get; private set; }
        public Uri RequestUri { get; private set; }
        public NetworkAdapterInfo SipAdapterInfo { get; set; }
        public NetworkAdapterInfo RtpAdapterInfo { get; set; }
        public Certificates Certificates { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            // SipSoftPhoneId must be set before the form is shown, because it is read here and
            // again in Finish.
            _stationLabel.Text = "Station: " + SipSoftPhoneId;
            base.OnLoad(e);
        }

        private void Finish()
        {
            var server = _serverTextBox.Text.Trim();
            if (server.Length == 0)
            {
                _messageLabel.Text = "Enter the provisioning server.";
                return;
            }
            if (!server.Contains("://"))
                server = "http://" + server;
            Uri serverUri;
            if (!Uri.TryCreate(server, UriKind.Absolute, out serverUri))
            {
                _messageLabel.Text = "'" + server + "' is not a server address.";
                return;
            }
            var url = ConfigurationFileHelper.GetSipConfigFile(serverUri.GetLeftPart(UriPartial.Authority) + "/" + SipSoftPhoneId);
            var config = ServicesManager.Get<ISoftPhoneDataProvider>().GetConfig(url);
            // A null ProvisionData covers both an unreachable server with no cached copy and an
            // answer that is not a configuration. The message does not tell the two apart.
            if (config.ProvisionData == null)
            {
                _messageLabel.Text = "The server has no configuration for station " + SipSoftPhoneId + ".";
                return;
            }
            ProvisionData = config.ProvisionData;
            ConfigurationUrl = config.ConfigurationUrl;
            RequestUri = serverUri;
            // Setting DialogResult closes the modal form. ProvisionData, ConfigurationUrl and
            // RequestUri are assigned only on this path.
            DialogResult = DialogResult.OK;
        }
    }
}
