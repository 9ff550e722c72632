using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A named logger as the Obviria parts call it (log4net shape).
    /// </summary>
    public interface ILog
    {
        void Debug(string message, Exception exception = null);
        void Info(string message, Exception exception = null);
        void Warn(string message, Exception exception = null);
        void Error(string message, Exception exception = null);
    }
}
