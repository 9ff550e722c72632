/*
 * Outgoing migration message with no fields of its own that asks for a start on the source:
 * Command is "StartOnSource" and MessageID is "Migration", and ToString adds the inherited
 * Component, NewPC and JobID.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using App.Markers;

namespace MimeLio.Migration.Out
{
    [ExcludeFromCodeCoverage]
    public class StartOnSource : MessageBase
    {
        public StartOnSource () {}

        public override string Command => "StartOnSource";
        public override string MessageID => "Migration";

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"Command: {Command}, ");
            sb.Append($"MessageID: {MessageID}, ");
            sb.Append($"Component: {Component}, ");
            sb.Append($"NewPC: {NewPC}, ");
            sb.Append($"JobID: {JobID}");
            return sb.ToString();
        }
    }
}
