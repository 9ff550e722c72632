/*
 * Base for every packet shown. The constructor derives Module and Command from the runtime type,
 * gives each instance a fresh GUID token and stamps the local time of creation, so subclasses need
 * no setup code.
 */
namespace Migration {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Text;
  using Newtonsoft.Json;

  [ExcludeFromCodeCoverage]
  public abstract class PacketBase {

    private readonly string module;
    private readonly string command;
    private string idempotencyToken;
    private readonly DateTime time;

    protected PacketBase() {
      // Command is the concrete class name, for example "ListPacket".
      command = GetType().Name;
      // Module is the last namespace segment. For CalvaDex.Packets.SettingsMigration it is
      // "SettingsMigration"; a namespace without a dot yields the whole name.
      module = GetType().Namespace.Substring(GetType().Namespace.LastIndexOf('.') + 1);
      // Each new instance gets a new GUID; the setter lets a caller reuse a token that was
      // received.
      IdempotencyToken = Guid.NewGuid().ToString();
      time = DateTime.Now;
    }

    public String Module {
      get {
        return module;
      }
    }

    public String Command {
      get {
        return command;
      }
    }

    public String IdempotencyToken {
      get { return idempotencyToken; }
      set { idempotencyToken = value; }
    }

    /// <summary>
    /// Newtonsoft.Json leaves Time out of serialized output, so the receiving side only ever sees
    /// its own construction time.
    /// </summary>
    [JsonIgnore]
    public DateTime Time {
      get {
        return time;
      }
    }

    public override String ToString() {
      return
        new StringBuilder("Packet[Module=").Append(Module).Append(",Command=").Append(Command).Append(",Time=").Append(Time).Append("]").ToString();
    }
  }
}
