/*
 * Passes each incoming message dictionary to the shared MessageDispatcher once it passes
 * validation, with the global MigrationState choosing which check applies. During migration the
 * CDM object check is used, and a failing message is dropped without logging. Otherwise the
 * request check runs, with info logs around routing and an error log on failure.
 */
using IxviDex;
using System;
using System.Collections.Generic;

namespace MessageRouting
{
    /// <summary>Routes the messages to and from the service.</summary>
    public sealed class MessageRouter : IRequestHandler
    {
        #region Variables / Constructor

        /// <summary>
        /// Logger and class type are static, so every instance shares them, and each log call
        /// passes the type as its source.
        /// </summary>
        static readonly ILogger LOGGER = LogManager.Instance.GetLogger(null);
        static readonly Type CLASS_TYPE = typeof(MessageRouter);

        #endregion

        #region IRequestHandler

        /// <summary>Handles a message that arrived in the controller.</summary>
        /// <param name="msg">message object</param>
        public void Handle(Dictionary<object, object> msg)
        {
            if (MigrationState.Instance.IsMigrationActive)
            {
                if (MessageReceiver.IsValidCdmObject(msg))
                {
                    MessageDispatcher.Instance.RouteMessage(msg);
                    return;
                }
            }
            else
            {
                LOGGER.LogInfo(CLASS_TYPE, "Validating the request");
                if (MessageReceiver.IsValidRequest(msg))
                {
                    LOGGER.LogInfo(CLASS_TYPE, "Validation success. Routing message");
                    MessageDispatcher.Instance.RouteMessage(msg);
                    LOGGER.LogInfo(CLASS_TYPE, "Message routing complete");
                    return;
                }

                // Reached only when normal-mode validation fails. The message is not routed, and
                // the caller gets no signal beyond this log entry.
                LOGGER.LogError(CLASS_TYPE, "Request validation failed");
            }
        }

        #endregion
    }
}
