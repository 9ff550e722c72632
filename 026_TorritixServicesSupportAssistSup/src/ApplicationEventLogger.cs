/*
 * Writes messages to the Windows event log under one fixed source. Info messages use the default
 * entry type; errors are written as Error entries with the exception's message appended. Each call
 * creates and disposes its own EventLog.
 */
namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    using System.Diagnostics;

    public sealed class ApplicationEventLogger
    {
        private const string EventLogSource = "SupportAssistAgent";

        public static void LogInfo(string message)
        {
            using (EventLog eventLog = new EventLog())
            {
                eventLog.Source = EventLogSource;
                eventLog.WriteEntry(message);
            }
        }

        public static void LogError(string message, System.Exception ex)
        {
            using (EventLog eventLog = new EventLog())
            {
                eventLog.Source = EventLogSource;
                eventLog.WriteEntry(message + "with exception as : " + ex.Message, EventLogEntryType.Error);
            }
        }
    }
}
