/*
 * Keeps a name-keyed table of diagnosis commands and checks request signatures before a command
 * runs. The constructor fills the table, and GetCommand reads it by exact name. TokenVerified
 * first checks that the expiry time lies in a six-hour window from now. Only then does it build a
 * JSON payload and pass it to VerifySignature. VerifySignature sends the UTF-8 bytes to
 * ASHWTest.VerifyLocalServerCommand, making up to three attempts.
 */
using SolveZa.Common;
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;

namespace SolveZa.DiagnosisService
{
    public class SvcDiagnosis : ISupportService
    {
        /// <summary>
        /// Uses the default string comparer, so lookups are case-sensitive; "inspect" does not find
        /// "Inspect".
        /// </summary>
        private Dictionary<string, ISupportCommand> commands = new Dictionary<string, ISupportCommand>();

        private const string className = nameof(SvcDiagnosis);
        /// <summary>
        /// Lazy&lt;T&gt; with the default constructor is thread-safe, but the constructor stays
        /// public, so other instances with their own tables can still be created.
        /// </summary>
        private static Lazy<SvcDiagnosis> lazyInstance = new Lazy<SvcDiagnosis>();
        public static SvcDiagnosis Instance => lazyInstance.Value;

        /// <summary>
        /// Registration errors are logged and swallowed, so an instance can exist with an empty
        /// table; GetCommand then returns null for every name.
        /// </summary>
        public SvcDiagnosis()
        {
            try
            {
                this.RegisterCommand();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns null for an unknown name; a null name makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public ISupportCommand GetCommand(string commandName)
        {
            ISupportCommand value;
            return commands.TryGetValue(commandName, out value) ? value : null;
        }

        /// <summary>
        /// Throws ArgumentException when expires or signature is blank or expires is not a long;
        /// otherwise sets the out code and returns true only for Pass.
        /// </summary>
        public bool TokenVerified(bool isDev, string signature, string expires, string commandName, out SignatureErrorCode signatureErrorCode)
        {
            if (string.IsNullOrWhiteSpace(expires))
            {
                throw new ArgumentException("expires is missing");
            }

            if (string.IsNullOrWhiteSpace(signature))
            {
                throw new ArgumentException("signature is missing");
            }

            long expireTime;
            if (!long.TryParse(expires, out expireTime))
            {
                throw new ArgumentException("expires invalid");
            }

            // Upper bound of the accepted window, six hours (21600 s) ahead; e.g. now=1000 accepts
            // expires from 1000 to 22600 inclusive, while 999 or 22601 give Expired.
            long secondsSinceEpoch = System.DateTimeOffset.UtcNow.AddHours(6).ToUnixTimeSeconds();
            long currentTimeStamp = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Whether the Web page is expired
            LogManager.WriteLine(className, $"[{currentTimeStamp}][{secondsSinceEpoch}]");
            if (!(currentTimeStamp <= expireTime && expireTime <= secondsSinceEpoch))
            {
                signatureErrorCode = SignatureErrorCode.Expired;
            }
            else
            {
                // The signature, command name and raw expires string go together into the payload,
                // so the verifier sees exactly the values that were time-checked.
                JObject tm = new JObject();
                tm["systemCode"] = "MyBRIVERIA";
                tm["HashCode"] = signature;
                tm["command"] = commandName;
                tm["expireTime"] = expires;
                // Mode is "4" for isDev and "2" otherwise.
                tm["mode"] = (isDev ? "4" : "2");
                bool? verifyReuslt = VerifySignature(tm.ToString());
                if (verifyReuslt == null)
                {
                    throw new InvalidOperationException("Unexpected error while Verifying Signature");
                }

                if (verifyReuslt == true)
                {
                    signatureErrorCode = SignatureErrorCode.Pass;
                }
                else
                {
                    signatureErrorCode = SignatureErrorCode.Invalid;
                }
            }
            return signatureErrorCode == SignatureErrorCode.Pass;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate name; the constructor catches that.
        /// </summary>
        void RegisterCommand()
        {
            commands.Add("Inspect", new CmdInspect());
        }
        /// <summary>
        /// Call RPC Server to verify signature.
        /// </summary>
        public bool VerifySignature(string jsonStr)
        {
            // -1 marks "no successful reply"; only 0 counts as verified.
            int result = -1;
            int retryCount = 0;
            int RPCRetry = 3;
            try
            {
                // Null or empty input makes no RPC call and returns false.
                if (String.IsNullOrEmpty(jsonStr))
                {
                    LogManager.WriteLine(className, "jsonStr IsNullOrEmpty. Do nothing.");
                }
                else
                {
                    byte[] jsonCmd = Encoding.UTF8.GetBytes(jsonStr);
                    // Each failed attempt sleeps one second, the last one included; e.g. two
                    // failures followed by a success cost two sleeps, and three failures cost
                    // about three seconds.
                    while (retryCount < RPCRetry)
                    {
                        try
                        {
                            result = MelleTro.Model.ASHWTest.GetInstance()
                                .VerifyLocalServerCommand(jsonCmd);
                        }
                        catch (Exception ex)
                        {
                            LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                            // An exception counts as a failed attempt and is retried like a
                            // nonzero reply.
                            result = -1;
                        }
                        LogManager.WriteLine(className, $"[VerifySignature]: [{result}], retryCount: {retryCount}");
                        if (result == 0) break;
                        LogManager.WriteLine(className, $"RPC error, retrying after 1 second... (retryCount: {retryCount})");
                        System.Threading.Thread.Sleep(1000);
                        retryCount++;
                    }
                    // Only -1 is logged as a final failure; any other nonzero code also returns
                    // false, without this message.
                    if (result == -1)
                    {
                        LogManager.WriteLine(className, $"[VerifySignature]: RPC failed after {RPCRetry} retries.");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            LogManager.WriteLine(className, $"[VerifySignature]: return [{result}]");
            return result == 0;
        }
    }
}
