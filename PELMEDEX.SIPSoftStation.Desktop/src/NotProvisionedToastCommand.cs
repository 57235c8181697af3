using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// Re-attempts provisioning.
    /// </summary>
    public class NotProvisionedToastCommand : ToastCommand
    {
        /// <summary>
        /// Client application.
        /// </summary>
        private readonly SIPSoftstationClient _client;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="client">Application.</param>
        /// <param name="strCommand">The command string.</param>
        public NotProvisionedToastCommand(SIPSoftstationClient client, string strCommand)
            : base(strCommand)
        {
            _client = client;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        public override void Execute()
        {
            // A command built without a client does nothing when executed.
            if (_client != null)
            {
                _client.AutoProvision();
            }
        }
    }
}
