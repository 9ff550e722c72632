using System.Diagnostics.CodeAnalysis;
using System.Text;
using CdmMessages;

namespace CdmMessaging.Error
{
    /// <summary>
    /// Error report message. Command is "Details" and MessageID is "Error"; unlike the other
    /// messages its namespace has no In/Out level.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Details : MessageBase
    {
        private int    a_FailureCode;

        private string a_Description;

        public override System.String Command { get { return "Details"; } }

        public override System.String MessageID { get { return "Error"; } }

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

        /// <summary>True when the error ends the migration (025, control channel errors).</summary>
        public bool IsFatal { get; set; }

        /// <summary>
        /// Unlike the other message types, the output has no trailing separator after JobID.
        /// </summary>
        public override System.String ToString()
        {
            var buf = new StringBuilder();

            buf.Append("Command: ").Append(this.Command).Append(", ");
            buf.Append("MessageID: ").Append(this.MessageID).Append(", ");
            buf.Append(string.Format("FailureCode: {0}, ", this.FailureCode.ToString()));
            buf.Append("Description: ").Append(this.Description).Append(", ");
            buf.Append("Component: ").Append(this.Component).Append(", ");
            buf.Append(string.Format("NewPC: {0}, ", this.NewPC.ToString()));
            buf.Append("JobID: ").Append(this.JobID);

            return buf.ToString();
        }
    }
}
