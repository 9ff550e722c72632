namespace MimeLio.MigrationInfo.In
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    using App.Markers;

    /// <summary>
    /// Represents recalculation of space information.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RecalculateSpaceInformation : MessageBase
    {
        /// <summary>
        /// Indicates whether the drives should be rescanned for latest information.
        /// </summary>
        private bool reScanDrives;

        /// <summary>
        ///  List of folder items, that should be selected in common files enumeration.
        /// </summary>
        private List<FolderInfo> selectedCommonFiles;

        /// <summary>
        /// List of folder items, that should be deselected in common files enumeration.
        /// </summary>
        private List<FolderInfo> deselectedCommonFiles;

        /// <summary>
        /// List of drive mappings.
        /// </summary>
        private List<DriveMapping> driveMapping;

        /// <summary>
        /// Drive space information.
        /// </summary>
        private DriveInventory driveSpaceInfo;

        /// <summary>
        /// Initializes a new instance of the RecalculateSpaceInformation class.
        /// </summary>
        public RecalculateSpaceInformation()
        {
        }

        /// <summary>
        /// Gets command's name
        /// </summary>
        public override string Command
        {
            get
            {
                // The literal is the command identity for this message, so changing it breaks any
                // receiver that matches on the name.
                return "RecalculateSpaceInformation";
            }
        }

        /// <summary>
        /// Gets migration manager component message identifier.
        /// </summary>
        public override string MessageID
        {
            // Shared with SetDriveMapping, so both requests carry the same message identifier and
            // are told apart only by Command.
            get { return "MigrationInfo"; }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the drives should be rescanned for latest information.
        /// </summary>
        public bool ReScanDrives
        {
            get { return this.reScanDrives; }
            set { this.reScanDrives = value; }
        }

        /// <summary>
        ///  Gets or sets List of folder items, that should be selected in common files enumeration.
        /// </summary>
        public List<FolderInfo> SelectedCommonFiles
        {
            // The list is handed out by reference with no copy, so a caller that changes it
            // changes this message too.
            get { return this.selectedCommonFiles; }
            set { this.selectedCommonFiles = value; }
        }

        /// <summary>
        /// Gets or sets List of folder items, that should be deselected in common files enumeration.
        /// </summary>
        public List<FolderInfo> DeselectedCommonFiles
        {
            get { return this.deselectedCommonFiles; }
            set { this.deselectedCommonFiles = value; }
        }

        /// <summary>
        /// Gets or sets list of drive mappings.
        /// </summary>
        public List<DriveMapping> DriveMapping
        {
            get { return this.driveMapping; }
            set { this.driveMapping = value; }
        }

        /// <summary>
        /// Gets or sets drive space information.
        /// </summary>
        public DriveInventory DriveSpaceInfo
        {
            get { return this.driveSpaceInfo; }
            set { this.driveSpaceInfo = value; }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Builds one line of "Name: value, " pairs for logging, with the message's own fields
            // placed between the identity fields and the routing fields from MessageBase.
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("Command: " + this.Command + ", ");
            stringBuilder.Append("MessageID: " + this.MessageID + ", ");

            stringBuilder.Append(string.Format("ReScanDrives: {0}, ", this.ReScanDrives));
            // Each null list prints as "null" instead of being passed to ToJoinedString, so a
            // message that is only partly filled can still be logged.
            stringBuilder.Append("SelectedCommonFiles: " + (this.SelectedCommonFiles == null ? "null" : this.SelectedCommonFiles.ToJoinedString()) + ", ");
            stringBuilder.Append("DeselectedCommonFiles: " + (this.DeselectedCommonFiles == null ? "null" : this.DeselectedCommonFiles.ToJoinedString()) + ", ");
            stringBuilder.Append("DriveMapping: " + (this.DriveMapping == null ? "null" : this.DriveMapping.JoinItems()) + ", ");
            // DriveSpaceInfo uses its own ToString, so the detail shown here depends on that type.
            stringBuilder.Append("DriveSpaceInfo: " + (this.DriveSpaceInfo == null ? "null" : this.DriveSpaceInfo.ToString()) + ", ");

            stringBuilder.Append("Component: " + this.Component + ", ");
            stringBuilder.Append(string.Format("NewPC: {0}, ", this.NewPC));
            // JobID is last and has no trailing separator, so the line ends without ", ".
            stringBuilder.Append("JobID: " + this.JobID);

            return stringBuilder.ToString();
        }
    }
}
