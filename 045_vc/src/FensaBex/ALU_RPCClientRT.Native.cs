using System;

namespace FensaBex
{
    /// <summary>
    /// The members of the RPC client that sit on the native half (Module1): trace output and the
    /// generic command request.
    /// </summary>
    public sealed partial class ALU_RPCClientRT
    {
        /// <summary>Hands one trace message (UTF-16 bytes) to the live-update service's log.</summary>
        public void TraceOutput(AluLogLevel level, byte[] msg)
        {
            Module1.RPCClientTraceOutput((int)level, msg, msg == null ? 0 : msg.Length);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Sends command <paramref name="cmd"/> with its buffers to the live-update service; the
        /// service's numeric answer comes back in <paramref name="outValue"/>, its status as the return.
        /// </summary>
        public long RpcCmdRequest(long ticket, long cmd, ref uint outValue, byte[] command_buffer, byte[] parameter)
        {
            long result = Module1.RPCClientCmdRequest(ticket, cmd, ref outValue,
                command_buffer, command_buffer == null ? 0 : command_buffer.Length,
                parameter, parameter == null ? 0 : parameter.Length);
            GC.KeepAlive(this);
            return result;
        }
    }
}
