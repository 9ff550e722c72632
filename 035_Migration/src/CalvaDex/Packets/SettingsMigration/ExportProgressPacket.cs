/*
 * Reports the export result for one setting: its id, status text, reason and integer error code,
 * together with the inherited packet fields. ToString joins all of them into a single
 * comma-separated line, and the Time field closes that line.
 */
namespace CalvaDex.Packets.SettingsMigration {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Text;

  [ExcludeFromCodeCoverage]
  public class ExportProgressPacket : Migration.PacketBase {
    private string settingId;
    private string settingStatus;
    private string reason;
    /// <summary>
    /// An int that was never set defaults to 0, so ToString prints "ErrorCode: 0" until a value is
    /// assigned.
    /// </summary>
    private int errorCode;

    public ExportProgressPacket() {}

    public string SettingId {
      get { return settingId; }
      set { settingId = value; }
    }

    public string SettingStatus {
      get { return settingStatus; }
      set { settingStatus = value; }
    }

    public string Reason {
      get { return reason; }
      set { reason = value; }
    }

    public int ErrorCode {
      get { return errorCode; }
      set { errorCode = value; }
    }

    public override String ToString() {
      StringBuilder re = new StringBuilder();

      // String.Concat prints a null string as an empty string, so an unset SettingId gives
      // "SettingId: , ".
      StringBuilder i1 = re.Append(
        String.Concat("SettingId: ", SettingId, ", "));

      StringBuilder i2 = re.Append(
        String.Concat("SettingStatus: ", SettingStatus, ", "));

      StringBuilder i3 = re.Append(
        String.Concat("Reason: ", Reason, ", "));

      // String.Format is used because ErrorCode is an int, not a string.
      StringBuilder i4 = re.Append(
        String.Format("ErrorCode: {0}, ", ErrorCode));

      StringBuilder i5 = re.Append(
        String.Concat("Module: ", Module, ", "));

      StringBuilder i6 = re.Append(
        String.Concat("Command: ", Command, ", "));

      StringBuilder i7 = re.Append(
        String.Concat("IdempotencyToken: ", IdempotencyToken, ", "));

      // Time is the last field and carries no trailing separator.
      StringBuilder i8 = re.Append(
        String.Format("Time: {0}", Time));

      return re.ToString();
    }
  }
}
