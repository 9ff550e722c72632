namespace IxviDex.Events
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Event args for network events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NetworkEventArgs : EventArgs
    {
        /// <summary>
        /// Report parameter.
        /// </summary>
        private readonly string parameter;

        /// <summary>
        /// Operator requested.
        /// </summary>
        private readonly string command;

        /// <summary>
        /// Refers to the unique message id.
        /// </summary>
        private readonly string messageId;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkEventArgs" /> class with the
        /// specified report,parameters,requested operator and messageId.
        /// </summary>
        /// <param name="parameter">Report parameter.</param>
        /// <param name="command">Requested operator.</param>
        /// <param name="messageId">Ref to the unique message id.</param>
        public NetworkEventArgs(string parameter, string command, string messageId)
        {
            // All three values are stored without any checks, so null or empty strings pass
            // straight through to handlers.
            this.parameter = parameter;
            this.command = command;
            this.messageId = messageId;
        }

        /// <summary>
        /// Gets report parameter.
        /// </summary>
        public string Parameter
        {
            // The fields are readonly, so every handler of one event sees the same values no
            // matter what order the handlers run in.
            get { return this.parameter; }
        }

        /// <summary>
        /// Gets requested operator.
        /// </summary>
        public string Command
        {
            get { return this.command; }
        }

        /// <summary>
        /// Gets messageId.
        /// </summary>
        public string MessageId
        {
            get { return this.messageId; }
        }
    }
}
