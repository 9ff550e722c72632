using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;
using Newtonsoft.Json;

namespace MimeLio.Pairing.Out
{
    /// <summary>
    /// Verification Code Request
    /// </summary>
    [ExcludeFromCodeCoverage] 
    public class VerificationCodeRequest : MessageBase
    {
        #region Fields
        /// <summary>
        /// Defaults to 0 when not set; no range is enforced here.
        /// </summary>
        private int verificationCodeLength;
        /// <summary>
        /// Kept as a plain string and never compiled here, so a malformed pattern is only noticed
        /// by whoever applies it.
        /// </summary>
        private string validationRegEx;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the <seealso cref="VerificationCodeRequest"/> command.
        /// </summary>
        public VerificationCodeRequest()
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
                // Tied to the class name through nameof, so renaming the class changes the
                // command.
                return nameof(VerificationCodeRequest);
            }
        }

        /// <summary>
        /// Message identifier of the command/event.
        /// </summary>
        public override string MessageID
        {
            get
            {
                // Uses the shared "Pairing" identifier, like the other pairing messages.
                return nameof(Pairing);
            }
        }

        /// <summary>
        /// Verification code length.
        /// </summary>
        public int VerificationCodeLength
        {
            get
            {
                return this.verificationCodeLength;
            }
            set
            {
                this.verificationCodeLength = value;
            }
        }

        /// <summary>
        /// Regular expression to validate code.
        /// </summary>
        public string ValidationRegEx
        {
            get { return validationRegEx; }
            set { validationRegEx = value; }
        }

        /// <summary>
        /// Detailed representation of the message.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuild = new StringBuilder();
            stringBuild = stringBuild.Append("Command: " + Command + ", ");
            stringBuild = stringBuild.Append("MessageID: " + MessageID + ", ");
            stringBuild = stringBuild.Append(string.Format("VerificationCodeLength: {0}, ", this.VerificationCodeLength));
            // A null pattern appends as an empty value.
            stringBuild = stringBuild.Append("ValidationRegEx: " + ValidationRegEx + ", ");
            stringBuild = stringBuild.Append("Component: " + this.Component + ", ");
            stringBuild = stringBuild.Append(string.Format("NewPC: {0}, ", this.NewPC));
            stringBuild = stringBuild.Append("JobID: " + this.JobID);
            return stringBuild.ToString();
        }
        #endregion
    }
}
