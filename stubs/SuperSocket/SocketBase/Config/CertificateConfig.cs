// Stand-in for SuperSocket 1.6's certificate setting (SuperSocket.SocketBase.Config), not served by NuGet
// here: a certificate file (PFX with its private key) and its password.
namespace SuperSocket.SocketBase.Config
{
    public class CertificateConfig
    {
        public string FilePath { get; set; }

        public string Password { get; set; }
    }
}
