using System;

namespace Torritix.Services.SupportAssist.Logger
{
    /// <summary>
    /// Logging surface used throughout SupportAssist; backed by log4net.
    /// </summary>
    public interface ILogger
    {
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
    }

    /// <summary>
    /// Hands out loggers per type; the optional name (a version or an empty string) is prefixed to each message.
    /// </summary>
    public static class LogManager
    {
        public static ILogger GetLogger(Type type)
        {
            return GetLogger(type, string.Empty);
        }

        public static ILogger GetLogger(Type type, string name)
        {
            return new Log4NetLogger(log4net.LogManager.GetLogger(type), name);
        }
    }

    internal sealed class Log4NetLogger : ILogger
    {
        private readonly log4net.ILog _log;
        private readonly string _prefix;

        public Log4NetLogger(log4net.ILog log, string name)
        {
            _log = log;
            _prefix = string.IsNullOrEmpty(name) ? string.Empty : "[" + name + "] ";
        }

        private object Text(object message) => _prefix.Length == 0 ? message : _prefix + message;

        public void Debug(object message) => _log.Debug(Text(message));
        public void Debug(object message, Exception exception) => _log.Debug(Text(message), exception);
        public void Info(object message) => _log.Info(Text(message));
        public void Info(object message, Exception exception) => _log.Info(Text(message), exception);
        public void Warn(object message) => _log.Warn(Text(message));
        public void Warn(object message, Exception exception) => _log.Warn(Text(message), exception);
        public void Error(object message) => _log.Error(Text(message));
        public void Error(object message, Exception exception) => _log.Error(Text(message), exception);
        public void Fatal(object message) => _log.Fatal(Text(message));
    }
}
