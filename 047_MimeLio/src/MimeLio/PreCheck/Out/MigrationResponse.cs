/*
 * Outbound reply summarising a migration pre-check: an overall success flag plus a SystemInfo
 * payload, both virtual so a subclass can override them, rendered with the MessageBase fields into
 * one line.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.PreCheck.Out
{
    [ExcludeFromCodeCoverage]
    public class MigrationResponse : MessageBase
    {
        public override String        Command           => "MigrationResponse";
        public override String        MessageID            => "PreCheck";
        public virtual  Boolean       PreCheckSuccess   { get; set; }
        public virtual  SystemInfo    Precheck          { get; set; }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append($"Command: {Command}, ");
            // MessageID is fixed per type here as in the other messages, always "PreCheck".
            builder.Append($"MessageID: {MessageID}, ");
            builder.Append($"PreCheckSuccess: {PreCheckSuccess}, ");
            // The nested SystemInfo is formatted through its own ToString and embedded inline, and
            // an unset payload prints the word null instead of throwing.
            builder.Append($"Precheck: {Precheck?.ToString()??"null"}, ");
            builder.Append($"Component: {Component}, ");
            builder.Append($"NewPC: {NewPC}, ");
            builder.Append($"JobID: {JobID}");
            
            return builder.ToString();
        }
    }
}
