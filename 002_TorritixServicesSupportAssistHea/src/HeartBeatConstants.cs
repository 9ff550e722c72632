/*
 * Fixed string values for heartbeat reporting: severity labels, failure categories, failure
 * descriptions and scan result states.
 */
namespace Torritix.Services.SupportAssist.HeartBeatService
{
    /// <summary>
    /// C# copies const values into each assembly that uses them, so changing one here means
    /// rebuilding those callers too.
    /// </summary>
    public sealed class HeartBeatConstants
    {
        public const string statusInformation = "Informational";
        public const string statusWarning = "Warning";
        public const string statusError = "Error";

        public const string predictiveFailure = "PredictiveFailure";
        public const string diagnosticsFailure = "DiagnosticsFailure";

        /// <summary>
        /// Descriptions of the detected condition, separate from the severity labels above.
        /// </summary>
        public const string descrLowDiskSpace = "Low System Disk Space";
        public const string descrHighMemUsage = "High Memory Usage";
        public const string descrCPUUsage     = "High CPU Usage";
        public const string descrHwFailure    = "Hardware Failure detected";
        public const string descrCrHwFailure  = "Critical Hardware Failure detected";
        public const string descrNoFail       = "No Failures detected";

        /// <summary>
        /// Scan outcome labels, including the combined detected-and-cleaned state.
        /// </summary>
        public const string scanStatusNotDetected = "Not Detected";
        public const string scanStatusDetected = "Detected";
        public const string scanStatusDetectedCleaned = "Detected & Cleaned";
    }
}
