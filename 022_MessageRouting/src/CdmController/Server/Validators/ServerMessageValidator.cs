/*
 * Validates a request arriving on the server side, read from a dictionary of dotted keys. It uses
 * the same checks, order and error numbers as the client validator but sends negative acks through
 * EventForwarder. ValidateRequest returns false at the first failing check.
 * SendValidationFailureResponse wraps the error number in an AckResponse, and TryGetComponent maps
 * the command string onto a ComponentType, with Controller as the fallback. The expected values
 * come from the VERSION application setting and from MigrationState, and both are read on every
 * call.
 */
using System;
using System.Collections.Generic;
using CdmController.Utils;
using MessageRouting;
using Utilities = CdmController.Utils.Utilities;

namespace CdmController.Server.Validators
{
    /// <summary>
    /// This class is responsible for validating incoming requests.
    /// </summary>
    public static class ServerMessageValidator
    {
        #region Private Variables

        private static readonly ILogger Logger = LogManager.Instance.GetLogger(ComponentName.Label);
        private static readonly Type ClassName = typeof(ServerMessageValidator);
        #endregion

        #region Validation

        /// <summary>
        /// Validate incoming request against defined rules.
        /// </summary>
        /// <param name="dictionary"></param>
        public static bool ValidateRequest(Dictionary<object, object> dictionary)
        {
            // Null input is logged at Info level and rejected with no ack, since nothing
            // identifies the message.
            if (dictionary == null)
            {
                Logger.Info(ClassName, "Request is null or empty.");
                return false;
            }
            Logger.Debug(ClassName, "Processing message validation");
            var incomingMessageCommand = Utilities.GetStringValue(dictionary.GetValue("MessageHeader.Command"));
            var incomingMessageId = Utilities.GetStringValue(dictionary.GetValue("MessageHeader.MessageID"));
            var sourceName = Utilities.GetStringValue(dictionary.GetValue("MetaData.Version"));
            // Same key as incomingMessageCommand; it serves as the component name when routing a
            // failure ack.
            var command = Utilities.GetStringValue(dictionary.GetValue("MessageHeader.Command"));
            long sequenceNumber;
            // Parsed first so that later failures can echo it; a value that does not parse as a
            // long is acked with sequence 0.
            if (!long.TryParse(Convert.ToString(dictionary.GetValue("MetaData.SequenceNumber")), out sequenceNumber))
            {
                Logger.Error(ClassName, "Request contain invalid sequence number.");
                SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2552, 0, command);
                return false;
            }
            // The version is optional: when absent it passes, and when present it must match
            // VERSION exactly. Its failure reuses error 2552.
            if (!string.IsNullOrWhiteSpace(sourceName))
            {
                if (sourceName != CdmUtilities.SettingsReader.GetValue(CdmUtilities.SettingsSection.Application, "VERSION", true))
                {
                    Logger.Debug(ClassName, "Request contain invalid version.");
                    SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2552, sequenceNumber, command);
                    return false;
                }
            }

            sourceName = Utilities.GetStringValue(dictionary.GetValue("MetaData.SessionSignature"));
            // A blank signature fails, and so does any value not equal (ordinal, case-sensitive)
            // to MigrationState.SecretGuid. The source and target checks below repeat this pattern
            // with errors 2550 and 2551.
            if ((string.IsNullOrWhiteSpace(sourceName)) || (!string.IsNullOrWhiteSpace(sourceName) && sourceName != MigrationState.Instance.SecretGuid))
            {
                Logger.Debug(ClassName, "Request contain invalid secret GUID.");
                SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2553, sequenceNumber, command);
                return false;
            }

            sourceName = Utilities.GetStringValue(dictionary.GetValue("MetaData.Source"));
            if ((string.IsNullOrWhiteSpace(sourceName)) || (!string.IsNullOrWhiteSpace(sourceName) && sourceName != MigrationState.Instance.ExpectedSource))
            {
                // Mismatches here and in the neighbouring checks are logged at Debug level, not
                // Error.
                Logger.Debug(ClassName, "Request contain invalid Source.");
                SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2550, sequenceNumber, command);
                return false;
            }

            sourceName = Utilities.GetStringValue(dictionary.GetValue("MetaData.Target"));
            if ((string.IsNullOrWhiteSpace(sourceName)) || (!string.IsNullOrWhiteSpace(sourceName) && sourceName != MigrationState.Instance.ExpectedTarget))
            {
                Logger.Debug(ClassName, "Request contain invalid Target.");
                SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2551, sequenceNumber, command);
                return false;
            }
            Logger.Debug(ClassName, "Completed message validation");
            return true;
        }

        /// <summary>
        /// Send validation failure response.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="messageId"></param>
        /// <param name="errorNumber"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="component"></param>
        private static void SendValidationFailureResponse(string messageId, string command, int errorNumber, long sequenceNumber, string component)
        {
            ComponentType? componentType;
            // A null result comes only from a non-empty command that is not a ComponentType name;
            // the ?? then routes the ack to Controller, as an empty command does.
            TryGetComponent(component, out componentType);
            EventForwarder.Instance.SendAck(new AckResponse
            {
                Status = false,
                ErrorDetails = new ErrorInfo
                {
                    Description = "Validation Failure",
                    ErrorNumber = errorNumber,
                    Recovery = false
                }
            }, sequenceNumber, messageId, command, componentType ?? ComponentType.Controller);
        }

        /// <summary>
        /// Fetch component from string value
        /// </summary>
        /// <param name="component"></param>
        /// <param name="componentType"></param>
        private static void TryGetComponent(string component, out ComponentType? componentType)
        {
            if (string.IsNullOrWhiteSpace(component))
            {
                componentType = ComponentType.Controller;
                return;
            }
            ComponentType type;
            // Matching is case-sensitive, and numeric strings parse even when no member has that
            // value.
            if (Enum.TryParse(component, out type))
            {
                componentType = type;
                return;
            }
            componentType = null;
        }
        #endregion
    }
}
