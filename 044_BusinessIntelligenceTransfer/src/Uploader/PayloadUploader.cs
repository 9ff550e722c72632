/*
 * Builds, signs, encrypts and posts a tracking report, then records or reverts its events in a
 * local SQLite collection and removes the source record. SendBIPayLoad filters and validates the
 * event dictionary, fills a report from the shared uploader context, and stores the encrypted
 * envelope in _enReport. SendSingleHttpClientPost then serializes that field, picks a regional URL
 * and calls SendBIRequest, which stores the events, POSTs them and applies any returned control
 * config. CryptoURLHelper decodes the embedded server URLs and signing key, while JsonSerializer
 * and ProtoBuffer turn serializer failures into empty, default or null results.
 */
using TellaVik.Statistics.ControlConfig;
using BusinessIntelligence.ProtoBuf;
using BusinessIntelligenceTransfer.Statistics;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace BusinessIntelligenceTransfer.Uploader
{
    /// <summary>
    /// Wraps DataContractJsonSerializer so callers get an empty string or default(T) instead of an
    /// exception.
    /// </summary>
    public static class JsonSerializer
    {
        public static string ToJSON<T>(T obj)
        {
            try
            {
                DataContractJsonSerializer serizlizer = new DataContractJsonSerializer(typeof(T));

                using (MemoryStream permissions = new MemoryStream())
                {
                    serizlizer.WriteObject(permissions, obj);
                    // Decodes the written bytes as UTF-8 JSON text; any serialization failure
                    // falls through to the empty string below.
                    string jsonReport = Encoding.UTF8.GetString(permissions.ToArray(), 0, (int)permissions.Length);
                    return jsonReport;
                }

            }
            catch (Exception)
            {
            }
            return String.Empty;
        }

        /// <summary>
        /// Starts from default(T), so unparsable JSON or a null jsonString (which makes GetBytes
        /// throw) returns null for reference types.
        /// </summary>
        public static T DeserializeJSon<T>(string jsonString)
        {
            T obj = default(T);
            try
            {
                DataContractJsonSerializer deserialize = new DataContractJsonSerializer(typeof(T));
                MemoryStream permissions = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));

                obj = (T)deserialize.ReadObject(permissions);
                return obj;
            }
            catch (Exception)
            {
            }
            return obj;
        }
    }

    /// <summary>
    /// AES helpers whose key and IV both come from one seed byte array through GenerateKeyIV, plus
    /// RSA encryption from XML key strings. The GetCode and CreateCode methods catch every failure
    /// and return an empty string or null, while the RSA methods let exceptions through.
    /// </summary>
    sealed class CryptoURLHelper : IDisposable
    {
        /// <summary>
        /// A 20-byte seed for GetCode and CreateCode. It is reversed here and reversed again in
        /// GenerateKeyIV, so the IV is its first 16 bytes in stored order.
        /// </summary>
        private byte[] InitHeader = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Inverse of CreateCode: Base64 decode, AES decrypt with the InitHeader-derived key, then
        /// UTF-8 decode. Bad Base64, a wrong key or a null decrypt result all end in the catch and
        /// give an empty string.
        /// </summary>
        public string GetCode(string source)
        {
            string outStr = string.Empty;

            try
            {
                byte[] symmetricKey = Convert.FromBase64String(source);
                byte[] b1 = AESDecrypt(symmetricKey, InitHeader.ToArray().Reverse().ToArray());
                outStr = Encoding.UTF8.GetString(b1);
            }
            catch
            {
                return string.Empty;
            }

            return outStr;
        }

        /// <summary>
        /// UTF-8 encodes the text, encrypts it with the same InitHeader-derived key and IV as
        /// GetCode, and returns Base64, so GetCode(CreateCode(x)) gives x back.
        /// </summary>
        public string CreateCode(string url)
        {
            string outStr = string.Empty;

            try
            {
                byte[] symmetricKey = Encoding.UTF8.GetBytes(url);
                outStr = Convert.ToBase64String(AESEncrypt(symmetricKey, InitHeader.ToArray().Reverse().ToArray()));
            }
            catch
            {
                return string.Empty;
            }

            return outStr;
        }

        /// <summary>
        /// Like GetCode, but the seed is the UTF-8 bytes of IH and the raw decrypted bytes are
        /// returned. A null IH throws, because it is encoded before the try; decoding or decryption
        /// failures give null.
        /// </summary>
        public byte[] GetCode2(string source, string IH)
        {
            string outStr = string.Empty;
            byte[] outBytes = null;
            byte[] RealIH = Encoding.UTF8.GetBytes(IH);
            try
            {
                byte[] symmetricKey = Convert.FromBase64String(source);
                outBytes = AESDecrypt(symmetricKey, RealIH);
            }
            catch
            {
                return null;
            }

            return outBytes;
        }

        /// <summary>
        /// Mirror of GetCode2: encrypts raw bytes under the IH-derived key and returns Base64, or
        /// an empty string on failure.
        /// </summary>
        public string CreateCode2(byte[] data, string IH)
        {
            string outStr = string.Empty;
            byte[] RealIH = Encoding.UTF8.GetBytes(IH);

            try
            {
                outStr = Convert.ToBase64String(AESEncrypt(data, RealIH));
            }
            catch
            {
                return string.Empty;
            }

            return outStr;
        }

        /// <summary>
        /// Loads an RSA public key from XML and encrypts the UTF-8 content with PKCS#1 v1.5 padding
        /// (the false argument). Nothing is caught, so content too long for the key size throws to
        /// the caller.
        /// </summary>
        public string RSAEncrypt(string publicKey, string content)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(publicKey);
            return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(content), false));
        }

        /// <summary>
        /// Reverses RSAEncrypt; the XML string must carry the private key parameters, and failures
        /// propagate.
        /// </summary>
        public string RSADecrypt(string privateKey, string encryptedContent)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(privateKey);
            return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(encryptedContent), false));
        }

        /// <summary>
        /// Feeds the 32-byte key and 16-byte IV from GenerateKeyIV to Aes with its default mode and
        /// padding. The result is null when PerformCryptography fails.
        /// </summary>
        private byte[] AESEncrypt(byte[] source, byte[] key)
        {
            byte[] encrypted = null;

            using (Aes aes = Aes.Create())
            {
                byte[] aesKey = new byte[32];
                byte[] aesIV = new byte[16];
                GenerateKeyIV(key, aesKey, aesIV);
                using (ICryptoTransform cryptoTransform = aes.CreateEncryptor(aesKey, aesIV))
                {
                    encrypted = PerformCryptography(cryptoTransform, source);
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Uses the same derivation as AESEncrypt, so only ciphertext made from the same seed bytes
        /// decrypts; padding errors become a null result.
        /// </summary>
        private byte[] AESDecrypt(byte[] encrypted, byte[] key)
        {
            byte[] decrypted = null;

            using (Aes aes = Aes.Create())
            {
                byte[] aesKey = new byte[32];
                byte[] aesIV = new byte[16];
                GenerateKeyIV(key, aesKey, aesIV);
                using (ICryptoTransform cryptoTransform = aes.CreateDecryptor(aesKey, aesIV))
                {
                    decrypted = PerformCryptography(cryptoTransform, encrypted);
                }
            }

            return decrypted;
        }

        /// <summary>
        /// Derives the IV and the key from the reversed seed. A seed of 16 or more bytes gives its
        /// last 16 bytes in reverse order as the IV. A shorter seed repeats cyclically, so
        /// {1,2,3,4} gives 4,3,2,1 four times, and an empty seed throws on i % 0.
        /// </summary>
        private void GenerateKeyIV(byte[] key, byte[] aesKey, byte[] aesIV)
        {
            // Create bytes for key and IV.
            byte[] rIV = key.ToArray().Reverse().ToArray();

            if (rIV.Length >= 16)
            {
                Array.Copy(rIV, aesIV, 16);
            }
            else
            {
                for (int i = 0; i < 16; i++)
                {
                    aesIV[i] = rIV[i % rIV.Length];
                }
            }

            // The key is built from two copies of the IV. Bytes 0–14 come from the first copy, the
            // second copy overwrites indexes 15–30, and byte 31 keeps its initial value.
            Array.Copy(aesIV, aesKey, 16);
            Array.Copy(aesIV, 0, aesKey, 15, 16);
        }


        /// <summary>
        /// Pushes the whole buffer through the transform, and FlushFinalBlock adds or strips
        /// padding before the stream is read. Any exception, such as bad padding on decrypt, is
        /// swallowed and null is returned.
        /// </summary>
        private byte[] PerformCryptography(ICryptoTransform cryptoTransform, byte[] data)
        {
            byte[] resPayload = null;

            using (var ms = new MemoryStream())
            {
                try
                {
                    using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                        cs.FlushFinalBlock();
                        resPayload = ms.ToArray();
                    }
                }
                catch (Exception)
                {
                }
            }

            return resPayload;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// protobuf-net wrappers with one static lock per direction, so serializations run one at a
    /// time, as do deserializations. Null input or any exception gives null.
    /// </summary>
    sealed class ProtoBuffer
    {
        private static object Serializelocker = new object();
        private static object Deserializelocker = new object();

        internal static byte[] ProtoSerialize<T>(T record) where T : class
        {
            if (record == null)
            {
                return null;
            }

            try
            {
                lock (Serializelocker)
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        ProtoBuf.Serializer.Serialize<T>(memoryStream, record);
                        return memoryStream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        internal static T ProtoDeserialize<T>(byte[] data) where T : class
        {
            if (data == null)
            {
                return null;
            }

            try
            {
                lock (Deserializelocker)
                {
                    T t = default(T);

                    using (MemoryStream memoryStream = new MemoryStream(data))
                        t = ProtoBuf.Serializer.Deserialize<T>(memoryStream);

                    return t;
                }
            }
            catch (Exception)
            {
            }
            return default(T);
        }
    }

    sealed class PayloadUploader : IDisposable
    {
        /// <summary>
        /// Encrypted envelope built by SendBIPayLoad and read by SendSingleHttpClientPost;
        /// SendBIPayLoad must run before the send uses it.
        /// </summary>
        BITrackingClientEncryptedData _enReport;

        /// <summary>
        /// Server type of the most recent send attempt, shared by all instances. It starts from
        /// CommonUtils.GetLastBIServer and is overwritten on each attempt that gets past
        /// serialization.
        /// </summary>
        public static int LastBIServer
        {
            get; set;
        }

        const string _cnTimeZoneName = "China Standard Time";
        const string _className = "PayloadUploader";
        bool _isDebug = false;
        bool _isDisabled = false;

        /// <summary>
        /// Base64 form of the encrypted RSA key, decoded with CryptoURLHelper.GetCode right before
        /// each report is signed.
        /// </summary>
        private string _Aespkey = "6b3RDudQMGZIsbPiKyarmzNgtaDLlmO+/4TAEyT2JPFK+wjt1YXv0+cIBGfcRCsN6xrt3m5+7WsT8riQyo9uG2u/qgxEBXX5ZLwQa7GLUwcbyoiC6t0Q2biy+7SlAsVOZ7GUoJ3x+QanJN58Jcannm10Pb9szbUs8nTFVR71WdFqVr3Hc4hf5wGpU4ONbrKZYvc27G24rDKXeb77DxVEHM/9hNH7tDCaOcbe22Z7QtGUUcOh1zgTuSyCQCFYSmg7/BrtpRKipCjVWz+FWkT/mcj4GDlXMdnCQoSY1YTom7Ac6kmZkLTuWUPC7jwuFrTMUli7n9CBa79+O+z20y7S4w==";
        /// <summary>
        /// GUIDs of every event in the last .bidb payload, captured before filtering; RemoveFile
        /// deletes SQLite rows by this list.
        /// </summary>
        private List<string> _uploadGuidList = new List<string>();

        /// <summary>
        /// Upload URLs resolved once in the static constructor; _destinationCN serves the SGP
        /// server type.
        /// </summary>
        private static string _destination;
        private static string _destinationCN;

        private ConfigUtils _configUtils = new ConfigUtils();

        private static HttpClient _singleHttpClient;
        /// <summary>
        /// Default track ID. It is replaced by the context's ClientTrackID when one is set, and per
        /// call by a non-empty trackid argument.
        /// </summary>
        private string _trackID = "D0aE4fD9irzT5axpKKonTo2SMWiEndFhMz5/6zrD68qaQ=";
        /// <summary>
        /// Static, so each constructor call overwrites the protocol version for every instance.
        /// </summary>
        private static string _trackProtocolVer = "2.0e";
        private static int _biServerType = 0;

        /// <summary>
        /// Runs once before first use. It creates the shared HttpClient with a 60-second timeout
        /// and takes both destinations from the BIServerUrl setting, or else decodes the embedded
        /// strings.
        /// </summary>
        static PayloadUploader()
        {
            _singleHttpClient = new HttpClient();
            ServicePointManager.DefaultConnectionLimit = 10;
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol;
            string url1 = "n3aNQh0uPbRe2GukXKF14pk9sNGsec7EwcXTy8nHWWnbTyPss4AB5Y5me4xDx9Gp+ZwQWtcnW9SVdwwNIYGlKF07qJ716KNjeUjTpndMq24=";
            string url3 = "n3aNQh0uPbRe2GukXKF14pk9sNGsec7EwcXTy8nHWWnm1gJ+o225jywYBbYDClxF9RYler2Q5ptc/t5NeXvjw20ygJQ9Tg/JsZYBdHEjxt8=";
            // A host setting (appSettings "BIServerUrl") points both regions at another server, e.g. a local one.
            string serverUrl = System.Configuration.ConfigurationManager.AppSettings["BIServerUrl"];
            using (CryptoURLHelper cUrlHelper = new CryptoURLHelper())
            {
                _destination = string.IsNullOrEmpty(serverUrl) ? cUrlHelper.GetCode(url1) : serverUrl;
                _destinationCN = string.IsNullOrEmpty(serverUrl) ? cUrlHelper.GetCode(url3) : serverUrl;
            }

            LastBIServer = CommonUtils.GetLastBIServer();

            _singleHttpClient.Timeout = TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// The protocol version is "5.0" for version 3 and "5.0a" for any other value, with "_D"
        /// appended in debug. For example, version 2 with isDebug gives "5.0a_D".
        /// </summary>
        internal PayloadUploader(ConfigUtils configUtils, bool isDebug = false, int version = 2, bool isDisabled = false)
        {

            if (!string.IsNullOrEmpty(BusinessIntelligenceUploader.Context.ClientTrackID))
            {
                _trackID = BusinessIntelligenceUploader.Context.ClientTrackID;
            }

            if (version == 3)
            {
                _trackProtocolVer = "5.0";
            }
            else
            {
                _trackProtocolVer = "5.0a";
            }
            _configUtils = configUtils;
            _isDebug = isDebug;
            if (isDebug)
            {
                _trackProtocolVer += "_D";
            }
            _isDisabled = isDisabled;
        }

        /// <summary>
        /// Returns Success when the record is deliberately dropped (flag set, or nothing left after
        /// filtering), Fail when validation rejects and deletes it, and SendFail on any exception.
        /// Keep the order: filtering before the empty check, validation before Track_ID is used,
        /// and every report field set before signing, because the signature hashes the serialized
        /// report.
        /// </summary>
        internal BIUploadStatus SendBIPayLoad(Dictionary<BITrackingEventConfigSet, BITrackingEventConfigSet> payload, string recordFile, string trackid = "")
        {
            try
            {
                string _outKey = string.Empty;
                BITrackingClientReportData uploadPayload = new BITrackingClientReportData(1);
                uploadPayload.Track_ID = string.IsNullOrEmpty(trackid) ? _trackID : trackid;

                // GUIDs are taken before filtering, so removing the record also deletes rows for
                // events that were filtered out.
                if (recordFile.Contains(".bidb"))
                {
                    _uploadGuidList = Payload2GuidList(payload);
                }

                // With this flag on, the record is deleted unsent and reported as Success.
                if (CommonUtils.GetCcbuDpcFlag())
                {
                    RemoveFile(recordFile);
                    BILog.Log(_className, "[SendBIPayLoad] CCBU DPC is on. Stop uploading. Deleted: " + recordFile, 187, true);
                    return BIUploadStatus.Success;
                }

                FilterAbnormalBI(payload);
                if (CheckIfPayloadEmpty(payload))
                {
                    BILog.Log(_className, "[SendBIPayLoad] Warning: Trying to update no data. Stop uploading process and delete file.", 195, true);
                    RemoveFile(recordFile);
                    return BIUploadStatus.Success;
                }

                // ValidateBI may replace Track_ID with the ID recovered from its checksum form. A
                // rejected record is deleted before Fail is returned.
                if (!ValidateBI(uploadPayload))
                {
                    try
                    {
                        RemoveFile(recordFile);
                    }
                    catch (Exception ex)
                    {
                        BILog.LogCritical(_className, "[ValidateBI] Exception while remove: " + ex.ToString(), 209);
                    }

                    return BIUploadStatus.Fail;
                }
                // Blacklist filtering mutates the same dictionary that becomes the event groups
                // below.
                _configUtils.FilterBlacklist(payload);

                _outKey = string.Empty;
                uploadPayload.Track_ProtocolVer = _trackProtocolVer;
                uploadPayload.Track_Serial_Count = BusinessIntelligenceUploader.Context.TrackSerialCount;
                // The timestamp comes from the record file's last write time, so for a .bidb
                // database it is the database's time, not each event's.
                uploadPayload.Client_utcDateTime = File.GetLastWriteTimeUtc(recordFile);
                uploadPayload.SerialNumber = "n/a";
                uploadPayload.Client_RandomUUID = BusinessIntelligenceUploader.Context.ClientRandomUUID;
                uploadPayload.Client_DeviceModel = BusinessIntelligenceUploader.Context.ClientDeviceModel;
                uploadPayload.Client_DeviceProductType = BusinessIntelligenceUploader.Context.ClientDeviceProductType;
                uploadPayload.Client_CallerAppName = BusinessIntelligenceUploader.Context.ClientCallerAppName;
                uploadPayload.BiosVersion = BusinessIntelligenceUploader.Context.BiosVersion;
                uploadPayload.IsBriveria = BusinessIntelligenceUploader.Context.IsBriveria;
                uploadPayload.Client_ManufacturingDate = BusinessIntelligenceUploader.Context.ClientManufacturingDate;

                // Each group pairs the config key with the events left in its value after
                // filtering.
                uploadPayload.BITrackingEventGroups = payload.Select(kvp => new BITrackingEventConfigSet(kvp.Key, kvp.Value.Client_Events)).ToList();

                // _outKey receives the plain hashed input string here and is overwritten with the
                // decoded RSA key below.
                uploadPayload.Code = GetSha256HashCode(uploadPayload.SerialNumber, uploadPayload.Client_RandomUUID, uploadPayload.Client_CallerAppName, uploadPayload.Client_utcDateTime, out _outKey);

                //save configuration in Code2 field
                uploadPayload.Code2 = _configUtils.GetConfigFlag();

                //Code3 is used for SDK check code
                uploadPayload.Code3 = BusinessIntelligenceUploader.Context.CheckCode;

                using (CryptoURLHelper cUrlHelper = new CryptoURLHelper())
                {
                    // Code is the RSA-encrypted Base64 SHA-256 of the serialized report, and
                    // Package is the same serialization in Base64, so both reflect the report
                    // exactly as filled above.
                    _outKey = cUrlHelper.GetCode(_Aespkey);
                    _enReport = new BITrackingClientEncryptedData(1)
                    {
                        Track_ID = uploadPayload.Track_ID,
                        Track_ProtocolVer = uploadPayload.Track_ProtocolVer,
                        Code = cUrlHelper.RSAEncrypt(_outKey, GetSha256HashForSign(uploadPayload)),
                        Package = Convert.ToBase64String(ProtobufSerializer.PBSerialize<BITrackingClientReportData>(uploadPayload))
                    };
                }
                // Clears the decoded key from the local variable once the envelope is built.
                _outKey = "";

                return SendSingleHttpClientPost(recordFile, uploadPayload);
            }
            catch (Exception ex)
            {
                BILog.LogCritical(_className, "[SendBIPayLoad] Exception2: " + ex.ToString(), 260);
            }

            return BIUploadStatus.SendFail;
        }

        /// <summary>
        /// Hashes SN, UUID, caller and timestamp concatenated with no separators; the escaped
        /// slashes keep a literal "/" whatever the culture's date separator. The out value is that
        /// raw input string, not Base64. An exception leaves null bytes and an empty string.
        /// </summary>
        private byte[] GetSha256HashCode(string SN, string UUID, string Caller, DateTime Time, out string base64code)
        {
            byte[] outBytes = null;
            base64code = string.Empty;
            try
            {
                string inputStr = SN + UUID + Caller + Time.ToString("MM\\/dd\\/yyyy HH:mm:ss:fff");
                var sha2 = new SHA256CryptoServiceProvider();
                byte[] inputBytes = Encoding.UTF8.GetBytes(inputStr);
                outBytes = sha2.ComputeHash(inputBytes);
                base64code = inputStr;
            }
            catch (Exception)
            {
            }

            return outBytes;
        }

        /// <summary>
        /// Variant that adds the track ID and model and uses a compact yyyyMMddHHmmssfff timestamp.
        /// It returns the hash as Base64, or an empty string on failure.
        /// </summary>
        private string GetSha256HashCodeV2(string TrackID, string SN, string Model, string UUID, string Caller, DateTime Time)
        {
            string outStr = string.Empty;
            try
            {
                string inputStr = TrackID + SN + Model + UUID + Caller + Time.ToString("yyyyMMddHHmmssfff");
                var sha2 = new SHA256CryptoServiceProvider();
                byte[] inputBytes = Encoding.UTF8.GetBytes(inputStr);
                outStr = Convert.ToBase64String(sha2.ComputeHash(inputBytes));
            }
            catch (Exception)
            {
            }

            return outStr;
        }

        /// <summary>
        /// Needs _enReport from SendBIPayLoad. Region CN together with China Standard Time selects
        /// SGP and _destinationCN; anything else selects LinearDC and _destination.
        /// </summary>
        private BIUploadStatus SendSingleHttpClientPost(string recordFile, BITrackingClientReportData uploadPayload)
        {
            BIUploadStatus bIUploadStatus = BIUploadStatus.SendFail;

            byte[] reportBuf = ProtoBuffer.ProtoSerialize<BITrackingClientEncryptedData>(_enReport);

            if (reportBuf != null)
            {
                try
                {
                    string dbiURL = string.Empty;
                    _biServerType = GetBIServerType(CommonUtils.GetSystemRegion(), CommonUtils.GetSystemTimeZone());
                    if (_biServerType == (int)BIServerType.SGP)
                    {
                        dbiURL = _destinationCN;
                    }
                    else
                    {
                        dbiURL = _destination;
                    }

                    LastBIServer = _biServerType;
                    bIUploadStatus = SendBIRequest(dbiURL, reportBuf, recordFile, uploadPayload);
                    // Any status from SendBIRequest, even SendFail, is returned directly; only an
                    // exception reaches the retry below.
                    return bIUploadStatus;
                }
                catch (Exception ex)
                {
                    BILog.LogCritical(_className, "[SendSingleHttpClientPost] Exception: " + ex.ToString(), 333);
                    bIUploadStatus = BIUploadStatus.SendFail;
                }

                // Retry again by different region
                bool retry = false;
                // The CN retry follows only a LinearDC attempt that threw while the time zone is
                // China Standard Time. With the automatic time zone on it always retries;
                // otherwise it retries only when the worldwide probe fails and the CN-response
                // probe succeeds.
                if (_biServerType == (int)BIServerType.LinearDC)
                {
                    if (CommonUtils.GetSystemAutoTimezoneFlag())
                    {
                        if (CommonUtils.GetSystemTimeZone() == _cnTimeZoneName)
                        {
                            retry = true;
                        }
                    }
                    else if (CommonUtils.GetSystemTimeZone() == _cnTimeZoneName)
                    {
                        if (!CommonUtils.TrySendWWSite("https://www.google.com") && CommonUtils.TrySendMSSiteWithCNResp())
                        {
                            retry = true;
                        }
                    }
                }

                if (retry)
                {
                    try
                    {
                        LastBIServer = (int)BIServerType.SGP; // Override the LastBIServer to CN site!
                        bIUploadStatus = SendBIRequest(_destinationCN, reportBuf, recordFile, uploadPayload);
                        return bIUploadStatus;
                    }
                    catch (Exception ex)
                    {
                        BILog.LogCritical(_className, "[SendSingleHttpClientPost] Exception: " + ex.ToString(), 369);
                        bIUploadStatus = BIUploadStatus.SendFail;
                    }
                }
            }
            else
            {
                // When serialization fails, nothing is sent and SendFail is returned.
                BILog.Log(_className, "[SendSingleHttpClientPost] SendSingleHttpClientPost reportBuf is NULL!", 376, true);
            }

            return bIUploadStatus;
        }

        /// <summary>
        /// Stores the events in the local collection before posting and removes them again on any
        /// non-Success result, so the collection keeps only events whose POST succeeded. A disabled
        /// uploader or a failed store deletes the record and reports Success, dropping the data.
        /// </summary>
        private BIUploadStatus SendBIRequest(string dbiURL, byte[] reportBuf, string recordFile, BITrackingClientReportData uploadPayload)
        {
            BIUploadStatus bIUploadStatus = BIUploadStatus.SendFail;

            if (_isDisabled)
            {
                RemoveFile(recordFile);
                BILog.Log(_className, "[SendBI] BI upload isDisabled and deleted: " + recordFile, 390, true);
                bIUploadStatus = BIUploadStatus.Success;
                return bIUploadStatus;
            }

            bool isDataCollectionError = false;
            try
            {
                if (!StoreDataCollection(uploadPayload))
                {
                    BILog.Log(_className, "[SendBI] DataCollection failed. Deleted upload data", 402, true);
                    isDataCollectionError = true;
                }
            }
            catch (Exception ex)
            {
                BILog.Log(_className, "[Error] DataCollection storing error: " + ex.ToString(), 408, true);
                isDataCollectionError = true;
            }

            if (isDataCollectionError)
            {
                bIUploadStatus = BIUploadStatus.Success;
                RemoveFile(recordFile);
                return bIUploadStatus;
            }

            var byteContent = new ByteArrayContent(reportBuf);
            byteContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-protobuf");
            try
            {
                // Blocks on the async POST; the shared client's 60-second timeout surfaces as an
                // exception caught below.
                var postResponse = _singleHttpClient.PostAsync(dbiURL, byteContent).Result;

                if (postResponse.IsSuccessStatusCode)
                {
                    // A JSON control-code response updates the configuration. A body that does not
                    // parse gives null and is skipped, and an update failure is logged without
                    // failing the send.
                    string result = postResponse.Content.ReadAsStringAsync().Result;
                    BILog.Log(_className, "[SendBI] Send BI Success, url:" + dbiURL, 427, _isDebug);
                    try
                    {
                        TellaVik.Statistics.ControlConfig.ControlCodeDto retFile = JsonSerializer.DeserializeJSon<TellaVik.Statistics.ControlConfig.ControlCodeDto>(result);
                        if (retFile != null)
                        {
                            BILog.Log(_className, "[SendBI] before update config:" + _configUtils.ControlConfig.ConfigVersion.ToString(), 433, _isDebug);
                            _configUtils.UpdateConfig(retFile);
                            BILog.Log(_className, "[SendBI] Update Config success:" + retFile.ConfigVersion.ToString(), 435, _isDebug);
                        }
                    }
                    catch (Exception ex)
                    {
                        BILog.Log(_className, "[SendBI] Update Config failed:" + ex.ToString(), 440, true);
                    }

                    // The record is removed only after a success status code.
                    RemoveFile(recordFile);
                    BILog.Log(_className, "[SendBI] Send FileItem and deleted: " + recordFile, 445, true);

                    bIUploadStatus = BIUploadStatus.Success;
                }
                else
                {
                    BILog.Log(_className, "[SendBI] HTTP Send FileItem: " + recordFile + " failed", 450, true);
                }
            }
            catch (Exception ex)
            {
                BILog.Log(_className, "[SendBI] HTTP Send FileItem: " + recordFile + " failed: " + ex.ToString(), 455, true);
            }

            // Any non-Success outcome, including a non-success status code or an exception, undoes
            // the earlier StoreDataCollection.
            if (bIUploadStatus != BIUploadStatus.Success)
            {
                BILog.Log(_className, "[SendBI]Send BI failed. Revert DataCollection", 461, true);
                RevertDataCollection(uploadPayload);
            }

            return bIUploadStatus;
        }

        /// <summary>
        /// Records from a .bidb database are removed row by row using _uploadGuidList; anything
        /// else is deleted as a file. Errors are logged and not rethrown.
        /// </summary>
        private void RemoveFile(string fn)
        {
            try
            {
                if (fn.Contains(".bidb"))
                {
                    SqliteHelper.DeleteSQLiteRecordByGuid(_uploadGuidList, fn);
                }
                else
                {
                    File.Delete(fn);
                }
            }
            catch (Exception ex)
            {
                BILog.LogCritical(_className, "[RemoveFile] Exception: " + ex.ToString(), 485);
            }
        }

        /// <summary>
        /// Writes the report's events to a monthly database named from the current UTC month and
        /// the first character of the protocol version, so "5.0a" gives bidata_&lt;yyyyMM&gt;_5.db.
        /// The compared track ID picks the analytics collection folder. Returns false on any
        /// failure.
        /// </summary>
        private bool StoreDataCollection(BITrackingClientReportData uploadPayload)
        {
            bool ret = true;

            try
            {
                bool isAnalyticsDataCollection = false;
                if (uploadPayload.Track_ID == "aE4fD9irzT5axpKKonTo2SMWiEndFhMz5/6zrD68qaQ=")
                {
                    isAnalyticsDataCollection = true;
                }

                CommonUtils.CheckCreateDataCollectionPath(isAnalyticsDataCollection);
                string dt = DateTime.UtcNow.ToString("yyyyMM");
                string track_ver = uploadPayload.Track_ProtocolVer.Substring(0, 1);

                string NameString = string.Format("bidata_{0}_{1}", dt, track_ver) + ".db";
                string dataCollectionFile = Path.Combine(CommonUtils.GetDataCollectionPath(isAnalyticsDataCollection), NameString);

                ret = SqliteHelper.WriteEventItemListSqlite(SqliteHelper.GenerateSqliteDtoListByPayload(uploadPayload), dataCollectionFile);
            }
            catch (Exception ex)
            {
                BILog.LogCritical(_className, "[StoreDataCollection] Exception: " + ex.ToString(), 519);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Recomputes the same file name and deletes the events StoreDataCollection wrote. It
        /// targets the same file only when both run in the same UTC month.
        /// </summary>
        private void RevertDataCollection(BITrackingClientReportData uploadPayload)
        {
            try
            {
                bool isAnalyticsDataCollection = false;
                if (uploadPayload.Track_ID == "aE4fD9irzT5axpKKonTo2SMWiEndFhMz5/6zrD68qaQ=")
                {
                    isAnalyticsDataCollection = true;
                }

                CommonUtils.CheckCreateDataCollectionPath(isAnalyticsDataCollection);
                string dt = DateTime.UtcNow.ToString("yyyyMM");
                string track_ver = uploadPayload.Track_ProtocolVer.Substring(0, 1);

                string NameString = string.Format("bidata_{0}_{1}", dt, track_ver) + ".db";
                string dataCollectionFile = Path.Combine(CommonUtils.GetDataCollectionPath(isAnalyticsDataCollection), NameString);

                SqliteHelper.DeleteEventItemListSqlite(SqliteHelper.GenerateSqliteDtoListByPayload(uploadPayload), dataCollectionFile);
            }
            catch (Exception ex)
            {
                BILog.LogCritical(_className, "[RevertDataCollection] Exception: " + ex.ToString(), 553);
            }
        }

        /// <summary>
        /// Flattens every event GUID across all groups in dictionary order, keeping duplicates.
        /// </summary>
        public List<string> Payload2GuidList(Dictionary<BITrackingEventConfigSet, BITrackingEventConfigSet> payload)
        {
            List<string> GuidList = new List<string>();
            foreach (var kvp in payload.Values)
            {
                foreach (var evt in kvp.Client_Events)
                {
                    GuidList.Add(evt.GUID);
                }
            }
            return GuidList;
        }

        /// <summary>
        /// True for an empty dictionary or when every group has zero events.
        /// </summary>
        public bool CheckIfPayloadEmpty(Dictionary<BITrackingEventConfigSet, BITrackingEventConfigSet> payload)
        {
            foreach (var kvp in payload.Values)
            {
                if (kvp.Client_Events.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both values must match for SGP; region CN with any other time zone gives LinearDC.
        /// </summary>
        private static int GetBIServerType(string region, string timeZoneType)
        {
            if (region == "CN" && timeZoneType == _cnTimeZoneName)
            {
                return (int)BIServerType.SGP;
            }

            return (int)BIServerType.LinearDC;
        }

        /// <summary>
        /// The checksum check yields the real track ID, which is written back into the report
        /// before the config check uses it.
        /// </summary>
        private bool ValidateBI(BITrackingClientReportData uploadPayload)
        {
            if (!ValidateDeviceInfo())
            {
                return false;
            }
            SimpleCheckSum simpleCheckSum = new SimpleCheckSum();
            string realTrackID;
            if (!simpleCheckSum.ValidateCheckSumString(uploadPayload.Track_ID, out realTrackID))
            {
                BILog.Log(_className, "[ValidateBI] TrackID checksum failed", 606, true);
                return false;
            }
            uploadPayload.Track_ID = realTrackID;
            if (!_configUtils.ValidateBIByConfig(realTrackID, BusinessIntelligenceUploader.Context.ClientDeviceModel))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The UUID must be non-blank and at most 70 characters, and the model at most 64. A null
        /// model throws and is caught as invalid.
        /// </summary>
        private bool ValidateDeviceInfo()
        {
            try
            {
                if (String.IsNullOrWhiteSpace(BusinessIntelligenceUploader.Context.ClientRandomUUID) || (BusinessIntelligenceUploader.Context.ClientRandomUUID.Length > 70))
                {
                    BILog.Log(_className, "[ValidateDeviceInfo] Invalid DeviceUUID: " + BusinessIntelligenceUploader.Context.ClientRandomUUID, 629, true);
                    return false;
                }

                if (BusinessIntelligenceUploader.Context.ClientDeviceModel.Length > 64)
                {
                    BILog.Log(_className, "[ValidateDeviceInfo] Invalid Model: " + BusinessIntelligenceUploader.Context.ClientDeviceModel, 635, true);
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Drops events whose category is empty or over 1024 characters, or whose action, subject
        /// or page is zero. It then drops whole groups whose OS version is empty or over 64
        /// characters, or that are left with no events. Keys are collected first because changing a
        /// dictionary while enumerating it throws.
        /// </summary>
        private void FilterAbnormalBI(Dictionary<BITrackingEventConfigSet, BITrackingEventConfigSet> payload)
        {
            List<BITrackingEventConfigSet> needRemoveConfig = new List<BITrackingEventConfigSet>();

            foreach (KeyValuePair<BITrackingEventConfigSet, BITrackingEventConfigSet> pair in payload)
            {
                BITrackingEventConfigSet configSet = pair.Value;
                // Remove whole batch of CallerOSVersion is out of length
                if (string.IsNullOrEmpty(pair.Key.CallerOSVersion) || pair.Key.CallerOSVersion.Length > 64)
                {
                    needRemoveConfig.Add(pair.Key);
                    continue;
                }

                List<BITrackingEventDataSet> needRemoveData = new List<BITrackingEventDataSet>();
                foreach (BITrackingEventDataSet evt in configSet.Client_Events)
                {
                    if (string.IsNullOrEmpty(evt.EventCategory) || evt.EventCategory.Length > 1024 ||
                        evt.EventAction == 0 || evt.EventSubject == 0 ||
                        evt.EventPage == 0)
                    {
                        needRemoveData.Add(evt);
                    }
                }
                // Event lists are edited in place, so the caller's payload loses these events too.
                configSet.Client_Events.RemoveAll(e => needRemoveData.Contains(e));
                if (configSet.Client_Events.Count == 0)
                {
                    needRemoveConfig.Add(pair.Key);
                }
            }

            foreach (var erase in needRemoveConfig)
            {
                payload.Remove(erase);
            }
        }

        /// <summary>
        /// Base64 SHA-256 of the protobuf-serialized report; on failure it returns an empty string,
        /// which RSAEncrypt then encrypts as it is.
        /// </summary>
        private string GetSha256HashForSign(BITrackingClientReportData report)
        {
            string outStr = string.Empty;
            try
            {
                var sha2 = new SHA256CryptoServiceProvider();
                outStr = Convert.ToBase64String(sha2.ComputeHash(ProtobufSerializer.PBSerialize<BITrackingClientReportData>(report)));
            }
            catch (Exception)
            {
            }

            return outStr;
        }

        /// <summary>
        /// Only suppresses finalization; the static HttpClient is not disposed here.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
