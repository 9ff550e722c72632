/*
 * Groups a metadata header, a response header and a list of log records into one envelope.
 * ToString renders them as three labelled sections separated by newlines, using each part's own
 * ToString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessages
{
    [ExcludeFromCodeCoverage]
    public sealed class MessageEnvelope
    {

        public MetaDataHeader MetaData { get; set; }
        public ResponseEnvelope MessageHeader { get; set; }
        public List<LogRecord> MessageDetails { get; set; }


        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // A part that is not set prints as the literal null, so a partly filled envelope can
            // still be printed.
            stringBuilder.Append("MetaData:\n").Append((MetaData == null) ? "null" : MetaData.ToString()).Append("\n");
            stringBuilder.Append("MessageHeader:\n").Append((MessageHeader == null) ? "null" : MessageHeader.ToString()).Append("\n");
            stringBuilder.Append("MessageDetails:\n").Append((MessageDetails == null) ? "null" : MessageDetails.ToString());
            return stringBuilder.ToString();
        }
    }
}
