namespace App.Markers
{
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    /// <summary>
    /// Represents locale compatibility message
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class LocaleCompatibilityResult
    {
        /// <summary>
        /// Indicates if PC are compatible in terms of locale
        /// </summary>
        private bool localeCompatibilityStatus;

        /// <summary>
        /// Indicates failure code if PCs are incompatible
        /// </summary>
        private int failureCode;

        /// <summary>
        /// Indicates additional details about way the PCs are incompatible
        /// </summary>
        private string details;

        /// <summary>
        /// Locale of the old PC
        /// </summary>
        private string oldPCLocale;

        /// <summary>
        /// Locale of the new PC
        /// </summary>
        private string newPCLocale;

        /// <summary>
        /// Initializes a new instance of the LocaleCompatibilityResult class
        /// </summary>
        public LocaleCompatibilityResult()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the PCs are compatible in terms of locale
        /// </summary>
        public bool LocaleCompatibilityStatus
        {
            get { return this.localeCompatibilityStatus; }
            set { this.localeCompatibilityStatus = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating failure code if PCs are incompatible
        /// </summary>
        public int FailureCode
        {
            // The field defaults to zero, so a result that never had a code set reads as code 0
            // whatever the status is.
            get { return this.failureCode; }
            set { this.failureCode = value; }
        }

        /// <summary>
        /// Gets or sets Additional details about how the PCs are incompatible
        /// </summary>
        public string Details
        {
            // This may be null, since nothing here sets a default.
            get { return this.details; }
            set { this.details = value; }
        }

        /// <summary>
        /// Gets or sets the locale of the old PC
        /// </summary>
        public string OldPCLocale
        {
            get { return this.oldPCLocale; }
            set { this.oldPCLocale = value; }
        }

        /// <summary>
        /// Gets or sets the locale of the new PC
        /// </summary>
        public string NewPCLocale
        {
            get { return this.newPCLocale; }
            set { this.newPCLocale = value; }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // OldPCLocale and NewPCLocale are not written to the summary, so log lines do not show
            // the locales.
            var stringBuilder = new StringBuilder();

            stringBuilder.Append(string.Format("LocaleCompatibilityStatus: {0}, ", this.LocaleCompatibilityStatus));
            stringBuilder.Append(string.Format("FailureCode: {0}, ", this.FailureCode));
            // A null Details is concatenated as an empty string, which gives "Details: , " rather
            // than "null".
            stringBuilder.Append("Details: " + this.Details + ", ");

            // The text always ends with ", ", so when MigrationResponse embeds it the output shows
            // a doubled separator, e.g. "..., Details: x, , LocaleCompatibility...".
            return stringBuilder.ToString();
        }
    }
}
