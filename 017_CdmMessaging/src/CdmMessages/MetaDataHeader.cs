/*
 * Holds routing metadata for a message: sequence number, source, target, version, message type, an
 * acknowledgement flag and a session signature. ToString formats these as one line of abbreviated
 * key-value pairs.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessages
{
    [ExcludeFromCodeCoverage]
    public sealed class MetaDataHeader
    {

        public long SequenceNumber { get; set; }
        public string Source { get; set; }
        public string Target { get; set; }
        public string Version { get; set; }
        public string MessageType { get; set; }
        public bool? AckRequired { get; set; }
        public string SessionSignature { get; set; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("No: {0}, ",SequenceNumber));
            // A null string appends nothing, so a missing Source shows as "SRC: , ".
            stringBuilder.Append("SRC: ").Append(Source).Append(", ");
            stringBuilder.Append("TRG: ").Append(Target).Append(", ");
            stringBuilder.Append("VN: ").Append(Version).Append(", ");
            stringBuilder.Append("MT: ").Append(MessageType).Append(", ");
            // A null AckRequired formats as an empty value, giving "AR: , ", while true gives "AR:
            // True, ".
            stringBuilder.Append(string.Format("AR: {0}, ",AckRequired));
            stringBuilder.Append("SS: ").Append(SessionSignature).Append(" ");
            return stringBuilder.ToString();
        }
    }
}
