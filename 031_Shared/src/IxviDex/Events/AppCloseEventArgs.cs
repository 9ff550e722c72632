namespace IxviDex.Events
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Event args for event to close the Application.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AppCloseEventArgs : EventArgs
    {
        /// <summary>
        /// close event message
        /// </summary>
        string message;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppCloseEventArgs" /> class.
        /// </summary>
        /// <param name="message">
        /// close event args.
        /// </param>
        public AppCloseEventArgs(string message)
        {
            // The message is stored as given; null is accepted here and a handler may replace it
            // later through the setter.
            this.message = message;
        }

        /// <summary>
        /// Gets or sets close event args message.
        /// </summary>
        public string Message
        {
            get
            {
                return this.message;
            }

            // Unlike the battery and network event args, this one is mutable, so every handler
            // that runs later sees the change.
            set
            {
                this.message = value;
            }
        }
    }
}
