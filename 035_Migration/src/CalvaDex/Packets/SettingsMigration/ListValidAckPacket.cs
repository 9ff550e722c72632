/*
 * Carries one acknowledgement flag plus the inherited packet fields. ToString prints them all on
 * one line.
 */
namespace CalvaDex.Packets.SettingsMigration {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Text;

  [ExcludeFromCodeCoverage]
  public class ListValidAckPacket : Migration.PacketBase {
    private bool acknowledgement;

    public ListValidAckPacket() {}

    public bool Acknowledgement {
      get { return acknowledgement; }
      set { acknowledgement = value; }
    }

    public override String ToString() {
      StringBuilder re = new StringBuilder();

      StringBuilder i1 = re.Append(
        String.Format("Acknowledgement: {0}, ", Acknowledgement));

      StringBuilder i2 = re.Append(
        String.Concat("Module: ", Module, ", "));

      StringBuilder i3 = re.Append(
        String.Concat("Command: ", Command, ", "));

      StringBuilder i4 = re.Append(
        String.Concat("IdempotencyToken: ", IdempotencyToken, ", "));

      StringBuilder i5 = re.Append(
        String.Format("Time: {0}", Time));

      return re.ToString();
    }
  }
}
