using System.Diagnostics.CodeAnalysis;

namespace Shared
{
	/// <summary>
	/// LAN and Wifi Info
	/// </summary>
	[ExcludeFromCodeCoverage]
	sealed public class NetworkInfo
	{
		/// <summary>
		/// Either part may be null when that kind of network was not filled in, so readers must
		/// check both.
		/// </summary>
		LanDetails _LanInfo;
		WifiDetails _WifiInfo;

		/// <summary>
		/// Get LAN Info
		/// </summary>
		public LanDetails LanInfo {
			get { return _LanInfo; }
			set { _LanInfo = value; }
		}

		/// <summary>
		/// Get Wifi Info
		/// </summary>
		public WifiDetails WifiInfo {
			get { return _WifiInfo; }
			set { _WifiInfo = value; }
		}
	}
}
