/*
 * Models the outgoing Init message whose Command is "CDM", carrying a CDMVersion string. ToString
 * renders it with the base-class Component, NewPC and JobID as one labelled, comma-separated line.
 */
using System;
using System.Linq;
using System.Text;
using CdmMessages;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessaging.Init.Out
{
    [ExcludeFromCodeCoverage]
    public class CDM : MessageBase
    {
        private string _CDMVersion;
        public override string Command { get => "CDM"; }
        public override string MessageID { get => "Init"; }
        public string CDMVersion { get => _CDMVersion; set => _CDMVersion = value; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Command: " + Command + ", ");
            stringBuilder.Append("MessageID: " + MessageID + ", ");
            // The version is wrapped in "<#" and "#>", so a null or empty version still shows as
            // "CDMVersion: <##>, ".
            stringBuilder.Append("CDMVersion: <#" + CDMVersion + "#>, ");
            stringBuilder.Append("Component: " + Component + ", ");
            stringBuilder.Append($"NewPC: {NewPC}, ");
            stringBuilder.Append("JobID: " + JobID + ", ");
            return stringBuilder.ToString();
        }
    }
}
