/*
 * Holds three 64-bit counters as plain settable properties: successful settings, skipped settings,
 * and transferred bytes. Nothing here checks or links them. ToString renders all three, in
 * declaration order, as one comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace App.Markers
{
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class TransferCounters
	{
		public Int64 SuccessSettingsCount
		{
			get
			{
				return this.successSettingsCount;
			}
			set
			{
				this.successSettingsCount = value;
			}
		}

		public Int64 SkippedSettingsCount
		{
			get
			{
				return this.skippedSettingsCount;
			}
			set
			{
				this.skippedSettingsCount = value;
			}
		}

		/// <summary>
		/// Stored exactly as given, with no check, so negative values pass through unchanged.
		/// </summary>
		public Int64 DataTransferredInBytes
		{
			get
			{
				return this.dataTransferredInBytes;
			}
			set
			{
				this.dataTransferredInBytes = value;
			}
		}

		public override System.String ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// For example, counts 5, 2 and 1024 render as "SuccessSettingsCount: 5,
			// SkippedSettingsCount: 2, DataTransferredInBytes: 1024".
			stringBuilder.Append(string.Format("SuccessSettingsCount: {0}, ", this.SuccessSettingsCount)).Append(string.Format("SkippedSettingsCount: {0}, ", this.SkippedSettingsCount));
			stringBuilder.Append(string.Format("DataTransferredInBytes: {0}", this.DataTransferredInBytes));
			return stringBuilder.ToString();
		}

		private Int64 successSettingsCount;

		private Int64 skippedSettingsCount;

		private Int64 dataTransferredInBytes;
	}
}
