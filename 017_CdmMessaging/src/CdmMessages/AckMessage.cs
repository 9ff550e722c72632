using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace CdmMessaging
{
    /// <summary>
    /// The empty message of an acknowledgement envelope (MetaData.MessageType "Ack"). The header's
    /// MessageID and Command name the message being acknowledged, not this one.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class AckMessage : MessageBase
    {
        public override string Command => "Ack";

        public override string MessageID => "Ack";

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Command: " + Command + ", ");
            sb.Append("MessageID: " + MessageID + ", ");
            sb.Append("Component: " + Component + ", ");
            sb.Append(string.Format("NewPC: {0}, ", NewPC));
            sb.Append("JobID: " + JobID);
            return sb.ToString();
        }
    }
}
