/*
 * Inbound pre-check request for firewall applications with no fields of its own; ToString lists
 * its fixed Command and MessageID, then the MessageBase fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.PreCheck.In
{
    [ExcludeFromCodeCoverage]
    public class FirewallApplications : MessageBase    
    {
        public override String Command           => "FirewallApplications";
        public override String MessageID            => "PreCheck";
        
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append($"Command: {Command}, ");
            builder.Append($"MessageID: {MessageID}, ");
            builder.Append($"Component: {Component}, ");
            builder.Append($"NewPC: {NewPC}, ");
            // The returned text ends with a space after JobID.
            builder.Append($"JobID: {JobID} ");

            return builder.ToString();
        }
    }
}
