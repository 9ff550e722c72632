using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    /// <summary>
    /// A settings category of a user profile chosen for migration; its Items are the single
    /// settings of the category, each selected on its own.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class ProfileSetting
    {
        public string Name { get; set; }

        public bool IsSelected { get; set; }

        public List<ProfileSetting> Items { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Name: " + Name + ", ");
            sb.Append(string.Format("IsSelected: {0}, ", IsSelected));
            sb.Append("Items: " + ((Items == null ? null : SettingsFormatter.Format(Items)) ?? "null"));
            return sb.ToString();
        }
    }

    [ExcludeFromCodeCoverage]
    public static class SettingsFormatter
    {
        /// <summary>
        /// Returns null for a null or empty list. Otherwise each setting's text is followed by a
        /// comma, the last one too.
        /// </summary>
        public static string Format(List<ProfileSetting> settings)
        {
            if (settings == null || settings.Count == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (ProfileSetting item in settings)
            {
                sb.Append(item.ToString());
                sb.Append(",");
            }
            return sb.ToString();
        }
    }
}
