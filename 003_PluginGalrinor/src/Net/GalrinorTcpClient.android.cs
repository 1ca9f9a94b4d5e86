/*
 * Wraps a System.Net.Sockets.TcpClient behind the ITcpClient interface, with each public member
 * forwarding to a Platform method that does the work. The socket is created and tuned in the
 * constructor. A connect call then opens it and sets the shared stream _ns, which is either the
 * plain network stream or an SslStream layered on it. Reads, writes and the DataAvailable check
 * all go through _ns, so they need a completed connect first. Close shuts the socket and drops
 * _ns, and Dispose does nothing further.
 */
using Plugin.Jalsavel;
using Plugin.Jalsavel.Exceptions.Sockets;
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Galrinor.Net
{
    /// <summary>
    /// GALRINOR TCPクライアント
    /// </summary>
    internal class GalrinorTcpClient : ITcpClient
    {

        /// <summary>
        /// Created by PlatformInitialize, which the constructor calls.
        /// </summary>
        private TcpClient _tcp;
        /// <summary>
        /// The stream used for all I/O: null before a connect and after Close, otherwise a
        /// NetworkStream or an SslStream over it, depending on the ssl flag.
        /// </summary>
        private Stream _ns;

        /// <summary>
        /// 送信可能なデータが存在する場合はtrueを返す
        /// </summary>
        public bool DataAvailable { get { return this.PlatformDataAvailable; } }

        /// <summary>
        /// 初期化
        /// </summary>
        internal GalrinorTcpClient()
        {
            this.PlatformInitialize();
        }

        /// <summary>
        /// 切断
        /// </summary>
        public void Close()
        {
            this.PlatformClose();
        }

        /// <summary>
        /// 接続
        /// </summary>
        /// <param name="endPoint">接続先IPアドレス・ポート</param>
        /// <returns></returns>
        public async Task ConnectAsync(IPEndPoint endPoint, TimeSpan timeout, bool ssl = false)
        {
            await this.PlatformConnectAsync(endPoint, timeout, ssl);
        }

        /// <summary>
        /// 接続
        /// </summary>
        /// <param name="endPoint">接続先IPアドレス・ポート</param>
        /// <returns></returns>
        public async Task ConnectAsync(string host, int port, TimeSpan timeout, bool ssl = false)
        {
            await this.PlatformConnectAsync(host, port, timeout, ssl);
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public void Dispose()
        {
            this.PlatformDispose();
        }

        /// <summary>
        /// 接続確認
        /// </summary>
        /// <returns>接続中：true、切断状態または接続前を切断後、接続エラー状態：false</returns>
        public bool IsConnected()
        {
            return this.PlatformIsConnected();
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, TimeSpan timeout)
        {
            return this.PlatformRead(buffer, offset, count, timeout);
        }


        /// <summary>
        /// 読み込み 非同期
        /// </summary>
        public async Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
        {
            return await this.PlatformReadAsync(buffer, offset, count, cancellationToken);
        }

        /// <summary>
        /// 書き込み
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            this.PlatformWrite(buffer, offset, count);
        }

        /// <summary>
        /// 書き込み
        /// </summary>
        public async Task WriteAsync(byte[] buffer, int offset, int count)
        {
            await this.PlatformWriteAsync(buffer, offset, count);
        }

        public int ReceiveBufferSize { get { return this.PlatformReceiveBufferSize; } set { this.PlatformReceiveBufferSize = value; } }

        /// <summary>
        /// 端末依存の処理 初期化
        /// </summary>
        public void PlatformInitialize()
        {
            _tcp = new TcpClient();
            // NoDelay turns off Nagle batching so small writes go out at once; SendTimeout is in
            // milliseconds, so blocking sends give up after 10 seconds.
            _tcp.NoDelay = true;
            _tcp.SendBufferSize = 0;
            _tcp.SendTimeout = 10000;
        }

        /// <summary>
        /// 端末依存の処理 接続
        /// </summary>
        /// <param name="endPoint">接続先IPアドレス・ポート</param>
        /// <returns></returns>
        public async Task PlatformConnectAsync(IPEndPoint endPoint, TimeSpan timeout, bool ssl = false)
        {
            var connectTask = _tcp.ConnectAsync(endPoint.Address, endPoint.Port);
            // Races the connect against a delay, and if the delay finishes first a
            // TimeoutException is thrown; with a 5-second timeout and an unreachable host, the
            // throw comes after about 5 seconds.
            if (connectTask != await Task.WhenAny(connectTask, Task.Delay(timeout)))
            {
                throw new TimeoutException();
            }
            if(ssl)
            {
                var sslStream = new SslStream(_tcp.GetStream());
                // The server certificate is validated against the address string, so for an IP
                // endpoint the certificate has to match that IP text.
                await sslStream.AuthenticateAsClientAsync(endPoint.Address);
                _ns = sslStream;
            }
            else
            {
                _ns = _tcp.GetStream();
            }
        }

        /// <summary>
        /// 端末依存の処理 接続
        /// </summary>
        /// <param name="endPoint">接続先IPアドレス・ポート</param>
        /// <returns></returns>
        public async Task PlatformConnectAsync(string host, int port, TimeSpan timeout, bool ssl = false)
        {
            var connectTask = _tcp.ConnectAsync(host, port);
            // Same timeout race as the IPEndPoint overload, with name resolution left to
            // TcpClient.
            if (connectTask != await Task.WhenAny(connectTask, Task.Delay(timeout)))
            {
                throw new TimeoutException();
            }
            if (ssl)
            {
                var sslStream = new SslStream(_tcp.GetStream());
                // The host name passed in is the name that the server certificate is validated
                // against.
                await sslStream.AuthenticateAsClientAsync(host);
                _ns = sslStream;
            }
            else
            {
                _ns = _tcp.GetStream();
            }
        }

        /// <summary>
        /// 端末依存の処理 切断
        /// </summary>
        public void PlatformClose()
        {
            // The socket is closed before the stream is disposed, and _ns is then nulled so the
            // closed stream is not reused by later reads or writes.
            _tcp.Close();
            _ns?.Dispose();
            _ns = null;
        }

        /// <summary>
        /// 端末依存の処理 破棄
        /// </summary>
        public void PlatformDispose()
        {
        }

        /// <summary>
        /// 送信可能なデータが存在する場合はtrueを返す
        /// </summary>
        public bool PlatformDataAvailable
        {
            get
            {

                // IsDataAvailable is an extension method for SslStream; any other stream is taken
                // to be the NetworkStream set by a plain connect.
                if (_ns is SslStream)
                {
                    return ((SslStream)_ns).IsDataAvailable();
                }
                else
                {
                    return ((NetworkStream)_ns).DataAvailable;
                }
            }
        }

        /// <summary>
        /// 受信バッファサイズ
        /// </summary>
        public int PlatformReceiveBufferSize { get { return _tcp.ReceiveBufferSize; } set { _tcp.ReceiveBufferSize = value; } }


        /// <summary>
        /// 端末依存の処理 接続確認
        /// </summary>
        /// <returns>接続中：true、切断状態または接続前を切断後、接続エラー状態：false</returns>
        public bool PlatformIsConnected()
        {
            return _tcp.Connected;
        }

        /// <summary>
        /// 端末依存の処理 書き込み
        /// </summary>
        public void PlatformWrite(byte[] buffer, int offset, int count)
        {
            _ns.Write(buffer, offset, count);
        }

        /// <summary>
        /// 端末依存の処理 書き込み
        /// </summary>
        public async Task PlatformWriteAsync(byte[] buffer, int offset, int count)
        {
            await _ns.WriteAsync(buffer, offset, count);
        }

        /// <summary>
        /// 端末依存の処理 読み込み
        /// </summary>
        public int PlatformRead(byte[] buffer, int offset, int count, TimeSpan timeout)
        {
            // Saves the stream's current timeout so a per-call timeout does not stick; a timeout
            // of TimeSpan.Zero keeps the existing one.
            var originalReadTimeout = _ns.ReadTimeout;
            if (timeout != TimeSpan.Zero)
            {
                // For example, a timeout of 1.5 seconds becomes a ReadTimeout of 1500 ms.
                _ns.ReadTimeout = Convert.ToInt32(timeout.TotalMilliseconds);
            }
            try
            {
                return _ns.Read(buffer, offset, count);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Close may have nulled _ns while the read was running, so the timeout is restored
                // only while a stream is still present.
                if (_ns != null)
                {
                    _ns.ReadTimeout = originalReadTimeout;
                }
            }
        }

        /// <summary>
        /// 端末依存の処理 読み込み 非同期
        /// </summary>
        public async Task<int> PlatformReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
        {
            // Unlike Read, no timeout is applied here, and the cancellation token is the only way
            // to stop the wait.
            return await _ns.ReadAsync(buffer, offset, count, cancellationToken);
        }
    }
}
