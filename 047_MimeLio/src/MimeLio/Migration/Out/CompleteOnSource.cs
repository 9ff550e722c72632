/*
 * Outgoing migration message with Command "CompleteOnSource" that carries one flag,
 * MigrationCompleted, on top of the base message fields. ToString renders all of them as text on a
 * single line.
 */
using App.Markers;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace MimeLio.Migration.Out
{
	[ExcludeFromCodeCoverage]
	public class CompleteOnSource : MessageBase
	{
		private bool completed;

		public CompleteOnSource()
		{
		}

	    public override string Command => "CompleteOnSource";
	    public override string MessageID => "Migration";

	    /// <summary>
	    /// Virtual, so a subclass may override it; it only reads and writes the backing field,
	    /// which is false until set.
	    /// </summary>
	    public virtual bool MigrationCompleted
		{
			get
			{
				return this.completed;
			}
			set
			{
				this.completed = value;
			}
		}

		public override string ToString()
		{
			// One line of comma-separated fields. Component, NewPC and JobID come from
			// MessageBase.
			string sb = new StringBuilder().Append("Command: " + Command + ", ")
				.Append("MessageID: " + MessageID + ", ")
				.Append(string.Format("MigrationCompleted: {0}, ", MigrationCompleted))
				.Append("Component: " + Component)
				.Append(", ")
				.Append(string.Format("NewPC: {0}, ", NewPC))
				.Append("JobID: " + JobID)
                .ToString();
			return sb;
		}
	}
}
