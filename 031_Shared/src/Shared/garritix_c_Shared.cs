/*
 * Declares shared contracts and no behaviour: a byte transform taking data, a key and a length, a
 * logging contract built on log4net's ILog, a maintenance action code, and a struct laid out for
 * native interop. Callers reach logging through ILogger and transformation through ITransformer,
 * so any class that implements these must keep the exact member signatures below.
 */
using System;
using System.Runtime.InteropServices;

namespace Shared
{
    /// <summary>
    /// Only the shape is fixed: two arrays and a length go in and an array comes out, and what the
    /// length bounds is up to each implementer.
    /// </summary>
    public interface ITransformer
    {
        byte[] Transform(byte[] data, byte[] key, int length);
    }

    /// <summary>
    /// Apart from the properties and SetProperty, every member takes a Type as its first argument,
    /// ahead of the message or format.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Exposes the underlying log4net logger, letting callers use log4net members this
        /// interface does not wrap.
        /// </summary>
        log4net.ILog Logger { get; }
        LoggerSettings Scope { get; }
        /// <summary>
        /// These flags let a caller test a level before building a costly message or argument
        /// array.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }

        void LogDebug(Type type, object message);
        void LogDebug(Type type, object message, Exception exception);
        void FormatDebug(Type type, string format, params object[] args);
        void FormatDebug(Type type, string format, object arg0);
        void FormatDebug(Type type, string format, object arg0, object arg1, object arg2);
        void FormatDebug(Type type, string format, object arg0, object arg1);
        void LogInfo(Type type, object message);
        void LogInfo(Type type, object message, Exception exception);
        void FormatInfo(Type type, string format, object arg0, object arg1, object arg2);
        void FormatInfo(Type type, string format, object arg0, object arg1);
        void FormatInfo(Type type, string format, object arg0);
        void FormatInfo(Type type, string format, params object[] args);
        void LogWarn(Type type, object message);
        void LogWarn(Type type, object message, Exception exception);
        void FormatWarn(Type type, string format, object arg0, object arg1, object arg2);
        void FormatWarn(Type type, string format, object arg0);
        void FormatWarn(Type type, string format, params object[] args);
        void FormatWarn(Type type, string format, object arg0, object arg1);
        void LogError(Type type, object message, Exception exception);
        void LogError(Type type, object message);
        void FormatError(Type type, string format, object arg0, object arg1, object arg2);
        void FormatError(Type type, string format, object arg0, object arg1);
        void FormatError(Type type, string format, object arg0);
        void FormatError(Type type, string format, params object[] args);
        void LogFatal(Type type, object message);
        void LogFatal(Type type, object message, Exception exception);
        void FormatFatal(Type type, string format, object arg0, object arg1);
        void FormatFatal(Type type, string format, object arg0);
        void FormatFatal(Type type, string format, params object[] args);
        void FormatFatal(Type type, string format, object arg0, object arg1, object arg2);

        // The level names the callers use: Warning is Warn and Trace writes at debug level; with
        // arguments the message is a format.
        void Debug(Type type, object message);
        /// <summary>
        /// C# overload resolution decides which of these runs. Debug(t, "x") binds to the string
        /// overload, since the normal form beats the params form. Debug(t, "x", ex) with an
        /// Exception binds to the string and Exception overload, since Exception is a better match
        /// than object.
        /// </summary>
        void Debug(Type type, string message);
        void Debug(Type type, object message, Exception exception);
        void Debug(Type type, string message, Exception exception);
        void Debug(Type type, string format, params object[] args);
        void DebugFormat(Type type, string format, params object[] args);
        void Info(Type type, object message);
        void Info(Type type, string message);
        void Info(Type type, object message, Exception exception);
        void Info(Type type, string message, Exception exception);
        void Info(Type type, string format, params object[] args);
        void InfoFormat(Type type, string format, params object[] args);
        void Warn(Type type, object message);
        void Warn(Type type, string message);
        void Warn(Type type, object message, Exception exception);
        void Warn(Type type, string message, Exception exception);
        void Warn(Type type, string format, params object[] args);
        void WarnFormat(Type type, string format, params object[] args);
        void Warning(Type type, object message);
        void Warning(Type type, string message);
        void Warning(Type type, object message, Exception exception);
        void Warning(Type type, string message, Exception exception);
        void Warning(Type type, string format, params object[] args);
        void Error(Type type, object message);
        void Error(Type type, string message);
        void Error(Type type, object message, Exception exception);
        void Error(Type type, string message, Exception exception);
        void Error(Type type, string format, params object[] args);
        void ErrorFormat(Type type, string format, params object[] args);
        void Fatal(Type type, object message);
        void Fatal(Type type, string message);
        void Fatal(Type type, object message, Exception exception);
        void Fatal(Type type, string message, Exception exception);
        void Fatal(Type type, string format, params object[] args);
        void FatalFormat(Type type, string format, params object[] args);
        void Trace(Type type, object message);
        void Trace(Type type, string message);
        void Trace(Type type, object message, Exception exception);
        void Trace(Type type, string message, Exception exception);
        void Trace(Type type, string format, params object[] args);
        void TraceFormat(Type type, string format, params object[] args);
        void LogTrace(Type type, object message);
        void LogTrace(Type type, object message, Exception exception);
        /// <summary>
        /// With no string message overload beside it, LogTrace(t, "x") binds here with an empty
        /// argument array rather than to the object overload, because string to string is a better
        /// conversion than string to object.
        /// </summary>
        void LogTrace(Type type, string format, params object[] args);
        void SetProperty(string key, string value);
    }

    /// <summary>
    /// Each value is set explicitly, so reordering the members leaves their integers unchanged, and
    /// default(MaintenanceAction) is None because it is 0.
    /// </summary>
    public enum MaintenanceAction
    {
        None = 0,
        Migration = 1,
        Backup = 2,
        Wipe = 3,
        NoneButNeedsPcFlag = 4,
    }

    /// <summary>
    /// Sequential layout keeps the fields in declared order for marshaling, so reordering them
    /// changes the native layout. CharSet.Unicode marshals the string fields as UTF-16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct NativeEntry
    {
        public int Id;
        public int Version;
        public string Name;
        public string Path;
        public string Description;
        public IntPtr Address;
        public byte[] Data;
        public int Length;
        public IntPtr Handle;
    }
}
