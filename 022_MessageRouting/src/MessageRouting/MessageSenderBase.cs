/*
 * Serializes outgoing messages and acknowledgements to JSON and hands them to a transport that
 * derived classes supply. SendMessage, SendWithHeader and both SendAck overloads all build their
 * payload through CreateMessageRequest, which fills routing metadata from the shared
 * MigrationState singleton and also stamps Component and IsValid onto the caller's message object.
 * New messages draw a fresh id from SequenceGenerator and are reported to JobManager after
 * sending, while acks echo the caller's id and require no acknowledgement back. Untyped
 * "MigrationInfo"/"Init" and "Migration"/"Start" requests also record their generated uid as job
 * ids in MigrationState.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MessageRouting
{
    public abstract class MessageSenderBase
    {
        /// <summary>
        /// Shared by every send; NullValueHandling.Ignore drops null properties, so a request sent
        /// without errorDetails or progress has no MessageDetails or Progress key in its JSON.
        /// </summary>
        private readonly JsonSerializerSettings _settings;

        /// <summary>
        /// Called once per send, so a derived class may return a different transport each time;
        /// returning null turns that send into a silent no-op.
        /// </summary>
        protected abstract ISocketOperations GetTransport();

        protected MessageSenderBase()
        {

            _settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };


        }

        private static readonly ILogger Log = LogManager.Instance.GetLogger(ComponentName.Label);
        private static readonly Type ThisType = typeof(MessageSenderBase);

        /// <summary>
        /// Sends a "New" message that asks for an acknowledgement, then notifies JobManager with
        /// the job id, type, source, id and command of what was sent.
        /// </summary>
        public void SendMessage(
            MessageBase message, 
                              ErrorInfo errorInfo, 
                              ComponentType componentType, 
                              RoutingContext routingContext = null, 
                              List<ErrorDetail> errorDetails = null,
                              ProgressInfo progress = null)
        {
            // Empty type and action make the header's Command and MessageID fall back to the
            // message's own values.
            var messageRequest = CreateMessage(message, errorInfo, componentType, routingContext, errorDetails, "", "", progress);
            var json = JsonConvert.SerializeObject(messageRequest, Formatting.None, _settings);

            Log.DebugFormat(ThisType, "Sending {0}.{1}", messageRequest.MessageHeader.Command, messageRequest.MessageHeader.MessageID);
            SendJsonMessage(json);

            // Runs even if GetTransport returned null and nothing went out, because
            // SendJsonMessage gives no result.
            JobManager.Instance.HandleMessage(messageRequest.MessageHeader.Message.JobID,
                                              messageRequest.MetaData.MessageType,
                                              messageRequest.MetaData.Source,
                                              messageRequest.MessageHeader.MessageID,
                                              messageRequest.MessageHeader.Command);
        }

        /// <summary>
        /// isError is stored as Recovery. Status is computed by reference against
        /// NoErrorInfo.Content, so a freshly built ErrorInfo always yields Status false, even for
        /// code 0.
        /// </summary>
        public void SendWithHeader(MessageBase message, int code, string description, bool isError, ComponentType componentType)
        {
            var errorInfo = new ErrorInfo
            {
                ErrorNumber = code,
                Description = description,
                Recovery = isError
            };

            // Attaches the shared EntryListHolder.Entries list as the message details.
            SendMessage(message, errorInfo, componentType, null, EntryListHolder.Entries);
        }

        /// <summary>
        /// Acks carry an empty AckMessage, echo the caller's messageId, set AckRequired false and
        /// take Status from validationResponse.Status; unlike SendMessage they are not reported to
        /// JobManager.
        /// </summary>
        public void SendAck(AckResponse validationResponse, long messageId, string messageType, string messageAction, ComponentType componentType) 
        {
            // Checked first because validationResponse.ErrorDetails is read while the request is
            // built.
            if (validationResponse == null)
            {
                throw new ArgumentNullException(nameof(validationResponse));
            }

            var json = JsonConvert.SerializeObject(CreateMessageRequest(new AckMessage(), validationResponse.ErrorDetails, "Ack", messageId, false, componentType, null, messageType, messageAction, null, new bool?(validationResponse.Status)), Formatting.None, _settings);
            Log.TraceFormat(ThisType, "Sending ack {0}.{1}", messageType, messageAction);
            SendJsonMessage(json);
        }

        /// <summary>
        /// Same as the other ack, but the caller supplies the body message and isValid sets Status
        /// directly.
        /// </summary>
        public void SendAck(MessageBase message, ErrorInfo errorInfo, bool isValid, long messageId, string messageType, string messageAction, ComponentType componentType)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var json = JsonConvert.SerializeObject(CreateMessageRequest(message, errorInfo, "Ack", messageId, false, componentType, null, messageType, messageAction, null, new bool?(isValid)), Formatting.None, _settings);
            Log.TraceFormat(ThisType, "Sending ack {0}.{1}", messageType, messageAction);
            SendJsonMessage(json);
        }

        /// <summary>
        /// Each call consumes one sequence value, e.g. ids 41 and 42 for two consecutive
        /// SendMessage calls.
        /// </summary>
        private static SerializedRequest CreateMessage(MessageBase message, 
                                                       ErrorInfo errorInfo, 
                                                       ComponentType componentType, 
                                                       RoutingContext routingContext = null, 
                                                       List<ErrorDetail> errorDetails = null, 
                                                       string messageType = "", 
                                                       string messageAction = "",
                                                       ProgressInfo progress = null)
        {
            var messageId = SequenceGenerator.Instance.NextValue();

            return CreateMessageRequest(message, errorInfo, "New", messageId, true, componentType, routingContext, messageType, messageAction, errorDetails, null, progress);
        }

        /// <summary>
        /// Mutates the message passed in (Component, IsValid) before wrapping it, so the caller
        /// sees those changes after the send.
        /// </summary>
        private static SerializedRequest CreateMessageRequest(MessageBase message, 
                                                              ErrorInfo errorInfo, 
                                                              string action, 
                                                              long messageId, 
                                                              bool logMessage, 
                                                              ComponentType componentType, 
                                                              RoutingContext routingContext = null, 
                                                              string messageType = "", 
                                                              string messageAction = "", 
                                                              List<ErrorDetail> errorDetails = null, 
                                                              bool? isValidResponse = null,
                                                              ProgressInfo progress = null)
        {
            // 017's meta data: the CDM sends as ExpectedTarget to ExpectedSource, signed with the
            // session secret.
            var body = new MessageBody
            {
                MessageType = action,
                SequenceNumber = messageId,
                Source = MigrationState.Instance.ExpectedTarget,
                Target = MigrationState.Instance.ExpectedSource,
                SessionSignature = MigrationState.Instance.SecretGuid,
                AckRequired = logMessage,
                Version = CdmUtilities.SettingsReader.GetValue(CdmUtilities.SettingsSection.Application, "VERSION", true)
            };

            // Exact runtime type comparison: a subclass of the handle's type counts as untyped.
            var isTypedMessage = message.GetType() == Type.GetTypeFromHandle(ReferencedTypeQHandle.GetTypeHandle());

            // A message sent without a type and action of the caller's (SendMessage) names its own.
            var fields = new MessageFields
            {
                Command = isTypedMessage || string.IsNullOrEmpty(messageAction) ? message.Command : messageAction,
                Message = message,
                MessageID = isTypedMessage || string.IsNullOrEmpty(messageType) ? message.MessageID : messageType,
                ErrorDetails = errorInfo,
                Progress = progress,
                Status = isValidResponse.HasValue ? isValidResponse.GetValueOrDefault() : ReferenceEquals(errorInfo, NoErrorInfo.Content)
            };
            string messageUid = null;

            if (isTypedMessage)
            {
                // Typed messages report MigrationState's validity unless componentType is None;
                // None and Controller both use the component label.
                if (componentType == ComponentType.None)
                {
                    message.Component = ComponentName.Label;
                    message.IsValid = null;
                }
                else if (componentType == ComponentType.Controller)
                {
                    message.Component = ComponentName.Label;
                    message.IsValid = MigrationState.Instance.IsValid;
                }
                else
                {
                    message.Component = componentType.ToString();
                    message.IsValid = MigrationState.Instance.IsValid;
                }

                if (string.IsNullOrEmpty(messageUid))
                {
                    // The uid is built from the message's own MessageID and the sequence number,
                    // e.g. "CDM_Status_42" for MessageID "Status" and id 42.
                    messageUid = string.Format("CDM_{0}_{1}", message.MessageID, messageId);
                }
            }
            else
            {
                // Untyped messages never carry validity, whatever the component.
                if (componentType == ComponentType.None)
                {
                    message.Component = ComponentName.Label;
                    message.IsValid = null;
                }
                else
                {
                    message.Component = componentType.ToString();
                    message.IsValid = null;
                }

                // Untyped messages always get a fresh id, overwriting any existing one; with
                // messageType "Migration" and messageId 42 it reads "CalvaDex_42". From
                // SendMessage messageType is "", giving "CDM__42".
                messageUid = string.Format("CDM_{0}_{1}", messageType, messageId);
                // An empty messageType from SendMessage matches neither case, so only ack paths
                // with these exact strings record a job id; e.g. ("Migration", "Start", 7) stores
                // "CDM_Migration_7" as MigrationJobId.
                TrackMigrationMessage(messageType, messageAction, messageUid);
            }

            var msg = new SerializedRequest
            {
                MessageHeader = fields,
                MetaData = body,
                MessageDetails = errorDetails
            };

            return msg;
        }

        private static void TrackMigrationMessage(string messageType, string messageAction, string messageId)
        {
            // Either value null means nothing is recorded.
            if (messageType == null || messageAction == null) return;

            // Comparison is case-sensitive, so "migrationinfo" or "init" would not match.
            if (string.Equals(messageType, "MigrationInfo", StringComparison.InvariantCulture) &&
                string.Equals(messageAction, "Init", StringComparison.InvariantCulture))
            {
                MigrationState.Instance.MigrationInfoJobId = messageId;
                return;
            }

            if (string.Equals(messageAction, "Start", StringComparison.InvariantCulture) &&
                string.Equals(messageType, "Migration", StringComparison.InvariantCulture))
            {
                MigrationState.Instance.MigrationJobId = messageId;
            }
        }

        /// <summary>Hidden handle of the one message type sent as typed; not in the source, stays unset.</summary>
        private static class ReferencedTypeQHandle
        {
            private static readonly RuntimeTypeHandle Handle;
            /// <summary>
            /// The returned handle is what CreateMessageRequest resolves with
            /// Type.GetTypeFromHandle for the typed-message check.
            /// </summary>
            internal static RuntimeTypeHandle GetTypeHandle() { return Handle; }
        }

        private void SendJsonMessage(string json)
        {
            // The transport is resolved anew on every send rather than cached.
            var transport = GetTransport();
            if (transport == null) return;
            transport.Send(json);
        }
    }
}
