/*
 * Message with command FolderTreeDetailsResponse and message ID MigrationInfo that carries a list
 * of DirectoryDetails entries; ToString gives a one-line summary ending with the base class's
 * Component, NewPC and JobID values.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.MigrationInfo.Out
{
  [ExcludeFromCodeCoverage]
  public class FolderTreeDetailsResponse : MessageBase
  {
    List<DirectoryDetails> _folderTreeInfo;

    public FolderTreeDetailsResponse(
    )
    {
    }

    public override string Command
    {
      get
      {
        return "FolderTreeDetailsResponse";
      }
    }

    public override string MessageID
    {
      get
      {
        return "MigrationInfo";
      }
    }

    public List<DirectoryDetails> FolderTreeInfo
    {
      get
      {
        return _folderTreeInfo;
      }

      set
      {
        _folderTreeInfo = value;
      }
    }

    public override string ToString()
    {
      StringBuilder strBldr;

      strBldr = new StringBuilder();
      strBldr.Append("Command: " + Command + ", ");
      strBldr.Append("MessageID: " + MessageID + ", ");
      // List<T> does not override ToString, so a non-null list prints its type name rather than
      // its entries; only a null list prints null.
      strBldr.Append("FolderTreeInfo: " + (this.FolderTreeInfo?.ToString() ?? "null") + ", ");
      strBldr.Append("Component: " + Component + ", ");
      strBldr.AppendFormat("NewPC: {0}, ", NewPC);
      strBldr.Append("JobID: " + JobID);

      return strBldr.ToString();
    }
  }
}
