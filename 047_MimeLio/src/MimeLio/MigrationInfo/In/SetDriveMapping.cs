namespace MimeLio.MigrationInfo.In
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    using App.Markers;

    /// <summary>
    /// Represents SetDriveMapping command
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SetDriveMapping : MessageBase
    {
        /// <summary>
        ///  List of drive Mappping
        /// </summary>
        private List<DriveMapping> driveMapping;

        /// <summary>
        /// Initializes a new instance of the SetDriveMapping class
        /// </summary>
        public SetDriveMapping()
        {
        }

        /// <summary>
        /// Gets command's name
        /// </summary>
        public override string Command
        {
            get
            {
                // The literal is the command identity; receivers that match on it must change
                // along with it.
                return "SetDriveMapping";
            }
        }

        /// <summary>
        /// Gets migration manager component message identifier.
        /// </summary>
        public override string MessageID
        {
            // This is the same identifier as RecalculateSpaceInformation, so only Command
            // tells the two apart.
            get { return "MigrationInfo"; }
        }

        /// <summary>
        /// Gets or sets  List of drive Mappping
        /// </summary>
        public List<DriveMapping> DriveMapping
        {
            get { return this.driveMapping; }
            set { this.driveMapping = value; }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("Command: " + this.Command + ", ");
            stringBuilder.Append("MessageID: " + this.MessageID + ", ");

            // A null mapping list is logged as "null", while an empty list goes to JoinItems.
            stringBuilder.Append("DriveMapping: " + (this.DriveMapping == null ? "null" : this.DriveMapping.JoinItems()) + ", ");

            stringBuilder.Append("Component: " + this.Component + ", ");
            stringBuilder.Append(string.Format("NewPC: {0}, ", this.NewPC));
            // The field order matches the other messages, Command and MessageID first and JobID
            // last, so log lines line up across message types.
            stringBuilder.Append("JobID: " + this.JobID);

            return stringBuilder.ToString();
        }
    }
}
