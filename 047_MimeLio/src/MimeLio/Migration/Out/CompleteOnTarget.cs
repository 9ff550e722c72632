/*
 * Defines an outgoing message whose Command and MessageID are constant strings overriding
 * MessageBase. ToString formats those two values with the inherited Component, NewPC and JobID.
 */
using System;
using System.Linq;
using System.Text;
using App.Markers;

namespace MimeLio.Migration.Out
{
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public class CompleteOnTarget : MessageBase
	{
		public CompleteOnTarget()
		{
		}

		/// <summary>
		/// Returns a literal, so every instance reports the same command whatever its state.
		/// </summary>
		public override String Command
		{
			get
			{
				return "CompleteOnTarget";
			}
		}

		public override String MessageID
		{
			get
			{
				return "Migration";
			}
		}

		/// <summary>
		/// Fields appear in the order Command, MessageID, Component, NewPC, JobID.
		/// </summary>
		public override System.String ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("Command: " + this.Command + ", ").Append("MessageID: " + this.MessageID + ", ");
			// Component, NewPC and JobID come from MessageBase. This class never sets them.
			stringBuilder.Append("Component: " + this.Component + ", ").Append(string.Format("NewPC: {0}, ", this.NewPC));
			// The last field has no trailing separator, unlike the preceding ones.
			stringBuilder.Append("JobID: " + this.JobID);
			return stringBuilder.ToString();
		}
	}
}
