/*
 * Plain mutable data holders for user profiles, with no validation. UserProfile2 describes one
 * profile: its id, display name, logon state, picture string, home location, default exclusion
 * path and a selection flag. UserProfileSet pairs a profile id with a list of SettingGroup.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class UserProfile2
    {
        private string id;
        private string name;
        private bool isLoggedOn;
        private string serializedPicture;
        private string migrationDefaultExclusionPath;

        public string ProfileId { get => id; set => id = value; }
        public string DisplayName { get => name; set => name = value; }
        public bool LoggedInUser { get => isLoggedOn; set => isLoggedOn = value; }
        public string AccountPicture { get => serializedPicture; set => serializedPicture = value; }

        public string UserHomeLocation { get; set; }
        public string DefaultExclusionPath {
            get => this.migrationDefaultExclusionPath;
            set => this.migrationDefaultExclusionPath = value;
        }
        public bool UserSelected { get; set; }
        /// <summary>
        /// Joins the seven values with single spaces, and null strings appear as empty text. For
        /// example, name "Ann", id "42", logged on, with the remaining values unset, gives "Ann 42
        /// True    False".
        /// </summary>
        public override string ToString() {
            return $"{this.DisplayName} {this.ProfileId} {this.LoggedInUser} {this.AccountPicture} {this.UserHomeLocation} {this.DefaultExclusionPath} {this.UserSelected}";
        }
    }

    [ExcludeFromCodeCoverage]
    public sealed class UserProfileSet
    {
        private string id;
        /// <summary>
        /// This is null until it is assigned. The setter stores the caller's list reference, so
        /// later changes to that list show up here.
        /// </summary>
        private List<SettingGroup> settings;

        public string ProfileId {
            get => id;
            set => id = value;
        }

        public List<SettingGroup> Settings {
            get => settings;
            set => settings = value;
        }
    }       
}
