namespace Shared
{
    /// <summary>
    /// Listener of EventBus.Notified; the logger raises it with (message, logger name, level).
    /// </summary>
    public delegate void LogCallback(string protocol, string reason, string attendedMode);
}
