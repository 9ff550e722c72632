/*
 * Holds a profile identifier and its list of settings, and renders both as a single line of text.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
	[ExcludeFromCodeCoverage]
	public sealed class UserProfile
	{
		private string profileId;

		private List<ProfileSetting> settings;

		public string ProfileId
		{
			get
			{
				return profileId;
			}
			set
			{
				profileId = value;
			}
		}

		public List<ProfileSetting> Settings
		{
			get
			{
				return settings;
			}
			set
			{
				settings = value;
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// A null ProfileId concatenates as an empty string, giving "ProfileId: <##>, ".
			stringBuilder.Append("ProfileId: <#" + ProfileId + "#>, ");
			List<ProfileSetting> profileSettings = Settings;
			// Format is called only when the list is not null; a null list, or a null result from
			// Format, is written as the text "null".
			string formattedSettings = ((profileSettings == null) ? null : SettingsFormatter.Format(profileSettings)) ?? "null";
			stringBuilder.Append("Settings: " + formattedSettings);
			return stringBuilder.ToString();
		}
	}
}
