namespace App.Markers
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    /// <summary>
    /// Structure of TranScan Json file to support Tran Id modification evidence
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class ScanOptions
    {
        /// <summary>
        /// List of root directories to scan
        /// </summary>
        public List<string> RootDirectory { get; set; }

        /// <summary>
        /// List of categories of data being scanned to be used for Tran Id generation
        /// </summary>
        public List<string> Category { get; set; }

        /// <summary>
        /// String representing the <see cref="ScanOptions"/>
        /// </summary>
        /// <returns>String representing the <see cref="ScanOptions"/></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            // A null list is printed as an empty string, so a null list and an empty list give the
            // same text.
            string rootDirectory = this.RootDirectory != null ? string.Join(",", this.RootDirectory) : string.Empty;
            string category = this.Category != null ? string.Join(",", this.Category) : string.Empty;
            // The <! and !> markers show where the comma-joined folder list starts and ends,
            // because a folder path can itself contain commas or spaces.
            builder.Append($"RootDirectory: <!{rootDirectory ?? "null"}!>, ");
            builder.Append($"Category: {category ?? "null"}");

            return builder.ToString();
        }
    }
}
