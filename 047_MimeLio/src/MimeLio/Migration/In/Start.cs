/*
 * Holds the inbound "Start" migration message: user accounts, user settings, drive mappings, drive
 * space inventory and a common-folder selection. ToString renders the two lists as JSON and the
 * single objects through their own ToString, writing "null" for missing values. It ends with the
 * inherited Component, NewPC and JobID.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using App.Markers;

namespace MimeLio.Migration.In
{
    [ExcludeFromCodeCoverage]
    public class Start : MessageBase
    {
        #region Method/Constructor
        public Start()
        {

        }
        #endregion

        #region Properties
        public override string Command { get { return "Start"; } }
        public override string MessageID { get { return "Migration"; } }
        public List<UserAccount> UserAccounts { get; set; }
        public List<UserProfile> UserSettings { get; set; }
        public List<DriveMapping> DriveMapping { get; set; }
        public DriveInventory DriveSpaceInfo { get; set; }
        public PathSelection CommonFolder { get; set; }

        #endregion

        #region Override Method
        public override string ToString()
        {
            var strBuilder = StringUtilities.GetStringBuilder();
            StringUtilities.Add(strBuilder, "Command: " + Command + ", ");
            StringUtilities.Add(strBuilder, "MessageID: " + MessageID + ", ");
            // The ?? "null" fallback applies whenever Serialize returns null, so each list entry
            // always prints some value.
            StringUtilities.Add(strBuilder, "UserSettings: " + (JsonUtilities.Serialize(UserSettings) ?? "null") + ", ");
            StringUtilities.Add(strBuilder, "DriveMapping: " + (JsonUtilities.Serialize(DriveMapping) ?? "null") + ", ");
            // DriveSpaceInfo and CommonFolder each fall back to "null" through the
            // null-conditional call, so an unset field does not throw here.
            StringUtilities.Add(strBuilder, "DriveSpaceInfo: " + (DriveSpaceInfo?.ToString() ?? "null") + ", ");
            StringUtilities.Add(strBuilder, "CommonFolder: " + (CommonFolder?.ToString() ?? "null") + ", ");
            StringUtilities.Add(strBuilder, "Component: " + Component + ", ");
            StringUtilities.Add(strBuilder, "NewPC: {0}, ".FormatWith(NewPC));
            StringUtilities.Add(strBuilder, "JobID: " + JobID);
            // Returns the collected text. JobID is the last entry and has no trailing separator.
            return StringUtilities.GetString(strBuilder);
        }
        #endregion
    }
}
