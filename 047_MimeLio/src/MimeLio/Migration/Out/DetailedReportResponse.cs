/*
 * Outgoing migration message with Command "DetailedReportResponse" that bundles a migration id
 * with lists of user accounts, user profiles and per-folder file migration reports. The properties
 * are plain get/set wrappers over their fields, and ToString lays the values out one per line.
 */
using App.Markers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace MimeLio.Migration.Out
{

	[ExcludeFromCodeCoverage]
	public class DetailedReportResponse : MessageBase
	{

		private string migrationId;

		/// <summary>
		/// Setters store the list reference they are given, so the caller and this message share
		/// one list; all three lists stay null until set.
		/// </summary>
		private List<UserAccount> userAccounts;

		private List<UserProfile> userSettings;

		private List<FileMigrationReport> reportFolderTree;

		public DetailedReportResponse()
		{
		}

        public override string Command => "DetailedReportResponse";
	    public override string MessageID => "Migration";

	    public string MigrationId
		{
			get
			{
				return this.migrationId;
			}
			set
			{
				this.migrationId = value;
			}
		}

		public List<UserAccount> UserAccounts
		{
			get
			{
				return this.userAccounts;
			}
			set
			{
				this.userAccounts = value;
			}
		}

		public List<UserProfile> UserSettings
		{
			get
			{
				return this.userSettings;
			}
			set
			{
				this.userSettings = value;
			}
		}

		public List<FileMigrationReport> ReportFolderTreeDetails
		{
			get
			{
				return this.reportFolderTree;
			}
			set
			{
				this.reportFolderTree = value;
			}
		}

		public override string ToString()
		{
			// Concatenating null gives an empty string, so an unset list prints as nothing, while
			// a set list prints List's default ToString, its type name, not its items.
			string sb = new StringBuilder().Append("Command: " + Command + " ").AppendLine()
				.Append("MessageID: " + MessageID + " ").AppendLine()
				.Append("MigrationId: " + MigrationId + " ").AppendLine()
				.AppendLine()
				.Append("UserSettings: " + UserSettings?.ToString() + " ").AppendLine()
				.Append("ReportFolderTreeDetails: " + ReportFolderTreeDetails?.ToString() + " ").AppendLine()
				.Append("Component: " + base.Component + " ").AppendLine()
				.Append(string.Format("NewPC: {0} ", NewPC)).AppendLine()
				.Append("JobID: " + base.JobID + " ").AppendLine().ToString();
			return sb;
		}
	}

}
