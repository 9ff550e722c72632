/*
 * Carries a list of setting names and the SID of the user on the new PC, along with the inherited
 * packet fields. ToString writes a log line from Migration.StringHolder.Text and the base fields.
 */
namespace CalvaDex.Packets.SettingsMigration {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Text;

  [ExcludeFromCodeCoverage]
  public class ListPacket : Migration.PacketBase {
    private List<String> settingList;
    private string newPcUserSid;

    public ListPacket() {}

    public List<String> SettingList {
      get { return settingList; }
      set { settingList = value; }
    }

    public string NewPcUserSid {
      get { return newPcUserSid; }
      set { newPcUserSid = value; }
    }

    public override String ToString() {
      StringBuilder re = new StringBuilder();

      // Whether or not SettingList is null, the text comes from Migration.StringHolder.Text; only
      // the null check on SettingList chooses between the two forms.
      String app = SettingList != null ? String.Join(",", Migration.StringHolder.Text) : Migration.StringHolder.Text;

      StringBuilder i1 = re.Append(
        String.Concat("SettingList: ", app ?? "null", ", "));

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
