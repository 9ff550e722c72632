/*
 * Describes one file of an offered update; GetDriverUpdates sets every property, building
 * DownloadUrl from the file name.
 */
using System;

namespace pelveRex.Common.Client.Drivers.Updates.Models
{
    public class DriverFile
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Size { get; set; }

        public string Format { get; set; }

        public string FileName { get; set; }

        public string DownloadUrl { get; set; }

        public bool IsMup { get; set; }
    }
}
