/*
 * Writes SDK log messages to the console, prefixing each with its level tag in square brackets.
 * Each level has an unconditional overload and one that writes only when its condition is true.
 */
using System;

namespace Torritix.ServiceOS
{
    /// <summary>
    /// The logger used internal when the user didn't provide implementation of <see cref="ISDKLogger"/>
    /// </summary>
    internal class DefaultLogger: ISDKLogger
    {
        #region ISDKLogger Members

        public void Debug(string text2Log)
        {
            // Debug("started") prints "[DEBUG] started"; a null text2Log prints just "[DEBUG] ",
            // because C# string concatenation treats null as empty.
            Console.WriteLine("[DEBUG] " + text2Log);
        }

        public void Debug(bool condition, string text2Log)
        {
            // When condition is false nothing is written, but the caller has still built the
            // message string.
            if (condition) Console.WriteLine("[DEBUG] " + text2Log);
        }

        public void Error(string text2Log)
        {
            Console.WriteLine("[ERROR] " + text2Log);
        }

        public void Error(bool condition, string text2Log)
        {
            if (condition) Console.WriteLine("[ERROR] " + text2Log);
        }

        public void Fatal(string text2Log)
        {
            // Like the other levels, this writes to standard output and does not stop the process.
            Console.WriteLine("[FATAL] " + text2Log);
        }

        public void Fatal(bool condition, string text2Log)
        {
            if (condition) Console.WriteLine("[FATAL] " + text2Log);
        }

        public void Info(string text2Log)
        {
            Console.WriteLine("[INFO] " + text2Log);
        }

        public void Info(bool condition, string text2Log)
        {
            if (condition) Console.WriteLine("[INFO] " + text2Log);
        }

        public void Warn(string text2Log)
        {
            Console.WriteLine("[WARN] " + text2Log);
        }

        public void Warn(bool condition, string text2Log)
        {
            if (condition) Console.WriteLine("[WARN] " + text2Log);
        }

        #endregion
    }
}
