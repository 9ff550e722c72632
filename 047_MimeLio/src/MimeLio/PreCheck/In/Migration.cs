using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;
using Newtonsoft.Json;

namespace MimeLio.PreCheck.In
{
    /// <summary>
    /// Migration command.
    /// </summary>
    [ExcludeFromCodeCoverage] 
    public class Migration : MessageBase
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the <seealso cref="Migration"/> command.
        /// </summary>
        public Migration()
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
                // The command name comes from nameof, so renaming this class changes the name sent
                // on the wire; receivers matching on "Migration" would stop recognising it.
                return nameof(Migration);
            }
        }

        /// <summary>
        /// Message identifier of the command/event.
        /// </summary>
        public override string MessageID
        {
            get
            {
                // The message identifier is the name of the PreCheck namespace, not this class, so
                // every command in that namespace shares it.
                return nameof(PreCheck);
            }
        }

        /// <summary>
        /// Detailed representation of the message.
        /// </summary>
        public override string ToString()
        {
            // Component, NewPC and JobID come from MessageBase; a null string value appends as
            // empty rather than throwing.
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
