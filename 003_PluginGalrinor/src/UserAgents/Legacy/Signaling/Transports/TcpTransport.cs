/*
 * Keeps one TCP link to a session server. Opening connects, sends the O30H login and then starts a
 * receive loop and a keepalive loop on long-running tasks. The receive loop collects bytes, cuts
 * them into McMessage frames, records the time of each frame and raises Recieved for every frame
 * except O10H. The keepalive loop sends O10H at the configured interval and closes the link when
 * no frame arrives within ten seconds of sending. Failures while sending, receiving or checking
 * keepalives end in Close, which stops both loops through the receive token and raises
 * Disconnected if the link was up. TryOpenAsync reconnects with the parameters stored by the last
 * open.
 */
using Plugin.XamarinUtil.Logging;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Galrinor.Net;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using MessageCommands = Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.MessageCodes;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Transports
{
    /// <summary>
    /// TCP通信トランススポートクラス
    /// </summary>
    public class TcpTransport : ITransport
    {
        // 文字コード処理用
        Encoding _enc = Encoding.GetEncoding("Shift_JIS");

        // 接続されたセッションサーバ情報
        IPEndPoint _sessionServer;

        // TCP/IPクライアント
        ITcpClient _tcpClient;

        // 接続される端末情報
        UInt16 _uaCd;
        /// <summary>
        /// Stored by DoOpenAsync so that TryOpenAsync can reconnect with the same login data, and
        /// so that keepalive messages carry the same UA type.
        /// </summary>
        UATypes _uaType;
        string _customerCd;
        string _ggwTerminalId;


        // メッセージ受信用Task
        CancellationTokenSource _recieveTaskTokenSource;

        // 送信用Task
        CancellationTokenSource _keepAliveTaskTokenSource;
        /// <summary>
        /// Written by the receive loop for every parsed frame and read by the keepalive loop to
        /// judge whether the server answered. MinValue means that nothing has been received yet.
        /// </summary>
        DateTime _lastReceivedTime = DateTime.MinValue;
        /// <summary>
        /// Seconds between keepalive sends. The constructor replaces the value only with a positive
        /// number, so 0 or a negative number keeps 10.
        /// </summary>
        int _keepaliveInterval = 10; // sec

        /// <summary>
        /// メッセージ受信イベント
        /// </summary>
        public event EventHandler<RecieveEventArgs> Recieved;

        /// <summary>
        /// セッションサーバ切断検出イベント
        /// </summary>
        public event EventHandler<EventArgs> Disconnected;
        

        /// <summary>
        /// 接続済み
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TcpTransport()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TcpTransport(int keepaliveInterval)
        {
            if (keepaliveInterval > 0)
            {
                _keepaliveInterval = keepaliveInterval;
            }
        }

        /// <summary>
        /// セッションサーバに接続し、ログイン。
        /// 切断されていた場合は再接続。
        /// </summary>
        /// <param name="customerCd">企業コード</param>
        /// <param name="uaCd">端末識別情報</param>
        /// <param name="uaType">端末機種</param>
        /// <param name="sessionServer">接続するセッションサーバの情報</param>
        /// <param name="ggwTerminalId">端末ID(GGW互換端末のみ)</param>
        public async Task OpenAsync(
            string customerCd, 
            ushort uaCd, 
            UATypes uaType, 
            IPEndPoint sessionServer,
            string? ggwTerminalId = null)
        {
            // A link that still accepts a keepalive write is left as it is, even if the parameters
            // differ. Otherwise the link is torn down quietly, without Disconnected, and opened
            // again.
            EventLogger.LogStartMedhot(nameof(TcpTransport) + ".Open()");

            if (sessionServer == null)
                throw new ArgumentNullException(nameof(sessionServer));

            // 接続確認
            if (!CheckConnection())
            {
                // 切断
                DoClose(false);

                // 接続
                await DoOpenAsync(
                    customerCd,
                    uaCd,
                    uaType,
                    sessionServer,
                    ggwTerminalId);
            }
        }

        /// <summary>
        /// 切断
        /// </summary>
        public void Close()
        {
            EventLogger.LogStartMedhot(nameof(TcpTransport) + ".Close()");
            // Passing true raises Disconnected, but only if the link was up.
            DoClose(true);
        }

        /// <summary>
        /// 接続確認
        /// </summary>
        private bool CheckConnection()
        {
            // The check succeeds as soon as the O10H write returns. No reply is awaited.
            if (!IsConnected)
                return false;

            // KeepAlive電文の送信
            var keepAliveMsg = new McMessage(
                MessageCommands.O10H,
                _uaType,
                new O10H());

            var msgBytes = keepAliveMsg.ToBytes();

            try
            {
                // A write failure of any type makes the check fail, and the caller then reopens
                // the link.
                _tcpClient.Write(msgBytes, 0, msgBytes.Length);
            }
            catch (Exception) 
            {
                // 失敗時はfalse
                return false; 
            }

            return true;
        }

        /// <summary>
        /// Open
        /// </summary>
        /// <param name="customerCd">企業コード</param>
        /// <param name="uaCd">端末識別情報</param>
        /// <param name="uaType">端末機種</param>
        /// <param name="sessionServer">接続するセッションサーバの情報</param>
        /// <param name="ggwTerminalId">端末ID(GGW互換端末のみ)</param>
        private async Task DoOpenAsync(
            string customerCd,
            ushort uaCd,
            UATypes uaType,
            IPEndPoint sessionServer,
            string? ggwTerminalId = null)
        {
            // This close is silent. Disconnected is raised further down only if the new connection
            // then fails.
            var wasConnected = IsConnected;
            if (wasConnected)
            {
                // 切断
                DoClose(false);
            }

            // 保持
            _uaCd = uaCd;
            // Stored before connecting, so that TryOpenAsync can retry with these values even
            // after this attempt fails.
            _uaType = uaType;
            _customerCd = customerCd;

            _sessionServer = sessionServer;
            _ggwTerminalId = ggwTerminalId;

            // ------------------------ 
            //  TCP接続
            //
            var tcpClient = new GalrinorTcpClient();
            var success = false;

            try
            {
                // Waits at most 10 seconds for the connection.
                await tcpClient.ConnectAsync(_sessionServer, TimeSpan.FromSeconds(10), false);
                success = true;
            }
            catch (Exception e)
            {
                EventLogger.LogError("GalrinorXamarinSDK", "セッションサーバへの接続に失敗しました。" + e.Message, e);
            }

            // A failed attempt closes and disposes the new client and throws TransportException.
            // _tcpClient and IsConnected stay as they were before the attempt.
            if (!success)
            {
                try
                {
                    tcpClient.Close();
                }
                catch { }

                try
                {
                    tcpClient.Dispose();
                }
                catch { }

                if (wasConnected)
                {
                    try
                    {
                        Disconnected?.Invoke(
                            this,
                            new EventArgs());
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", "TcpTransort.Disconnected Event Error (1).", e);
                        // 処理の継続
                    }
                }

                throw new TransportException(
                    "Session Server(= " + _sessionServer.Address + " " + _sessionServer.Port + ")に接続できませんでした。");
            }

            // 切断を検出するために保持しておく
            _tcpClient = tcpClient;

            // ------------------------ 
            // ログイン
            //
            {
                // O30H送信
                var content = new O30H();
                // The login is sent before IsConnected is set, and Send lets O30H through while
                // disconnected for this reason. If this write fails, the link is closed and the
                // exception propagates to the caller.
                content.UaCd = Convert.ToUInt16(_uaCd);
                content.CustomerCd = _customerCd;

                var msg = new McMessage(
                    MessageCommands.O30H,
                    _uaType,
                    content);

                Send(msg);
            }

            // Connected: set before the receive loop starts, so that a connection the server drops
            // at once is closed (and reported) by that loop.
            IsConnected = true;

            // ------------------------ 
            // Recieve処理開始
            //
            if (_recieveTaskTokenSource == null)
            {
                // DoClose sets the source to null, so a new receive loop starts only when no loop
                // from an earlier open is still registered.
                _recieveTaskTokenSource = new CancellationTokenSource();
                var receiveCancelToken = _recieveTaskTokenSource.Token;

                // StartNew is not awaited. Failures of the loop are handled only by the try/catch
                // inside the lambda.
                Task.Factory.StartNew(async () => 
                { 
                    try
                    {
                        await StartRecieveAsync(receiveCancelToken); 
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", "メッセージ受信処理中に予期しないエラーが発生しました。", e);
                    }
                }, TaskCreationOptions.LongRunning);
            }

            // ------------------------ 
            // KeepAlive開始
            //
            if (_keepAliveTaskTokenSource == null)
            {
                _keepAliveTaskTokenSource = new CancellationTokenSource();
                // The keepalive loop watches the receive token, not its own token source, so it
                // stops when the receive source is cancelled.
                // A link that the receive loop has already closed leaves no source: nothing to keep.
                var keepAliveCancelToken = _recieveTaskTokenSource?.Token ?? new CancellationToken(true);

                // The keepalive loop is synchronous and blocks on Task.Delay, so it holds its own
                // thread for as long as it runs.
                Task.Factory.StartNew(() => 
                {
                    try
                    {
                        StartKeepaliveLoop(keepAliveCancelToken);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", "セッションサーバとのKeepAlive処理中に予期しないエラーが発生しました。", e);
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// 切断処理
        /// </summary>
        /// <param name="disconnectedEvent">trueの場合は切断イベントを発生させる</param>
        private void DoClose(bool disconnectedEvent)
        {
            // Cancels the keepalive source first and then the receive source. The keepalive loop
            // watches the receive token, so the second cancel is the one that stops it.
            if (_keepAliveTaskTokenSource != null)
            {
                _keepAliveTaskTokenSource.Cancel();
                try
                {
                    _keepAliveTaskTokenSource.Dispose();
                }
                catch { }
                _keepAliveTaskTokenSource = null;
            }

            if (_recieveTaskTokenSource != null)
            {
                _recieveTaskTokenSource.Cancel();
                try
                {
                    _recieveTaskTokenSource.Dispose();
                }
                catch { }
                _recieveTaskTokenSource = null;
            }

            // TCP/IPを切断
            if (_tcpClient != null)
            {
                // The field is cleared before the client is closed, so both loops, which test
                // _tcpClient for null, stop using it.
                var tcpClient = _tcpClient;

                _tcpClient = null;

                try
                {
                    tcpClient.Close();
                }
                catch { }

                try
                {
                    tcpClient.Dispose();
                }
                catch { }
            }

            // 切断検知イベント

            if (IsConnected)
            {
                // The flag is cleared before the event is raised, so a later DoClose from another
                // path finds it false and raises nothing.
                IsConnected = false;

                if (disconnectedEvent)
                {
                    try
                    {
                        Disconnected?.Invoke(
                            this,
                            new EventArgs());
                    }
                    catch(Exception e)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", "TcpTransort.Disconnected Event Error (2).", e);
                        // 処理の継続
                    }
                }
            }
        }

        /// <summary>
        /// 送信処理
        /// </summary>
        public void Send(McMessage msg)
        {
            EventLogger.LogStartMedhot(nameof(TcpTransport) + ".Send " + msg.Command.ToString("X"));

            // Only the O30H login may be sent before IsConnected is set. Any other message on a
            // closed link throws.
            if ((msg.Content is O30H) == false && IsConnected == false)
            {
                throw new Exception("Not Connected");
            }

            var msgBytes = msg.ToBytes();

            try
            {
                _tcpClient.Write(msgBytes, 0, msgBytes.Length);
            }
            catch(Exception e)
            {
                // A failed write closes the link, raising Disconnected if it was up, and rethrows
                // the original exception to the caller.
                EventLogger.LogWarn("GalrinorXamarinSDK", nameof(TcpTransport) + ".Send " + msg.Command.ToString("X") + " Error." + e.Message);

                try
                {
                    Close();
                }
                catch { }

                throw;
            }

            // 送信ログに記録
            PMonLog.Send(msg);

            EventLogger.LogEndMedhot(nameof(TcpTransport) + ".Send " + msg.Command.ToString("X"));
        }

        /// <summary>
        /// Reconnects with the parameters stored by the last DoOpenAsync and reports the result as
        /// a bool instead of throwing. A link that passes CheckConnection is kept and counts as
        /// success.
        /// </summary>
        internal async Task<bool> TryOpenAsync()
        {
            EventLogger.LogStartMedhot(nameof(TcpTransport) + ".ReOpen()");

            try
            {
                if (!CheckConnection())
                {
                    // 切断
                    DoClose(false);

                    try
                    {
                        await DoOpenAsync(
                            _customerCd,
                            _uaCd,
                            _uaType,
                            _sessionServer,
                            _ggwTerminalId);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogWarn("GalrinorXamarinSDK", nameof(TcpTransport) + $".ReOpen() false. {ex.Message}");
                        return false;
                    }
                }

                EventLogger.LogTrace("GalrinorXamarinSDK", nameof(TcpTransport) + ".ReOpen() true");
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// KeepAlive
        /// </summary>
        /// <param name="token"></param>
        private void StartKeepaliveLoop(CancellationToken token)
        {
            // KeepAlive電文の送信
            var keepAliveMsg = new McMessage(
                MessageCommands.O10H,
                _uaType,
                new O10H());

            // Each healthy cycle lasts about the interval plus ten seconds, so with the default of
            // 10 a keepalive goes out roughly every 20 seconds.
            while (true)
            {
                if (token.IsCancellationRequested)
                    break;

                // N秒待つ
                try
                {
                    // Wait throws when the token is cancelled. The empty catch leaves the check
                    // below to end the loop.
                    Task.Delay(_keepaliveInterval * 1000).Wait(token);
                }
                catch { }

                if (token.IsCancellationRequested)
                    break;

                // TCP/IPの切断を検出
                if (_tcpClient != null)
                {
                    if (_tcpClient.IsConnected())
                    {
                        // Stamped before sending, so that only a frame received after this moment
                        // counts as an answer.
                        var sendAt = SystemDT.Now();

                        // セッションサーバに送信
                        try
                        {
                            Send(keepAliveMsg);

                            try
                            {
                                // Gives the server ten seconds to answer, whatever the interval
                                // is. Cancellation here jumps back to the top of the loop, where
                                // the loop ends.
                                Task.Delay(10000).Wait(token);
                            }
                            catch (OperationCanceledException)
                            {
                                EventLogger.LogWarn("GalrinorXamarinSDK", "セッションサーバへ定期送信応答電文待ちでエラー");
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            EventLogger.LogWarn("GalrinorXamarinSDK", "セッションサーバへの定期送信に失敗しました : " + e.Message);
                        }

                        // 送信後に受信があったかを確認
                        if (_tcpClient.IsConnected())
                        {
                            // Any frame received after sendAt, the keepalive reply included, shows
                            // the link is alive and starts the next cycle. Otherwise the link is
                            // closed.
                            if (sendAt < _lastReceivedTime)
                            {
                                continue;
                            }
                        }

                        EventLogger.LogWarn("GalrinorXamarinSDK", "セッションサーバへ定期送信後の接続状態確認でエラー");

                        // 切断
                        try
                        {
                            // Close cancels the receive token this loop watches, so the loop ends
                            // at its next check.
                            Close();
                        }
                        catch (Exception e)
                        {
                            EventLogger.LogWarn("GalrinorXamarinSDK", "セッションサーバとの切断処理に失敗しました : " + e.Message);
                        }
                    }
                    else
                    {
                        // 切断
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// 受信処理
        /// </summary>
        async Task StartRecieveAsync(CancellationToken token)
        {
            // Counts the bytes in buf that have been received but not yet parsed.
            var rcvSoate = 0;
            var bufSizeByte = new byte[10];
            var buf = new byte[1000];

            _tcpClient.ReceiveBufferSize = 10;

            // Ends when DoClose has cleared the client, when the token is cancelled, or after an
            // error has closed the link.
            while ((_tcpClient != null))
            {
                var dwResult = 0;

                token.ThrowIfCancellationRequested();

                try
                {
                    // 10byteずつ受信
                    dwResult = await _tcpClient.ReadAsync(bufSizeByte, 0, bufSizeByte.Length, token);

                    if (dwResult > 0)
                    {
                        // Appends the chunk after the unparsed bytes already held in buf.
                        Array.Copy(bufSizeByte, 0, buf, rcvSoate, dwResult);
                    }
                    else
                    {
                        // Nothing read: the server has closed the connection.
                        Close();
                        break;
                    }

                    rcvSoate += dwResult;

                    // 受信データが残っていれば続けて受信
                    try
                    {
                        // Keeps reading while more bytes are waiting, so parsing starts only once
                        // the socket has no more data queued.
                        if (_tcpClient.DataAvailable)
                            continue;
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", "予期しないエラー(_tcpClient.DataAvailable)", e);
                        // After this Close, the parse below still runs on the bytes already held.
                        // The next pass of the outer loop ends because the client is gone.
                        Close();
                    }

                    // 受信データからメッセージを切出す
                    while (rcvSoate > 0)
                    {
                        McMessage msg = null;
                        int msgBytesSize = 0;

                        try
                        {
                            // msgBytesSize returns how many bytes were consumed. A null result
                            // ends this pass, and the bytes still counted in rcvSoate wait for the
                            // next read.
                            msg = McMessageParser.Parse(buf, rcvSoate, out msgBytesSize);
                        }
                        catch (Exception e)
                        {
                            // A parse error discards everything buffered instead of searching for
                            // the start of the next frame.
                            EventLogger.LogError("GalrinorXamarinSDK", "予期しないエラー(McMessageParser.Parse)。", e);
                            // バッファをクリア
                            rcvSoate = 0;
                            break;
                        }

                        rcvSoate -= msgBytesSize;

                        if (msg == null)
                            break;

                        // Every frame, keepalive replies included, refreshes the time that the
                        // keepalive loop checks.
                        _lastReceivedTime = SystemDT.Now();

                        // 受信ログに記録
                        PMonLog.Resv(msg);

                        // 受信データから切出した分を消す
                        var bufCopy = new byte[buf.Length];
                        // Moves the remaining rcvSoate bytes to the front of a new buffer of the
                        // same size. With 25 bytes held and a 12-byte frame, rcvSoate is now 13,
                        // and bytes 12 to 24 move to positions 0 to 12.
                        Array.Copy(buf, msgBytesSize, bufCopy, 0, rcvSoate);
                        buf = bufCopy;

                        // O10H frames serve only the keepalive check and are not passed to
                        // Recieved subscribers.
                        if ((msg.Content is O10H) == false)
                        {
                            EventLogger.LogDebug("GalrinorXamarinSDK", "セッションサーバからのメッセージを受信しました " + msg?.Command.ToString("X"));

                            try
                            {
                                // Handlers run on the receive loop, so a slow handler delays
                                // reading. A handler that throws is logged and does not stop the
                                // loop.
                                Recieved?.Invoke(this, new RecieveEventArgs(msg));
                            }
                            catch (Exception e)
                            {
                                EventLogger.LogError("GalrinorXamarinSDK", "予期しないエラー(Recieved?.Invoke)。", e);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    EventLogger.LogTrace("GalrinorXamarinSDK", nameof(TcpTransport) + ".Recieve()を終了します(1)。");
                    break;
                }
                catch (Exception e)
                {
                    // A read aborted by Close or by cancellation can surface as some other
                    // exception type. The token tells a deliberate stop apart from a real error.
                    if (token.IsCancellationRequested)
                    {
                        EventLogger.LogTrace("GalrinorXamarinSDK", nameof(TcpTransport) + ".Recieve()を終了します(2)。");
                        break;
                    }
                    else
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", "予期しないエラー。(StartRecieveAsync)", e);
                        // バッファをクリア
                        rcvSoate = 0;
                        // Any other failure clears the buffer and closes the link, raising
                        // Disconnected if it was up.
                        Close();

                        break;
                    }
                }
            }
        }
    }


    /// <summary>
    /// トランスポート例外
    /// </summary>
    public class TransportException : Exception
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TransportException(string message)
            : base(message)
        {
        }
    }
}
