using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;
using Newtonsoft.Json;

namespace MimeLio.Pairing.In
{
    /// <summary>
    /// Regenerate verification code command.
    /// </summary>
    [ExcludeFromCodeCoverage] 
    public class RegenerateVerificationCode : MessageBase
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the <seealso cref="RegenerateVerificationCode"/> command.
        /// </summary>
        public RegenerateVerificationCode()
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
                // nameof keeps the command string equal to the class name, so a rename breaks
                // receivers matching the old string.
                return nameof(RegenerateVerificationCode);
            }
        }

        /// <summary>
        /// Message identifier of the command/event.
        /// </summary>
        public override string MessageID
        {
            get
            {
                // Uses the same "Pairing" identifier as the rest of the pairing flow.
                return nameof(Pairing);
            }
        }

        /// <summary>
        /// Detailed representation of the message.
        /// </summary>
        public override string ToString()
        {
            // There is no payload beyond the MessageBase values, so this summary lists only the
            // command, the identifier and the inherited fields.
            StringBuilder stringBuild = new StringBuilder();
            stringBuild = stringBuild.Append("Command: " + Command + ", ");
            stringBuild = stringBuild.Append("MessageID: " + MessageID + ", ");
            stringBuild = stringBuild.Append("Component: " + this.Component + ", ");
            stringBuild = stringBuild.Append(string.Format("NewPC: {0}, ", this.NewPC));
            stringBuild = stringBuild.Append("JobID: " + this.JobID);
            return stringBuild.ToString();
        }
        #endregion
    }
}
