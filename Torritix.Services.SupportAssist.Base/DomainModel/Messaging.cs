using System.Collections.Generic;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Envelope of every web-socket message between the agent and its clients.
    /// </summary>
    public class BaseModel
    {
        public MetaData MetaData { get; set; }

        public MessageHeader MessageHeader { get; set; }
    }

    /// <summary>
    /// Routing part of a message.
    /// </summary>
    public class MetaData
    {
        public ClientSource Source { get; set; }
        public ClientSource Target { get; set; }
        public MessageType MessageType { get; set; }
        public string Version { get; set; }
        public long SequenceNumber { get; set; }
        public bool AckRequired { get; set; }
        public string SessionSignature { get; set; }
    }

    /// <summary>
    /// Content part of a message: the handler (MessageID), its method (Command) and the payload.
    /// ErrorDetails holds either one ErrorDetails or a list of them.
    /// </summary>
    public class MessageHeader
    {
        public string MessageID { get; set; }
        public string Command { get; set; }
        public bool Status { get; set; }
        public Dictionary<string, dynamic> Message { get; set; }
        public dynamic ErrorDetails { get; set; }
    }

    public class ErrorDetails
    {
        public string ErrorNumber { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// What the agent's pipe hands a local client so that it can join the web socket.
    /// </summary>
    public class LaunchArgs
    {
        public int WSPort { get; set; }
        public string CertificatePath { get; set; }
        public string SessionSignature { get; set; }
    }
}
