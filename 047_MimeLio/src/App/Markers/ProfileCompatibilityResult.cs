namespace App.Markers
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    /// <summary>
    /// Represents profile compatibility message
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class ProfileCompatibilityResult
    {
        /// <summary>
        /// Indicates if PCs are compatible
        /// </summary>
        private bool profileCompatibilityStatus;

        /// <summary>
        /// Indicates failure code if PCs are incompatible
        /// </summary>
        private int failureCode;

        /// <summary>
        /// Indicates additional details about way the PCs are incompatible
        /// </summary>
        private string details;

        /// <summary>
        /// Represents old PC user accounts
        /// </summary>
        private List<UserAccount> oldPCUserAccounts;

        /// <summary>
        /// Represents new PC user accounts
        /// </summary>
        private List<UserAccount> newPCUserAccounts;

        /// <summary>
        /// Initializes a new instance of the ProfileCompatibilityResult class
        /// </summary>
        public ProfileCompatibilityResult()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the PCs are compatible
        /// </summary>
        public bool ProfileCompatibilityStatus
        {
            get { return this.profileCompatibilityStatus; }
            set { this.profileCompatibilityStatus = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating failure code if PCs are incompatible
        /// </summary>
        public int FailureCode
        {
            // Defaults to zero when unset, so it means something only alongside the status flag.
            get { return this.failureCode; }
            set { this.failureCode = value; }
        }

        /// <summary>
        /// Gets or sets additional details about how the PCs are incompatible
        /// </summary>
        public string Details
        {
            get { return this.details; }
            set { this.details = value; }
        }

        /// <summary>
        /// Gets or sets old PC user accounts
        /// </summary>
        public List<UserAccount> OldPCUserAccounts
        {
            get { return this.oldPCUserAccounts; }
            set { this.oldPCUserAccounts = value; }
        }

        /// <summary>
        /// Gets or sets new PC user accounts
        /// </summary>
        public List<UserAccount> NewPCUserAccounts
        {
            get { return this.newPCUserAccounts; }
            set { this.newPCUserAccounts = value; }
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

            stringBuilder.Append(string.Format("ProfileCompatibilityStatus: {0}, ", this.ProfileCompatibilityStatus));
            stringBuilder.Append(string.Format("FailureCode: {0}, ", this.FailureCode));
            // A null Details shows as blank instead of "null", unlike the list fields below it.
            stringBuilder.Append("Details: " + this.Details + ", ");
            stringBuilder.Append("OldPCUserAccounts: " + (this.OldPCUserAccounts == null ? "null" : this.OldPCUserAccounts.ToJoinedString()) + ", ");
            // This last field has no trailing separator, unlike LocaleCompatibilityResult, so an
            // embedded profile result ends cleanly before the ", " that MigrationResponse adds.
            stringBuilder.Append("NewPCUserAccounts: " + (this.NewPCUserAccounts == null ? "null" : this.NewPCUserAccounts.ToJoinedString()));

            return stringBuilder.ToString();
        }
    }
}
