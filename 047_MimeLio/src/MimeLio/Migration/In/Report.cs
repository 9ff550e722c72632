using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.Migration.In
{
    /// <summary>
    /// Incoming request for a migration report; Command and MessageID are fixed, so a receiver can
    /// tell it apart from Stop only by Command.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Report : MessageBase
    {
        public Report()
        {
        }

        public override string Command
        {
            get
            {
                return "Report";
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
        /// Identifies which migration the report is for; nothing here checks it, so null is passed
        /// on as is.
        /// </summary>
        private string _migrationID;
        public string MigrationId
        {
            get
            {
                return this._migrationID;
            }
            set
            {
                this._migrationID = value;
            }
        }

        /// <summary>
        /// Overrides the toString to create our own on
        /// </summary>
        public override string ToString()
        {
            // Field order is fixed; a null MigrationId or Component prints as an empty value, not
            // "null".
            StringBuilder sb = new StringBuilder();
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("MessageID: " + this.MessageID + ", ");
            sb.Append("MigrationId: " + this.MigrationId + ", ");
            sb.Append("Component: " + this.Component + ", ");
            sb.Append(string.Format("NewPC: {0}, ", this.NewPC));
            sb.Append("JobID: " + this.JobID);

            return sb.ToString();
        }
    }
}
