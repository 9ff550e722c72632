using System;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    /// <summary>
    /// 通信路用インターフェイス
    /// </summary>
    public interface IListeningTransport : IMessageChannel, IDisposable
    {
        /// <summary>
        /// 待ち受けを開始する
        /// </summary>
        Task StartListenerAsync(CancellationToken cancellationToken);

        /// <summary>
        /// 接続する
        /// </summary>
        void Connect(string host, int port, string targetName, CancellationToken cancellationToken);
    }
}
