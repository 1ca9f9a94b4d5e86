/*
 * Wraps System.Net.Sockets.UdpClient behind IUdpClient, with every public member forwarding to a
 * Platform method. The parameterless constructor binds a fresh socket to any local address and an
 * OS-chosen port, with address reuse on. The object constructor adopts an existing UdpClient, and
 * Clone uses that path to open another socket on the same local endpoint. Send, Recieve and the
 * Begin/End pair convert between the plugin's string-based IPEndPoint and System.Net.IPEndPoint.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Plugin.Galrinor.Net
{
    /// <summary>
    /// GALRINOR UDPクライアント
    /// </summary>
    internal class GalrinorUdpClient : IUdpClient
    {
        private bool _isInitialized = false;

        private UdpClient _udp;

        /// <summary>
        /// 初期化
        /// </summary>
        public GalrinorUdpClient()
        {
            this.PlatformInitialize();
        }

        /// <summary>
        /// Used by PlatformClone; the argument must be a System.Net.Sockets.UdpClient, or the cast
        /// in PlatformInitialize throws InvalidCastException.
        /// </summary>
        public GalrinorUdpClient(object udpclient)
        {
            this.PlatformInitialize(udpclient);
        }

        /// <summary>
        /// 受信キューに上っているデータ量を取得する
        /// </summary>
        public int Available { get { return this.PlatformAvailable; } }

        /// <summary>
        /// 非同期受信
        /// </summary>
        /// <param name="callback">非同期受信完了した時に呼ばれるメソッド</param>
        /// <param name="state">ユーザー定義オブジェクト、受信完了メソッドに渡されます。</param>
        /// <returns></returns>
        public IAsyncResult BeginRecieve(AsyncCallback callback, object state)
        {
            return this.PlatformBeginRecieve(callback, state);
        }

        /// <summary>
        /// 複製
        /// </summary>
        /// <returns>複製したオブジェクト</returns>
        public IUdpClient Clone()
        {
            return this.PlatformClone();
        }

        /// <summary>
        /// 切断
        /// </summary>
        public void Close()
        {
            this.PlatformClose();
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public void Dispose()
        {
            this.PlatformDispose();
        }

        /// <summary>
        /// 非同期受信終了
        /// </summary>
        /// <param name="asyncResult">非同期受信操作の完了を保持するデリゲートを参照する System.IAsyncResult。</param>
        /// <param name="endPoint">受信データ送信端IPエンドポイント・ポート</param>
        /// <returns>UDPデータ</returns>
        public byte[] EndRecieve(IAsyncResult asyncResult, ref IPEndPoint endPoint)
        {
            return this.PlatformEndRecieve(asyncResult, ref endPoint);
        }

        /// <summary>
        /// 受信
        /// </summary>
        /// <returns>UDP受信データ</returns>
        public UdpReceiveResult Recieve()
        {
            return this.PlatformRecieve();
        }

        /// <summary>
        /// 送信
        /// </summary>
        /// <param name="dgram">送信データ</param>
        /// <param name="bytes">送信データバイト数</param>
        /// <param name="endPoint">送信先IPエンドポイント・ポート</param>
        public void Send(byte[] dgram, int bytes, IPEndPoint endPoint)
        {
            this.PlatformSend(dgram, bytes, endPoint);
        }

        /// <summary>
        /// 端末依存の処理 初期化
        /// </summary>
        public void PlatformInitialize()
        {
            try
            {
                // Releases a socket created earlier if this runs again; errors from disposal are
                // ignored so that binding still proceeds.
                if (_udp != null)
                {
                    _udp.Dispose();
                }
            }
            catch { }

            // Port 0 lets the OS pick a free port on any local address.
            var ipep = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            // Binding is tried at most twice: the first failure raises the count to 2 and loops,
            // and the second failure rethrows the exception.
            var tryBindCount = 1;
            while (true)
            {
                try
                {
                    _udp = new System.Net.Sockets.UdpClient();
                    // Address reuse has to be set before Bind, and it is what lets PlatformClone
                    // later bind a second socket to the same port.
                    _udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    _udp.Client.Bind(ipep);
                    break;
                }
                catch
                {
                    if (tryBindCount >= 2)
                    {
                        throw;
                    }
                    else
                    {
                        tryBindCount += 1;
                    }
                }
            }
        }

        /// <summary>
        /// 端末依存の処理 初期化
        /// </summary>
        /// <param name="udp">既存のUDPクライアントオブジェクト</param>
        private void PlatformInitialize(object udp)
        {
            try
            {
                if (_udp != null)
                {
                    _udp.Dispose();
                }
            }
            catch { }

            // The adopted client is used as it is, and no options or binding are changed here.
            _udp = (System.Net.Sockets.UdpClient)udp;
        }

        /// <summary>
        /// 端末依存の処理 切断
        /// </summary>
        public void PlatformClose()
        {
            _udp.Close();
        }

        /// <summary>
        /// 端末依存の処理 破棄
        /// </summary>
        public void PlatformDispose()
        {
            _udp.Dispose();
            _udp = null;
        }

        /// <summary>
        /// 端末依存の処理 送信
        /// </summary>
        /// <param name="dgram">送信データ</param>
        /// <param name="bytes">送信データバイト数</param>
        /// <param name="endPoint">送信先IPエンドポイント・ポート</param>
        public void PlatformSend(byte[] dgram, int bytes, IPEndPoint endPoint)
        {
            // Address must be an IP literal, because IPAddress.Parse throws FormatException for a
            // host name.
            _udp.Send(dgram, bytes, new System.Net.IPEndPoint(System.Net.IPAddress.Parse(endPoint.Address), endPoint.Port));
        }

        /// <summary>
        /// 端末依存の処理 非同期受信
        /// </summary>
        /// <param name="callback">非同期受信完了した時に呼ばれるメソッド</param>
        /// <param name="state">ユーザー定義オブジェクト、受信完了メソッドに渡されます。</param>
        /// <returns></returns>
        public IAsyncResult PlatformBeginRecieve(AsyncCallback callback, object state)
        {
            return _udp.BeginReceive(callback, state);
        }

        /// <summary>
        /// 端末依存の処理 非同期受信終了
        /// </summary>
        /// <param name="asyncResult">非同期受信操作の完了を保持するデリゲートを参照する System.IAsyncResult。</param>
        /// <param name="endPoint">受信データ送信端IPエンドポイント・ポート</param>
        /// <returns></returns>
        public byte[] PlatformEndRecieve(IAsyncResult asyncResult, ref IPEndPoint endPoint)
        {
            System.Net.IPEndPoint ipendpoint = null;
            // EndReceive fills in the sender's System.Net endpoint, which is then converted to the
            // plugin's string-based type and passed back through the ref parameter.
            byte[] dgram = _udp.EndReceive(asyncResult, ref ipendpoint);
            endPoint = new IPEndPoint(ipendpoint.Address.ToString(), ipendpoint.Port);
            return dgram;
        }

        /// <summary>
        /// 端末依存の処理 受信
        /// </summary>
        /// <returns>UDP受信データ</returns>
        public UdpReceiveResult PlatformRecieve()
        {
            System.Net.IPEndPoint ipendpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            // Blocks until a datagram arrives; the starting Any:0 endpoint is only a placeholder
            // that gets overwritten with the sender.
            var datagram = _udp.Receive(ref ipendpoint);
            return new UdpReceiveResult(new IPEndPoint(ipendpoint.Address.ToString(), ipendpoint.Port), datagram);
        }

        /// <summary>
        /// 端末依存の処理 複製
        /// </summary>
        /// <returns>複製したオブジェクト</returns>
        public IUdpClient PlatformClone()
        {
            var udp = new System.Net.Sockets.UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // The new socket binds to the same local endpoint as this one, which works because
            // this socket was also bound with ReuseAddress.
            udp.Client.Bind(_udp.Client.LocalEndPoint);
            return new GalrinorUdpClient(udp);

        }

        /// <summary>
        /// 端末依存の処理 受信キューに上っているデータ量を取得する
        /// </summary>
        public int PlatformAvailable { get { return _udp.Available; } }
    }
}
