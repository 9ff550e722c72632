/*
 * Holds the inbound "EstimatedTime" migration message, which adds no fields to the ones it
 * inherits. Command and MessageID are fixed by overrides. ToString writes them with the inherited
 * Component, NewPC and JobID as one comma-separated line.
 */
using System.Diagnostics.CodeAnalysis;
using App.Markers;

namespace MimeLio.Migration.In
{
    [ExcludeFromCodeCoverage]
    public class EstimatedTime : MessageBase
    {
        #region Method/Constructor
        public EstimatedTime()
        {
        }
        #endregion

        #region Properties
        public override string Command
        {
            get { return "EstimatedTime"; }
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
            // NewPC goes through FormatWith, with its value in place of {0}, instead of being
            // concatenated.
            StringUtilities.Add(strBuilder, "NewPC: {0}, ".FormatWith(NewPC));
            StringUtilities.Add(strBuilder, "JobID: " + JobID);
            return StringUtilities.GetString(strBuilder);
        }
        #endregion
    }
}
