using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace MessageRouting
{
	/// <summary>
	/// Holds the settings exchanged with a client.
	/// </summary>
	[ExcludeFromCodeCoverage]
    public sealed class ClientSettings : MigrationState
    {
		/// <summary>
		/// The factory runs at most once, on the first read of Instance, because Lazy&lt;T&gt;
		/// built from a delegate alone is thread-safe and publishes a single object to every
		/// thread. If the constructor ever throws, Lazy&lt;T&gt; stores that exception and rethrows
		/// it on every later read, so a failed first build is never retried.
		/// </summary>
		private static readonly Lazy<ClientSettings> lazyInstance = new Lazy<ClientSettings>(() => new ClientSettings());

		/// <summary>
		/// Gets the single instance.
		/// </summary>
		public static ClientSettings Instance
		{
			// Every caller gets the same object, so a change made by one caller is seen by all the
			// others. The properties themselves have no locking, so two threads writing the same
			// setting at once are not ordered against each other. Tags starts as an empty list
			// rather than null, so callers can add to it straight away. A setter can still replace
			// it with null. Nothing blocks calling new ClientSettings() directly, and an object
			// made that way is separate from the one Instance returns.
			get { return lazyInstance.Value; }
		}

		/// <summary>
		/// Gets or sets the context.
		/// </summary>
		/// <value>
		/// The context.
		/// </value>
		public String Context { get; set; }

		/// <summary>
		/// Gets or sets the locale.
		/// </summary>
		/// <value>
		/// The locale.
		/// </value>
		public String Locale { get; set; }


		/// <summary>
		/// Gets or sets the type of proxy.
		/// </summary>
		/// <value>
		/// The type of the proxy.
		/// </value>
		public String ProxyType { get; set; }

		/// <summary>
		/// Gets or sets the proxy URL.
		/// </summary>
		/// <value>
		/// The proxy URL.
		/// </value>
		public String ProxyURL { get; set; }

		/// <summary>
		/// Gets or sets the proxy port.
		/// </summary>
		/// <value>
		/// The proxy port.
		/// </value>
		public Int32 ProxyPort { get; set; }


		/// <summary>
		/// Gets or sets the proxy user.
		/// </summary>
		/// <value>
		/// The proxy user.
		/// </value>
		public String ProxyUser { get; set; }

		/// <summary>
		/// Gets or sets the proxy password.
		/// </summary>
		/// <value>
		/// The proxy password.
		/// </value>
		public String ProxyPassword { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ClientSettings"/> has the upload command.
		/// </summary>
		/// <value>
		///   <c>true</c> if upload; otherwise, <c>false</c>.
		/// </value>
		public Boolean Upload { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ClientSettings"/> has the download command.
		/// </summary>
		/// <value>
		///   <c>true</c> if download; otherwise, <c>false</c>.
		/// </value>
		public Boolean Download { get; set; }

		/// <summary>
		/// Gets or sets the service tag.
		/// </summary>
		/// <value>
		/// The service tag.
		/// </value>
		public String ServiceTag { get; set; }

		/// <summary>
		/// Gets or sets the entitlement.
		/// </summary>
		/// <value>
		/// The entitlement.
		/// </value>
		public String Entitlement { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the timer is initialized.
		/// </summary>
		/// <value>
		///   <c>true</c> if is timer initialized; otherwise, <c>false</c>.
		/// </value>
		public Boolean? IsTimerInitialized { get; set; }


		/// <summary>
		/// Gets or sets the battery status.
		/// </summary>
		/// <value>
		/// The battery status.
		/// </value>
		public bool? BatteryStatus { get; set; }

		/// <summary>
		/// The name of the LAN network the PC is conected to.
		/// </summary>
		/// <value>
		/// The name of the lan network.
		/// </value>
		public String LanNetworkName { get; set; }

		/// <summary>
		/// The name of the WiFi network the PC is connected to.
		/// </summary>
		/// <value>
		/// The name of the wi fi network.
		/// </value>
		public String WiFiNetworkName { get; set; }

		/// <summary>
		/// Gets or sets the network status.
		/// </summary>
		/// <value>
		/// The network status.
		/// </value>
		public Boolean? NetworkStatus { get; set; }
		/// <summary>
		/// The last charging status of the PC.
		/// </summary>
		/// <value>
		/// The last battery status.
		/// </value>
		public Int32? LastBatteryStatus { get; set; }
		/// <summary>
		/// Gets or sets the tags.
		/// </summary>
		/// <value>
		/// The tags.
		/// </value>
		public System.Collections.Generic.List<String> Tags { get; set; } = new System.Collections.Generic.List<String>();
		/// <summary>
		/// The previous charging status of the PC.
		/// </summary>
		/// <value>
		/// The PC old battery status.
		/// </value>
		public Int32? OldPcBatteryStatus { get; set; }
		/// <summary>Null until the first message from the core arrives.</summary>
		public Boolean? CdmEnabled { get; set; }
	}
}
