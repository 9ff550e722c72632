/*
 * Holds the inbound "Retry" migration message: a RetryAll flag, lists of user accounts and user
 * settings, and a common-folder path selection. ToString writes the fixed Command and MessageID,
 * then the flag, the settings as JSON and the folder through its own ToString. The inherited
 * Component, NewPC and JobID come last.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using App.Markers;

namespace MimeLio.Migration.In
{
    [ExcludeFromCodeCoverage]
    public class Retry : MessageBase
    {
        #region Method/Constructor
        public Retry()
        {
        }
        #endregion

        #region Properties
        public override string Command { get { return "Retry"; } }
        public override string MessageID { get { return "Migration"; } }
        public bool RetryAll { get; set; }
        public List<UserAccount> UserAccounts { get; set; }
        public List<UserProfile> UserSettings { get; set; }
        public PathSelection CommonFolder { get; set; }
        #endregion

        #region Override Method
        public override string ToString()
        {
            var strBuilder = StringUtilities.GetStringBuilder();
            StringUtilities.Add(strBuilder, "Command: " + Command + ", ");
            StringUtilities.Add(strBuilder, "MessageID: " + MessageID + ", ");
            StringUtilities.Add(strBuilder, "RetryAll: {0}, ".FormatWith(RetryAll));
            // If Serialize yields null, the literal "null" is written, so the line keeps the same
            // shape.
            StringUtilities.Add(strBuilder, "UserSettings: " + (JsonUtilities.Serialize(UserSettings) ?? "null") + ", ");
            // The null-conditional call prints "null" for an unset folder instead of throwing.
            StringUtilities.Add(strBuilder, "CommonFolder: " + (CommonFolder?.ToString() ?? "null") + ", ");
            StringUtilities.Add(strBuilder, "Component: " + Component + ", ");
            StringUtilities.Add(strBuilder, "NewPC: {0}, ".FormatWith(NewPC));
            StringUtilities.Add(strBuilder, "JobID: " + JobID);
            return StringUtilities.GetString(strBuilder);
        }
        #endregion
    }
}
