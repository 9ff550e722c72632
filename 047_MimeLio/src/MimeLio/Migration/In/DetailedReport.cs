/*
 * Holds the data of the inbound "DetailedReport" migration message: a migration ID, a list of
 * detail strings and scan options for the folder tree. Command and MessageID are fixed by
 * overrides. ToString flattens these fields and the inherited Component, NewPC and JobID into one
 * comma-separated line.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using App.Markers;

namespace MimeLio.Migration.In
{
    [ExcludeFromCodeCoverage]
    public class DetailedReport : MessageBase
    {
        #region Method/Constructor
        public DetailedReport()
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// Command and MessageID are fixed per type. Every migration command shares the
        /// "Migration" message ID, so only Command tells them apart.
        /// </summary>
        public override string Command { get { return "DetailedReport"; } }
        public override string MessageID { get { return "Migration"; } }
        public string MigrationId { get; set; }
        public List<string> Details { get; set; }
        public ScanOptions ReportFolderTreeDetails { get; set; }

        #endregion

        #region Override Method
        public override string ToString()
        {
            var strBuilder = StringUtilities.GetStringBuilder();
            // A null Details list prints as an empty value instead of failing. For ["a", "b"] the
            // line shows "Details: a,b, ".
            var detailstring = Details == null ? string.Empty : string.Join(",", Details);
            StringUtilities.Add(strBuilder, "Command: " + Command + ", ");
            StringUtilities.Add(strBuilder, "MessageID: " + MessageID + ", ");
            StringUtilities.Add(strBuilder, "MigrationId: " + MigrationId + ", ");
            StringUtilities.Add(strBuilder, "Details: " + (detailstring ?? "null") + ", ");
            // Options that are not set print as the literal "null", so the text can be built
            // before the property is assigned.
            StringUtilities.Add(strBuilder, "ReportFolderTreeDetails: " + (ReportFolderTreeDetails?.ToString() ?? "null") + ", ");
            StringUtilities.Add(strBuilder, "Component: " + Component + ", ");
            StringUtilities.Add(strBuilder, "NewPC: {0}, ".FormatWith(NewPC));
            // JobID closes the line, so it takes no trailing separator.
            StringUtilities.Add(strBuilder, "JobID: " + JobID);
            return StringUtilities.GetString(strBuilder);
        }
        #endregion      
    }
}
