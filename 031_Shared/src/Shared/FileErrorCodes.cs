namespace Shared
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Error codes associated with file archive and encryption operations
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class FileErrorCodes
    {
        /// <summary>
        /// Initializes static members of the <see cref="FileErrorCodes" /> class
        /// </summary>
        static FileErrorCodes()
        {
            // Each status value maps to one code from 2201 to 2205, and Add throws if a key is
            // repeated, which would make the type fail to initialise.
            var errorMap = new Dictionary<StatusCode, ErrorInfo>();
            errorMap.Add(StatusCode.Pending, new ErrorInfo(2201, "Failed to archive files", "Failed to archive files"));
            errorMap.Add(StatusCode.Running, new ErrorInfo(2202, "Failed to unarchive files", "Failed to unarchive files"));
            errorMap.Add(StatusCode.Completed, new ErrorInfo(2203, "Failed to create directory", "Failed to create directory"));
            errorMap.Add(StatusCode.Cancelled, new ErrorInfo(2204, "Failed to encrypt files", "Failed to encrypt files"));
            errorMap.Add(StatusCode.Faulted, new ErrorInfo(2205, "Failed to decrypt files", "Failed to decrypt files"));

            // Wrapping the map read-only stops callers changing it, and since the map is a local
            // variable nothing else holds a writable reference.
            Errors = new ReadOnlyDictionary<StatusCode, ErrorInfo>(errorMap);
        }

        /// <summary>
        /// Gets all available error codes
        /// </summary>
        public static readonly ReadOnlyDictionary<StatusCode, ErrorInfo> Errors;
    }
}
