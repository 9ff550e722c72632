/*
 * Pairs a profile identifier with its progress counter in a mutable holder and renders both as one
 * line of text.
 */
using System;
using System.Linq;
using System.Text;

namespace App.Markers
{
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class ProfileStatus
	{
		public String ProfileId
		{
			get
			{
				return this.profileId;
			}
			set
			{
				this.profileId = value;
			}
		}

		public ProgressCounter Progress
		{
			get
			{
				return this.progress;
			}
			set
			{
				this.progress = value;
			}
		}

		public override System.String ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// A null ProfileId concatenates as empty, giving "ProfileId: <##>, ". A null Progress
			// prints the literal word null instead of throwing on ToString.
			stringBuilder.Append("ProfileId: <#" + this.ProfileId + "#>, ").Append("Progress: " + (((this.Progress == null) ? null : this.Progress.ToString()) ?? "null"));
			return stringBuilder.ToString();
		}

		private String profileId;

		private ProgressCounter progress;
	}
}
