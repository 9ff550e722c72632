/*
 * Signature checks on named-pipe streams, server or client side, each returning an EReturnCode,
 * plus a boolean test for skipping validation on a server stream.
 */
using System.IO.Pipes;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public interface ICommunicationPipeSignatureVerifier
    {
        EReturnCode IsNamePipeClientIsSignedByTorritix(NamedPipeServerStream pipeServer);
        EReturnCode IsNamePipeServerIsSignedByTorritix(NamedPipeClientStream pipeStream);
        bool CanExcludeMsiTorritixSignValidation(NamedPipeServerStream pipeServer);
    }
}
