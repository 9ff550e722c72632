using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Migration
{
    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        /// <summary>
        /// Starts the program with its standard streams redirected; the task ends with its exit code.
        /// </summary>
        private static Task<int> ExecutionProcess(string fileName, string arguments, string workingDirectory, out StreamWriter input, out StreamReader output, out StreamReader error)
        {
            var process = new Process();
            process.StartInfo = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            process.EnableRaisingEvents = true;
            var exited = new TaskCompletionSource<int>();
            process.Exited += (sender, e) => exited.TrySetResult(process.ExitCode);
            process.Start();
            input = process.StandardInput;
            output = process.StandardOutput;
            error = process.StandardError;
            return exited.Task;
        }
    }
}
