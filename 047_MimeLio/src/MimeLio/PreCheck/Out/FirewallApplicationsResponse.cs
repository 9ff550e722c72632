/*
 * Outbound pre-check reply for firewall applications that reports a single success flag alongside
 * the inherited MessageBase fields and formats them as one log line.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.PreCheck.Out
{
    [ExcludeFromCodeCoverage]
    public class FirewallApplicationsResponse : MessageBase
    {
        public override String   Command           => "FirewallApplicationsResponse";
        public override String   MessageID            => "PreCheck";
        public          Boolean  Success           { get; set; }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append($"Command: {Command}, ");
            // MessageID is fixed per type, so the value is always "PreCheck".
            builder.Append($"MessageID: {MessageID}, ");
            builder.Append($"Component: {Component}, ");
            builder.Append($"NewPC: {NewPC}, ");
            // Success is written after the MessageBase fields rather than straight after MessageID
            // as in the close-applications reply, and the line ends with a trailing space.
            builder.Append($"Success: {Success}, ");
            builder.Append($"JobID: {JobID} ");

            return builder.ToString();
        }
    }
}
