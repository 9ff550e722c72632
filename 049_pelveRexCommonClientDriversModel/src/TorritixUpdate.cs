using System;

namespace pelveRex.Common.Client.Drivers.Models
{
    /// <summary>
    /// Represents TorritixUpdate information.
    /// </summary>
    public class TorritixUpdate
    {
        /// <summary>
        /// Flag indicating if TorritixUpdate is available.
        /// </summary>
        public bool HasTorritixUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// TorritixUpdate version, if available.
        /// </summary>
        public string Version
        {
            get;
            set;
        }
    }
}
