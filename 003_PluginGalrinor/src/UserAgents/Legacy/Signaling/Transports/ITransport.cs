using Plugin.Galrinor.Net;
using System;
using System.Threading.Tasks;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Transports
{
    /// <summary>
    /// Signalling link to the session server. Send should only be used while IsConnected; a
    /// disconnect is reported through Disconnected.
    /// </summary>
    public interface ITransport
    {
        /// <summary>
        /// 受信メッセージのイベントハンドラ
        /// </summary>
        event EventHandler<RecieveEventArgs> Recieved;

        /// <summary>
        /// 切断のイベントハンドラ
        /// </summary>
        event EventHandler<EventArgs> Disconnected;

        /// <summary>
        /// 接続中かどうか
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// セッションサーバに接続する
        /// </summary>
        /// <param name="sessionServer"></param>
        /// <returns></returns>
        Task OpenAsync(string customerCd, ushort uaCd, UATypes uaType, IPEndPoint sessionServer, string ggwTerminalId = null);

        /// <summary>
        /// 接続を終了する
        /// </summary>
        void Close();

        /// <summary>
        /// メッセージを送信する
        /// </summary>
        /// <param name="msg"></param>
        void Send(McMessage msg);
    }
}
