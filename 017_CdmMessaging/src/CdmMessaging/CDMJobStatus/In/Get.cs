using System;
using System.Linq;
using System.Text;
using CdmMessages;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessaging.CDMJobStatus.In
{
    /// <summary>
    /// The query carries no fields of its own and prints only its identifiers and the shared base
    /// fields.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Get : MessageBase
    {
        /// <summary>
        /// These values match those of the GetAck reply, so text output alone identifies the pair
        /// by its extra fields.
        /// </summary>
        public override string Sender { get => "Get"; }
        public override string Action { get => "CDMJobStatus"; }
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Command: " + Sender + ", ");
            stringBuilder.Append("MessageID: " + Action + ", ");
            stringBuilder.Append("Component: " + Component + ", ");
            stringBuilder.Append($"NewPC: {NewPC}, ");
            stringBuilder.Append("JobID: " + JobID);
            return stringBuilder.ToString();
        }
    }
}
