/*
 * Defines a message whose Command is always "Migration" and whose MessageID is always
 * "Compatibility", both fixed by read-only overrides of the base properties. The nullable
 * autoPerform stays null until a caller sets it, so an unset value is distinct from false.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using App.Markers;

namespace MimeLio.Compatibility.In
{
    [ExcludeFromCodeCoverage]
    public class Migration : MessageBase
    {
        #region Construction..Initialization

        public Migration()
        {
        } 

        #endregion //Construction..Initialization

        #region MessageBase Overriden Properties 

        public override String Command
        {
            get { return "Migration"; }
        }

        public override string MessageID
        {
            get { return "Compatibility"; }
        }
        #endregion

        /// <summary>True when the new PC starts the compatibility check at once (025).</summary>
        public bool? autoPerform { get; set; }

        #region Overriden Methods

        /// <summary>
        /// Joins the fixed names, the base ToString text and the inherited NewPC and JobID values;
        /// autoPerform is not included in the summary.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Command: " + Command + ", ");
            sb.Append("MessageID: " + MessageID + ", ");
            sb.Append("Component: " + base.ToString() + ", ");
            sb.Append(string.Format("NewPC: {0}, ", this.NewPC));
            sb.Append("JobID: " + this.JobID);
            return sb.ToString();
        }

        #endregion Overriden Methods
        
    }
}
