/*
 * Outgoing battery report built on MessageBase: its Command and MessageID are fixed strings, while
 * the details text, failure code and battery flag are set by the sender before the message goes
 * out. ToString lists these fields followed by the inherited Component, NewPC and JobID.
 */
namespace CdmMessaging.Battery.Out
{
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using CdmMessages;

    /// <summary>
    /// Outgoing battery report; its Command is "Status" and its MessageID is "Battery".
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Status : MessageBase
    {
        /// <summary>
        /// Until assigned, Details is null, FailureCode is 0 and BatteryStatus is false; nothing in
        /// this class validates the values set.
        /// </summary>
        private string a_Details;

        private int a_FailureCode;

        private bool a_BatteryStatus;

        public Status()
            : base()
        {
        }

        public override System.String Command { get { return "Status"; } }

        public override System.String MessageID { get { return "Battery"; } }

        public string Details
        {
            get { return this.a_Details; }
            set { this.a_Details = value; }
        }

        public int FailureCode
        {
            get { return this.a_FailureCode; }
            set { this.a_FailureCode = value; }
        }

        public bool BatteryStatus
        {
            get { return this.a_BatteryStatus; }
            set { this.a_BatteryStatus = value; }
        }

        /// <summary>True when the power status itself could not be read (025's battery worker).</summary>
        public bool IsStatusFetchFailure { get; set; }

        /// <summary>
        /// IsStatusFetchFailure is not written out, so two reports that differ only in that flag
        /// print the same text.
        /// </summary>
        public override System.String ToString()
        {
            var buf = new StringBuilder();

            buf.Append("Command: ").Append(this.Command).Append(", ");
            buf.Append("MessageID: ").Append(this.MessageID).Append(", ");
            buf.Append("Details: ").Append(this.Details).Append(", ");
            buf.Append(string.Format("FailureCode: {0}, ", this.FailureCode.ToString()));
            buf.Append(string.Format("BatteryStatus: {0}, ", this.BatteryStatus.ToString()));
            buf.Append("Component: ").Append(this.Component).Append(", ");
            buf.Append(string.Format("NewPC: {0}, ", this.NewPC.ToString()));
            // JobID is followed by a trailing ", ", as in CDMAck, whereas the error Details
            // message ends its text at JobID.
            buf.Append("JobID: ").Append(this.JobID).Append(", ");

            return buf.ToString();
        }
    }
}
