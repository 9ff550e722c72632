using System;
using System.Collections.Generic;

namespace Migration
{
    /// <summary>
    /// 接続先とのセッション用インターフェイス
    /// </summary>
    public interface IPeerSession : IConnectionSettings, IMessageChannel, IDisposable
    {
        /// <summary>
        /// 許可するサーバー証明書のハッシュ一覧
        /// </summary>
        List<string> ServerCertificateHashWhiteList { get; set; }

        /// <summary>
        /// 接続する
        /// </summary>
        void Connect(string host, string userName, string password, int port, string targetName = "");

        /// <summary>
        /// 接続状態を確認する
        /// </summary>
        void EnsureConnected();
    }
}
