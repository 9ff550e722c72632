/*
 * Holds three admin-related flags as a plain data object, with no logic of its own; each flag is
 * false until it is set.
 */
namespace Migration {
  using System.Diagnostics.CodeAnalysis;

  [ExcludeFromCodeCoverage]
  public sealed class AdminStatus {
    private bool isUserAdmin;
    private bool runInAdmin;
    private bool isAdmin;
    public AdminStatus() { }
    public bool IsUserAdmin { get { return isUserAdmin; } set { isUserAdmin = value; } }
    public bool RunInAdmin { get { return runInAdmin; } set { runInAdmin = value; } }
    public bool IsAdmin { get { return isAdmin; } set { isAdmin = value; } }
  }
}
