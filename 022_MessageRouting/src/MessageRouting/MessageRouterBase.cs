/*
 * Takes a request held as a nested dictionary, reads its header and metadata fields by dotted key,
 * and dispatches on MetaData.MessageType. A "New" message is bound to a typed model, validated,
 * optionally acknowledged and then handed to a worker, while an "Ack" message goes to ProcessAck.
 * Subclasses supply the lookups for model type, ack type and worker attributes, plus the Responder
 * that carries every outgoing ack and error. Component validation runs first and yields the
 * ComponentType that replies are addressed to. Validation failures become negative acks, worker
 * failures become error messages, and an unknown message type or component produces an error
 * addressed to the Controller.
 */
using CdmMessaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MessageRouting
{
    public abstract class MessageRouterBase
    {
        /// <summary>
        /// Every ack and error in this class goes out through this sender, and it is read afresh at
        /// each use rather than cached.
        /// </summary>
        protected abstract MessageSenderBase Responder { get; }
        #region abstract methods

        protected abstract void RunWorker(string messageId, string command, string messageType,
            MessageBase model, Dictionary<object, object> requestMessage);

        /// <summary>
        /// RouteNewMessage passes the component string in the messageType parameter, and
        /// ConstructMessageModel binds the request body to the returned type.
        /// </summary>
        protected abstract Type GetComponentType(string messageId, string command, string messageType);
        protected abstract Type GetAckType(string messageId, string command, string messageType);
        /// <summary>
        /// RouteNewMessage treats a null list as an unknown message id and command pair and replies
        /// with an error. A list containing NoAckAttribute suppresses the ack even when the sender
        /// asked for one.
        /// </summary>
        protected abstract List<Type> GetWorkerAttributes(string messageId, string command, string messageType);

        protected abstract void ProcessAck(Dictionary<object, object> requestMessage,
            string messageId, string command, string messageType);

        #endregion

        private static readonly ILogger logger = LogManager.Instance.GetLogger(null);
        /// <summary>
        /// Passed to every log call as the source, so entries written while a subclass runs are
        /// still tagged with this base type.
        /// </summary>
        private static readonly Type MessageRouterType = typeof(MessageRouterBase);

        public void RouteMessage(Dictionary<object, object> requestMessage)
        {
            logger.Info(MessageRouterType, "Processing of Message router started");

            // The string casts accept null but throw InvalidCastException if a field holds a
            // non-string value.
            var messageId =
                 (string)requestMessage.GetValue("MessageHeader.MessageID");

            var command =
                (string)requestMessage.GetValue("MessageHeader.Command");

            // Convert.ToString runs first so that both numeric and string values parse. A null
            // lookup becomes an empty string, which Convert.ToInt64 rejects with a FormatException
            // that leaves RouteMessage before any reply is sent.
            var sequenceNumber =
                Convert.ToInt64(Convert.ToString(requestMessage.GetValue("MetaData.SequenceNumber")), CultureInfo.InvariantCulture);

            var messageType = (string)requestMessage.GetValue("MetaData.MessageType");

            var componentType = (string)requestMessage.GetValue("MessageHeader.Message.Component");
            logger.Debug(MessageRouterType, "Validating component for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
            ComponentType? baseComponentType;
            // baseComponentType is non-null exactly when this returns true, which lets
            // RouteNewMessage use .Value without a check.
            if (ValidateComponent(componentType, out baseComponentType))
            {
                // string.Equals is ordinal and case-sensitive here, so "new" or "ack" fall through
                // to the invalid message type error.
                if (string.Equals(messageType, "New"))
                {
                    logger.Trace(MessageRouterType, "Routing new message for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                    RouteNewMessage(requestMessage, messageId, command, sequenceNumber, componentType, baseComponentType);
                }
                else if (string.Equals(messageType, "Ack"))
                {
                    logger.Debug(MessageRouterType, "Processing ack message for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                    ProcessAck(requestMessage, messageId, command, componentType);
                }
                else
                {
                    logger.Warn(MessageRouterType, "Cannot process as unknown message type - {0} for messageId: {1}, command: {2}, sequenceNumber: {3}",
                        messageType, messageId, command, sequenceNumber);

                    SendError("Invalid message type");
                }
            }
            else
            {
                logger.Warn(MessageRouterType, "Cannot route as unknown component - {0} for messageId: {1}, command: {2}, sequenceNumber: {3}", componentType, messageId,
                    command, sequenceNumber);
                SendError("Invalid component");
            }
        }

        /// <summary>
        /// The reply always goes to Controller, whatever component the request named, and carries
        /// the same fixed failure code used for the other generic errors.
        /// </summary>
        protected void SendError(string message)
        {
            var worker = Responder;
            var errorDetails = new CdmMessaging.Error.Details();
            errorDetails.FailureCode = 2468;
            errorDetails.Description = message;
            worker.SendMessage(errorDetails, null, ComponentType.Controller, null, null);
        }

        private void RouteNewMessage(Dictionary<object, object> requestMessage, string messageId, string command,
            long sequenceNumber, string componentType, ComponentType? baseComponentType)
        {
            // This is read outside any try, so a null or non-boolean value throws out of
            // RouteNewMessage. Convert.ToBoolean accepts "true" and "false" in any letter case.
            var ackAttribute =
                Convert.ToBoolean(Convert.ToString(requestMessage.GetValue("MetaData.AckRequired")));
            logger.Debug(MessageRouterType, "Fetching worker attributes for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
            var attributes = this.GetWorkerAttributes(messageId, command, componentType);

            if (attributes != null)
            {
                logger.Debug(MessageRouterType, "Attributes is not null for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                AckResponse response = null;
                MessageBase model = null;

                // This is set only after both the model and the validator have finished, and it is
                // the sole gate for the ack and the worker below.
                var validationSucceeded = false;
                try
                {
                    logger.Debug(MessageRouterType, "Constructing message model for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                    model = ConstructMessageModel(requestMessage, messageId, command, componentType);
                    logger.Debug(MessageRouterType, "Executing validator for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                    response = ExecuteValidator(messageId, command, componentType, model);
                    validationSucceeded = true;
                }
                // All the exceptions validation needs to be sent back as no-acknowledgement
                catch (Exception e)
                {
                    logger.Error(MessageRouterType, "Error caught in RouteNewMessage. Sending error.", e);
                    validationSucceeded = false;
                    response = new AckResponse
                    {
                        Status = false,
                        ErrorDetails = new ErrorInfo { Description = e.Message, ErrorNumber = 2468, Recovery = false }
                    };
                    // The negative ack goes out even when AckRequired is false or NoAckAttribute
                    // is present. The worker is skipped because validationSucceeded stays false.
                    SendResponse(messageId, command, sequenceNumber, response, baseComponentType.Value);
                }

                if (validationSucceeded)
                {
                    logger.Info(MessageRouterType, "Validator executed successfully");
                    try
                    {
                        // Both conditions must hold: the sender asked for an ack and the handler
                        // lacks NoAckAttribute. When no validator ran, the response is null and
                        // SendResponse turns it into a positive ack.
                        if (ackAttribute && !attributes.Contains(typeof(NoAckAttribute)))
                        {
                            logger.Debug(MessageRouterType, "Ack is required. Sending ack for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                            SendResponse(messageId, command, sequenceNumber, response, baseComponentType.Value);
                            logger.Debug(MessageRouterType, "Ack sent for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                        }
                        else
                        {
                            logger.Debug(MessageRouterType, "Ack Not required for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                        }
                        // The worker runs when no validator is registered or the validator
                        // approved. A Status false result stops here, and if no ack was sent
                        // above, this method sends nothing further.
                        if (response != null && response.Status || response == null)
                        {
                            logger.Info(MessageRouterType, "Running worker");
                            // Invoke worker
                            RunWorker(messageId, command, componentType, model, requestMessage);
                            logger.Info(MessageRouterType, "Worker completed");
                        }
                    }
                    // All the exceptions while doing the work need to be sent back as error messages
                    catch (RouterException e)
                    {
                        logger.Error(MessageRouterType, "Error caught in RouteNewMessage 1. Sending error.", e);
                        var error = new CdmMessaging.Error.Details();
                        error.FailureCode = e.ErrorCode;
                        error.Description = e.Message;
                        var errorDetails = error;
                        Responder.SendMessage(errorDetails, null, baseComponentType.Value, null, null);
                    }
                    catch (Exception e)
                    {
                        logger.Error(MessageRouterType, "Error caught in RouteNewMessage 1. Sending error.", e);
                        var error = new CdmMessaging.Error.Details();
                        error.FailureCode = 2468;
                        // Any other exception gets the generic code, with the whole
                        // inner-exception chain as its text.
                        error.Description = BuildExceptionText(e);
                        var errorDetails = error;
                        Responder.SendMessage(errorDetails, null, baseComponentType.Value, null, null);
                    }
                }
            }
            else // Sending error as the message id and command combination is unknown
            {
                // Reached when GetWorkerAttributes returned null. Unlike SendError, this reply
                // goes to the requesting component and not to Controller.
                logger.Error(MessageRouterType, "Unknown message id and command. Sending error");
                var worker = Responder;
                var error = new CdmMessaging.Error.Details();
                error.FailureCode = 2468;
                error.Description = "Unknown messageID command combination";
                var errorDetails = error;
                worker.SendMessage(errorDetails, null, baseComponentType.Value, null, null);

            }
        }

        protected MessageBase ConstructMessageModel(Dictionary<object, object> requestMessage, string messageId, string command,
            string messageType)
        {
            // The message body is written back to JSON and parsed without a target type, giving a
            // JSON token whose ToObject can bind to the type the subclass chooses at run time.
            dynamic serializedObject =
                JsonConvert.DeserializeObject(DictionaryExtensions.ToJson((Dictionary<object, object>)requestMessage.GetValue("MessageHeader.Message")));
            var classType = GetComponentType(messageId, command, messageType);

            // The return is dynamic and converts to MessageBase at run time. If GetComponentType
            // returns a type that does not derive from MessageBase, the conversion throws, and
            // RouteNewMessage reports it as a validation failure.
            return serializedObject.ToObject(classType);
        }

        /// <summary>
        /// Uses the same conversion as ConstructMessageModel, but binds to the type that GetAckType
        /// returns.
        /// </summary>
        protected MessageBase GetMessage(Dictionary<object, object> message, string messageId, string command,
            string messageType)
        {
            logger.Info(MessageRouterType, "Getting message");
            string messageJson = DictionaryExtensions.ToJson((Dictionary<object, object>)message.GetValue("MessageHeader.Message"));
            logger.Info(MessageRouterType, "Deserializing object");
            dynamic messageOb = JsonConvert.DeserializeObject(messageJson);
            logger.Info(MessageRouterType, "Getting ack type");

            Type ackType = GetAckType(messageId, command, messageType);
            logger.Info(MessageRouterType, "Converting to object");

            return messageOb.ToObject(ackType);
        }

        private AckResponse ExecuteValidator(string messageId, string command,
            string messageType, MessageBase model)
        {
            AckResponse response = null;
            MessageHandler handler = null;

            // Validators are looked up under the registry key of the component, e.g.
            // "CalvaDex.Pairing.Start". A missing entry is not an error: the method returns null,
            // and callers treat null as success.
            if (MigrationState.Instance.Validators.TryGetValue(
                MessageNames.Key(messageType, messageId, command), out handler))
            {
                // The handler receives the already-typed model. An exception it throws propagates
                // to the validation catch in RouteNewMessage and becomes a negative ack.
                response = handler(model);
            }
            return response;
        }

        private void SendResponse(string messageId, string command, long sequenceNumber,
                AckResponse response, ComponentType baseComponentType)
        {
            // A null response means no validator was registered, which counts as success, so a
            // positive ack is created in its place.
            if (response != null)
            {
                logger.Debug(MessageRouterType, "Sending ack with response from validator for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                Responder.SendAck(response, sequenceNumber, messageId, command, baseComponentType);
            }
            else
            {
                logger.Debug(MessageRouterType, "Sending ack with status true for messageId: {0}, command: {1}, sequenceNumber: {2}", messageId, command, sequenceNumber);
                Responder.SendAck(new AckResponse { Status = true }, sequenceNumber, messageId, command, baseComponentType);
            }
        }

        private static bool ValidateComponent(string componentType, out ComponentType? baseComponentType)
        {
            // A null or empty component defaults to Controller. Otherwise Enum.TryParse is
            // case-sensitive in this overload and also accepts numeric strings, so "Controller"
            // parses but "controller" does not.
            if (string.IsNullOrEmpty(componentType))
            {
                baseComponentType = ComponentType.Controller;
                return true;
            }
            ComponentType componentValue;
            if (Enum.TryParse(componentType, out componentValue))
            {
                baseComponentType = componentValue;
                return true;
            }
            baseComponentType = null;
            return false;
        }

        /// <summary>
        /// Joins the messages from outermost to innermost with semicolons. For example, an
        /// exception "Save failed" wrapping "Timeout" yields "Save failed;Timeout". The recursion
        /// goes one level deeper for each inner exception in the chain.
        /// </summary>
        protected string BuildExceptionText(Exception e)
        {
            if (e == null)
            {
                throw new System.ArgumentNullException("e");
            }
            if ((e.InnerException != null))
            {
                return e.Message + ";" + BuildExceptionText(e.InnerException);
            }
            else
            {
                return e.Message;
            }
        }
    }
}
