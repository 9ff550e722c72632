/*
 * Declares one certificate-generation method that returns a string and hands back certificate and
 * private key strings through out parameters.
 */
namespace Migration
{
    public interface ITimeProvider
    {
        /// <summary>
        /// 証明書を生成する
        /// </summary>
        string GenerateCertificates(string commonName, string issuer, string host, out string certificate, out string privateKey);
    }
}
