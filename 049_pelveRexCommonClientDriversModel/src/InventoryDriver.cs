/*
 * Serializable driver record holding a name, two version strings and a nullable Released date that
 * stays null until set.
 */
using System;

namespace pelveRex.Common.Client.Drivers.Models
{
    [Serializable()]
    public class InventoryDriver
    {
        public string Name;

        public string Version;

        public string TorritixOriginalVersion;

        public DateTime? Released
        {
            get;
            set;
        }
    }
}
