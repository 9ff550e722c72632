using System.IO.Pipes;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    /// <summary>
    /// Named Pipe Security rules
    /// </summary>
    public interface ICommunicationPipeSecurity
    {
        /// <summary>
        /// Builds the access rules applied to the named pipe.
        /// </summary>
        PipeSecurity GetPipeAccessRule();
    }
}
