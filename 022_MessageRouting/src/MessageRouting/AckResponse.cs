using System.Diagnostics.CodeAnalysis;

namespace MessageRouting
{
    /// <summary>
    /// Acknowledgement status with optional error details.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class AckResponse
    {
        /// <summary>
        /// False together with ErrorDetails marks a failed acknowledgement.
        /// </summary>
        public bool Status { get; set; }

        public ErrorInfo ErrorDetails { get; set; }
    }
}
