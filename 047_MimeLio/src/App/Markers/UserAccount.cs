namespace App.Markers
{
#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
#endregion

    /// <summary>
    /// User profile taking part in a migration.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class UserAccount
    {
        /// <summary>
        /// Gets or sets current profile Id.
        /// </summary>
        public String ProfileId { get; set; }
        /// <summary>
        /// Gets or sets profile display name.
        /// </summary>
        public String DisplayName { get; set; }
        /// <summary>
        /// Gets or sets profile image url.
        /// </summary>
        public String AccountPicture { get; set; }
        /// <summary>
        /// Gets or sets location of user's profile.
        /// </summary>
        public String UserHomeLocation { get; set; }
        /// <summary>
        /// Gets or sets whether this profile is selected.
        /// </summary>
        public Boolean? Selected { get; set; }
        /// <summary>
        /// Gets or sets whether this is the signed-in user.
        /// </summary>
        public Boolean? LoggedInUser { get; set; }
        /// <summary>
        /// Gets or sets list of files/folders and registry keys to be explicitly selected for migration.
        /// </summary>
        public List<String> SelectPath { get; set;}
        /// <summary>
        /// Gets or sets whether this user has already been migrated.
        /// </summary>
        public Boolean? Completed { get; set; }
        /// <summary>
        /// Gets or sets the reason migration failed for this user.
        /// </summary>
        public String ReasonForFailure { get; set; }
        /// <summary>
        /// Gets or sets resolution key.
        /// </summary>
        public string ResolutionKey { get; set; }
        /// <summary>
        /// Gets or sets resolution value.
        /// </summary>
        public string ResolutionValue { get; set; }
        /// <summary>
        /// Gets or sets whether profile existed at logon time.
        /// </summary>
        public Boolean? ProfileCreated { get; set; }
        public Boolean? HasData { get; set; }
        public Boolean? IsAdmin { get; set; }
        /// <summary>
        /// Gets or sets profile user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// One-line diagnostic summary. Only the fields appended below appear; ProfileId,
        /// DisplayName, UserHomeLocation and UserName are not written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            // A null list prints as the word null, while an empty list joins to nothing, so the
            // two stay distinguishable. Example: paths a and b give "a,b".
            String selectPaths = this.SelectPath == null ? "null" : string.Join(",", this.SelectPath);

            s.AppendFormat("AccountPicture: <!{0}!>, ", this.AccountPicture);
            // AppendFormat writes a null nullable Boolean or a null string as empty text, so an
            // unset value reads as "Selected: , " rather than False.
            s.AppendFormat("Selected: {0}, ", this.Selected);
            s.AppendFormat("LoggedInUser: <#{0}#>, ", this.LoggedInUser);
            s.AppendFormat("SelectPath: <!{0}!>, ", selectPaths);
            s.AppendFormat("Completed: {0}, ", this.Completed);
            s.AppendFormat("ReasonForFailure: {0}, ", this.ReasonForFailure);
            s.AppendFormat("ResolutionKey: {0}, ", this.ResolutionKey);
            s.AppendFormat("ResolutionValue: {0}, ", this.ResolutionValue);
            // Every entry, this last one included, ends with ", ", so the result always has a
            // trailing separator.
            s.AppendFormat("ProfileCreated: {0}, ", this.ProfileCreated);

            return s.ToString();
        }
    }
}
