/*
 * Outgoing MigrationInfo message with Command "Details" that carries user accounts, user profile
 * settings, a drive inventory and drive mappings. All four are plain settable references with no
 * defaults, so each stays null unless a caller fills it. ToString turns the message into one line,
 * serializing the lists to JSON with Newtonsoft and adding the values inherited from MessageBase.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;
using Newtonsoft.Json;

namespace MimeLio.MigrationInfo.Out
{
    [ExcludeFromCodeCoverage]
    public class Details : MessageBase
    {
        public Details()
        {
        }

        public override string Command
        {
            get
            {
                return "Details";
            }
        }

        public override string MessageID
        {
            get
            {
                return "MigrationInfo";
            }
        }

        private List<UserAccount> _userAccounts;
        public List<UserAccount> UserAccounts
        {
            get
            {
                return this._userAccounts;
            }
            set
            {
                this._userAccounts = value;
            }
        }

        private List<UserProfile> _userSettings;
        public List<UserProfile> UserSettings
        {
            get
            {
                return this._userSettings;
            }
            set
            {
                this._userSettings = value;
            }
        }

        private DriveInventory _driveSpaceInfo;
        public DriveInventory DriveSpaceInfo
        {
            get
            {
                return this._driveSpaceInfo;
            }
            set
            {
                this._driveSpaceInfo = value;
            }
        }

        private List<DriveMapping> _driveMapping;
        public List<DriveMapping> DriveMapping
        {
            get
            {
                return this._driveMapping;
            }
            set
            {
                this._driveMapping = value;
            }
        }

        /// <summary>
        /// Overrides the toString to create our own on
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Command: " + this.Command + ", ");
            sb.Append("MessageID: " + this.MessageID + ", ");
            // UserAccounts is left out of this summary. The two lists that are shown go through
            // JsonConvert, which writes a null list as the text null.
            sb.Append("UserSettings: " + JsonConvert.SerializeObject(this.UserSettings) + ", ");
            // DriveSpaceInfo is printed with its own ToString rather than as JSON, so a null value
            // gets an explicit "null" fallback here.
            string driveSpaceInfo = this.DriveSpaceInfo == null ? null : this.DriveSpaceInfo.ToString();
            sb.Append("DriveSpaceInfo: " + (driveSpaceInfo == null ? "null" : driveSpaceInfo) + ", ");
            sb.Append("DriveMapping: " + JsonConvert.SerializeObject(this.DriveMapping) + ", ");
            sb.Append("Component: " + this.Component + ", ");
            sb.Append(string.Format("NewPC: {0}, ", this.NewPC));
            // The line ends with a trailing space after JobID rather than the comma used between
            // the earlier fields.
            sb.Append("JobID: " + this.JobID + " ");

            return sb.ToString();
        }
    }
}
