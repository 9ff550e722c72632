using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class SettingGroup
    {
        private string groupId;
        private string groupNameValue;
        private string groupNameKey;
        private string groupDescriptionValue;
        private string groupDescriptionKey;
        /// <summary>
        /// A plain flag with no effect on SubSettings; selecting the group does not change any
        /// item.
        /// </summary>
        private bool settingSelected;
        /// <summary>
        /// Starts null, not empty; callers must assign a list before adding items or enumerating
        /// it.
        /// </summary>
        private List<SettingItem> subSettings;
        private string groupName;
        private string groupDescription;
        public string GroupId
        {
            get
            {
                return groupId;
            }
            set
            {
                groupId = value;
            }
        }
        public string GroupNameValue
        {
            get
            {
                return groupNameValue;
            }
            set
            {
                groupNameValue = value;
            }
        }
        public string GroupNameKey
        {
            get
            {
                return groupNameKey;
            }
            set
            {
                groupNameKey = value;
            }
        }
        public string GroupDescriptionValue
        {
            get
            {
                return groupDescriptionValue;
            }
            set
            {
                groupDescriptionValue = value;
            }
        }
        public string GroupDescriptionKey
        {
            get
            {
                return groupDescriptionKey;
            }
            set
            {
                groupDescriptionKey = value;
            }
        }
        public bool SettingSelected
        {
            get
            {
                return settingSelected;
            }
            set
            {
                settingSelected = value;
            }
        }
        /// <summary>
        /// The setter stores the caller's list itself, so later changes to that list show through
        /// this group.
        /// </summary>
        public List<SettingItem> SubSettings
        {
            get
            {
                return subSettings;
            }
            set
            {
                subSettings = value;
            }
        }
        public string GroupName
        {
            get
            {
                return groupName;
            }
            set
            {
                groupName = value;
            }
        }
        public string GroupDescription
        {
            get
            {
                return groupDescription;
            }
            set
            {
                groupDescription = value;
            }
        }
    }
}
