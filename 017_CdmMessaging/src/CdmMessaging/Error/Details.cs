using System.Diagnostics.CodeAnalysis;
using System.Text;
using CdmMessages;

namespace CdmMessaging.Error
{
    /// <summary>
    /// Error report message. Sender is "Details" and Action is "Error", the reverse of the naming
    /// pattern in the other message types.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Details : MessageBase
    {
        private int    a_FailureCode;

        private string a_Description;

        public override System.String Sender { get { return "Details"; } }

        public override System.String Action { get { return "Error"; } }

        /// <summary>
        /// Defaults to 0 when never assigned.
        /// </summary>
        public int FailureCode
        {
            get { return this.a_FailureCode; }
            set { this.a_FailureCode = value; }
        }

        public string Description
        {
            get { return this.a_Description; }
            set { this.a_Description = value; }
        }

        /// <summary>
        /// Unlike the other message types, the output has no trailing separator after JobID.
        /// </summary>
        public override System.String ToString()
        {
            var buf = new StringBuilder();

            buf.Append("Command: ").Append(this.Sender).Append(", ");
            buf.Append("MessageID: ").Append(this.Action).Append(", ");
            buf.Append(string.Format("FailureCode: {0}, ", this.FailureCode.ToString()));
            buf.Append("Description: ").Append(this.Description).Append(", ");
            buf.Append("Component: ").Append(this.Component).Append(", ");
            buf.Append(string.Format("NewPC: {0}, ", this.NewPC.ToString()));
            buf.Append("JobID: ").Append(this.JobId);

            return buf.ToString();
        }
    }
}
