using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    /// <summary>
    /// A request of a local client to the agent (over the pipe as JSON, or inside a web-socket message).
    /// </summary>
    public class ClientRequest
    {
        public string RequestType { get; set; }

        public List<Arguments> RequestArguments { get; set; }
    }

    /// <summary>
    /// One named argument of a ClientRequest.
    /// </summary>
    public class Arguments
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
