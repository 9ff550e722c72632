using System;

namespace Shared {
    /// <summary>
    /// The short level names (Info, Debug, Warn/Warning, Error, Fatal, Trace and their *Format
    /// forms) over the Log*/Format* methods: each writes at its own level, Trace at debug level.
    /// With no arguments a message is written as it is, never taken as a format.
    /// </summary>
    public sealed partial class ConfiguredLogger {
        public void Debug(Type type, object message) { LogDebug(type, message); }
        public void Debug(Type type, string message) { LogDebug(type, message); }
        public void Debug(Type type, object message, Exception exception) { LogDebug(type, message, exception); }
        public void Debug(Type type, string message, Exception exception) { LogDebug(type, message, exception); }
        public void Debug(Type type, string format, params object[] args) {
            if (args == null || args.Length == 0) { LogDebug(type, format); } else { FormatDebug(type, format, args); }
        }
        public void DebugFormat(Type type, string format, params object[] args) { Debug(type, format, args); }

        public void Info(Type type, object message) { LogInfo(type, message); }
        public void Info(Type type, string message) { LogInfo(type, message); }
        public void Info(Type type, object message, Exception exception) { LogInfo(type, message, exception); }
        public void Info(Type type, string message, Exception exception) { LogInfo(type, message, exception); }
        public void Info(Type type, string format, params object[] args) {
            if (args == null || args.Length == 0) { LogInfo(type, format); } else { FormatInfo(type, format, args); }
        }
        public void InfoFormat(Type type, string format, params object[] args) { Info(type, format, args); }

        public void Warn(Type type, object message) { LogWarn(type, message); }
        public void Warn(Type type, string message) { LogWarn(type, message); }
        public void Warn(Type type, object message, Exception exception) { LogWarn(type, message, exception); }
        public void Warn(Type type, string message, Exception exception) { LogWarn(type, message, exception); }
        public void Warn(Type type, string format, params object[] args) {
            if (args == null || args.Length == 0) { LogWarn(type, format); } else { FormatWarn(type, format, args); }
        }
        public void WarnFormat(Type type, string format, params object[] args) { Warn(type, format, args); }

        public void Warning(Type type, object message) { LogWarn(type, message); }
        public void Warning(Type type, string message) { LogWarn(type, message); }
        public void Warning(Type type, object message, Exception exception) { LogWarn(type, message, exception); }
        public void Warning(Type type, string message, Exception exception) { LogWarn(type, message, exception); }
        public void Warning(Type type, string format, params object[] args) {
            if (args == null || args.Length == 0) { LogWarn(type, format); } else { FormatWarn(type, format, args); }
        }

        public void Error(Type type, object message) { LogError(type, message); }
        public void Error(Type type, string message) { LogError(type, message); }
        public void Error(Type type, object message, Exception exception) { LogError(type, message, exception); }
        public void Error(Type type, string message, Exception exception) { LogError(type, message, exception); }
        public void Error(Type type, string format, params object[] args) {
            if (args == null || args.Length == 0) { LogError(type, format); } else { FormatError(type, format, args); }
        }
        public void ErrorFormat(Type type, string format, params object[] args) { Error(type, format, args); }

        public void Fatal(Type type, object message) { LogFatal(type, message); }
        public void Fatal(Type type, string message) { LogFatal(type, message); }
        public void Fatal(Type type, object message, Exception exception) { LogFatal(type, message, exception); }
        public void Fatal(Type type, string message, Exception exception) { LogFatal(type, message, exception); }
        public void Fatal(Type type, string format, params object[] args) {
            if (args == null || args.Length == 0) { LogFatal(type, format); } else { FormatFatal(type, format, args); }
        }
        public void FatalFormat(Type type, string format, params object[] args) { Fatal(type, format, args); }

        public void Trace(Type type, object message) { LogDebug(type, message); }
        public void Trace(Type type, string message) { LogDebug(type, message); }
        public void Trace(Type type, object message, Exception exception) { LogDebug(type, message, exception); }
        public void Trace(Type type, string message, Exception exception) { LogDebug(type, message, exception); }
        public void Trace(Type type, string format, params object[] args) {
            if (args == null || args.Length == 0) { LogDebug(type, format); } else { FormatDebug(type, format, args); }
        }
        public void TraceFormat(Type type, string format, params object[] args) { Trace(type, format, args); }

        public void LogTrace(Type type, object message) { LogDebug(type, message); }
        public void LogTrace(Type type, object message, Exception exception) { LogDebug(type, message, exception); }
        public void LogTrace(Type type, string format, params object[] args) { Trace(type, format, args); }
    }
}
