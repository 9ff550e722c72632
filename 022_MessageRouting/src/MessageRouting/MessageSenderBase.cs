using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MessageRouting
{
    /// <summary>
    /// Subclasses supply the transport; all requests are built here and serialised with the shared
    /// settings.
    /// </summary>
    public abstract class MessageSenderBase
    {
        private readonly JsonSerializerSettings _settings;

        protected abstract ISocketOperations GetTransport();

        protected MessageSenderBase()
        {

            // Null members are left out of the JSON, so unset IsValid, Routing and ErrorDetails do
            // not appear on the wire.
            _settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };


        }

        private static readonly ILogger Log = LogManager.Instance.GetLogger(InstanceHolder101.Label);
        private static readonly Type ThisType = typeof(MessageSenderBase);

        public void SendMessage(
            CdmMessage message, 
                              ErrorInfo errorInfo, 
                              ComponentType componentType, 
                              RoutingContext routingContext = null, 
                              List<ErrorDetail> errorDetails = null)
        {
            // Type and action are passed as empty, so only typed messages end up with a
            // MessageType and MessageAction in the fields.
            var messageRequest = CreateMessage(message, errorInfo, componentType, routingContext, errorDetails, "", "");
            var json = JsonConvert.SerializeObject(messageRequest, Formatting.None, _settings);

            Log.DebugFormat(ThisType, "Sending {0}.{1}", messageRequest.Fields.MessageAction, messageRequest.Fields.MessageType);
            SendJsonMessage(json);

            // The job manager is told of the message even when no transport was available and
            // nothing was sent.
            JobManager.Instance.HandleMessage(messageRequest.Fields.Message.MessageId,
                                              messageRequest.Body.Environment,
                                              messageRequest.Body.MigrationFramework,
                                              messageRequest.Fields.MessageAction,
                                              messageRequest.Fields.MessageType);
        }

        public void SendWithHeader(CdmMessage message, int code, string description, bool isError, ComponentType componentType)
        {
            var errorInfo = new ErrorInfo
            {
                Code = code,
                Description = description,
                IsError = isError
            };

            // Always attaches the shared EntryListHolder.Entries list as error details and no
            // routing context.
            SendMessage(message, errorInfo, componentType, null, EntryListHolder.Entries);
        }

        public void SendAck(AckResponse validationResponse, long messageId, string messageType, string messageAction, ComponentType componentType) 
        {
            // Checked before serialising, since its Error and IsValid are read to build the
            // request.
            if (validationResponse == null)
            {
                throw new ArgumentNullException(nameof(validationResponse));
            }

            // The ack wraps an empty AckMessage, reuses the caller's messageId instead of drawing
            // a new sequence value, and takes its validity from the response rather than from
            // errorInfo.
            var json = JsonConvert.SerializeObject(CreateMessageRequest(new AckMessage(), validationResponse.Error, "Ack", messageId, false, componentType, null, messageType, messageAction, null, new bool?(validationResponse.IsValid)), Formatting.None, _settings);
            Log.TraceFormat(ThisType, "Sending ack {0}.{1}", messageType, messageAction);
            SendJsonMessage(json);
        }

        public void SendAck(CdmMessage message, ErrorInfo errorInfo, bool isValid, long messageId, string messageType, string messageAction, ComponentType componentType)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Same as the response-based ack, but the caller's message is sent and mutated
            // (sender, validity, id) by CreateMessageRequest.
            var json = JsonConvert.SerializeObject(CreateMessageRequest(message, errorInfo, "Ack", messageId, false, componentType, null, messageType, messageAction, null, new bool?(isValid)), Formatting.None, _settings);
            Log.TraceFormat(ThisType, "Sending ack {0}.{1}", messageType, messageAction);
            SendJsonMessage(json);
        }

        private static SerializedRequest CreateMessage(CdmMessage message, 
                                                       ErrorInfo errorInfo, 
                                                       ComponentType componentType, 
                                                       RoutingContext routingContext = null, 
                                                       List<ErrorDetail> errorDetails = null, 
                                                       string messageType = "", 
                                                       string messageAction = "")
        {
            // Every new message consumes the next sequence value; acks take theirs from the
            // message they answer.
            var messageId = SequenceGenerator.Instance.NextValue();

            return CreateMessageRequest(message, errorInfo, "New", messageId, true, componentType, routingContext, messageType, messageAction, errorDetails, null);
        }

        private static SerializedRequest CreateMessageRequest(CdmMessage message, 
                                                              ErrorInfo errorInfo, 
                                                              string action, 
                                                              long messageId, 
                                                              bool logMessage, 
                                                              ComponentType componentType, 
                                                              RoutingContext routingContext = null, 
                                                              string messageType = "", 
                                                              string messageAction = "", 
                                                              List<ErrorDetail> errorDetails = null, 
                                                              bool? isValidResponse = null)
        {
            var body = new MessageBody
            {
                Action = action,
                Id = messageId,
                Environment = MigrationState.Instance.Environment,
                MigrationFramework = MigrationState.Instance.MigrationFramework,
                MigrationLogDirectory = MigrationState.Instance.MigrationLogDirectory,
                LogMessage = logMessage,
                Version = SettingsValueProvider.GetSetting(SettingsScope.Application, "VERSION", true)
            };

            // Only messages of exactly this runtime type count as typed; subclasses fall to the
            // untyped branch, whose action and type come from the caller's arguments instead of
            // the message.
            var isTypedMessage = message.GetType() == Type.GetTypeFromHandle(ReferencedTypeQHandle.GetTypeHandle());

            var fields = new MessageFields
            {
                MessageAction = isTypedMessage ? message.MessageAction : messageAction,
                Message = message,
                MessageType = isTypedMessage ? message.MessageType : messageType,
                Error = errorInfo,
                IsValid = isValidResponse.HasValue ? isValidResponse.GetValueOrDefault() : ReferenceEquals(errorInfo, InstanceHolder135.Content),
                Routing = routingContext
            };

            if (isTypedMessage)
            {
                if (componentType == ComponentType.None)
                {
                    message.Sender = InstanceHolder101.Label;
                    message.IsValid = null;
                }
                else if (componentType == ComponentType.Controller)
                {
                    message.Sender = InstanceHolder101.Label;
                    message.IsValid = MigrationState.Instance.IsValid;
                }
                else
                {
                    message.Sender = componentType.ToString();
                    message.IsValid = MigrationState.Instance.IsValid;
                }

                // Typed messages keep an id they already carry; one is built only when it is null
                // or empty.
                if (string.IsNullOrEmpty(message.MessageId))
                {
                    message.MessageId = string.Format("CDM_{0}_{1}", message.MessageType, messageId);
                }
            }
            else
            {
                if (componentType == ComponentType.None)
                {
                    message.Sender = InstanceHolder101.Label;
                    message.IsValid = null;
                }
                else
                {
                    message.Sender = componentType.ToString();
                    message.IsValid = null;
                }

                // Untyped messages always get a fresh id, overwriting any existing one; with
                // messageType "Migration" and messageId 42 it reads "CalvaDex_42". From
                // SendMessage messageType is "", giving "CDM__42".
                message.MessageId = string.Format("CDM_{0}_{1}", messageType, messageId);
                // Tracking runs only on the untyped path, so typed messages never update the
                // recorded migration ids.
                TrackMigrationMessage(messageType, messageAction, message.MessageId);
            }

            var msg = new SerializedRequest
            {
                Fields = fields,
                Body = body,
                ErrorDetails = errorDetails
            };

            return msg;
        }

        private static void TrackMigrationMessage(string messageType, string messageAction, string messageId)
        {
            // Null type or action means nothing to track; comparisons below are exact and
            // case-sensitive.
            if (messageType == null || messageAction == null) return;

            if (string.Equals(messageType, "MigrationInfo", StringComparison.InvariantCulture) &&
                string.Equals(messageAction, "Init", StringComparison.InvariantCulture))
            {
                MigrationState.Instance.MigrationInfoMessageId = messageId;
                return;
            }

            if (string.Equals(messageAction, "Start", StringComparison.InvariantCulture) &&
                string.Equals(messageType, "Migration", StringComparison.InvariantCulture))
            {
                MigrationState.Instance.MigrationMessageId = messageId;
            }
        }

        private void SendJsonMessage(string json)
        {
            var transport = GetTransport();
            // With no transport the message is dropped silently; callers are not told.
            if (transport == null) return;
            transport.Send(json);
        }
    }
}
