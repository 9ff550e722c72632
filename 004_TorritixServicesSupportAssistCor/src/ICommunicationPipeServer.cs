/*
 * Extends the common pipe contract with start, stop and asynchronous sending of raw bytes.
 */
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public interface ICommunicationPipeServer : ICommunicationPipe
    {
        void Start();
        void Stop();
        Task SendByteMessage(byte[] message);
    }
}
