/*
 * Outgoing migration message whose Command is "Pause"; it adds no fields of its own, so only its
 * Command value sets it apart from the other "Migration" messages.
 */
using App.Markers;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace MimeLio.Migration.Out
{
	[ExcludeFromCodeCoverage]
	public class Pause : MessageBase
	{
		public Pause()
		{
		}

        public override string Command => "Pause";
	    public override string MessageID => "Migration";

	    public override string ToString()
		{
			string sb = new StringBuilder().Append("Command: " + Command + ", ")
				.Append("MessageID: " + MessageID + ", ")
				.Append("Component: " + Component)
				.Append(", ")
				.Append(string.Format("NewPC: {0}, ", NewPC))
				.Append("JobID: " + JobID)
				.ToString();
			return sb;
		}
	}
}
