/*
 * Declares a disposable link to another PC. Callers can request values, send commands, start and
 * shut down sessions, and report errors. Events signal errors, lost device connections and
 * re-established ones.
 */
using System;

namespace Migration
{
    public interface IPeerConnection : System.IDisposable
    {
        string RequestValue(string key, MigrationCallback callback);

        void SendCommand(string command);

        void StartSession(IChannel channel, IPeerSession session, string hostname, AddressKind addressKind);

        /// <summary>
        /// Omitting force gives a non-forced shutdown.
        /// </summary>
        void ShutDown(PacketBase packet, bool force = false);

        void ReportError(Exception exception);

        void Reset();

        event ErrorCallback ErrorOccurred;

        event SessionChangedHandler DeviceConnectionLost;

        event NewPcHandler DeviceConnectionReEstablished;

        string AddressOfOtherPc { get; }

        string HostnameOfOtherPc { get; }

        AddressKind ConnectionMethod { get; }
    }
}
