/*
 * Outbound pre-check reply to a close-applications request, reporting whether it succeeded and
 * which applications are involved; both payload properties are virtual so a subclass can override
 * them, and ToString formats them with the inherited MessageBase fields as one line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.PreCheck.Out
{
    [ExcludeFromCodeCoverage]
    public class CloseApplicationsResponse : MessageBase
    {
        /// <summary>
        /// Command and MessageID are fixed per type, so every instance reports the same pair.
        /// </summary>
        public override String   Command            => "CloseApplicationsResponse";
        public override String   MessageID             => "PreCheck";
        public virtual  Boolean  Success            { get; set; }
        public virtual  List<String> Applications      { get; set; }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            string        applications;

            // Null and empty lists both print as nothing, and a list of a and b prints as a,b,
            // joined with a bare comma.
            if (Applications == null)
            {
                applications = String.Empty;
            }
            else
            {
                applications = String.Join(",", Applications);
            }

            builder.Append($"Command: {Command}, ");
            // MessageID is fixed per type, so this line always shows "PreCheck".
            builder.Append($"MessageID: {MessageID}, ");
            // Success is a plain bool, so it always prints True or False and reads False on a new
            // instance.
            builder.Append($"Success: {Success}, ");
            builder.Append($"Applications: {applications??"null"}, ");
            builder.Append($"Component: {Component}, ");
            builder.Append($"NewPC: {NewPC}, ");
            builder.Append($"JobID: {JobID}");
            
            return builder.ToString();            
        }
    }
}
