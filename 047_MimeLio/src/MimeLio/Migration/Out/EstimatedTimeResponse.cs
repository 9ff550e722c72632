/*
 * Outgoing migration message with Command "EstimatedTimeResponse" that carries an average transfer
 * speed and a total size as longs, both zero until set. ToString writes the base fields and the
 * speed on one comma-separated line.
 */
using App.Markers;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace MimeLio.Migration.Out
{
	[ExcludeFromCodeCoverage]
	public class EstimatedTimeResponse : MessageBase
	{
		private long averageTransferSpeed;
		public EstimatedTimeResponse()
		{
		}

        public override string Command => "EstimatedTimeResponse";
	    public override string MessageID => "Migration";

	    public long AverageTransferSpeed
		{
			get
			{
				return this.averageTransferSpeed;
			}
			set
			{
				this.averageTransferSpeed = value;
			}
		}

		/// <summary>
		/// Auto-property, unlike AverageTransferSpeed with its explicit backing field; both behave
		/// the same way.
		/// </summary>
		public long TotalSize { get; set; }

		public override string ToString()
		{
			string sb = new StringBuilder().Append("Command: " + Command + ", ")
				.Append("MessageID: " + MessageID + ", ")
				.Append(string.Format("AverageTransferSpeed: {0}, ", AverageTransferSpeed))
				.Append("Component: " + Component)
				.Append(", ")
				.Append(string.Format("NewPC: {0}, ", NewPC))
				.Append("JobID: " + JobID)
				.ToString();
			return sb;
		}
	}
}
