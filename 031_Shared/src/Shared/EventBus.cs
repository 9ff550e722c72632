namespace Shared
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Broadcaster class to notify when CDM is about to exit
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class EventBus
    {
        /// <summary>
        /// Event to indicate CDM to exit
        /// </summary>
        public static event LogCallback Notified;

        /// <summary>
        /// Method to notify all listeners about CDM's exit
        /// </summary>
        /// <param name="protocol">Protocol currently running in CDM</param>
        /// <param name="reason">Reason for CDM to exit</param>
        /// <param name="attendedMode">Attended mode status at the time of CDM closing</param>
        public static void Raise(string protocol, string reason, string attendedMode)
        {
            // Copying the delegate first means a listener that unsubscribes between the null check
            // and the call cannot cause a null invocation.
            var handler = Notified;
            if (handler == null)
            {
                return;
            }

            // Handlers run synchronously on the caller's thread in subscription order, and an
            // exception thrown by one stops the handlers after it.
            handler(protocol, reason, attendedMode);
        }
    }
}
