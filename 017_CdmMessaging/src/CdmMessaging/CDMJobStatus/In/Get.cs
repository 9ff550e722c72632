/*
 * Models the incoming CDMJobStatus query. The fixed Command and MessageID identify the message,
 * and CurrentTask carries the job being asked about. ToString puts these on one line, followed by
 * the base-class Component, NewPC and JobID.
 */
using System;
using System.Linq;
using System.Text;
using CdmMessages;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessaging.CDMJobStatus.In
{
    [ExcludeFromCodeCoverage]
    public class Get : MessageBase
    {
        public override string Command { get => "Get"; }
        public override string MessageID { get => "CDMJobStatus"; }
        /// <summary>
        /// The job asked about; the GetAck reply echoes it in its own CurrentTask.
        /// </summary>
        public string CurrentTask { get; set; }
        public override string ToString()
        {
            // Concatenating a null string adds nothing, so an unset CurrentTask or Component
            // prints as an empty value, for example "CurrentTask: , Component: , ", and ToString
            // never throws on them.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Command: " + Command + ", ");
            stringBuilder.Append("MessageID: " + MessageID + ", ");
            stringBuilder.Append("CurrentTask: " + CurrentTask + ", ");
            stringBuilder.Append("Component: " + Component + ", ");
            stringBuilder.Append($"NewPC: {NewPC}, ");
            stringBuilder.Append("JobID: " + JobID);
            return stringBuilder.ToString();
        }
    }
}
