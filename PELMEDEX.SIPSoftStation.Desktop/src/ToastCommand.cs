namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// A command that can be issued from a toast message.
    /// </summary>
    public class ToastCommand
    {
        /// <summary>
        /// Gets/sets the command text.
        /// </summary>
        public string CommandText { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandText">The command text.</param>
        public ToastCommand(string commandText)
        {
            // Execute does nothing here; derived commands override it to act on the toast.
            CommandText = commandText;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        public virtual void Execute()
        {
        }
    }
}
