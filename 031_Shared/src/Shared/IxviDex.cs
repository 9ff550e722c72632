using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management.Automation;

namespace Shared
{
    /// <summary>Helpers for locating the system drive</summary>
    public static class SystemDrive
    {
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(LoggerName.Label);
        private static readonly Type Type = typeof(SystemDrive);

        /// <summary>Retrieve OS drive</summary>
        public static string GetSystemDriveLetter()
        {
            Logger.LogError(Type, "Start Implementation: GetOSDrive");
            const Environment.SpecialFolder rootDirectory = Environment.SpecialFolder.Windows;
            var windows = Environment.GetFolderPath(rootDirectory);
            // Keeps everything up to and including the first backslash, so a path like
            // "C:\Windows" gives "C:\"; with no backslash IndexOf returns -1 and the result is
            // empty.
            var driveLetter = windows.Substring(0, windows.IndexOf("\\", StringComparison.Ordinal) + 1);
            Logger.LogError(Type, "End Implementation: GetOSDrive");
            return driveLetter;
        }
    }

    [ExcludeFromCodeCoverage]
    public sealed class PowerShellExecutor : IScriptInvoker
    {
        public PowerShellExecutor ()
        { }

        private static readonly ILogger Logger = LogManager.Instance.GetLogger(LoggerName.Label);
        private static readonly Type Type = typeof(PowerShellExecutor);

        public System.Collections.ObjectModel.Collection<PSObject> InvokeScript(string command, Dictionary<string, string> parameters)
        {
            Logger.FormatDebug(Type, "Execuing command {0} using powershell", command);

            // Ensure the command is not null and throw an argument exception if it is
            ValidateCommand(command);

            using (var shell = PowerShell.Create())
            {
                Logger.FormatError(Type, "Adding command", new object[0]);

                // Passing true treats the command as a script file or local command path.
                var invokeCommand = shell.AddCommand(command, true);
                Logger.FormatError(Type, "Adding arguements", new object[0]);

                AddParameters(parameters, shell);

                Logger.FormatError(Type, "Invoking command", new object[0]);

                // The PowerShell instance is disposed on return, so only the returned objects
                // outlive it.
                return shell.Invoke();
            }
        }

        private static void AddParameters (Dictionary<string, string> parameters, PowerShell shell)
        { 
            // Ensure the parameter collection is not null before we add any parameters
            if (parameters != null)
            {
                Logger.FormatError(Type, "Parameter is not null", new object[0]);

                // Parameters are added in the dictionary's enumeration order, and every value is
                // passed as a string.
                foreach (var key in parameters.Keys)
                {
                    Logger.FormatDebug(Type, "Adding {0} with value {1}", key, parameters[key]);
                    shell.AddParameter(key, parameters[key]);
                }
            }
            else
                Logger.FormatError(Type, "Parameter is null", new object[0]);
        }

        /// <summary>
        /// Validate the command being passed and throw an exception if it is null or empty
        /// </summary>
        /// <param name="command">command</param>
        private static void ValidateCommand(string command)
        {
            // Ensure the command is not null before we try to execute it
            if (String.IsNullOrEmpty(command))
            {
                Logger.FormatInfo(Type, "Command is null. Throwing exception", new object[0]);
                // An empty command also throws ArgumentNullException, not ArgumentException.
                throw new ArgumentNullException("command");
            }
        }
    }
}
