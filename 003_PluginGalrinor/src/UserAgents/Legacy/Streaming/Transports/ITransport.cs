using Plugin.Galrinor.Net;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports
{
    /// <summary>
    /// フロントとの密な通信を行うTCPトランスポートサービス
    /// </summary>
    internal interface ITransport
    {
        /// <summary>
        /// メッセージを受信した時のイベント
        /// </summary>
        event EventHandler<RecieveEventArgs> Recieved;
        /// <summary>
        /// LocalEndpointChanged is raised when the public endpoint seen through STUN changes.
        /// </summary>
        event EventHandler<EventArgs> Batting;
        event EventHandler<LocalEndpointChangedEventArgs> LocalEndpointChanged;

        IPEndPoint LocalEndPoint { get; }

        /// <summary>
        /// サーバへSTUNのBindingRequestを送信するタスクを開始する
        /// </summary>
        void StartStun(CancellationToken cancellationToken);

        /// <summary>
        /// メッセージ送受信の前に、送受信を許可しておくサーバのIPアドレスとポートを登録する
        /// </summary>
        /// <param name="relayServer">リレーサーバのアドレス</param>
        /// <param name="portPunchingInterval">ポートパンチングの間隔</param>
        /// <returns></returns>
        Task OpenAsync(IPEndPoint relayServer, TimeSpan portPunchingInterval, bool useStun);

        /// <summary>
        /// クローズ
        /// </summary>
        void Close();

        /// <summary>
        /// データを受信側へ送信する
        /// </summary>
        /// <param name="data"></param>
        void Send(byte[] data);

        /// <summary>
        /// Clears the cached STUN results so the next binding starts over.
        /// </summary>
        void ClearStunInfos();
    }

}
