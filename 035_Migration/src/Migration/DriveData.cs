namespace Migration
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using MimeLio.Common;

    /// <summary>
    /// The DriveData class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DriveData
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the drive.
        /// </summary>
        /// <value>
        /// The type of the drive.
        /// </value>
        public PCDriveType DriveType { get; set; }

        /// <summary>
        /// Gets or sets the format of the drive.
        /// </summary>
        /// <value>
        /// The format of the drive.
        /// </value>
        public string DriveFormat { get; set; }

        /// <summary>
        /// defining if the drive is the OS Drive or Not.
        /// </summary>
        public bool IsOsDrive { get; set; }

        /// <summary>
        /// Gets or sets the size of the transfer.
        /// </summary>
        /// <value>
        /// The size of the transfer.
        /// </value>
        public long TransferSize { get; set; }

        /// <summary>
        /// Gets or sets the available free space.
        /// </summary>
        /// <value>
        /// The available free space.
        /// </value>
        public long AvailableFreeSpace { get; set; }

        /// <summary>
        /// Gets or sets the total size.
        /// </summary>
        /// <value>
        /// The total size.
        /// </value>
        public long TotalSize { get; set; }

        /// <summary>Size to transfer in KB.</summary>
        public long GetDriveSizeKB()
        {
            return TransferSize / 1024;
        }

        /// <summary>Volume label of the drive.</summary>
        public string VolumeName { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Fields are appended with no separator, so the result reads like "Name:
            // <#C:\#>DriveType: FixedDriveFormat: NTFS..."; anything parsing it must split on the
            // field labels.
            var stringBuilder = new StringBuilder();
            // The <# #> markers keep an empty name or one with surrounding spaces visible in the
            // output.
            stringBuilder.Append("Name: <#" + this.Name + "#>");
            // A null DriveFormat appends only the label, since string concatenation treats null as
            // empty.
            stringBuilder.Append("DriveType: " + this.DriveType.ToString());
            stringBuilder.Append("DriveFormat: " + this.DriveFormat);
            stringBuilder.Append($"IsOsDrive: {this.IsOsDrive}");
            // Sizes are written as raw long values with no unit conversion.
            stringBuilder.Append($"TransferSize: {this.TransferSize}");
            stringBuilder.Append($"AvailableFreeSpace: {this.AvailableFreeSpace}");
            stringBuilder.Append($"TotalSize: {this.TotalSize}");

            return stringBuilder.ToString();
        }
    }
}
