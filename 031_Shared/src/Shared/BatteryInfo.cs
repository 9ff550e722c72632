/*
 * Carries a power status and a battery percentage as plain strings that stay null until a caller
 * assigns them.
 */
using System.Diagnostics.CodeAnalysis;

namespace Shared
{
	[ExcludeFromCodeCoverage]
	public sealed class BatteryInfo
	{
	private string _PowerStatus;
	/// <summary>
	/// Kept as text, so any value is accepted and no 0–100 range check applies.
	/// </summary>
	private string _BatteryPercentage;
		/// <summary>
		/// Power Status
		/// </summary>
		public string PowerStatus {
			get { return _PowerStatus; }
			set { _PowerStatus = value; }
		}

		/// <summary>
		/// Battery Percentage
		/// </summary>
		public string BatteryPercentage {
			get { return _BatteryPercentage; }
			set { _BatteryPercentage = value; }
		}
	}
}
