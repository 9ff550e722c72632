using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.MigrationInfo.In
{
    /// <summary>
    /// Status request of the migration info step; it carries no data of its own.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Status : MessageBase
    {
        public override string Command => "Status";
        public override string MessageID => "MigrationInfo";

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
