using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MessageRouting
{
    /// <summary>Converts the CDM messages handled by the service into their typed message objects.</summary>
    public sealed class ReceivedMessageParser
    {
        private readonly bool _isReceivedMessage;

        /// <summary>ctor</summary>
        public ReceivedMessageParser(bool isReceived)
        {
            _isReceivedMessage = isReceived;
        }

        static readonly ILogger LOGGER = LogManager.Instance.GetLogger(null);
        static readonly Type CLASS_TYPE = typeof(ReceivedMessageParser);

        #region prop

        /// <summary>Message received/sent bool.</summary>
        /// <value>Does the type come from received message</value>
        public bool IsReceivedMessage { get { return _isReceivedMessage; } }

        #endregion

        #region public

        /// <summary>Converts message into its CDM type.</summary>
        public string ProcessMessage(Dictionary<object, object> responseMessage)
        {
            MessageBase message = null;

            string messageID = DictionaryExtensions.GetValue(responseMessage, "MessageHeader.MessageID") as string;
            string commandType = DictionaryExtensions.GetValue(responseMessage, "MessageHeader.Command") as string;
            string msgType = DictionaryExtensions.GetValue(responseMessage, "MetaData.MessageType") as string;
            string apiComponent = DictionaryExtensions.GetValue(responseMessage, "MessageHeader.Message.Component") as string;

            // Type lookup and parsing errors from this call are not caught and reach the caller.
            // Only a failure while turning the built message into JSON yields an empty string.
            message = ConstructMessageModel(responseMessage, messageID, commandType, apiComponent, msgType);

            try
            {
                // returns the message object JSON string.
                return message.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>Returns the destination api type</summary>
        private Type GetComponentType(string apiComponent, string apiCommand, string apiObject, string msgType)
        {
            Type apiType = null;
            // An ack message always maps to the single ack type, whatever its component or
            // command. The received/sent flag only decides the type for other messages.
            if (String.Equals(msgType, "ack", StringComparison.InvariantCultureIgnoreCase))
            {
                apiType = GetAckType();
            }
            else if (IsReceivedMessage)
            {
                apiType = GetReceivedType(apiComponent, apiCommand, apiObject);
            }
            else
            {
                apiType = GetSendType(apiComponent, apiCommand, apiObject);
            }

            return apiType;
        }

        /// <summary>Creates Destination message type</summary>
        /// <param name="responseMessage">message from which to create the object.</param>
        /// <param name="apiComponent">api component</param>
        /// <param name="apiCommand">api command</param>
        /// <param name="apiObject">api object</param>
        /// <param name="msgType">message type</param>
        /// <returns>Instance of the API message.</returns>
        private MessageBase ConstructMessageModel(
            Dictionary<object, object> responseMessage, string apiComponent, string apiCommand, string apiObject, string msgType)
        {
            // The inner message must be a Dictionary<object, object>, or the cast throws. It goes
            // through JSON so the typed object can be filled from a JObject.
            dynamic innerMsg = JObject.Parse(DictionaryExtensions.ToJson((Dictionary<object, object>)DictionaryExtensions.GetValue(responseMessage, "MessageHeader.Message")));
            Type respType = GetComponentType(apiComponent, apiCommand, apiObject, msgType);
            // This check keeps a resolved type that is not a MessageBase from being built and
            // returned.
            if (respType == null || !typeof(MessageBase).IsAssignableFrom(respType))
            {
                throw new TypeLoadException("Message type is not a CDM message: " + respType);
            }

            // The call is dynamic, so JObject.ToObject(Type) is bound at run time.
            return innerMsg.ToObject(respType);
        }

        /// <summary>Gets the IN type</summary>
        private Type GetReceivedType(string apiComponent, string apiCommand, string apiObject)
        {
            EnsureTypeNamePart(apiComponent);
            EnsureTypeNamePart(apiCommand);
            EnsureTypeNamePart(apiObject);
            // From the name map: object "Migration", component "A" and command "B" give
            // "MimeLio.A.In.B, MimeLio"; object "" gives "CdmMessaging.A.In.B, CdmMessaging".
            string typeName = MessageNames.TypeName(apiObject, apiComponent, "In", apiCommand);
            LOGGER.FormatInfo(CLASS_TYPE, "Looking for message type {0}", typeName);

            // With throwOnError true, a missing type or assembly throws instead of returning null.
            return System.Type.GetType(typeName, true);
        }

        /// <summary>Gets the Out Type</summary>
        private Type GetSendType(string apiComponent, string apiCommand, string apiObject)
        {
            EnsureTypeNamePart(apiComponent);
            EnsureTypeNamePart(apiCommand);
            EnsureTypeNamePart(apiObject);
            // This is an ordinal, case-sensitive match. Error/Details resolves outside the
            // per-object assembly and has no Out namespace.
            if (String.Equals(apiComponent, "Error"))
            {
                if (String.Equals(apiCommand, "Details"))
                {
                    return System.Type.GetType("CdmMessaging." + apiComponent + "." + apiCommand + ", CdmMessaging", true);
                }
            }

            string typeName = MessageNames.TypeName(apiObject, apiComponent, "Out", apiCommand);
            return Type.GetType(typeName, true);
        }

        /// <summary>Gets the ACK Type</summary>
        private Type GetAckType()
        {
            return Type.GetType(MessageNames.AckTypeName, true);
        }

        /// <summary>Rejects type name parts that contain type name syntax characters.</summary>
        private static void EnsureTypeNamePart(string part)
        {
            // These characters carry meaning in assembly-qualified type names. Rejecting them
            // keeps each part within the built name pattern. A null part is let through.
            if (part != null && part.IndexOfAny(new[] { ',', '[', ']', '+', '&', '*', '\\', '`', '=' }) >= 0)
            {
                throw new TypeLoadException("Invalid message type name part: " + part);
            }
        }
        #endregion
    }
}
