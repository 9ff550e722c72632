using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace CalvaDex.Pairing.Messaging
{
    /// <summary>The pairing session's choices kept between pairing attempts.</summary>
    public static class UCBSessionContainer
    {
        /// <summary>The components chosen for this session; null until chosen.</summary>
        public static List<string> ComponentsToMigrate { get; set; }

        /// <summary>True while a pairing resumes an earlier session.</summary>
        public static bool IsReconnect { get; set; }
    }

    /// <summary>The migration components (the parts of the migration info the core can ask for).</summary>
    public static class ComponentManager
    {
        public static IEnumerable<string> GetComponentList()
        {
            return new[] { "UserAccounts", "UserSettings", "DriveSpaceInfo", "DriveMapping" };
        }
    }

    /// <summary>Tells when this machine's network addresses change.</summary>
    public static class NetworkMonitor
    {
        public static event EventHandler NetworkChangeOccurred
        {
            add { NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(value); }
            remove { NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(value); }
        }
    }
}
