using System;
using System.Diagnostics;

namespace BusinessIntelligenceTransfer.Statistics
{
    /// <summary>
    /// BI upload log, written to the trace listeners of the host program. Log writes only when its
    /// flag is set (debug runs or notable events); LogCritical always writes.
    /// </summary>
    public static class BILog
    {
        public static void Log(string className, string message, bool isLog)
        {
            Log(className, message, 0, isLog);
        }

        public static void Log(string className, string message, int line, bool isLog)
        {
            if (isLog)
            {
                Write("INFO", className, message, line);
            }
        }

        public static void LogCritical(string className, string message, int line = 0)
        {
            Write("CRITICAL", className, message, line);
        }

        private static void Write(string level, string className, string message, int line)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}({3}) {4}", DateTime.Now, level, className, line, message));
        }
    }
}
