/*
 * Encrypts and decrypts settings files with AES in counter mode through BouncyCastle, and computes
 * HMAC-SHA256 tags over byte arrays. Each public method reads a whole file into memory and passes
 * the bytes to one of three private cipher helpers. The result is then written back over the
 * source file or to a fixed file under the common application data folder. EncryptExport encrypts
 * first and then runs CalculateHmac, returning the tag while writing only the ciphertext. The
 * methods handle failure differently: some log and return an empty value, others log and rethrow,
 * and the only shared state is the static logger.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Shared
{
    /// <summary>
    /// Each operation builds a fresh cipher or HMAC object on every call, so an instance holds no
    /// key material between calls; the only fields are static logging helpers.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class SettingsEncryptor : SettingsCryptoBase
    {
        /// <summary>
        /// One static logger serves all instances; every log call passes CurrentType so that
        /// entries are attributed to this class.
        /// </summary>
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(LoggerName.Label);
        private static readonly Type CurrentType = typeof(SettingsEncryptor);

        /// <summary>
        /// Returns the 32-byte HMAC-SHA256 of data under key. Both arguments must be non-null and
        /// non-empty, and an empty array is reported with ArgumentNullException just as null is.
        /// Any key length is accepted, because HMAC hashes keys longer than its 64-byte block and
        /// pads shorter ones.
        /// </summary>
        public byte[] CalculateHmac(byte[] key, byte[] data)
        {
            Logger.FormatError(CurrentType, "Start Implementation: CalculateHMAC()", new object[0]);

            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException("data");
            }

            byte[] hash = new byte[0];
            try
            {
                // The finally block disposes the HMAC whether or not ComputeHash throws, and the
                // tag is returned only after disposal.
                HMACSHA256 hmac = new HMACSHA256(key);
                try
                {
                    hash = hmac.ComputeHash(data);
                }
                finally
                {
                    if (hmac != null)
                    {
                        hmac.Dispose();
                    }
                }

                Logger.FormatError(CurrentType, "End Implementation: CalculateHMAC()", new object[0]);
                return hash;
            }
            catch (ObjectDisposedException ex)
            {
                // Only ObjectDisposedException is translated into a CryptoException, which keeps
                // the original as its inner exception; any other exception reaches the caller
                // unchanged.
                throw new CryptoException("Failed to calculate HMAC", ex);
            }
        }

        /// <summary>
        /// Decrypts the file at filePath and writes the plaintext to a fixed export file, returning
        /// that file's path. Failures while reading the file are logged and produce an empty
        /// string, so callers must treat an empty string as failure. Failures while decrypting or
        /// writing are handled inside DecryptToExportFile, and exception types not listed here
        /// propagate.
        /// </summary>
        public string DecryptFromFile(byte[] key, byte[] iv, string filePath)
        {
            // Stays empty when the file cannot be read.
            string result = "";
            try
            {
                // The whole file is loaded at once, and CTR mode needs no block alignment, so a
                // ciphertext of any length is accepted.
                byte[] cipherText = File.ReadAllBytes(filePath);
                result = DecryptToExportFile(cipherText, key, iv);
            }
            catch (FileNotFoundException ex)
            {
                // C# requires the IOException subclasses (file not found, directory not found,
                // path too long) to be caught before IOException itself. Each clause here logs the
                // exception and a decrypt-failed code and then falls through to return the empty
                // result.
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (ArgumentException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (PathTooLongException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (IOException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (NotSupportedException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            return result;
        }
        /// <summary>
        /// Decrypts the file and returns the plaintext bytes. When writeBack is true, the plaintext
        /// also overwrites the file it was read from. Unlike DecryptFromFile, each listed failure
        /// is logged and rethrown with its original stack, so nothing is swallowed. Failures raised
        /// inside DecryptBytes are logged there and then logged a second time here.
        /// </summary>
        public byte[] DecryptFileOrRethrow(byte[] key, byte[] iv, string filePath, bool writeBack)
        {
            try
            {
                byte[] cipherText = File.ReadAllBytes(filePath);
                // filePath is passed on only so that DecryptBytes can overwrite the source when
                // writeBack is set.
                return DecryptBytes(cipherText, key, iv, filePath, writeBack);
            }
            catch (FileNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (ArgumentException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (PathTooLongException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (IOException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (NotSupportedException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
        }

        /// <summary>
        /// Runs AES-CTR decryption (Init with false) over the full buffer. In CTR mode the output
        /// length equals the input length: 300 ciphertext bytes give 300 plaintext bytes. A wrong
        /// key or IV yields garbled bytes rather than an error, since nothing here checks
        /// integrity.
        /// </summary>
        private byte[] DecryptBytes(byte[] cipherText, byte[] key, byte[] iv, string filePath, bool writeBack)
        {
            // A new cipher is created on each call, so no counter state carries over from one file
            // to the next.
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
            // AES accepts 16-, 24- or 32-byte keys, and the IV seeds the counter block. This call
            // sits outside the try, so errors from key or IV setup bypass this method's handlers.
            cipher.Init(false, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", key), iv));
            byte[] plainText = new byte[0];
            try
            {
                plainText = cipher.DoFinal(cipherText);
                // The write-back happens only after DoFinal succeeds, so a failed decryption
                // leaves the source file untouched.
                if (writeBack)
                {
                    File.WriteAllBytes(filePath, plainText);
                }
                return plainText;
            }
            catch (InvalidCipherTextException ex)
            {
                // The BouncyCastle exception is wrapped in a CryptoException that keeps the
                // original as its inner exception.
                throw new CryptoException("Decryption failed", (Exception)ex);
            }
            catch (FileNotFoundException ex)
            {
                // The I/O clauses mainly cover WriteAllBytes during write-back. Each one logs and
                // rethrows so that DecryptFileOrRethrow sees the same exception.
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (ArgumentException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (PathTooLongException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (IOException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (NotSupportedException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
        }
        /// <summary>
        /// Encrypts the file at filePath in place: the whole file is read, encrypted with AES-CTR
        /// and overwritten with ciphertext of the same length. CTR encryption and decryption apply
        /// the same keystream XOR, so running this twice with the same key and IV restores the
        /// plaintext.
        /// </summary>
        public void EncryptSettingsJson(byte[] key, byte[] iv, string filePath)
        {
            Logger.FormatError(CurrentType, "Start Implementation: Encrypt Settings Json()", new object[0]);
            try
            {
                // ArgumentNullException derives from ArgumentException, so these checks are logged
                // by the ArgumentException clause below and still rethrown to the caller.
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key");
                }
                if (iv == null || iv.Length == 0)
                {
                    throw new ArgumentNullException("IV");
                }
                byte[] plainText = File.ReadAllBytes(filePath);

                byte[] cipherText = EncryptBytes(plainText, key, iv);
                // The original content is replaced only after the full ciphertext has been
                // produced in memory, so an encryption error leaves the file unchanged.
                File.WriteAllBytes(filePath, cipherText);

                Logger.FormatError(CurrentType, "End Implementation: Encrypt Settings Json()", new object[0]);
            }
            catch (FileNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (ArgumentException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (PathTooLongException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (IOException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
            catch (NotSupportedException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                throw;
            }
        }


        /// <summary>
        /// A shared encryption helper with no handling of its own: any exception from cipher setup
        /// or DoFinal goes straight to the caller. The output is the same length as the input,
        /// because CTR uses no padding.
        /// </summary>
        private byte[] EncryptBytes(byte[] plainText, byte[] key, byte[] iv)
        {
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
            cipher.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", key), iv));
            return cipher.DoFinal(plainText);
        }

        /// <summary>
        /// Encrypts the file, writes the ciphertext to a fixed export path returned through
        /// exportPath, and returns the HMAC-SHA256 of that ciphertext. The tag is only returned and
        /// is not written into the export file. On any listed failure, exportPath is set to an
        /// empty string and the exception is logged instead of thrown.
        /// </summary>
        public byte[] EncryptExport(byte[] key, byte[] iv, string filePath, out string exportPath)
        {
            Logger.FormatError(CurrentType, "Start Implementation: Encrypt()", new object[0]);
            // This value is returned as-is when a failure occurs before the HMAC step.
            byte[] hash = new byte[0];
            try
            {
                // ArgumentNullException from these checks is caught by the ArgumentException
                // clause below, so bad arguments do not throw here. Instead they leave exportPath
                // empty and return an empty array.
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key");
                }
                if (iv == null || iv.Length == 0)
                {
                    throw new ArgumentNullException("IV");
                }
                byte[] plainText = File.ReadAllBytes(filePath);

                byte[] cipherText = EncryptBytes(plainText, key, iv);
                // The MAC is computed over the ciphertext rather than the plaintext, and it uses
                // the same key as the encryption. A CryptoException from CalculateHmac is not
                // among the handled types and propagates.
                hash = CalculateHmac(key, cipherText);
                Logger.LogError(CurrentType, (object)"Calculated HMAC");
                // The target directory must already exist; if it does not, the write raises
                // DirectoryNotFoundException, which is handled below.
                exportPath = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "\\DDA\\SettingsData\\SettingsExport.zip");
                File.WriteAllBytes(exportPath, cipherText);

                Logger.FormatError(CurrentType, "End Implementation: Encrypt()", new object[0]);
            }
            catch (FileNotFoundException ex)
            {
                // An out parameter must be assigned on every normal exit, so each handler sets
                // exportPath before logging.
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.EncryptFailed]);
            }
            catch (ArgumentException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.EncryptFailed]);
            }
            catch (PathTooLongException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.EncryptFailed]);
            }
            catch (DirectoryNotFoundException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.EncryptFailed]);
            }
            catch (IOException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.EncryptFailed]);
            }
            catch (UnauthorizedAccessException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.EncryptFailed]);
            }
            catch (System.Security.SecurityException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.EncryptFailed]);
            }
            catch (NotSupportedException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.EncryptFailed]);
            }
            return hash;
        }

        /// <summary>
        /// Decrypts the buffer, writes the plaintext to a fixed file under the common application
        /// data folder and returns that path. Listed exceptions from decryption or writing are
        /// logged with a decrypt-failed code and are not rethrown.
        /// </summary>
        private string DecryptToExportFile(byte[] cipherText, byte[] key, byte[] iv)
        {
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
            // Cipher setup sits outside the try, so any exception it raises is handled by
            // DecryptFromFile's clauses rather than these.
            cipher.Init(false, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("AES", key), iv));
            string exportPath = "";
            byte[] plainText = new byte[0];
            try
            {
                plainText = cipher.DoFinal(cipherText);
                exportPath = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "\\SupportAssist\\Client\\CDM\\SettingsExport.zip");
                File.WriteAllBytes(exportPath, plainText);
            }
            catch (InvalidCipherTextException ex)
            {
                // Unlike DecryptBytes, this method logs InvalidCipherTextException the same way as
                // the I/O errors instead of wrapping it.
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (FileNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (ArgumentException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (PathTooLongException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (IOException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            catch (NotSupportedException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                Logger.LogError(CurrentType, FileErrorCodes.Errors[StatusCode.DecryptFailed]);
            }
            return exportPath;
        }
    }
}
