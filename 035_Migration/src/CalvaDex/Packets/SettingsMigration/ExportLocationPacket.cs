/*
 * Holds the location of a settings export file plus the authentication code, initialization vector
 * and per-registry HMAC values that go with it, on top of the module, command, token and time from
 * PacketBase. ToString builds a one-line log form and keeps the secret values out of it.
 */
namespace CalvaDex.Packets.SettingsMigration {
  using Migration;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Text;

  [ExcludeFromCodeCoverage]
  public class ExportLocationPacket : PacketBase {
    private string fileLocation;
    private string authenticationCode;
    private byte[] initializationVector;
    private List<byte[]> hmacValuesForRegistries;

    public ExportLocationPacket() {}

    public string FileLocation {
      get { return fileLocation; }
      set { fileLocation = value; }
    }

    public string AuthenticationCode {
      get { return authenticationCode; }
      set { authenticationCode = value; }
    }

    public byte[] InitializationVector {
      get { return initializationVector; }
      set { initializationVector = value; }
    }

    public List<byte[]> HmacValuesForRegistries {
      get { return hmacValuesForRegistries; }
      set { hmacValuesForRegistries = value; }
    }

    public override String ToString() {
      StringBuilder re = new StringBuilder();

      // The location is wrapped in "<!" and "!>" so its exact bounds, including spaces at either
      // end, show in the output.
      StringBuilder i1 = re.Append(
        String.Concat("FileLocation: <!", FileLocation, "!>, "));

      // The code itself is never printed: a set value shows as "***", and a null value becomes an
      // empty string because String.Concat treats null as empty.
      StringBuilder i2 = re.Append(
        String.Concat("AuthenticationCode: ", AuthenticationCode != null ? "***" : null, ", "));

      // Calling ToString on a byte array returns its type name, "System.Byte[]", so the IV bytes
      // never reach the text; a null IV prints as "null".
      StringBuilder i3 = re.Append(
        String.Concat("InitializationVector: ",
          InitializationVector != null ? InitializationVector.ToString() : "null", ", "));

      StringBuilder i4 = re.Append(
        String.Concat("Module: ", Module, ", "));

      StringBuilder i5 = re.Append(
        String.Concat("Command: ", Command, ", "));

      StringBuilder i6 = re.Append(
        String.Concat("IdempotencyToken: ", IdempotencyToken, ", "));

      StringBuilder i7 = re.Append(
        String.Format("Time: {0}", Time));

      return re.ToString();
    }
  }
}
