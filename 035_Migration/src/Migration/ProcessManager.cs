/*
 * Wraps System.Diagnostics.Process behind IProcessWatcher. Stop, CheckResponsive and WaitForExit
 * treat a null process as a no-op or return null rather than throwing.
 */
namespace Migration {
  using System.Diagnostics;

  public sealed class ProcessManager : IProcessWatcher {
    public ProcessManager() { }
    public Process FindById(int processId) {
      // Process.GetProcessById throws ArgumentException when no process has that id.
      return Process.GetProcessById(processId);
    }
    public Process[] GetAll() {
      return Process.GetProcesses();
    }
    public void Stop(Process process) {
      if (process != null) process.Kill();
    }
    public bool? CheckResponsive(Process process) {
      bool? ret = null;
      if (process == null) { return ret; }
      return process.Responding;
    }
    /// <summary>
    /// The default timeout of 0 does not block; the call just reports whether the process has
    /// already exited.
    /// </summary>
    public bool? WaitForExit(Process process, int milliseconds = 0) {
      bool? ret = null;
      if (process == null) { return ret; }
      return process.WaitForExit(milliseconds);
    }
  }
}
