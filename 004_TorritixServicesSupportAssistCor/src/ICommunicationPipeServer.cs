using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.CorelibInfrastructure
{
    public interface ICommunicationPipeServer : ICommunicationPipe
    {
        void Start();
        void Stop();
        /// <summary>
        /// Sends raw bytes rather than a string message.
        /// </summary>
        Task SendByteMessage(byte[] message);
    }
}
