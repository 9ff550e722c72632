using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;
using Newtonsoft.Json;

namespace MimeLio.Pairing.Out
{
    /// <summary>
    /// Confirmation message of pairing.
    /// </summary>
    [ExcludeFromCodeCoverage] 
    public class Confirmation : MessageBase
    {
        #region Fields
        /// <summary>
        /// These fields start at the CLR defaults (false, 0, null) until set, so an unset
        /// confirmation reads as a failed pairing with zero attempts.
        /// </summary>
        private bool pairingStatus;
        private int numberOfAttempts;
        /// <summary>
        /// Held as a long so large delays fit; the unit is seconds as the name states, e.g. 90
        /// means a minute and a half.
        /// </summary>
        private long retryDelayInSeconds;
        private string hostnameOfPairedPC;
        private string modelOfPairedPC;
        /// <summary>
        /// FailureCode defaults to 0 and is printed by ToString whether or not pairing failed.
        /// </summary>
        private int failureCode;
        private string details;
        private string pairedCode;
        /// <summary>
        /// May stay null; nothing here creates an empty list, so readers must check before
        /// enumerating.
        /// </summary>
        private List<string> antivirusList;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the <seealso cref="Confirmation"/> command.
        /// </summary>
        public Confirmation()
            : base()
        {
        }
        #endregion

        #region Member(s)        
        /// <summary>
        /// Command name.
        /// </summary>
        /// <returns>Returns the name of the command.</returns>
        public override string Command
        {
            get
            {
                // Bound to the class name through nameof, so a rename of Confirmation renames the
                // command as well.
                return nameof(Confirmation);
            }
        }

        /// <summary>
        /// Message identifier of the command/event.
        /// </summary>
        public override string MessageID
        {
            get
            {
                // All pairing messages, in either direction, return "Pairing" here; the Command
                // value is what tells them apart.
                return nameof(Pairing);
            }
        }

        /// <summary>
        /// Paired succeeds or fails.
        /// </summary>
        public virtual bool PairingStatus
        {
            get
            {
                return this.pairingStatus;
            }
            set
            {
                this.pairingStatus = value;
            }
        }

        /// <summary>
        /// Number of Attempts tried.
        /// </summary>
        public int NumberOfAttempts
        {
            get
            {
                return this.numberOfAttempts;
            }
            set
            {
                this.numberOfAttempts = value;
            }
        }

        /// <summary>
        /// This is the retry interval.
        /// </summary>
        public long RetryDelayInSeconds
        {
            get
            {
                return this.retryDelayInSeconds;
            }
            set
            {
                this.retryDelayInSeconds = value;
            }
        }

        /// <summary>
        /// Hostname of target PC.
        /// </summary>
        public virtual string HostnameOfPairedPC
        {
            get
            {
                return this.hostnameOfPairedPC;
            }
            set
            {
                this.hostnameOfPairedPC = value;
            }
        }

        /// <summary>
        /// Model of target PC.
        /// </summary>
        public virtual string ModelOfPairedPC
        {
            get
            {
                return this.modelOfPairedPC;
            }
            set
            {
                this.modelOfPairedPC = value;
            }
        }

        /// <summary>
        /// Failure code when pairing failed.
        /// </summary>
        public virtual int FailureCode
        {
            get
            {
                return this.failureCode;
            }
            set
            {
                this.failureCode = value;
            }
        }

        /// <summary>
        /// Failure details.
        /// </summary>
        public string Details
        {
            get { return details; }
            set { details = value; }
        }

        /// <summary>
        /// Paired code if pairing succeeded.
        /// </summary>
        public string PairedCode
        {
            get { return pairedCode; }
            set { pairedCode = value; }
        }

        /// <summary>
        /// List of antivirus installed on source machine.
        /// </summary>
        public List<string> AntivirusList
        {
            // Returns the stored list itself, so changes made by a caller show up in this message.
            get { return antivirusList; }
            set { antivirusList = value; }
        }

        /// <summary>Migration components offered when no device was found (025).</summary>
        public List<string> ComponentList { get; set; }

        /// <summary>Vendor and session id of the paired PC (025).</summary>
        public string Vendor { get; set; }

        public string Sid { get; set; }

        /// <summary>
        /// Detailed representation of the message.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuild = new StringBuilder();
            stringBuild = stringBuild.Append("Command: " + Command + ", ");
            stringBuild = stringBuild.Append("MessageID: " + MessageID + ", ");
            // HostnameOfPairedPC, ModelOfPairedPC, PairedCode and AntivirusList are not part of
            // this summary, so they never show in logs built from it.
            stringBuild = stringBuild.Append(string.Format("PairingStatus: {0}, ", this.PairingStatus));
            stringBuild = stringBuild.Append(string.Format("NumberOfAttempts: {0}, ", this.NumberOfAttempts));
            stringBuild = stringBuild.Append(string.Format("RetryDelayInSeconds: {0}, ", this.RetryDelayInSeconds));
            stringBuild = stringBuild.Append(string.Format("FailureCode: {0}, ", this.FailureCode));
            // A null Details appends as "Details: , " without throwing.
            stringBuild = stringBuild.Append("Details: " + Details + ", ");
            stringBuild = stringBuild.Append("Component: " + this.Component + ", ");
            stringBuild = stringBuild.Append(string.Format("NewPC: {0}, ", this.NewPC));
            stringBuild = stringBuild.Append("JobID: " + this.JobID);
            return stringBuild.ToString();
        }
        #endregion
    }
}
