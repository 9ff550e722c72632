/*
 * Checks a request received by the client, held as a dictionary of dotted keys such as
 * MessageHeader.Command and MetaData.Source, before it is handled. ValidateRequest runs its checks
 * in a fixed order and stops at the first failure. Each failure is logged and answered with a
 * negative AckResponse through ConnectionStatusNotifier, carrying an error number for that check.
 * SendValidationFailureResponse builds that ack and uses TryGetComponent to turn the command
 * string into a ComponentType, falling back to Controller. The expected version, secret GUID,
 * source and target come from the settings reader and the MigrationState singleton.
 */
using System;
using System.Collections.Generic;
using CdmController.Utils;
using MessageRouting;
using Utilities = CdmController.Utils.Utilities;

namespace CdmController.Client.Validators
{
    /// <summary>
    /// This class is responsible for validating message received by client
    /// </summary>
    public static class ClientMessageValidator
    {
        #region Private Variables

        private static readonly ILogger Logger = LogManager.Instance.GetLogger(ComponentName.Label);
        private static readonly Type ClassName = typeof(ClientMessageValidator);
        #endregion

        #region Validation

        /// <summary>
        /// Validate incoming request against defined rules.
        /// </summary>
        /// <param name="dictionary"></param>
        public static bool ValidateRequest(Dictionary<object, object> dictionary)
        {
            // A null dictionary returns false without sending any ack, as there is no message ID
            // or command to answer.
            if (dictionary == null)
            {
                Logger.Fatal(ClassName, "Request is null or empty.");
                return false;
            }
            Logger.Debug(ClassName, "Processing message validation");
            var incomingMessageCommand = Utilities.GetStringValue(dictionary.GetValue("MessageHeader.Command"));
            var incomingMessageId = Utilities.GetStringValue(dictionary.GetValue("MessageHeader.MessageID"));
            var sourceName = Utilities.GetStringValue(dictionary.GetValue("MetaData.Version"));
            // Reads the same key as incomingMessageCommand; this copy is passed on as the
            // component name used to route the ack.
            var command = Utilities.GetStringValue(dictionary.GetValue("MessageHeader.Command"));
            long sequenceNumber;
            // Runs before the other checks so that their acks can echo the parsed number; this
            // failure's ack carries sequence 0. Example: "42" yields 42, while "4.2" or a
            // non-numeric value fails.
            if (!long.TryParse(Convert.ToString(dictionary.GetValue("MetaData.SequenceNumber")), out sequenceNumber))
            {
                Logger.Error(ClassName, "Request contain invalid sequence number.");
                SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2552, 0, command);
                return false;
            }
            // An empty or missing version skips this check, and only a present value must equal
            // the VERSION application setting. Error 2552 is shared with the sequence-number
            // failure.
            if (!string.IsNullOrWhiteSpace(sourceName))
            {
                if (sourceName != CdmUtilities.SettingsReader.GetValue(CdmUtilities.SettingsSection.Application, "VERSION", true))
                {
                    Logger.Error(ClassName, "Request contain invalid Version.");
                    SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2552, sequenceNumber, command);
                    return false;
                }
            }

            sourceName = Utilities.GetStringValue(dictionary.GetValue("MetaData.SessionSignature"));
            // The condition reduces to "empty or not equal", so a whitespace-only signature fails;
            // the comparison is ordinal and case-sensitive. Source (2550) and target (2551) below
            // follow the same rule against MigrationState.
            if ((string.IsNullOrWhiteSpace(sourceName)) || (!string.IsNullOrWhiteSpace(sourceName) && sourceName != MigrationState.Instance.SecretGuid))
            {
                Logger.Error(ClassName, "Request contain invalid Secret GUID.");
                SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2553, sequenceNumber, command);
                return false;
            }

            sourceName = Utilities.GetStringValue(dictionary.GetValue("MetaData.Source"));
            if ((string.IsNullOrWhiteSpace(sourceName)) || (!string.IsNullOrWhiteSpace(sourceName) && sourceName != MigrationState.Instance.ExpectedSource))
            {
                Logger.Error(ClassName, "Request contain invalid Source.");
                SendValidationFailureResponse(incomingMessageId, incomingMessageCommand, 2550, sequenceNumber, command);
                return false;
            }

            sourceName = Utilities.GetStringValue(dictionary.GetValue("MetaData.Target"));
            if ((string.IsNullOrWhiteSpace(sourceName)) || (!string.IsNullOrWhiteSpace(sourceName) && sourceName != MigrationState.Instance.ExpectedTarget))
            {
                Logger.Error(ClassName, "Request contain invalid Target.");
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
            Logger.Info(ClassName, "Fetching component");
            ComponentType? componentType;
            // componentType is always assigned. It is null only when the command is non-empty and
            // not a ComponentType name, and the ?? below then sends the ack as Controller.
            TryGetComponent(component, out componentType);
            Logger.Info(ClassName, "Sending ack with validation failure");
            ConnectionStatusNotifier.Instance.SendAck(new AckResponse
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
            // Enum.TryParse here is case-sensitive, and it also accepts a numeric string, even one
            // that matches no defined member.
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
