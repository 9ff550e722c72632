using System;
using System.Diagnostics;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// Hands out loggers named after the calling type; every entry goes to System.Diagnostics.Trace
    /// so the host decides where it ends up (trace listeners in its .config).
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type) => new TraceLog(type.FullName);

        private sealed class TraceLog : ILog
        {
            private readonly string _Name;

            public TraceLog(string name) => _Name = name;

            public void Debug(string message, Exception exception = null) => Write("DEBUG", message, exception);
            public void Info(string message, Exception exception = null) => Write("INFO", message, exception);
            public void Warn(string message, Exception exception = null) => Write("WARN", message, exception);
            public void Error(string message, Exception exception = null) => Write("ERROR", message, exception);

            private void Write(string level, string message, Exception exception)
            {
                try
                {
                    Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_Name} - {message}"
                        + (exception == null ? string.Empty : Environment.NewLine + exception));
                }
                catch (Exception)
                {
                    // Logging never stops the caller (e.g. a finalizer logging after the output closed).
                }
            }
        }
    }
}
