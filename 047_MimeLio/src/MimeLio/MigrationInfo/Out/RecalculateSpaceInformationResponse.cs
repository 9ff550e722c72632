/*
 * Message with command RecalculateSpaceInformationResponse and message ID MigrationInfo that pairs
 * a DriveInventory of space information with a list of DriveMapping entries; both are plain
 * settable references that stay null until assigned.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.MigrationInfo.Out
{
  [ExcludeFromCodeCoverage]
  public class RecalculateSpaceInformationResponse : MessageBase
  {
    DriveInventory _driveSpaceInfo;
    List<DriveMapping> _driveMapping;

    public RecalculateSpaceInformationResponse(
    )
    {
    }

    public override string Command
    {
      get
      {
        return "RecalculateSpaceInformationResponse";
      }
    }

    public override string MessageID
    {
      get
      {
        return "MigrationInfo";
      }
    }

    public DriveInventory DriveSpaceInfo
    {
      get
      {
        return _driveSpaceInfo;
      }

      set
      {
        _driveSpaceInfo = value;
      }
    }

    public List<DriveMapping> DriveMapping
    {
      get
      {
        return _driveMapping;
      }

      set
      {
        _driveMapping = value;
      }
    }

    public override string ToString()
    {
      StringBuilder strBldr;

      strBldr = new StringBuilder();
      strBldr.Append("Command: " + Command + ", ");
      strBldr.Append("MessageID: " + MessageID + ", ");
      // The inventory prints through its own ToString, or as null when unset; how readable that
      // text is depends on the DriveInventory type.
      strBldr.Append("DriveSpaceInfo: " + (this.DriveSpaceInfo?.ToString() ?? "null") + ", ");
      // As a List<T>, a set mapping list prints its type name, not its entries; only null prints
      // as null.
      strBldr.Append("DriveMapping: " + (this.DriveMapping?.ToString() ?? "null") + ", ");
      strBldr.Append("Component: " + Component + ", ");
      strBldr.AppendFormat("NewPC: {0}, ", NewPC);
      strBldr.Append("JobID: " + JobID);

      return strBldr.ToString();
    }
  }
}
