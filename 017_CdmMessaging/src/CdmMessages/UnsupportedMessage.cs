namespace CdmMessages
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using CdmMessaging;

    /// <summary>
    /// Stands for a message type with no known mapping. Command and MessageID throw, so code that
    /// routes by them must check for this type first.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class UnsupportedMessage : MessageBase
    {
        public UnsupportedMessage()
            : base()
        {
        }

        public override System.String Command
        {
            // Throws on every read; ToString deliberately avoids these members.
            get { throw new MissingMemberException(); }
        }

        public override System.String MessageID
        {
            get { throw new MissingMemberException(); }
        }

        /// <summary>
        /// Writes only the inherited fields, in reverse order from the other types, and ends with a
        /// space rather than ", ".
        /// </summary>
        public override System.String ToString()
        {
            var buf = new StringBuilder();

            buf.Append("JobID: ").Append(this.JobID).Append(", ");
            buf.Append(string.Format("NewPC: {0}, ", this.NewPC.ToString()));
            buf.Append("Component: ").Append(this.Component).Append(" ");

            return buf.ToString();
        }
    }
}
