/*
 * Holds the inbound "Pause" migration message, which has no fields of its own. ToString writes the
 * fixed Command and MessageID, then the inherited Component, NewPC and JobID, as one
 * comma-separated line.
 */
using System.Diagnostics.CodeAnalysis;
using App.Markers;

namespace MimeLio.Migration.In
{
    [ExcludeFromCodeCoverage]
    public class Pause : MessageBase
    {
        #region Method/Constructor
        public Pause()
        {
        }
        #endregion

        #region Properties
        public override string Command
        {
            // This value is all that separates this message from Resume, which has the same shape.
            get { return "Pause"; }
        }

        public override string MessageID
        {
            get { return "Migration"; }
        }
        #endregion

        #region Override Method
        public override string ToString()
        {
            var strBuilder = StringUtilities.GetStringBuilder();
            StringUtilities.Add(strBuilder, "Command: " + Command + ", ");
            StringUtilities.Add(strBuilder, "MessageID: " + MessageID + ", ");
            StringUtilities.Add(strBuilder, "Component: " + Component + ", ");
            StringUtilities.Add(strBuilder, "NewPC: {0}, ".FormatWith(NewPC));
            StringUtilities.Add(strBuilder, "JobID: " + JobID);
            // Returns the text collected in the builder, with JobID as the last entry.
            return StringUtilities.GetString(strBuilder);
        }
        #endregion
    }
}
