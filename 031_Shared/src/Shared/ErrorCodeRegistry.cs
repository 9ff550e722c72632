namespace Shared
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Base class for all error codes associated with various CDM components
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class ErrorCodeRegistry
    {
        /// <summary>
        /// Map of error code to their message format
        /// </summary>
        private static Dictionary<int, string> errorMap = new Dictionary<int, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorCodeRegistry" /> class
        /// </summary>
        protected ErrorCodeRegistry()
        {
        }

        /// <summary>
        /// Method to add an error code to the error map
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="error">Error message</param>
        protected void RegisterError(int code, string error)
        {
            // Duplicates are rejected rather than overwritten, so two registries that claim the
            // same code fail when the second one is constructed.
            if (errorMap.ContainsKey(code))
            {
                throw new ArgumentException(string.Format("Error code already exists {0}", code), "code");
            }

            // The map is static and unsynchronised, so registries should be created before any
            // thread reads messages.
            errorMap.Add(code, error);
        }

        /// <summary>
        /// Retrieve the error message format for a given error code
        /// </summary>
        /// <param name="code">Error code</param>
        /// <returns>Error message format for the given error code</returns>
        public static string GetMessage(int code)
        {
            // Unknown codes throw instead of returning a default, so a code has to be registered
            // before any exception formats a message from it.
            if (!errorMap.ContainsKey(code))
            {
                throw new ArgumentException(string.Format("{0} not found", code));
            }

            return errorMap[code];
        }
    }
}
