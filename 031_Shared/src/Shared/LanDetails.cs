using System.Diagnostics.CodeAnalysis;

namespace Shared {
    /// <summary>
    /// LAN Info
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class LanDetails {
        /// <summary>
        /// Both fields start empty rather than null, so a LanDetails that was never filled in still
        /// returns empty text.
        /// </summary>
        private string _lanName = "";
        private string _type = "";

        /// <summary>
        /// Get LAN Name
        /// </summary>
        public string LanName {
            get { return _lanName; }
            set { _lanName = value; }
        }

        /// <summary>
        /// Get Network Type
        /// </summary>
        public string Type {
            get { return _type; }
            set { _type = value; }
        }
    }
}
