namespace MimeLio.Compatibility.Out
{
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using App.Markers;

    /// <summary>
    /// Represents returned message after doing compatibility check and containing the answer to the whole migration as well as different compatibility responses
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MigrationResponse : MessageBase
    {
        /// <summary>
        /// Indicates if the PCs are compatible as far as whole migration is concerned
        /// </summary>
        private bool compatibilityStatus;

        /// <summary>
        /// Contains compatibility response for profile migration
        /// </summary>
        private ProfileCompatibilityResult profileCompatibility;

        /// <summary>
        /// Contains compatibility response for locale migration
        /// </summary>
        private LocaleCompatibilityResult localeCompatibility;

        /// <summary>
        /// Initializes a new instance of the MigrationResponse class
        /// </summary>
        public MigrationResponse()
        {
        }

        /// <summary>
        /// Gets command's name
        /// </summary>
        public override string Command
        {
            get
            {
                // This literal is the command identity of the reply; receivers that match on it
                // depend on its exact text.
                return "MigrationResponse";
            }
        }

        /// <summary>
        /// Gets migration component name.
        /// </summary>
        public override string MessageID
        {
            // Uses "Compatibility" instead of "MigrationInfo", so this reply is routed separately
            // from the drive and space requests.
            get { return "Compatibility"; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the PCs are compatible as far as whole migration is concerned
        /// </summary>
        public bool CompatibilityStatus
        {
            // This overall flag is set on its own and is not worked out from the profile and
            // locale statuses, so they can disagree.
            get { return this.compatibilityStatus; }
            set { this.compatibilityStatus = value; }
        }

        /// <summary>
        /// Gets or sets compatibility response for profile migration
        /// </summary>
        public ProfileCompatibilityResult ProfileCompatibility
        {
            get { return this.profileCompatibility; }
            set { this.profileCompatibility = value; }
        }

        /// <summary>
        /// Gets or sets compatibility response for locale migration
        /// </summary>
        public LocaleCompatibilityResult LocaleCompatibility
        {
            get { return this.localeCompatibility; }
            set { this.localeCompatibility = value; }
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

            stringBuilder.Append(string.Format("CompatibilityStatus: {0}, ", this.CompatibilityStatus));
            // Each nested result is inlined through its own ToString, and a missing one prints
            // "null", so a reply carrying only one check can still be logged.
            stringBuilder.Append("ProfileCompatibility: " + (this.ProfileCompatibility == null ? "null" : this.ProfileCompatibility.ToString()) + ", ");
            stringBuilder.Append("LocaleCompatibility: " + (this.LocaleCompatibility == null ? "null" : this.LocaleCompatibility.ToString()) + ", ");

            stringBuilder.Append("Component: " + this.Component + ", ");
            stringBuilder.Append(string.Format("NewPC: {0}, ", this.NewPC));
            // The identity fields come first and the routing fields last, the same as the request
            // messages, so one log layout covers both directions.
            stringBuilder.Append("JobID: " + this.JobID);

            return stringBuilder.ToString();
        }
    }
}
