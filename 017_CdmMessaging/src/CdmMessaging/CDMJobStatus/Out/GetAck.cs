/*
 * Models the outgoing CDMJobStatus reply. It carries the same fixed Command and MessageID as the
 * query, plus CurrentTask and JobStatus. ToString lists these first, then the base-class
 * Component, NewPC and JobID, on one comma-separated line.
 */
using System;
using System.Linq;
using System.Text;
using CdmMessages;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessaging.CDMJobStatus.Out
{
    /// <summary>
    /// This reply shares its Command and MessageID with the incoming Get query; only the added task and
    /// status fields tell them apart.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GetAck : MessageBase
    {
        /// <summary>
        /// These are plain backing fields with no checks in their properties, so null or any text
        /// is stored and printed exactly as given.
        /// </summary>
        private string _CurrentTask;
        private string _JobStatus;
        public override string Command { get => "Get"; }
        public override string MessageID { get => "CDMJobStatus"; }
        public string CurrentTask { get => _CurrentTask; set => _CurrentTask = value; }
        public string JobStatus { get => _JobStatus; set => _JobStatus = value; }

        public override string ToString()
        {
            // The labels follow the property order, with JobStatus directly after CurrentTask; for
            // example, CurrentTask "T1" with JobStatus unset gives "CurrentTask: T1, JobStatus: ,
            // ".
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Command: " + Command + ", ");
            stringBuilder.Append("MessageID: " + MessageID + ", ");
            stringBuilder.Append("CurrentTask: " + CurrentTask + ", ");
            stringBuilder.Append("JobStatus: " + JobStatus + ", ");
            stringBuilder.Append("Component: " + Component + ", ");
            stringBuilder.Append($"NewPC: {NewPC}, ");
            stringBuilder.Append("JobID: " + JobID);
            return stringBuilder.ToString();
        }
    }
}
