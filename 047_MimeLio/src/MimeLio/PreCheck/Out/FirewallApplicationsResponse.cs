using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.PreCheck.Out
{
    [ExcludeFromCodeCoverage]
    public class FirewallApplicationsResponse : MessageBase
    {
        /// <summary>
        /// The reply to FirewallApplications carries only a Success flag, with no per-application
        /// detail.
        /// </summary>
        public override String   Command           => "FirewallApplicationsResponse";
        public override String   Module            => "PreCheck";
        public          Boolean  Success           { get; set; }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append($"Command: {Command}, ");
            // Module is printed under the MessageID label, so the value is always "PreCheck".
            builder.Append($"MessageID: {Module}, ");
            builder.Append($"Component: {XComponent}, ");
            builder.Append($"NewPC: {NewPC}, ");
            builder.Append($"Success: {Success}, ");
            // The trailing space after JobID differs from the other summaries; log parsers
            // matching exact text depend on it.
            builder.Append($"JobID: {XJobID} ");

            return builder.ToString();
        }
    }
}
