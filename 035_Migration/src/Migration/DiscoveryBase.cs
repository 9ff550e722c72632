using System.Threading;

namespace Migration
{
    /// <summary>
    /// 接続先探索用インターフェイス
    /// </summary>
    public interface DiscoveryBase
    {
        /// <summary>
        /// 一定間隔で探索を行う
        /// </summary>
        void StartDiscoveryInitiator(int port, int interval, HostnameFilter filter, CancellationToken cancellationToken);

        /// <summary>
        /// 探索を行う
        /// </summary>
        void StartDiscoveryResponder(int port, HostnameFilter filter, CancellationToken cancellationToken);

        /// <summary>
        /// 接続通知
        /// </summary>
        event ConnectionHandler DeviceDiscovered;
    }
}
