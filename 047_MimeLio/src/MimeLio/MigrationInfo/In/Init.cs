/*
 * Message with command Init and message ID MigrationInfo that carries an optional list of detail
 * strings, and whose ToString builds a single comma-separated summary line.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.MigrationInfo.In
{
  [ExcludeFromCodeCoverage]
  public class Init : MessageBase
  {
    /// <summary>
    /// Backing field for Details; null until set, and the assigned list is held by reference.
    /// </summary>
    List<string> _details;

    public Init(
    )
    {
    }

    public override string Command
    {
      get
      {
        return "Init";
      }
    }

    public override string MessageID
    {
      get
      {
        return "MigrationInfo";
      }
    }

    public List<string> Details
    {
      get
      {
        return _details;
      }

      set
      {
        _details = value;
      }
    }

    public override string ToString()
    {
      StringBuilder strBldr;
      string details;

      // A null list and an empty list both print as nothing after "Details: ", and unlike
      // RootDirectory there are no <! !> delimiters.
      details = this.Details == null ? string.Empty : string.Join(",", this.Details);

      strBldr = new StringBuilder();
      strBldr.Append("Command: " + Command + ", ");
      strBldr.Append("MessageID: " + MessageID + ", ");
      strBldr.Append("Details: " + (details ?? "null") + ", ");
      strBldr.Append("Component: " + Component + ", ");
      strBldr.AppendFormat("NewPC: {0}, ", NewPC);
      strBldr.Append("JobID: " + JobID);

      return strBldr.ToString();
    }
  }
}
