using System.Diagnostics.CodeAnalysis;
namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class SettingItem
    {
        private string settingId;
        private string settingNameKey;
        private string settingNameValue;
        private string settingDescriptionKey;
        private string settingDescriptionValue;
        /// <summary>
        /// Held as a string, not a bool like SettingGroup.SettingSelected, so any text is accepted
        /// and the class enforces no format.
        /// </summary>
        private string subSettingSelected;
        private string settingName;
        private string settingDescription;
        public string SettingId
        {
            get
            {
                return settingId;
            }
            set
            {
                settingId = value;
            }
        }
        public string SettingNameKey
        {
            get
            {
                return settingNameKey;
            }
            set
            {
                settingNameKey = value;
            }
        }
        public string SettingNameValue
        {
            get
            {
                return settingNameValue;
            }
            set
            {
                settingNameValue = value;
            }
        }
        public string SettingDescriptionKey
        {
            get
            {
                return settingDescriptionKey;
            }
            set
            {
                settingDescriptionKey = value;
            }
        }
        public string SettingDescriptionValue
        {
            get
            {
                return settingDescriptionValue;
            }
            set
            {
                settingDescriptionValue = value;
            }
        }
        /// <summary>
        /// No check ties this to the owning group's selection; the two can disagree.
        /// </summary>
        public string SubSettingSelected
        {
            get
            {
                return subSettingSelected;
            }
            set
            {
                subSettingSelected = value;
            }
        }
        public string SettingName
        {
            get
            {
                return settingName;
            }
            set
            {
                settingName = value;
            }
        }
        public string SettingDescription
        {
            get
            {
                return settingDescription;
            }
            set
            {
                settingDescription = value;
            }
        }
    }
}
