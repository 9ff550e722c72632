namespace Torritix.Services.SupportAssist.SupportAssistAgent
{
using System;
using System.Diagnostics;
/// <summary>
/// <para> Defines method for logging events into Windows Application Event log.</para>
/// </summary>
public sealed class ApplicationEventLogger
{
    /// <summary>
    /// If this source is not yet registered, WriteEntry tries to create it, which needs
    /// administrative rights.
    /// </summary>
    private const string EventLogSource = "SupportAssistAgent";

    /// <summary>
    /// <para>Log an informational message into the Application Event log.</para>
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    public static void LogInfo(string message)
    {
        using (EventLog eventLog = new EventLog())
        {
            eventLog.Source = EventLogSource;

            eventLog.WriteEntry(message);
        }
    }

    /// <summary>
    /// <para>Log an error message into the Application Event log.</para>
    /// </summary>
    /// <param name="message">The message to be logged.</param>
    /// <param name="ex">The exception that occurred.</param>
    public static void LogError(string message, Exception ex)
    {
        using (EventLog eventLog = new EventLog())
        {
            eventLog.Source = EventLogSource;

            // ex must not be null because its Message is read directly. The text is appended
            // straight after message with no separator.
            eventLog.WriteEntry(message + "with exception as : " + ex.Message, EventLogEntryType.Error);
        }
    }
}
}
