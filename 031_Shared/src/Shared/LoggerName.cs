namespace Shared
{
    /// <summary>
    /// Holds the hidden name of the logger the library's classes write to. The value is not in
    /// the source and stays unset: an unset name gives the registry's default logger.
    /// </summary>
    internal static class LoggerName
    {
        internal static readonly string Label;
    }

    /// <summary>
    /// Holds the hidden process JobObjectTracker returns when a parent lookup fails. The value is
    /// not in the source and stays unset.
    /// </summary>
    internal static class ProcessHolder
    {
        internal static readonly System.Diagnostics.Process ProbeProcess;
    }

    /// <summary>
    /// Texts shared by the CDM classes.
    /// </summary>
    public static class CDMConstants
    {
        public const string EXCEPTION_OCCURRED_GENERAL_MESSAGE = "Exception occurred";
    }
}
