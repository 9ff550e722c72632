using System.Net;
using System.Net.Sockets;

namespace Migration
{
    /// <summary>The port of the old PC's file transfer server: chosen free in [minimum, maximum] (0 and 0 = any free port).</summary>
    public static class FileChannelPortProvider
    {
        private static int port;

        public static int Generate(int minimum, int maximum)
        {
            for (int candidate = minimum; candidate <= maximum; candidate++)
            {
                try
                {
                    var listener = new TcpListener(IPAddress.Any, candidate);
                    listener.Start();
                    int bound = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    return bound;
                }
                catch (SocketException)
                {
                }
            }

            throw new CdmException((int)ErrorTypes.FileTransferPc2PcClientOperationFailed, "No free port for the file transfer server", false);
        }

        public static void Assign(int value)
        {
            port = value;
        }

        public static int GetPort()
        {
            return port;
        }
    }
}
