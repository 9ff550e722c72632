/*
 * Minimal message with command Status and message ID MigrationInfo and no fields of its own;
 * ToString lists the command, message ID and the base class's Component, NewPC and JobID values,
 * separated by commas.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.MigrationInfo.Out
{
  [ExcludeFromCodeCoverage]
  public class Status : MessageBase
  {
    public Status(
    )
    {
    }

    public override string Command
    {
      get
      {
        return "Status";
      }
    }

    public override string MessageID
    {
      get
      {
        return "MigrationInfo";
      }
    }

    public override string ToString()
    {
      StringBuilder strBldr;

      strBldr = new StringBuilder();
      strBldr.Append("Command: " + Command + ", ");
      strBldr.Append("MessageID: " + MessageID + ", ");
      strBldr.Append("Component: " + Component + ", ");
      strBldr.AppendFormat("NewPC: {0}, ", NewPC);
      // JobID is appended last, without a trailing separator.
      strBldr.Append("JobID: " + JobID);

      return strBldr.ToString();
    }
  }
}
