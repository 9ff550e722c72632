/*
 * Runs PowerShell script text in a new PowerShell instance and returns the objects it outputs.
 * RunScript rejects a null or empty command, adds the script, binds each dictionary entry to it as
 * a named string parameter, then invokes it and disposes the instance in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;

namespace CdmLauncher
{
    public static class PowerShellRunner
    {
        /// <summary>
        /// Executes the PowerShell command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static Collection<PSObject> RunScript(string command, Dictionary<string, string> parameters)
        {
            // Runs before PowerShell.Create, so a null or empty command throws without creating an
            // instance.
            ValidateCommand(command);
            PowerShell powerShell = PowerShell.Create();
            try
            {
                // True runs the script in a local scope; it must be added before AddParameters,
                // since parameters bind to the most recently added command.
                powerShell.AddScript(command, true);
                AddParameters(parameters, powerShell);
                return powerShell.Invoke();
            }
            finally
            {
                if (powerShell != null)
                {
                    powerShell.Dispose();
                }
            }
        }

        private static void AddParameters(Dictionary<string, string> parameters, PowerShell powerShell)
        {
            // A null dictionary adds no parameters; each key becomes a parameter name with its
            // value as the argument.
            if (parameters != null)
            {
                Dictionary<string, string>.KeyCollection.Enumerator enumerator = parameters.Keys.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        string key = enumerator.Current;
                        powerShell.AddParameter(key, parameters[key]);
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }
            }
        }

        private static void ValidateCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                // Thrown for an empty string too, not only for null.
                throw new ArgumentNullException("command");
            }
        }
    }
}
