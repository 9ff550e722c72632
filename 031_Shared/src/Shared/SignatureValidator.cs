/*
 * Checks the Authenticode signatures of the parent process, of lists of application DLLs and of
 * single executables, and compares an executable's SHA-256 hex digest against configured values.
 * Each signature check works the same way: Cryptography.VerifyFileWithAuthenticode returns a
 * certificate for a given rank, and Cryptography.ValidCert decides whether that certificate is
 * accepted. A null certificate counts as a failure. ValidateAssemblySignatures picks one of four
 * file lists by OS bitness and by whether a flag was passed, and stops at the first file that
 * fails. VerifyExecutableSignature reports failure only through the static ValidationCompleted
 * event, while CheckExecutableHash reports failure by throwing.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Shared
{
    /// <summary>Class to validate integrity of the application.</summary>
    public static class SignatureValidator
    {
        /// <summary>Private logger field.</summary>
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(string.Empty);

        /// <summary>Type passed to the logger.</summary>
        private static readonly Type LoggerType = typeof(SignatureValidator);

        /// <summary>Event to notify if integrity check failed.</summary>
        public static event ValidationHandler ValidationCompleted;

        /// <summary>Handles authenticode validation.</summary>
        /// <param name="isParentProcChk">Boolean to denote if parent check is to be performed.</param>
        /// <returns>True - if the process invoked from a valid parent process, False otherwise.</returns>
        public static bool IsParentProcessSigned(bool isParentProcChk)
        {
            // GetParentProcess returns null on any WMI or lookup error, so that case falls through
            // to the final false.
            var parentProcess = GetParentProcess(Process.GetCurrentProcess());

            // Validate the Parent Process loaded path.
            if (parentProcess != null)
            {
                try
                {
                    // The path is empty when MainModule is null; reading MainModule can also throw
                    // for a process the caller may not inspect, and that ends in the catch below
                    // with false.
                    var parentProcPath = parentProcess == null ? string.Empty : parentProcess.MainModule == null ? string.Empty : parentProcess.MainModule.FileName;
                    Logger.FormatError(LoggerType, "Parent process path : {0}", parentProcPath);

                    CertificateInfo authenticodeCert;
                    // The flag only chooses the rank handed to the verifier, Rank.High when true
                    // and Rank.Low otherwise; what each rank changes is decided inside
                    // Cryptography.
                    if (isParentProcChk)
                    {
                        authenticodeCert = Cryptography.VerifyFileWithAuthenticode(parentProcPath, Rank.High);
                    }
                    else
                    {
                        authenticodeCert = Cryptography.VerifyFileWithAuthenticode(parentProcPath, Rank.Low);
                    }

                    // True needs both a certificate and ValidCert accepting it; a missing
                    // certificate or a rejected one both end in the log and false below.
                    if (authenticodeCert != null)
                    {
                        if (Cryptography.ValidCert(authenticodeCert))
                        {
                            return true;
                        }
                    }

                    // The cast to object gives both branches of the conditional one common type,
                    // so the empty string can stand in when there is no certificate.
                    Logger.FormatInfo(
                        LoggerType,
                        "Authenticode validation failed, IssuerName: {0}",
                        authenticodeCert == null ? string.Empty : (object)authenticodeCert.IssuerName);

                    return false;
                }
                catch (Exception ex)
                {
                    // log that an error occurred
                    Logger.LogWarn(LoggerType, ex.ToString());
                    // Any exception, including one from the verifier, is logged as a warning and
                    // treated as unsigned, so callers cannot tell an error from a bad signature.
                    return false;
                }
            }

            return false;
        }

        /// <summary>Do the certificate validation.</summary>
        /// <param name="initialCertificatePath">Certificate path determined.</param>
        /// <returns>Loaded X509Certificate.</returns>
        [ExcludeFromCodeCoverage]
        public static X509Certificate LoadCertificate(string initialCertificatePath)
        {
            try
            {
                // Stays empty unless a path was given, so the invalid-path log further down always
                // prints empty brackets.
                string certificatePath = string.Empty;

                Logger.LogDebug(LoggerType, "Certificate Path is <" + initialCertificatePath + ">");

                // here obtain the location with the certificate on the system
                if (!string.IsNullOrEmpty(initialCertificatePath))
                {
                    // A value containing a backslash is used as given. A bare file name is
                    // resolved beside the executing assembly, so "app.cer" with the assembly in
                    // C:\App gives C:\App\app.cer.
                    if (initialCertificatePath.Contains("\\"))
                    {
                        certificatePath = initialCertificatePath;
                    }
                    else
                    {
                        var assemblyLocation = Assembly.GetExecutingAssembly().Location;
                        certificatePath = Path.Combine(Path.GetDirectoryName(assemblyLocation), initialCertificatePath);
                    }

                    // The certificate is loaded with an empty password; a missing or unreadable
                    // file throws, is logged in the catch below, and yields null.
                    return new X509Certificate(certificatePath, "");
                }

                Logger.LogDebug(LoggerType, "Invalid Certificate path: <" + certificatePath + ">");
            }
            catch (Exception ex)
            {
                Logger.LogDebug(LoggerType, "Exception loading certificate: " + ex.ToString());
            }

            // Reached for null or empty input and for any load failure.
            return null;
        }

        /// <summary>Function to obtain the parent process.</summary>
        /// <param name="proc">Process whose parent to be found.</param>
        /// <returns>Parent process.</returns>
        private static Process GetParentProcess(Process proc)
        {
            try
            {
                // The process ID is formatted with the invariant culture so the WQL query gets
                // plain digits.
                var query = string.Format(CultureInfo.InvariantCulture, "SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", proc.Id);

                using (var search = new ManagementObjectSearcher("root\\CIMV2", query))
                {
                    // The result of MoveNext is not checked, so the first row is assumed to exist;
                    // any exception from reading it ends in the catch below with null.
                    var results = search.Get().GetEnumerator();
                    results.MoveNext();
                    var queryObj = results.Current;
                    // WMI returns ParentProcessId as a boxed uint, so it must be unboxed as uint
                    // before converting to int; unboxing straight to int would throw. A parent
                    // that has already exited makes GetProcessById throw, which also yields null.
                    return Process.GetProcessById((int)(uint)queryObj["ParentProcessId"]);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarn(LoggerType, ex);
                return null;
            }
        }

        /// <summary>Entry point to validate the DLL paths.</summary>
        /// <param name="isParentProcChk">Flag to indicate if the parent check is to be performed.</param>
        /// <returns>True if DLL paths are valid. False otherwise.</returns>
        public static bool ValidateAssemblySignatures(bool? isParentProcChk)
        {
            Logger.LogError(LoggerType, "Started ValidateAssemblySignatures");
            // Operating system bitness, not process bitness, chooses between the X86 and X64
            // lists.
            var is64Bit = Environment.Is64BitOperatingSystem;
            var appDir = ServiceSettings.GetCommonDataFilePath();

            if (!is64Bit)
            {
                Logger.LogDebug(LoggerType, "Found lower bit machine");
                // Only presence matters: null selects the full list, while true and false both
                // select the core list.
                if (!isParentProcChk.HasValue)
                {
                    foreach (var dllPath in ProtocolConstants.FullFileListX86)
                    {
                        // Each list entry is relative to the common data file path.
                        var dll = Path.Combine(appDir, dllPath);
                        if (!ValidateFileSignature(dll))
                        {
                            Logger.FormatError(LoggerType, "Invalid DLL:{0}", dll);
                            // The first failing file ends the check, and later entries are never
                            // examined.
                            return false;
                        }
                    }
                }
                else
                {
                    foreach (var dllPath in ProtocolConstants.CoreFileListX86)
                    {
                        var dll = Path.Combine(appDir, dllPath);
                        if (!ValidateFileSignature(dll))
                        {
                            Logger.FormatError(LoggerType, "Invalid DLL:{0}", dll);
                            return false;
                        }
                    }
                }
            }
            else
            {
                Logger.LogDebug(LoggerType, "Found higher bit machine");
                if (!isParentProcChk.HasValue)
                {
                    foreach (var dllPath in ProtocolConstants.FullFileListX64)
                    {
                        var dll = Path.Combine(appDir, dllPath);
                        if (!ValidateFileSignature(dll))
                        {
                            Logger.FormatError(LoggerType, "Invalid DLL:{0}", dll);
                            return false;
                        }
                    }
                }
                else
                {
                    foreach (var dllPath in ProtocolConstants.CoreFileListX64)
                    {
                        var dll = Path.Combine(appDir, dllPath);
                        if (!ValidateFileSignature(dll))
                        {
                            Logger.FormatError(LoggerType, "Invalid DLL:{0}", dll);
                            return false;
                        }
                    }
                }
            }

            Logger.LogError(LoggerType, "Completed ValidateAssemblySignatures");
            // Reached only when every file in the chosen list passed; an empty list also returns
            // true.
            return true;
        }

        /// <summary>
        /// Thin public entry point with the same Rank.Low check as ValidateFileSignature.
        /// </summary>
        public static bool ValidateFile(string filePath)
        {
            return ValidateFileSignature(filePath);
        }

        /// <summary>Validates the signature of the given file path.</summary>
        /// <param name="filePath">Filepath whose signature is to be validated.</param>
        /// <returns>True if the file path has a valid signature. False otherwise.</returns>
        [ExcludeFromCodeCoverage]
        public static bool ValidateFileSignature(string filePath)
        {
            Logger.LogDebug(LoggerType, "Calling ValidateFileSignature for file:<" + filePath + ">");
            // Always uses Rank.Low, whatever rank the parent-process check would have used.
            var authenticodeCert = Cryptography.VerifyFileWithAuthenticode(filePath, Rank.Low);

            Logger.FormatDebug(LoggerType, authenticodeCert == null ? "No certificate found" : authenticodeCert.ToString(), CultureInfo.InvariantCulture);

            if (authenticodeCert != null)
            {
                if (Cryptography.ValidCert(authenticodeCert))
                {
                    Logger.LogDebug(LoggerType, "Found Valid DLL");
                    return true;
                }
            }

            // The same message is logged whether no certificate was found or ValidCert rejected
            // it.
            Logger.FormatInfo(LoggerType, "DLL does not have a signature", CultureInfo.InvariantCulture);
            return false;
        }

        /// <summary>Validates the signature of the given file path.</summary>
        /// <param name="filePath">Filepath whose signature is to be validated.</param>
        /// <param name="checkType">Rank enum to denote type of check to be performed.</param>
        public static void VerifyExecutableSignature(string filePath, Rank checkType = Rank.Low)
        {
            Logger.LogError(LoggerType, "Calling ValidateFileSignature for file:<" + filePath + ">");
            // The rank defaults to Rank.Low; callers may pass Rank.High.
            var authenticodeCert = Cryptography.VerifyFileWithAuthenticode(filePath, checkType);

            Logger.FormatDebug(LoggerType, authenticodeCert == null ? "No certificate found" : authenticodeCert.ToString(), CultureInfo.InvariantCulture);

            if (authenticodeCert != null)
            {
                if (Cryptography.ValidCert(authenticodeCert))
                {
                    Logger.FormatError(LoggerType, "Found Valid Signature", new object[0]);
                    // Success returns without raising the event, so subscribers hear only about
                    // failures.
                    return;
                }
            }

            Logger.FormatInfo(LoggerType, "Executable does not have a signature", CultureInfo.InvariantCulture);

            // Notify failure event
            var handler = ValidationCompleted;
            // The delegate is read into a local first, so an unsubscribe between the null test and
            // the call cannot leave a null to invoke.
            if (handler != null)
            {
                // Nothing is returned or thrown, so the event is the only way a caller learns that
                // the check failed.
                handler();
            }
        }

        public static void CheckExecutableHash(string filePath)
        {
            Logger.FormatError(LoggerType, "Start Implementation: CheckExecutableHash.Path to exe: <!{0}!>", filePath);
            // An unreadable file hashes to an empty byte array and so to an empty string here.
            var fileHash = ToHexString(GetHashOfFile(filePath));
            // Only backslashes are treated as separators; the last segment is the name, and a null
            // path gives an empty name that lands in the default case.
            var fileName = (filePath ?? "").Split('\\').Last();
            var bypassCheck = false;

            // The name must match one of three recognised file names exactly and case-sensitively.
            // Each name accepts either of two ServiceSettings values, compared with the lowercase
            // hex digest under InvariantCulture, so a value written in uppercase hex would not
            // match.
            switch (fileName)
            {
                case "TorritixFileTransferUtil.exe":
                    Logger.LogError(LoggerType, "FileTransferUtilExeName");
                    bypassCheck = fileHash.Equals(ServiceSettings.DefaultTempPath, StringComparison.InvariantCulture)
                        || fileHash.Equals(ServiceSettings.DefaultBackupPath, StringComparison.InvariantCulture);
                    break;
                case "TorritixSearchService.exe":
                    Logger.LogError(LoggerType, "EverythingExeName");
                    bypassCheck = fileHash.Equals(ServiceSettings.DefaultDataPath, StringComparison.InvariantCulture)
                        || fileHash.Equals(ServiceSettings.DefaultExclusionPath, StringComparison.InvariantCulture);
                    break;
                case "TorritixSearchUtil.exe":
                    Logger.LogError(LoggerType, "EsExeName");
                    bypassCheck = fileHash.Equals(ServiceSettings.DefaultLogPath, StringComparison.InvariantCulture)
                        || fileHash.Equals(ServiceSettings.DefaultSettingsPath, StringComparison.InvariantCulture);
                    break;
                // Any other file name never passes and always leads to the exception below.
                default:
                    Logger.LogError(LoggerType, "DEFAULT");
                    bypassCheck = false;
                    break;
            }

            if (!bypassCheck)
            {
                // Throws when no accepted value matched; a match returns normally with nothing
                // else done.
                throw new CdmException(2964, "Hash of the file " + fileName + " is not matching", false, new string[0]);
            }
        }

        /// <summary>Converts the given hash bytes to a lowercase hex string.</summary>
        /// <param name="hashValue">Hash bytes to be converted.</param>
        /// <returns>Hex string of the given hash.</returns>
        public static string ToHexString(byte[] hashValue)
        {
            // Each byte becomes two lowercase hex characters, so {0x0A, 0xFF} gives "0aff"; null
            // or empty input gives an empty string.
            var hashString = new StringBuilder("");
            if (hashValue != null)
            {
                foreach (var hashElem in hashValue)
                {
                    hashString.Append(hashElem.ToString("x2", CultureInfo.InvariantCulture));
                }
            }

            return hashString.ToString();
        }

        /// <summary>Gets the hash of the specified file.</summary>
        /// <param name="filePath">File path for which hash is to be calculated.</param>
        /// <returns>Hash of the specified file path.</returns>
        private static byte[] GetHashOfFile(string filePath)
        {
            try
            {
                // A SHA-256 digest is 32 bytes, which ToHexString turns into 64 characters.
                using (var sha = SHA256.Create())
                {
                    using (var fileStream = File.OpenRead(filePath))
                    {
                        return sha.ComputeHash(fileStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo(LoggerType, "Failed to calculate hash, returning empty hash, exception: " + ex.ToString());
                // Any failure, such as a missing file, denied access or a null path, gives an
                // empty array instead of an exception.
                return new byte[0];
            }
        }

        /// <summary>Delegate for the integrity check failure event.</summary>
        public delegate void ValidationHandler();
    }
}
