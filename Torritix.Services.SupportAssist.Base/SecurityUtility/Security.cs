using System;
using System.Configuration;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.SecurityUtility
{
    /// <summary>
    /// Checks that a URL may be called: https and a host within the trusted domains
    /// (appSetting "TrustedDomains", comma separated; ".torritix.com" when not set).
    /// </summary>
    public static class SecurityHelper
    {
        public static bool ValidateDomain(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }
            return CertificateUtility.IsTrustedName(uri.Host, TrustedDomains());
        }

        internal static string[] TrustedDomains()
        {
            string setting = ConfigurationManager.AppSettings["TrustedDomains"];
            return string.IsNullOrWhiteSpace(setting)
                ? new[] { ".torritix.com" }
                : setting.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
        }
    }

    /// <summary>
    /// Server-certificate and file-signature checks.
    /// </summary>
    public static partial class CertificateUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CertificateUtility));

        /// <summary>
        /// Names (host names or suffixes starting with '.') that are trusted besides the suffix a caller asks for;
        /// filled from appSetting "TrustedDomains" and settable.
        /// </summary>
        public static string[] TrustedNames { get; set; } = SecurityHelper.TrustedDomains();

        /// <summary>
        /// A server certificate is valid when it has no policy errors and its common name lies within domainSuffix,
        /// or when its common name is one of the trusted names (then a self-signed chain is accepted, a name mismatch is not).
        /// </summary>
        public static bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors, string domainSuffix)
        {
            if (certificate == null)
            {
                return false;
            }
            string commonName = new X509Certificate2(certificate).GetNameInfo(X509NameType.SimpleName, false);
            if (sslPolicyErrors == SslPolicyErrors.None && IsTrustedName(commonName, new[] { domainSuffix }))
            {
                return true;
            }
            bool onlyChainErrors = (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.None;
            bool trusted = onlyChainErrors && IsTrustedName(commonName, TrustedNames);
            if (!trusted)
            {
                Logger.Error(string.Format("Certificate {0} refused ({1})", commonName, sslPolicyErrors));
            }
            return trusted;
        }

        /// <summary>
        /// True when the file carries a valid signature whose subject names the organisation (Torritix by default),
        /// or when the file lies in a folder listed in appSetting "TrustedFileLocations".
        /// </summary>
        public static bool ValidateCertificateSignatureAndSubject(string filePath, string subject = null)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    return false;
                }
                if (IsInTrustedLocation(filePath))
                {
                    return true;
                }
                var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                return signer.Verify() && signer.Subject.IndexOf(subject ?? "O=Torritix", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Signature check failed for {0}", filePath), ex);
                return false;
            }
        }

        /// <summary>
        /// True when the executable's signature is valid (see ValidateCertificateSignatureAndSubject).
        /// </summary>
        public static bool IsExecutableFileTrusted(string filePath)
        {
            return ValidateCertificateSignatureAndSubject(filePath, null);
        }

        internal static bool IsTrustedName(string name, string[] trusted)
        {
            if (string.IsNullOrEmpty(name) || trusted == null)
            {
                return false;
            }
            foreach (string entry in trusted)
            {
                if (string.IsNullOrEmpty(entry)) continue;
                if (entry.StartsWith("."))
                {
                    if (name.EndsWith(entry, StringComparison.OrdinalIgnoreCase) || string.Equals("." + name, entry, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                else if (string.Equals(name, entry, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsInTrustedLocation(string filePath)
        {
            string setting = ConfigurationManager.AppSettings["TrustedFileLocations"];
            if (string.IsNullOrWhiteSpace(setting))
            {
                return false;
            }
            string folder = Path.GetFullPath(Path.GetDirectoryName(Path.GetFullPath(filePath))).TrimEnd(Path.DirectorySeparatorChar);
            foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string trusted = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry.Trim())).TrimEnd(Path.DirectorySeparatorChar);
                if (string.Equals(folder, trusted, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// WCF validator of server certificates: the same rule as ValidateCertificate with the ".torritix.com" suffix.
        /// </summary>
        public class CustomX509CertificateValidator : X509CertificateValidator
        {
            public override void Validate(X509Certificate2 certificate)
            {
                bool chainValid = certificate != null && certificate.Verify();
                if (!ValidateCertificate(certificate, chainValid ? SslPolicyErrors.None : SslPolicyErrors.RemoteCertificateChainErrors, ".torritix.com"))
                {
                    throw new SecurityTokenValidationException("Server certificate is not trusted");
                }
            }
        }
    }
}
