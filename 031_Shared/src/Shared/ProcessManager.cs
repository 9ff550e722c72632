/*
 * Starts external executables with redirected standard streams, keeps each started process in a
 * shared map keyed by process id, and can kill all tracked processes at once. StartProcessAsync
 * validates the arguments and calls the signature check before it builds and starts the process,
 * then hands back the three streams and a task that waits for exit. That task, or the failure
 * path, removes the entry from the map and disposes the Process object, so the map holds only
 * processes started here whose wait has not finished. KillAllProcesses walks the same map without
 * removing entries.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Shared
{
    /// <summary>
    /// Static class to manage all process invoked by CDM process
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ProcessManager
    {
        private const string CDpathNotRooted = "Path needs to be rooted";
        /// <summary>
        /// The waiting tasks, the failure path and KillAllProcesses can all reach this map from
        /// different threads, which is why a concurrent dictionary is used.
        /// </summary>
        private static readonly ConcurrentDictionary<int, System.Diagnostics.Process> ChildProcesses = new ConcurrentDictionary<int, System.Diagnostics.Process>();
        private static readonly ILogger Log = LogManager.Instance.GetLogger(LoggerName.Label);
        private static readonly Type LogType = typeof (ProcessManager);

        /// <summary>
        /// Start a process. The method waits asynchronously.
        /// </summary>
        /// <param name="filePath">The full path, file name + extension.</param>
        /// <param name="arguments">arguments to be passed to process</param>
        /// <param name="encoding">encoding for the streams</param>
        /// <param name="standardInput">input stream</param>
        /// <param name="standardOutput">output stream</param>
        /// <param name="standardError">error stream</param>
        /// <returns>task awaiting exit code</returns>
        public static Task<int> StartProcessAsync(string filePath, string arguments, Encoding encoding, out StreamWriter standardInput, out StreamReader standardOutput, out StreamReader standardError)
        {
            Log.FormatError(LogType, "Executing process <!{0}!>, {1}", filePath, arguments, new StackTrace());

            // Validation must come before the next log line, which reads encoding.EncodingName and
            // would fail with a NullReferenceException on a null encoding instead of the
            // ArgumentNullException thrown here.
            ValidateArguments(filePath, encoding);
            Log.FormatDebug(LogType, "Using encoding {0} with code page {1}", encoding.EncodingName, encoding.CodePage, new StackTrace());
            SignatureValidator.VerifyExecutableSignature(filePath, Rank.Critical);

            System.Diagnostics.Process process = null;

            // -1 marks that no process id was obtained; RemoveProcessFromDictionary ignores it, so
            // a failure before the id is assigned removes nothing from the map.
            int processId = -1;

            try
            {
                Log.LogDebug(LogType, "Signature valid. Constructing process");
                process = ConstructProcess(filePath, arguments, encoding);
                Log.LogDebug(LogType, "Starting process");
                var hasProcessStarted = process.Start();
                Log.LogDebug(LogType, "Adding process to map");
                processId = process.Id;
                bool added = ChildProcesses.TryAdd(processId, process);
                Log.FormatDebug(LogType, "Adding processes invoked by CDM as child, will terminate on CDM close. Id: <#{0}#>, process: <#{1}#>", processId, process);
                JobObjectTracker.AddChildProcess(process);
                Log.LogDebug(LogType, "Attaching streams");
                // The out parameters are assigned only on the success path; any exception is
                // rethrown, so callers never see them unassigned.
                standardOutput = process.StandardOutput;
                standardInput = process.StandardInput;
                standardError = process.StandardError;

                // The returned task blocks a thread-pool thread in WaitForExit until the process
                // ends.
                return Task.Run(() =>
                {
                    Log.LogError(LogType, "Waiting for exit");
                    process.WaitForExit();
                    // The exit code is read before RemoveProcessFromDictionary disposes the
                    // Process object, after which it can no longer be queried.
                    int exitCode = process.ExitCode;
                    Log.LogDebug(LogType, "Process exited");
                    RemoveProcessFromDictionary(processId);
                    Log.FormatError(LogType, "<!{0}!> {1} exited with code {2}", filePath, arguments, exitCode);
                    return exitCode;
                });
            }
            catch (Exception exception)
            {
                // Removes and disposes the entry if the process had already been added, then
                // rethrows the original exception.
                RemoveProcessFromDictionary(processId);
                Log.FormatInfo(LogType, "Caught exception {0}", exception);
                throw;
            }
        }

        /// <summary>
        /// Method to remove a process from the map
        /// </summary>
        /// <param name="processId"></param>
        private static void RemoveProcessFromDictionary(int processId)
        {
            System.Diagnostics.Process process;

            try
            {
                if (processId != -1)
                {
                    // TryRemove returns false when the id is absent, so a second removal of the
                    // same id disposes nothing.
                    var removed = ChildProcesses.TryRemove(processId,
                        out process);
                    if (removed == true)
                    {
                        Log.FormatError(LogType, "Process Removed from dictionary, processId: <#{0}#>", processId);
                        if (process != null)
                        {
                            //destroy resources making the process object unusable.
                            process.Dispose();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.FormatInfo(LogType, "Caught exception {0}, while removing process: <#{1}#>", exception, processId);
                throw;
            }
        }

        /// <summary>
        /// Kill all external processes invoked by CDM
        /// </summary>
        public static void KillAllProcesses()
        {
            Log.LogError(LogType, "Start Implementation StopAll()");

            // Values returns a snapshot, so processes added or removed during the loop do not
            // disturb it; entries are not removed here, because the waiting task removes them once
            // the process exits.
            foreach (var childProcess in ChildProcesses.Values)
            {
                // Each process is handled in its own try block, so a failure on one does not stop
                // the others from being killed.
                try
                {
                    Log.FormatError(LogType, "Trying to kill process with id <#{0}#>", childProcess);
                    if (childProcess.HasExited == false)
                    {
                        Log.FormatError(LogType, "Killing process with id <#{0}#>", childProcess.Id);
                        childProcess.Kill();
                    }
                    else
                    {
                        Log.FormatError(LogType, "Process with id <#{0}#> has exited", childProcess);
                    }
                }
                catch (Exception exception)
                {
                    // Failures whose message contains "Process has exited" are logged with the
                    // message text only; any other failure is logged with the exception object
                    // passed along.
                    if ((exception.Message != null) && (exception.Message.Contains("Process has exited") == true))
                        Log.LogError(LogType, "Unable to kill process - " + exception.Message);
                    else
                        Log.LogInfo(LogType, "Unable to kill process - ", exception);
                }
            }

            Log.LogError(LogType, "End Implementation StopAll()");
        }

        /// <summary>
        /// Constuct an instance of the process.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="arguments"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        private static System.Diagnostics.Process ConstructProcess(string filePath, string arguments, Encoding encoding)
        {
            var process = new System.Diagnostics.Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = filePath;
            startInfo.Arguments = arguments;
            // Shell execution must be off for stream redirection to work; all three standard
            // streams are redirected, and the given encoding applies to output and error but not
            // to input.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = true;
            startInfo.StandardOutputEncoding = encoding;
            startInfo.StandardErrorEncoding = encoding;
            // The hidden window style and CreateNoWindow together keep the child from opening a
            // console window.
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            process.StartInfo = startInfo;

            return process;
        }

        /// <summary>
        /// validate if the arguments needed to start the executable are set
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="encoding"></param>
        private static void ValidateArguments(string filePath, Encoding encoding)
        {
            // The checks run in this order: a null, empty or whitespace path throws
            // ArgumentNullException, a relative path such as tool.exe throws ArgumentException,
            // and a null encoding throws ArgumentNullException; both path cases name the parameter
            // pathToExecutable.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                Log.FormatInfo(LogType, "Path to the executable is null. Throwing exception", new StackTrace(0));
                throw new ArgumentNullException("pathToExecutable");
            }

            if (System.IO.Path.IsPathRooted(filePath)==false)
            {
                Log.FormatInfo(LogType, "Path to the executable is not rooted. Throwing exception", new StackTrace(0));
                throw new ArgumentException(CDpathNotRooted, "pathToExecutable");
            }

            if (null == encoding)
            {
                Log.FormatInfo(LogType, "Encoding is null. Throwing exception", new StackTrace(0));
                throw new ArgumentNullException("encoding");
            }
        }
    }
}
