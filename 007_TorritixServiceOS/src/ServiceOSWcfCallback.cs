using System.ServiceModel;

namespace Torritix.ServiceOS
{
    /// <summary>
    /// Receives one-way result notifications from both services and forwards them to the registered
    /// handlers.
    /// </summary>
    class ServiceOSWcfCallback : IInstantRestoreWcfServiceCallback, IOSRecoveryWcfServiceCallback
    {

        // Define a handler to respond to async events being raised by the service:
        public delegate void ServiceOSNotifyResultHandler(object context, string result);

        //  Define a callback to respond to async events being raised by the service:
        private static event ServiceOSNotifyResultHandler _notifyResultHandler;

        /// <summary>
        /// A null handler is ignored. The event is static, so a handler registered through any
        /// instance receives notifications from every instance.
        /// </summary>
        public void RegisterCallbackHandler(ServiceOSNotifyResultHandler nr)
        {
            if (nr != null)
                _notifyResultHandler += nr;
        }

        /// <summary>
        /// Handlers run asynchronously through BeginInvoke, so the service's callback returns
        /// without waiting for them.
        /// </summary>
        public void OnServiceNotifyResult(object context, string result)
        {
            // BeginInvoke takes one target only, so each registered handler is started by itself.
            foreach (ServiceOSNotifyResultHandler handler in _notifyResultHandler?.GetInvocationList() ?? new System.Delegate[0])
                handler.BeginInvoke(context, result, null, null);
        }
    }
}
