/*
 * Describes one process by name, file description, id and window title. Summary formats the first
 * three with the invariant culture so the text does not change with locale.
 */
namespace Migration {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;

  [ExcludeFromCodeCoverage]
  public sealed class ProcessInfo {
    private string processName;
    private string processFileDescription;
    private int processId;
    private string mainWindowTitle;
    public ProcessInfo() { }
    /// <summary>
    /// MainWindowTitle is not part of this summary, and null names print as empty.
    /// </summary>
    public string Summary { get {
    CultureInfo x = CultureInfo.InvariantCulture;
    string y = "ProcessName:{0} | ProcessFileDescription:{1} | ProcessId:{2}";
    object[] z = new object[3];
    z[0] = ProcessName;
    z[1] = ProcessFileDescription;
    z[2] = ProcessId;
    return String.Format(x, y, z);
    } }
    public string ProcessName { get { return processName; } set { processName = value; } }
    public string ProcessFileDescription { get { return processFileDescription; } set { processFileDescription = value; } }
    public int ProcessId { get { return processId; } set { processId = value; } }
    public string MainWindowTitle { get { return mainWindowTitle; } set { mainWindowTitle = value; } }
  }
}
