/*
 * Holds an operating system's name and architecture as two settable strings, both null until
 * assigned.
 */
namespace Migration {
  using System.Diagnostics.CodeAnalysis;

  [ExcludeFromCodeCoverage]
  public sealed class OsInfo {
    private string osName;
    private string osArchitecture;
    public OsInfo() { }
    public string OSName { get { return osName; } set { osName = value; } }
    public string OSArchitecture { get { return osArchitecture; } set { osArchitecture = value; } }
  }
}
