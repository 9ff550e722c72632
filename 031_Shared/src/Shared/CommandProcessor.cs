/*
 * Runs a command line through cmd.exe in a hidden window and reports the outcome as an integer.
 * The first method returns the raw exit code; the second also captures standard output and maps
 * the result to 0 or 1. Both build the same ProcessStartInfo, wait at most 30 seconds, and log the
 * exit code once the process has exited. Four exception types are caught, logged and turned into a
 * return value of 1, while any other exception reaches the caller.
 */
namespace Shared
{
    #region NameSpaces

    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    #endregion NameSpaces

    /// <summary>
    ///  This class to execute a command.
    /// </summary>
    public sealed class CommandProcessor : CommandBase, ICommandRunner
    {

        /// <summary>
        /// Both methods use this logger, and every log call passes LoggerType with it so entries
        /// are attributed to this class.
        /// </summary>
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(LoggerName.Label);

        private static readonly Type LoggerType = typeof(CommandProcessor);


        #region public method implementation

        /// <summary>
        /// This method runs a command.
        /// </summary>
        /// <param name="command">the command need run.</param>
        /// <returns>the exit code for the run command.</returns>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public int RunCommand(string command)
        {
            Logger.FormatError(LoggerType, "Start Implementation: CommandProcess()", new object[] { });
            Logger.FormatDebug(LoggerType, "The command is {0}", command);

            try
            {
                using (Process processSubject = new Process())
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = "cmd.exe";
                    processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processStartInfo.CreateNoWindow = true;
                    // The whole command string becomes cmd.exe's argument line, so the caller
                    // supplies any cmd switches. With UseShellExecute false, cmd.exe is started
                    // directly rather than through the shell.
                    processStartInfo.Arguments = command;
                    processStartInfo.UseShellExecute = false;
                    ProcessStartInfo currentProcessStartInfo = processStartInfo;

                    processSubject.StartInfo = currentProcessStartInfo;
                    processSubject.StartInfo.RedirectStandardOutput = false;
                    bool isReSt = processSubject.Start();
                    // Waits up to 30000 ms, that is 30 seconds. The bool result is not used; the
                    // HasExited check below decides whether the exit code is logged.
                    bool isReWait = processSubject.WaitForExit(30000);
                    if (processSubject.HasExited)
                    {
                        Logger.FormatError(LoggerType, "End Implementation: CommandProcess()", new object[] { });
                        Logger.FormatError(LoggerType, "The Process has exited with code:{0} ", processSubject.ExitCode);
                    }

                    // If the process is still running after the wait, reading ExitCode throws
                    // InvalidOperationException, which the first catch turns into 1. A command
                    // that itself exits with 1 therefore returns the same value as a timeout or a
                    // start failure.
                    return processSubject.ExitCode;
                }
            }
            catch (InvalidOperationException ioe)
            {
                // The catches also cover Start failing, for example with a Win32Exception when the
                // executable cannot be launched. Each one logs the exception and returns 1.
                Logger.FormatInfo(LoggerType, "The exception is {0}", ioe);
                return 1;
            }
            catch (ArgumentNullException ane) 
            {
                Logger.FormatInfo(LoggerType, "The exception is {0}", ane);
                return 1;
            }
            catch (Win32Exception we32) 
            {
                Logger.FormatInfo(LoggerType, "The exception is {0}", we32);
                return 1;
            }
            catch (InvalidEnumArgumentException ieae)
            {
                Logger.FormatInfo(LoggerType, "The exception is {0}", ieae);
                return 1;
            }
            
        }

        /// <summary>
        /// This method runs a command and get the output.
        /// </summary>
        /// <param name="command">the command need run.</param>
        /// <param name="output">output after run the command</param>
        /// <returns>0 if the command exited with code 0, otherwise 1.</returns>
        public int RunCommandWithOutput(string command, ref string output)
        {
            
            // The return code starts at 1 and every catch block leaves it unchanged, so a failure
            // to start the process or a timeout returns 1, as RunCommand does. When that happens,
            // output keeps whatever value the caller passed in.
            var returnCode = 1;
            Logger.FormatError(LoggerType, "Start Implementation: CommandProcess()", new object[] { });
            Logger.FormatDebug(LoggerType, "The command is {0}", command);

            try
            {
                using (Process processSubject = new Process())
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = "cmd.exe";
                    processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processStartInfo.CreateNoWindow = true;
                    processStartInfo.Arguments = command;
                    processStartInfo.UseShellExecute = false;
                    ProcessStartInfo currentProcessStartInfo = processStartInfo;

                    processSubject.StartInfo = currentProcessStartInfo;
                    // Redirecting standard output requires UseShellExecute to be false, which is
                    // set above.
                    processSubject.StartInfo.RedirectStandardOutput = true;
                    bool isReSt = processSubject.Start();
                    // Output is read to the end before waiting, so the child cannot block on a
                    // full pipe buffer. ReadToEnd returns only when the child closes its standard
                    // output, so the 30-second limit starts counting only after that. Output is
                    // assigned before the exit code is checked, so on a non-zero exit or a timeout
                    // the caller still gets the captured text along with a return of 1.
                    output = processSubject.StandardOutput.ReadToEnd();
                    bool isReWait = processSubject.WaitForExit(30000);
                    if (processSubject.HasExited)
                    {
                        Logger.FormatError(LoggerType, "End Implementation: CommandProcess()", new object[] { });
                        Logger.FormatError(LoggerType, "The Process has exited with code:{0} ", processSubject.ExitCode);

                    }

                    // Any non-zero exit code collapses to 1, so exit code 5 returns 1. On a
                    // timeout, ExitCode throws here and the catch leaves returnCode at 1.
                    if (processSubject.ExitCode == 0)
                    {
                        returnCode = 0;
                    }
                    else
                    {
                        returnCode = 1;
                    }


                }
            }
            catch (InvalidOperationException ioe)
            {
                Logger.FormatInfo(LoggerType, "The exception is {0}", ioe);
                
            }
            catch (ArgumentNullException ane)
            {
                Logger.FormatInfo(LoggerType, "The exception is {0}", ane);
                
            }
            catch (Win32Exception we32)
            {
                Logger.FormatInfo(LoggerType, "The exception is {0}", we32);
                
            }
            catch (InvalidEnumArgumentException ieae)
            {
                Logger.FormatInfo(LoggerType, "The exception is {0}", ieae);
               
            }

            // Reached after both success and caught failures; only an exited process with exit
            // code 0 yields 0.
            return returnCode;
        }

     
        #endregion
    }
}
