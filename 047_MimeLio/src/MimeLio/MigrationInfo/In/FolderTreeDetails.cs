/*
 * Carries a list of root directory strings under the command name FolderTreeDetails and the shared
 * message ID MigrationInfo, and renders itself as one comma-separated text line for logging or
 * display.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.MigrationInfo.In
{
  [ExcludeFromCodeCoverage]
  public class FolderTreeDetails : MessageBase
  {
    /// <summary>
    /// Backing field for RootDirectory; it stays null until a caller assigns a list.
    /// </summary>
    List<string> _rootDirectory;

    public FolderTreeDetails(
    )
    {
    }

    public override string Command
    {
      get
      {
        return "FolderTreeDetails";
      }
    }

    public override string MessageID
    {
      get
      {
        return "MigrationInfo";
      }
    }

    public List<string> RootDirectory
    {
      get
      {
        return _rootDirectory;
      }

      set
      {
        _rootDirectory = value;
      }
    }

    public override string ToString()
    {
      StringBuilder strBldr;
      string rootDirectory;

      // A null list becomes an empty string, so the text shows <!!>; entries ["a","b"] give
      // <!a,b!>.
      rootDirectory = this.RootDirectory == null ? string.Empty : string.Join(",", this.RootDirectory);

      strBldr = new StringBuilder();
      strBldr.Append("Command: " + Command + ", ");
      strBldr.Append("MessageID: " + MessageID + ", ");
      strBldr.Append("RootDirectory: <!" + (rootDirectory ?? "null") + "!>, ");
      strBldr.Append("Component: " + Component + ", ");
      strBldr.AppendFormat("NewPC: {0}, ", NewPC);
      strBldr.Append("JobID: " + JobID);

      return strBldr.ToString();
    }
  }
}
