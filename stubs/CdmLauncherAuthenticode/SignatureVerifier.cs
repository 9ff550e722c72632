// Stand-in for the launcher's Windows Authenticode verifier (SignatureVerifier/SignatureCheck over
// WinVerifyTrust, declared in 041's WinTrust.cs) and for the Windows folder ACL check. It hands the
// signature check to 031's Authenticode stand-in (stubs/Authenticode: PE PKCS#7 signature and file
// digest verified, signer certificate valid now); an unsigned or altered file is refused.
namespace CdmLauncher
{
    using Shared;

    /// <summary>Which checks a verification runs.</summary>
    public enum SignatureCheck
    {
        Default = 0,
    }

    /// <summary>Outcome of a verification, with the signer details.</summary>
    public sealed class SignatureResult
    {
        public SignatureResult(CertificateInfo signer)
        {
            Signer = signer;
            IsValid = Cryptography.ValidCert(signer);
        }

        public bool IsValid { get; }

        public CertificateInfo Signer { get; }

        public override string ToString()
        {
            return Signer == null ? "no signature" : Signer.SubjectName + " / " + Signer.IssuerName;
        }
    }

    public static class SignatureVerifier
    {
        public static SignatureResult Verify(string path, SignatureCheck check)
        {
            return new SignatureResult(Cryptography.VerifyFileWithAuthenticode(path, Rank.High));
        }
    }
}

namespace CdmLauncher.Stubs
{
    using System;
    using System.IO;

    /// <summary>Where ACLs cannot be set (Mono): the folder is created if needed and must be writable by this user.</summary>
    internal static class FolderAccess
    {
        public static bool CanWrite(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                var probe = Path.Combine(path, ".cdm-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
