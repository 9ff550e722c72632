/*
 * Sends log text to an RPC trace client that all calls share through one static instance.
 * WriteLine tags each message with the caller's member name and line number, which the compiler
 * fills in, and sends it at info level. WriteBuffer decodes bytes as UTF-8 and sends them at debug
 * level in 120-character pieces. Both swallow every exception, so logging never throws to the
 * caller.
 */
using FensaBex;
using System;
using System.Runtime.CompilerServices;

namespace SolveZa.Manager {
    public class LogManager {
        static ALU_RPCClientRT RpcClient = new ALU_RPCClientRT();

        public static void WriteLine(string className, string msg, string stackTrace = null, [CallerMemberName] string funcName = "", [CallerLineNumber] int lineCount = 0) {
            try {
                if (stackTrace == null) {
                    string logMsg = $"[{nameof(SolveZa)}][{className}][{funcName}][{lineCount}] {msg}";
                    RpcClient.TraceOutput(AluLogLevel.ALU_LOG_LEVEL_INFO, logMsg);
                } else {
                    // A stack trace, when passed, goes on a new line after the message.
                    string logMsg = $"[{nameof(SolveZa)}][{className}][{funcName}][{lineCount}] {msg} :{Environment.NewLine}{stackTrace}";
                    RpcClient.TraceOutput(AluLogLevel.ALU_LOG_LEVEL_INFO, logMsg);
                }
            } catch (Exception) {
                // some error
            }
        }

        public static void WriteBuffer(byte[] buffer) {
            try {
                if (buffer != null && buffer.Length > 0) {
                    int chunkSizes = 120;
                    string bufferString = System.Text.Encoding.UTF8.GetString(buffer);
                    int lastCount = 0;
                    while (lastCount < bufferString.Length) {
                        // Math.Min trims the last piece. For example, 250 characters are sent as
                        // 0–119, 120–239 and 240–249.
                        var chunkString = bufferString.Substring(lastCount, Math.Min(chunkSizes, bufferString.Length - lastCount));
                        string logMsg = $"[{nameof(SolveZa)}][{chunkString}]";
                        RpcClient.TraceOutput(AluLogLevel.ALU_LOG_LEVEL_DEBUG, logMsg);
                        lastCount += chunkSizes;
                    }
                }
            } catch (Exception) {
                // some error
            }
        }
    }
}
