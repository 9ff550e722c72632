using System.Diagnostics.CodeAnalysis;

namespace Shared
{
	/// <summary>
	/// Firewall Rule Info
	/// </summary>
	[ExcludeFromCodeCoverage]
	sealed public class FirewallRule
	{
		/// <summary>
		/// All string fields start as null, so unset values read back as null rather than empty.
		/// </summary>
		string _name;
		string _applicationPath;
		/// <summary>
		/// Protocol is the only numeric field, and an unset rule reports 0 here.
		/// </summary>
		int _protocol;
		/// <summary>
		/// Direction is free text, and nothing here limits which values it may hold.
		/// </summary>
		string _direction;
		/// <summary>
		/// Ports and the address fields are single strings, so lists are stored in whatever joined
		/// form the caller supplies.
		/// </summary>
		string _ports;
		string _remoteAddresses;
		string _localAddresses;
		string _interfaceTypes;
		string _grouping;
		string _description;

		/// <summary>
		/// Name
		/// Friendly Name
		/// </summary>
		public string Name {
			get { return _name; }
			set { _name = value; }
		}
		/// <summary>
		/// Application Path
		/// </summary>
		public string ApplicationPath {
			get { return _applicationPath; }
			set { _applicationPath = value; }
		}
		/// <summary>
		/// Protocol
		/// </summary>
		public int Protocol {
			get { return _protocol; }
			set { _protocol = value; }
		}
		/// <summary>
		/// Direction
		/// </summary>
		public string Direction {
			get { return _direction; }
			set { _direction = value; }
		}
		/// <summary>
		/// Ports
		/// </summary>
		public string Ports {
			get { return _ports; }
			set { _ports = value; }
		}
		/// <summary>
		/// Remote Addresses
		/// </summary>
		public string RemoteAddresses {
			get { return _remoteAddresses; }
			set { _remoteAddresses = value; }
		}
		/// <summary>
		/// Local Addresses
		/// </summary>
		public string LocalAddresses {
			get { return _localAddresses; }
			set { _localAddresses = value; }
		}
		/// <summary>
		/// Interface Types
		/// </summary>
		public string InterfaceTypes {
			get { return _interfaceTypes; }
			set { _interfaceTypes = value; }
		}
		/// <summary>
		/// Grouping
		/// </summary>
		public string Grouping {
			get { return _grouping; }
			set { _grouping = value; }
		}
		/// <summary>
		/// Description
		/// </summary>
		public string Description {
			get { return _description; }
			set { _description = value; }
		}
	}
}
