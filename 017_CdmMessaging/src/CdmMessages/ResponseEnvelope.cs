/*
 * Carries the header of a response: the message identifier and command, a MessageBase payload,
 * error and progress details, and a nullable status. ToString prints each field separated by
 * commas. It writes null for absent nested objects and uses their own ToString otherwise.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using CdmMessaging;

namespace CdmMessages
{
    [ExcludeFromCodeCoverage]
    public sealed class ResponseEnvelope
    {
        public string MessageID { get; set; }
        public string Command { get; set; }
        public MessageBase Message { get; set; }
        public ErrorInfo ErrorDetails { get; set; }
        public bool? Status { get; set; }
        public ProgressInfo Progress { get; set; }


        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Command: ").Append(Command).Append(", ");
            stringBuilder.Append("MessageID: ").Append(MessageID).Append(", ");
            // Message is typed as MessageBase, so the payload's own override, such as the
            // Terminate message's, decides this text.
            stringBuilder.Append("Message: ").Append((Message == null) ? "null" : Message.ToString()).Append(", ");
            stringBuilder.Append("ErrorDetails: ").Append((ErrorDetails == null) ? "null" : ErrorDetails.ToString()).Append(", ");
            stringBuilder.Append(string.Format("Status: {0} ",Status));
            stringBuilder.Append("Progress: ").Append((Progress == null) ? "null" : Progress.ToString()).Append(" ");
            return stringBuilder.ToString();
        }
    }
}
