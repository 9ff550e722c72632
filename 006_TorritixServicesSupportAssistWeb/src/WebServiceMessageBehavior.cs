/*
 * An endpoint behavior that, when the injected app settings enable web request logging, attaches a
 * client inspector that writes each outgoing request and each incoming reply to the debug log.
 * Because a WCF message can be read only once, the inspector buffers each message and hands an
 * unread copy back to the pipeline. Errors while logging are caught and logged, so logging does
 * not break the call. AppSettings must be injected before the behavior is applied to a client
 * endpoint.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    using ApplicationSettings;
    using Logger;

    /// <summary>
    /// Web Service Message behaviour implentation class
    /// </summary>
    public class WebServiceMessageBehavior : IEndpointBehavior
    {
        #region Private Members

        /// <summary>
        /// Custom Message Behaviour for Web service client
        /// </summary>
        private class WebServiceMessageClientInspector : IClientMessageInspector
        {
            #region Private Members

            private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebServiceMessageClientInspector), String.Empty);

            #endregion

            #region IClientMessageInspector

            /// <summary>
            /// Inspects a message before sending
            /// </summary>
            /// <param name="request">Request messagae</param>
            /// <param name="channel">Client channel</param>
            /// <returns>Object</returns>
            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                WriteMessage(ref request);
                // Null means there is no correlation state, so AfterReceiveReply receives null.
                return null;
            }

            /// <summary>
            /// Inspects a message after a reply is received
            /// </summary>
            /// <param name="reply">response message</param>
            /// <param name="correlationState">correlation state</param>
            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
                WriteMessage(ref reply);
            }

            private void WriteMessage(ref Message msg)
            {
                try
                {
                    Message msgCopy = CopyMessage(ref msg);
                    if (msgCopy == null)
                    {
                        return;
                    }
                    Logger.Debug(msgCopy);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error Writing the message with exception", ex);
                }
            }

            /// <summary>
            /// Passed by ref so that the caller's message is replaced; on null input, nothing is
            /// replaced and null is returned.
            /// </summary>
            private static Message CopyMessage(ref Message msg)
            {
                if (msg == null)
                {
                    return null;
                }
                // Buffering consumes the original message; Int32.MaxValue removes the buffer size
                // cap.
                MessageBuffer buffer = msg.CreateBufferedCopy(Int32.MaxValue);
                // The consumed message is swapped for a fresh one from the buffer, so WCF can
                // still send or read it after logging.
                msg = buffer.CreateMessage();
                return msg;
            }

            #endregion
        }

        #endregion

        #region Importer

        /// <summary>
        /// Gets or sets App settings
        /// </summary>
        [Unity.Dependency]
        public IAppSettings AppSettings { get; set; }

        #endregion

        #region IEndpointBehavior
        public void Validate(ServiceEndpoint endpoint)
        {

        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {

        }

        /// <summary>
        /// Left empty; this behavior affects only client endpoints, through ApplyClientBehavior.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {

        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // The setting is checked once, when the behavior is applied, so it does not affect
            // channel factories already built.
            if (AppSettings.EnableWebRequestLogging)
            {
                clientRuntime.MessageInspectors.Add(new WebServiceMessageClientInspector());
            }
        }
        #endregion
    }
}
