namespace App.Markers
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;

    /// <summary>
    /// Structure of TranScan Json file for a single file processed for Migration Tran Id calculation
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class FileEntry
    {
        /// <summary>
        /// File name that was scanned
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// File size that was scanned
        /// </summary>
        public long SizeInBytes { get; set; }

        /// <summary>
        /// Name of root folder where file was scanned
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// True if scanning file has hidden attribute
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// Hint as to why a file was not scanned or failed scanning
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// Overall failure code associated with errors during scanning
        /// </summary>
        public int FailureCode { get; set; }

        /// <summary>
        /// String representing the <see cref="FileEntry"/>
        /// </summary>
        /// <returns>String representing the <see cref="FileEntry"/></returns>
        public override string ToString()
        {
            // The <! and !> markers wrap each text field so leading or trailing spaces stay
            // visible; a null field prints as "<!!>", the same as an empty string.
            StringBuilder builder = new StringBuilder();
            builder.Append($"File: <!{this.File}!>, ");
            builder.Append($"SizeInBytes: {this.SizeInBytes}, ");
            builder.Append($"Folder: <!{this.Folder}!>, ");
            builder.Append($"Hidden: {this.Hidden}, ");
            builder.Append($"Details: <!{this.Details}!>, ");
            builder.Append($"FailureCode: {this.FailureCode}");

            return builder.ToString();
        }

        /// <summary>
        /// Compares this instance of <see cref="FileEntry"/> to the passed instance and ensures all fields are equal.
        /// </summary>
        /// <param name="value">Instance of <see cref="FileEntry"/> to compare</param>
        /// <returns>True if equal</returns>
        public override bool Equals(object value)
        {
            // An entry never equals null, so the check comes before any field is read.
            if (value == null)
            {
                return false;
            }

            // Only another FileEntry can match; any other type falls through to false.
            if (value is FileEntry that)
            {
                // string.Equals compares ordinally and case-sensitively, and two null strings
                // count as equal, so "a.txt" and "A.TXT" are different entries.
                if (string.Equals(this.Details, that.Details))
                {
                    if (this.FailureCode == that.FailureCode)
                    {
                        if (string.Equals(this.File, that.File))
                        {
                            if (string.Equals(this.Folder, that.Folder))
                            {
                                if (this.Hidden == that.Hidden)
                                {
                                    if (this.SizeInBytes == that.SizeInBytes)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Generates a hashcode for this class instance
        /// </summary>
        /// <returns>Hashcode number</returns>
        public override int GetHashCode()
        {
            // This must combine the same six fields that Equals compares, so equal entries always
            // give equal hash codes when used as dictionary keys or in sets.
            int hashCode = 181133860;

            // EqualityComparer gives a null string the hash 0, so a null File does not throw here.
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.File);
            long sizeInBytes = this.SizeInBytes;
            // Each step multiplies the running value before adding the next field, so the result
            // depends on field order as well as on the values.
            hashCode = (hashCode * -1521134295) + EqualityComparer<long>.Default.GetHashCode(sizeInBytes);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Folder);
            bool hidden = this.Hidden;
            hashCode = (hashCode * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(hidden);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Details);
            int failureCode = this.FailureCode;
            hashCode = (hashCode * -1521134295) + EqualityComparer<int>.Default.GetHashCode(failureCode);

            return hashCode;
        }
    }
}
