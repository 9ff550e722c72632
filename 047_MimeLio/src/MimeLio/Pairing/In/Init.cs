using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;
using Newtonsoft.Json;

namespace MimeLio.Pairing.In
{
    /// <summary>
    /// Pairing Initialization command.
    /// </summary>
    [ExcludeFromCodeCoverage] 
    public class Init : MessageBase
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the <seealso cref="Init"/> command.
        /// </summary>
        public Init()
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
                // nameof(Init) ties the command string to the class name; a rename changes what is
                // sent.
                return nameof(Init);
            }
        }

        /// <summary>
        /// Message identifier of the command/event.
        /// </summary>
        public override string MessageID
        {
            get
            {
                // Shares the "Pairing" identifier; Command is what sets it apart from the other
                // pairing messages.
                return nameof(Pairing);
            }
        }

        /// <summary>
        /// True when the client restarts pairing with a PC it was paired with; null reads as a
        /// first pairing.
        /// </summary>
        public bool? IsReconnect { get; set; }

        /// <summary>
        /// Detailed representation of the message.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuild = new StringBuilder();
            stringBuild = stringBuild.Append("Command: " + Command + ", ");
            stringBuild = stringBuild.Append("MessageID: " + MessageID + ", ");
            stringBuild = stringBuild.Append(string.Format("IsReconnect: {0}, ", this.IsReconnect));
            stringBuild = stringBuild.Append("Component: " + this.Component + ", ");
            stringBuild = stringBuild.Append(string.Format("NewPC: {0}, ", this.NewPC));
            stringBuild = stringBuild.Append("JobID: " + this.JobID);
            return stringBuild.ToString();
        }
        #endregion
    }
}
