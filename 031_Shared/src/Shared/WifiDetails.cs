using System.Diagnostics.CodeAnalysis;

namespace Shared {
    /// <summary>
    /// Wifi Info
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class WifiDetails {
        /// <summary>
        /// Defaults to false until a caller sets it.
        /// </summary>
        private bool _Authenticated;
        /// <summary>
        /// Type and WifiName start empty rather than null, so they can be read without a null
        /// check.
        /// </summary>
        private string _type = "";
        private string _wifiName = "";

        /// <summary>
        /// Get Type
        /// </summary>
        public string Type {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Get Wifi Name
        /// </summary>
        public string WifiName {
            get { return _wifiName; }
            set { _wifiName = value; }
        }

        /// <summary>
        /// Get Authentication Status
        /// </summary>
        public bool Authenticated {
            get { return _Authenticated; }
            set { _Authenticated = value; }
        }
    }
}
