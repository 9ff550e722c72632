using System;

namespace Migration
{
    /// <summary>Other names the migration pieces use for the foundation logger's levels.</summary>
    public static class LoggerNames
    {
        public static void LogVerbose(this ILogger logger, Type type, string format, params object[] args)
        {
            logger.Debug(type, format, args);
        }

        public static void Verbose(this ILogger logger, Type type, string format, params object[] args)
        {
            logger.Debug(type, format, args);
        }

        public static void LogMessage(this ILogger logger, Type type, string format, params object[] args)
        {
            logger.Info(type, format, args);
        }

        public static void LogExceptionWithCustomMessage(this ILogger logger, Type type, string format, params object[] args)
        {
            logger.Error(type, format, args);
        }

        public static void LogDebug(this ILogger logger, Type type, string format, params object[] args)
        {
            logger.Debug(type, format, args);
        }

        public static void LogError(this ILogger logger, Type type, string format, params object[] args)
        {
            logger.Error(type, format, args);
        }

        public static void LogWarning(this ILogger logger, Type type, string format, params object[] args)
        {
            logger.Warn(type, format, args);
        }

        public static void MigError(this ILogger logger, Type type, string format, params object[] args)
        {
            logger.Error(type, format, args);
        }

        public static void LogException(this ILogger logger, Type type, string message, Exception exception = null)
        {
            logger.Error(type, message, exception);
        }
    }
}
