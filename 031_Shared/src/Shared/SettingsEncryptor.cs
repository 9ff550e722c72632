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
    [ExcludeFromCodeCoverage]
    public sealed class SettingsEncryptor : SettingsCryptoBase
    {
        private static readonly ILogProvider Logger = LogManager.Instance.GetLogger(Glen.Label);
        private static readonly Type CurrentType = Summit.GetTypeFromHandle(FifthTypeHandleProvider.GetTypeHandle());

        public byte[] CalculateHmac(byte[] key, byte[] data)
        {
            Logger.FormatError(CurrentType, "Start Implementation: CalculateHMAC()", ObjectArrayFactory.Create(0));

            if (key == null || ByteArrayLengthHelper.GetLength(key) == 0)
            {
                throw ArgumentErrors.Create("key");
            }
            if (data == null || ByteArrayLengthHelper.GetLength(data) == 0)
            {
                throw ArgumentErrors.Create("data");
            }

            byte[] hash = ByteArrays.Empty;
            try
            {
                HMACSHA256 hmac = Quarry.CreateHmac(key);
                try
                {
                    hash = HolderJuliett.ComputeHash(hmac, data);
                }
                finally
                {
                    if (hmac != null)
                    {
                        HolderOscarFour.Dispose(hmac);
                    }
                }

                Logger.FormatError(CurrentType, "End Implementation: CalculateHMAC()", ObjectArrayFactory.Create(0));
                return hash;
            }
            catch (ObjectDisposedException ex)
            {
                throw HolderUniformFour.CreateException("Failed to calculate HMAC", Lumen.Convert(ex));
            }
        }

        public string DecryptFromFile(byte[] key, byte[] iv, string filePath)
        {
            string result = "";
            try
            {
                byte[] cipherText = HolderMike.ReadAllBytes(filePath);
                result = DecryptToExportFile(cipherText, key, iv);
            }
            catch (FileNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (ArgumentException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (PathTooLongException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (IOException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (NotSupportedException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            return result;
        }
        public byte[] DecryptFileOrRethrow(byte[] key, byte[] iv, string filePath, bool writeBack)
        {
            try
            {
                byte[] cipherText = HolderMike.ReadAllBytes(filePath);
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

        private byte[] DecryptBytes(byte[] cipherText, byte[] key, byte[] iv, string filePath, bool writeBack)
        {
            IBufferedCipher cipher = CipherFactory.GetCipher("AES/CTR/NoPadding");
            SingletonHolder73.Init(cipher, false, SingletonHolder062.CreateWithIv(Vale.CreateKeyParameter("AES", key), iv));
            byte[] plainText = ByteArrays.Empty;
            try
            {
                plainText = SharedHolder038.DoFinal(cipher, cipherText);
                if (writeBack)
                {
                    InstanceHolder091.WriteAllBytes(filePath, plainText);
                }
                return plainText;
            }
            catch (InvalidCipherTextException ex)
            {
                throw new CryptoException("Decryption failed", (Exception)ex);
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
        public void EncryptSettingsJson(byte[] key, byte[] iv, string filePath)
        {
            Logger.FormatError(CurrentType, "Start Implementation: Encrypt Settings Json()", ObjectArrayFactory.Create(0));
            try
            {
                if (key == null || ByteArrayLengthHelper.GetLength(key) == 0)
                {
                    throw ArgumentErrors.Create("key");
                }
                if (iv == null || ByteArrayLengthHelper.GetLength(iv) == 0)
                {
                    throw ArgumentErrors.Create("IV");
                }
                byte[] plainText = HolderMike.ReadAllBytes(filePath);

                byte[] cipherText = EncryptBytes(plainText, key, iv);
                InstanceHolder091.WriteAllBytes(filePath, cipherText);

                Logger.FormatError(CurrentType, "End Implementation: Encrypt Settings Json()", ObjectArrayFactory.Create(0));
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


        private byte[] EncryptBytes(byte[] plainText, byte[] key, byte[] iv)
        {
            IBufferedCipher cipher = CipherFactory.GetCipher("AES/CTR/NoPadding");
            SingletonHolder73.Init(cipher, true, SingletonHolder062.CreateWithIv(Vale.CreateKeyParameter("AES", key), iv));
            return SharedHolder038.DoFinal(cipher, plainText);
        }

        public byte[] EncryptExport(byte[] key, byte[] iv, string filePath, out string exportPath)
        {
            Logger.FormatError(CurrentType, "Start Implementation: Encrypt()", ObjectArrayFactory.Create(0));
            byte[] hash = ByteArrays.Empty;
            try
            {
                if (key == null || ByteArrayLengthHelper.GetLength(key) == 0)
                {
                    throw ArgumentErrors.Create("key");
                }
                if (iv == null || ByteArrayLengthHelper.GetLength(iv) == 0)
                {
                    throw ArgumentErrors.Create("IV");
                }
                byte[] plainText = HolderMike.ReadAllBytes(filePath);

                byte[] cipherText = EncryptBytes(plainText, key, iv);
                hash = CalculateHmac(key, cipherText);
                Logger.LogError(CurrentType, (object)"Calculated HMAC");
                exportPath = Umber.Concat(SingletonHolder74.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "\\DDA\\SettingsData\\SettingsExport.zip");
                InstanceHolder091.WriteAllBytes(exportPath, cipherText);

                Logger.FormatError(CurrentType, "End Implementation: Encrypt()", ObjectArrayFactory.Create(0));
            }
            catch (FileNotFoundException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.EncryptFailed));
            }
            catch (ArgumentException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.EncryptFailed));
            }
            catch (PathTooLongException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.EncryptFailed));
            }
            catch (DirectoryNotFoundException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.EncryptFailed));
            }
            catch (IOException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.EncryptFailed));
            }
            catch (UnauthorizedAccessException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.EncryptFailed));
            }
            catch (System.Security.SecurityException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.EncryptFailed));
            }
            catch (NotSupportedException ex)
            {
                exportPath = "";
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.EncryptFailed));
            }
            return hash;
        }

        private string DecryptToExportFile(byte[] cipherText, byte[] key, byte[] iv)
        {
            IBufferedCipher cipher = CipherFactory.GetCipher("AES/CTR/NoPadding");
            SingletonHolder73.Init(cipher, false, SingletonHolder062.CreateWithIv(Vale.CreateKeyParameter("AES", key), iv));
            string exportPath = "";
            byte[] plainText = ByteArrays.Empty;
            try
            {
                plainText = SharedHolder038.DoFinal(cipher, cipherText);
                exportPath = Umber.Concat(SingletonHolder74.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "\\SupportAssist\\Client\\CDM\\SettingsExport.zip");
                InstanceHolder091.WriteAllBytes(exportPath, plainText);
            }
            catch (InvalidCipherTextException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (FileNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (ArgumentException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (PathTooLongException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (IOException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            catch (NotSupportedException ex)
            {
                Logger.FormatInfo(CurrentType, "The exception is {0}", (object)ex);
                LogHelper.Report(Logger, CurrentType, HolderKiloTwo.GetValue(FileErrorCodes.Errors, StatusCode.DecryptFailed));
            }
            return exportPath;
        }
    }
}
