/*
 * Outgoing migration acknowledgement whose Command is "Stop". It adds no fields and does not
 * override ToString.
 */
using System.Diagnostics.CodeAnalysis;
using App.Markers;

namespace MimeLio.Migration.Out
{
    [ExcludeFromCodeCoverage]
    public class StopAck : MessageBase
    {
        public StopAck () {}

        public override string Command => "Stop";
        public override string MessageID => "Migration";
    }
}
