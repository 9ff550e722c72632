using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;
using Newtonsoft.Json;

namespace MimeLio.Pairing.Out
{
    /// <summary>
    /// Display verification code
    /// </summary>
    [ExcludeFromCodeCoverage] 
    public class VerificationCodeDisplay : MessageBase
    {
        #region Fields
        /// <summary>
        /// Null until assigned; no length or format check is made here.
        /// </summary>
        private string verificationCode;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the <seealso cref="VerificationCodeDisplay"/> command.
        /// </summary>
        public VerificationCodeDisplay()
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
                // The command name follows the class name through nameof; renaming the class
                // changes it on the wire.
                return nameof(VerificationCodeDisplay);
            }
        }

        /// <summary>
        /// Message identifier of the command/event.
        /// </summary>
        public override string MessageID
        {
            get
            {
                // Shares the "Pairing" identifier with the other pairing messages.
                return nameof(Pairing);
            }
        }

        /// <summary>
        /// Verification code to display.
        /// </summary>
        public virtual string VerificationCode
        {
            get
            {
                return this.verificationCode;
            }
            set
            {
                this.verificationCode = value;
            }
        }

        /// <summary>
        /// Detailed representation of the message.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuild = new StringBuilder();
            stringBuild = stringBuild.Append("Command: " + Command + ", ");
            stringBuild = stringBuild.Append("MessageID: " + MessageID + ", ");
            // The code sits between "<#" and "#>" markers in the summary, so an empty code shows
            // as "<##>" and stays distinguishable from a missing field.
            stringBuild = stringBuild.Append("VerificationCode: <#" + VerificationCode + "#>, ");
            stringBuild = stringBuild.Append("Component: " + this.Component + ", ");
            stringBuild = stringBuild.Append(string.Format("NewPC: {0}, ", this.NewPC));
            stringBuild = stringBuild.Append("JobID: " + this.JobID);
            return stringBuild.ToString();
        }
        #endregion
    }
}
