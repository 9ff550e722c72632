using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.Migration.In
{
    /// <summary>
    /// Incoming request to stop a migration; it shares the MessageID "Migration" with Report and
    /// differs only by Command.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Stop : MessageBase
    {
        public Stop()
        {
        }

        public override string Command
        {
            get
            {
                return "Stop";
            }
        }

        public override string MessageID
        {
            get
            {
                return "Migration";
            }
        }

        /// <summary>
        /// Overrides the toString to create our own on
        /// </summary>
        public override string ToString()
        {
            // Same layout as Report but with no MigrationId field, since this message carries
            // none.
            StringBuilder sb = new StringBuilder();
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("MessageID: " + this.MessageID + ", ");
            sb.Append("Component: " + this.Component + ", ");
            sb.Append(string.Format("NewPC: {0}, ", this.NewPC));
            sb.Append("JobID: " + this.JobID);

            return sb.ToString();
        }
    }
}
