/*
 * Sends and receives voice data over one UDP client to a relay server, and learns the endpoint the
 * relay sees through a one-byte STUN exchange. The same client object serves as sender and
 * receiver; a single pending asynchronous receive is kept alive by re-arming it in OnReceive,
 * which signals STUN replies through per-relay StunInfo entries and passes other packets to
 * Recieved. OpenAsync reuses an endpoint learned within 90 seconds, otherwise runs STUN, and
 * starts a repeating hole-punching send; StartStun refreshes STUN every minute. The relay address
 * is kept across instances in Preferences.
 */
using System;
using System.Threading;
using System.Linq;
using System.Text;

using Plugin.XamarinUtil.Logging;
using System.Collections.Generic;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports
{
    /// <summary>
    /// UDP通信によるTransportプロトコル
    /// </summary>
    internal class UdpTransport : ITransport
    {
        /// <summary>
        /// Preference key holding the last relay as "address:port"; written by OpenAsync and read
        /// back by the constructor.
        /// </summary>
        private const string _RelayServerKey = @"Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports.UdpTransport";

        /// <summary>
        /// 情報送出
        /// </summary>
        private Net.IUdpClient _sender;

        /// <summary>
        /// 情報受取
        /// </summary>
        private Net.IUdpClient _reciever;

        /// <summary>
        /// ポートパンチング処理のキャンセル用オブジェクト
        /// </summary>
        private CancellationTokenSource _portPunchingTaskTokenSource;

        /// <summary>
        /// 音声中継サーバーからのレスポンスが取得された後に、発生するイベント
        /// </summary>
        public event EventHandler<RecieveEventArgs> Recieved;

        /// <summary>
        /// Raised when a one-byte 0x04 packet arrives; handler exceptions are ignored and receiving
        /// goes on.
        /// </summary>
        public event EventHandler<EventArgs> Batting;

        /// <summary>
        /// UDPポートの確立後、ローカルエンドポイントが変更された場合に発生するイベント
        /// </summary>
        public event EventHandler<LocalEndpointChangedEventArgs> LocalEndpointChanged;

        /// <summary>
        /// 現在の音声中継サーバー
        /// </summary>
        private Net.IPEndPoint CurrentRelayServer { get; set; }

        /// <summary>
        /// ローカルエンドポイント
        /// </summary>
        public Net.IPEndPoint LocalEndPoint { get; private set; }

        /// <summary>
        /// 音声中継サーバーへの接続情報
        /// </summary>
        private List<StunInfo> _stunInfos = new List<StunInfo>();

        /// <summary>
        /// 開放処理等で使用するロックオブジェクト
        /// </summary>
        private object _syncObj = new object();

        /// <summary>
        /// コンストラクター
        /// </summary>
        public UdpTransport()
        {
            string relayserver = null;
            try
            {
                // A preference failure is logged and leaves relayserver null, so no relay is
                // restored.
                relayserver = XamarinUtil.Preferences.Get(_RelayServerKey, string.Empty);
            }
            catch(Exception ex)
            {
                EventLogger.LogError("GalrinorXamarinSDK", $@"Preferences参照エラー. Key = {_RelayServerKey}", ex, false);
            }
            if (!string.IsNullOrEmpty(relayserver))
            {
                // Expects "host:port" as written by OpenAsync; a value without ':' makes
                // hostdatas[1] throw and a non-numeric port makes Convert.ToInt32 throw, both out
                // of the constructor.
                string[] hostdatas = relayserver.Split(':');
                string host = hostdatas[0];
                string port = hostdatas[1];

                CurrentRelayServer = new Net.IPEndPoint(host, Convert.ToInt32(port));
            }
        }

        /// <summary>
        /// STUN確認用タスクの開始{1分毎)
        /// </summary>
        /// <param name="cancellationToken"></param>
        public async void StartStun(CancellationToken cancellationToken)
        {
            // Runs until the token is cancelled; as async void it cannot be awaited. Each pass
            // reads CurrentRelayServer afresh, so a relay set later by OpenAsync is used on the
            // next pass.
            while (!cancellationToken.IsCancellationRequested)
            {
                var relayServer = CurrentRelayServer;
                if (relayServer == null)
                {
                    //中継サーバー未設定時、処理中断してから次ループまで待機
                    try
                    {
                        // Without a relay it waits one minute, then still goes on to create the
                        // receiver, skips STUN and waits another minute below.
                        await System.Threading.Tasks.Task.Delay(TimeSpan.FromMinutes(1), cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
                
                //Open処理が呼ばれる前でも処理ができるように初期化
                try
                {
                    // Creating and starting the client here lets STUN run before OpenAsync has
                    // been called.
                    if (_reciever == null)
                    {
                        _reciever = new Net.GalrinorUdpClient();
                        
                        StartRecieve(_reciever);

                        // Sender and receiver are the same client, so closing either side closes
                        // the socket for both.
                        _sender = _reciever;
                    }
                    
                    // Two attempts of 100 ms each, so a refresh waits at most about 200 ms for the
                    // reply.
                    if(relayServer != null)
                    {
                        //STUN処理
                        ProcessStun(relayServer, 2);
                    }
                }
                catch (Exception error)
                {
                    EventLogger.LogError("GalrinorXamarinSDK", "UdpTransport.Open もしくは STUN処理エラー.", error, false);
                    // Both references are dropped so the next pass builds a new client; continue
                    // skips the one-minute wait and retries at once.
                    Close(sender: true, receiver: true);
                    continue;
                }
                try
                {
                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromMinutes(1), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 音声中継サーバーに送受信情報を接続する。
        /// </summary>
        /// <param name="relayServer">音声中継サーバー</param>
        /// <param name="portPunchingInterval">ポートホールパンチング用パケットの送出間隔時間</param>
        /// <param name="useStun">STUNサーバーへ疎通するか</param>
        public async System.Threading.Tasks.Task OpenAsync(
            Net.IPEndPoint relayServer, TimeSpan portPunchingInterval, bool useStun)
        {
            //中継サーバー情報の保持
            try
            {
                // The relay is stored first so a later instance's constructor can restore it; a
                // failure here is only logged.
                XamarinUtil.Preferences.Set(_RelayServerKey, relayServer.Address + ":" + relayServer.Port.ToString());
            }
            catch (Exception ex)
            {
                EventLogger.LogError("GalrinorXamarinSDK", $@"Preferences設定エラー. Key = {_RelayServerKey}", ex, false);
            }
            // Send and StartStun use this relay from now on, even if the rest of the method fails.
            CurrentRelayServer = relayServer;

            
            //すでに過去の取得したローカルエンドポイントがあれば、再利用する。
            var stunInfo = _stunInfos.FirstOrDefault(p =>
                p.RelayServer.Equals(relayServer));

            if (stunInfo != null)
            {
                // A reply from this relay within the last 90 seconds, say 60 s ago, skips STUN
                // entirely; an entry never answered keeps LastStunResponseTime at MinValue and
                // always fails this test.
                if ((DateTime.Now - stunInfo.LastStunResponseTime).TotalSeconds <= (90))
                {
                    //最後にローカルで取得したエンドポイントが新しい場合は、それを使用する
                    LocalEndPoint = stunInfo.LocalEndPointFromServer;

                    StartPortPunchingTask(relayServer, portPunchingInterval);
                    return;
                }
            }

            //音声サーバ異なる場合に音声情報が取得できない事象が発生する場合があるため対策を実施する。
            //発生条件は、音声中継サーバを切って、
            //過去にローカルで取得したエンドポイントで通話の開始が行われた場合。
            //この場合、音声情報の送受信が行われない為、実際の音声情報の送信先は別のサーバ
            //繋がっているようにも見えるため、発着信が通話しているようにも見えても音声が入らないように見えるが、
            //実際には上記の理由で音声が入らないように見えている。
            var latestStunInfo = 
                    _stunInfos.OrderByDescending(p => p.LastStunResponseTime).FirstOrDefault();
            
            // Second chance: an endpoint learned from any relay within 90 seconds is used at once
            // so the call can start, then checked against this relay in the background.
            if (latestStunInfo != null)
            {
                if ((DateTime.Now - latestStunInfo.LastStunResponseTime).TotalSeconds <= (90))
                {
                    //最後にローカルで取得したエンドポイントが新しい場合は、それを使用する
                    LocalEndPoint = latestStunInfo.LocalEndPointFromServer;
                    StartPortPunchingTask(relayServer, portPunchingInterval);

                    //１秒以内に情報が取得できるか、無応答とするか判定する処理を入れる
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        // Not awaited: OpenAsync returns before this check ends, and its errors
                        // are only logged.
                        try
                        {
                            // Three 100 ms attempts, so the check waits up to about 300 ms.
                            if (!this.ProcessStun(relayServer, 3))
                            {
                                //無応答の場合
                                EventLogger.LogWarn("GalrinorXamarinSDK", $@"確認用のSTUN処理の応答がありませんでした。音声中継サーバー = {relayServer.Address}:{relayServer.Port}");
                            }
                            else
                            {
                                //応答があった場合には、送信先が変わっているか確認する
                                var hitStunInfo = _stunInfos.FirstOrDefault(p => p.RelayServer.Equals(relayServer));
                                // ProcessStun has just found or added this relay's entry, and
                                // OnReceive stored its endpoint before signalling; a differing
                                // endpoint replaces LocalEndPoint and is announced through
                                // LocalEndpointChanged.
                                if (LocalEndPoint.Equals(hitStunInfo.LocalEndPointFromServer) == false)
                                {
                                    EventLogger.LogTrace("GalrinorXamarinSDK", $@"STUN処理結果が音声中継サーバーに変更の通知が必要です。");

                                    LocalEndPoint = hitStunInfo.LocalEndPointFromServer;

                                    LocalEndpointChanged?.Invoke(
                                        this,
                                        new LocalEndpointChangedEventArgs(LocalEndPoint));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogError("GalrinorXamarinSDK", $@"確認用のSTUN処理中にエラーが発生しました。", ex, false);
                        }
                    });

                    return;
                }
            }

            // Reached when no recent STUN result exists; with useStun false and LocalEndPoint
            // already known, the method ends without STUN or hole punching.
            if (useStun || (relayServer != null && LocalEndPoint == null))
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // Under _syncObj so this check does not interleave with Close; if
                        // StartStun already made a client it is reused.
                        lock (_syncObj)
                        {
                            if (_reciever == null)
                            {
                                _reciever = new Net.GalrinorUdpClient();
                                StartRecieve(_reciever);
                                _sender = _reciever;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", $@"UdpTransport.Open()", ex, false);
                        Close(sender: true, receiver: true);
                        // Rethrowing inside Task.Run passes the error to whoever awaits OpenAsync.
                        throw;
                    }

                    // Ten attempts of 100 ms: up to about one second for the relay to answer.
                    const int retryCount = 10;
                    var result = this.ProcessStun(relayServer, retryCount);

                    if (result)
                    {
                        if (useStun)
                        {
                            // Hole punching runs only when useStun was asked for; a relay reached
                            // only because LocalEndPoint was null gets STUN but no punching.
                            StartPortPunchingTask(relayServer, portPunchingInterval);
                        }

                        var stunInfo = _stunInfos.FirstOrDefault(p => p.RelayServer.Equals(relayServer));
                        // The entry exists because ProcessStun added it, and OnReceive stored its
                        // endpoint before signalling success.
                        LocalEndPoint = stunInfo.LocalEndPointFromServer;
                    }
                    else
                    {
                        var msg = $@"STUN処理の応答がありませんでした。音声中継サーバー = {relayServer.Address}:{relayServer.Port}";
                        EventLogger.LogWarn("GalrinorXamarinSDK", msg);
                        // The TimeoutException travels through the awaited task to OpenAsync's
                        // caller, and LocalEndPoint keeps its previous value.
                        throw new TimeoutException(msg);
                    }
                });
            }
        }

        /// <summary>
        /// 中継サーバーへの接続を切る。
        /// </summary>
        public void Close()
        {
            // Public close only cancels hole punching and forgets STUN results; the client stays
            // open for StartStun and later opens, and only the error paths in OnReceive, StartStun
            // and OpenAsync close it.
            Close(sender: false, receiver: false);
        }

        /// <summary>
        /// 通信状態の開放処理
        /// </summary>
        /// <param name="sender">送信側を開放するか</param>
        /// <param name="receiver">受信側を開放するか</param>
        private void Close(bool sender, bool receiver)
        {
            lock (_syncObj)
            {
                try
                {
                    // Errors while cancelling or disposing are ignored, and the field is always
                    // nulled so StartPortPunchingTask can start a new task later.
                    if (_portPunchingTaskTokenSource != null)
                    {
                        _portPunchingTaskTokenSource.Cancel();
                        _portPunchingTaskTokenSource.Dispose();
                    }
                }
                catch
                {

                }
                finally
                {
                    _portPunchingTaskTokenSource = null;
                }

                if (sender)
                {
                    try
                    {
                        if (_sender != null)
                        {
                            // Close and Dispose are each tried; when _sender and _reciever are the
                            // same client, the receiver branch below disposes it again inside its
                            // own try.
                            _sender.Close();
                            _sender.Dispose();
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        _sender = null;
                    }
                }

                if (receiver)
                {
                    try
                    {
                        if (_reciever != null)
                        {
                            _reciever.Close();
                            _reciever.Dispose();
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        _reciever = null;
                    }
                }

                // STUN results are forgotten on every close, so the next OpenAsync cannot reuse an
                // endpoint and must run STUN.
                ClearStunInfos();
            }
        }

        /// <summary>
        /// データを送信する。
        /// </summary>
        /// <param name="data">送信対象データ</param>
        public void Send(byte[] data)
        {
            // Packets go to CurrentRelayServer; without a sender the data is dropped silently.
            if(_sender != null)
                _sender.Send(data, data.Length, CurrentRelayServer);
        }

        /// <summary>
        /// STUN情報のクリア
        /// </summary>
        public void ClearStunInfos()
        {
            // Replaces the list instead of clearing it, so a lookup already running over the old
            // list keeps its entries.
            _stunInfos = new List<StunInfo>();
        }

        /// <summary>
        /// NATテーブルに音声中継サーバーの外部IPとポート番号のエントリを作成し、
        /// 音声中継サーバー経由での通信を可能とするSTUN処理
        /// </summary>
        /// <param name="relayServer">音声中継サーバー</param>
        /// <param name="retryCount">再送回数</param>
        private bool ProcessStun(
                    Net.IPEndPoint relayServer, int retryCount)
        {
            // No relay means no attempt and an immediate false.
            if (relayServer == null)
            {
                return false;
            }

            ManualResetEvent waitRelayServerCallback = null;
            StunInfo stunInfo = null;

            lock (_syncObj)
            {
                // One StunInfo per relay, found or created under _syncObj so concurrent callers
                // share the same wait handle.
                stunInfo = _stunInfos.FirstOrDefault(p =>
                    p.RelayServer.Equals(relayServer));

                if (stunInfo == null)
                {
                    stunInfo = new StunInfo(relayServer);

                    _stunInfos.Add(stunInfo);
                }

                // The handle is reset before sending so a signal left from an earlier exchange
                // does not count as this reply.
                waitRelayServerCallback = stunInfo.WaitRelayServerCallback;
            }
            //STUNからの応答 受信制御をリセット
            waitRelayServerCallback.Reset();

            //設定回数分リトライ
            for (int i=0; i < retryCount; i++)
            {
                //１秒の経過を待たないようにパケットを投げる
                SendStun(relayServer);

                //音声中継サーバーからの応答が来るまで待機。反応があれば処理終了&エラー表示なし。
                if (waitRelayServerCallback.WaitOne(TimeSpan.FromMilliseconds(100)))
                {
                    // Returns as soon as OnReceive signals this relay's entry; a reply after the
                    // last wait still updates the entry, but this call has already returned false.
                    return true;
                }
            }

           return false;
        }

        /// <summary>
        /// STUN要求パケットを送信する。
        /// </summary>
        /// <param name="relayServer">音声中継サーバー</param>
        private void SendStun(Net.IPEndPoint relayServer)
        {
            //音声中継サーバーにSTUN解決要求パケットの送信
            byte[] stunCommand = new byte[1];
            // A single 0xff byte is the request; OnReceive recognises replies by the same first
            // byte.
            stunCommand[0] = 0xff;

            // Without a sender nothing is sent and ProcessStun just runs out of attempts; send
            // errors are logged, not thrown.
            if (_sender != null)
            {
                try
                {
                    string sk_TAG_ACTION = "GalrinorXamarinSDK";
                    EventLogger.LogTrace(sk_TAG_ACTION, $@"UdpTransport.SendStun RelayServer ={relayServer.Address.ToString() + ":" + relayServer.Port.ToString()}, Bytes = {stunCommand.Length}");

                    _sender.Send(stunCommand, stunCommand.Length, relayServer);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("GalrinorXamarinSDK", $@"UdpTransport.SendStun", ex, false);
                }
            }
        }
        #region -受信制御-

        #region -パケットの受信待受手続き-
        /// <summary>
        /// データの受信を開始する。
        /// </summary>
        /// <param name="reciever">データの受信を行うソケット</param>
        private void StartRecieve(Net.IUdpClient reciever)
        {
            // Each call arms exactly one asynchronous receive; OnReceive must call this again
            // after every packet or receiving stops.
            if (reciever == null)
            {
                throw new ArgumentNullException();
            }

            try
            {
                reciever.BeginRecieve(
                    new AsyncCallback(OnReceive), reciever);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("GalrinorXamarinSDK", $@"UdpTransport.StartRecieve", ex, false);
                throw;
            }
        }
        #endregion

        #region -パケットの受信通知に対する手続き-
        /// <summary>
        /// パケット受信時の処理を行う。
        /// </summary>
        /// <param name="ar"></param>
        private void OnReceive(IAsyncResult ar)
        {
            // The client comes from the async state, but re-arming below uses the current
            // _reciever field.
            Net.IUdpClient udpClient = (Net.IUdpClient)ar.AsyncState;

            // After a close has nulled the receiver the callback returns without re-arming, which
            // ends the receive chain.
            if (_reciever == null)
                return;

            Net.IPEndPoint ep = null;
            byte[] recieveBytes = null;

            try
            {
                // ep is filled with the sender's endpoint and is used to match STUN replies to
                // their relay.
                recieveBytes = udpClient.EndRecieve(ar, ref ep);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("GalrinorXamarinSDK", $@"UdpTransport.OnReceive", ex, false);

                //一般的に、バックキーで通話ページを抜けた際に、ソケットを閉じることで
                //Closeのタイミングによって、ここに来る可能性が高い
                Close(sender: true, receiver: true);

                return;
            }

            // Empty datagrams are skipped but receiving continues.
            if (recieveBytes.Length == 0)
            {
                StartRecieve(_reciever);
                return;
            }

            //受信したデータが"Hole Punching"用の場合は、スルーする
            if (recieveBytes.Length == 1 && recieveBytes[0] == 0x04)
            {
                try
                {
                    // Any exception from a Batting handler is swallowed so the receive chain is
                    // kept.
                    Batting?.Invoke(this, new EventArgs());
                }
                catch
                {

                }
                StartRecieve(_reciever);
                return;
            }

            //上記以外で最初のバイトが 0xff の場合は、STUNからのレスポンス
            if (recieveBytes[0] == 0xff)
            {
                //自身の情報を保持する
                if (_reciever != null)
                {
                    //レスポンスの結果を文字列に変換する
                    string responsestring = Encoding.UTF8.GetString(recieveBytes, 0, recieveBytes.Length);

                    // The reply is matched by comparing the sender endpoint with each entry's
                    // relay; a reply from an unknown endpoint updates nothing and releases no
                    // waiter.
                    var stunInfo = _stunInfos.FirstOrDefault(p => p.RelayServer.Equals(ep));

                    if (responsestring.Contains("IPAddress"))
                    {
                        //レスポンスが IPAddress の場合は、自分のローカルのアドレス情報なので
                        //なくてはならない応答
                        string[] data = responsestring.Split(',');
                        // Takes the text after the first ':' in each of the first two
                        // comma-separated fields as address and port; too few fields or a
                        // non-numeric port throws out of this callback before receiving is
                        // re-armed.
                        string localaddress = data[0].Split(':')[1];
                        string localport = data[1].Split(':')[1];

                        EventLogger.LogTrace("GalrinorXamarinSDK", $@"STUN応答 = {localaddress}({localport})");

                        if (stunInfo != null)
                        {
                            // Time and endpoint are stored before Set, because the waiter in
                            // ProcessStun reads the endpoint only after it is released.
                            stunInfo.LastStunResponseTime = DateTime.Now;
                            stunInfo.LocalEndPointFromServer = new Net.IPEndPoint(localaddress, Convert.ToInt32(localport));
                            stunInfo.WaitRelayServerCallback.Set();
                        }
                    }
                }

                StartRecieve(_reciever);
                return;
            }

            //音声中継サーバーからのレスポンス
            StartRecieve(_reciever);

            // Receiving was re-armed before raising Recieved, so the next packet can be taken
            // while handlers run; their exceptions are swallowed.
            try
            {
                Recieved?.Invoke(this, new RecieveEventArgs(recieveBytes));
            }
            catch
            {

            }
        }
        #endregion

        #region -定期パケットフェーズ-
        /// <summary>
        /// パケットホールパンチングタスークを開始する。
        /// </summary>
        /// <param name="relayServer"></param>
        /// <param name="portPunchingInterval"></param>
        private void StartPortPunchingTask(Net.IPEndPoint relayServer, TimeSpan portPunchingInterval)
        {
            // Only one hole-punching task at a time; a second call keeps the running task, with
            // its relay and interval, until Close cancels it.
            if (_portPunchingTaskTokenSource != null)
            {
                return;
            }
            // The token source is stored before the task starts so Close can cancel it; the token
            // is checked at the top of each pass and also ends the delay.
            _portPunchingTaskTokenSource = new CancellationTokenSource();
            var ct = _portPunchingTaskTokenSource.Token;

            // The started task is not awaited; failures other than cancellation are only logged
            // and end the loop.
            System.Threading.Tasks.Task.Factory.StartNew(
                async () =>
                {
                    try
                    {
                        while (true)
                        {
                            ct.ThrowIfCancellationRequested();

                            // The first packet goes out at once, then one every
                            // portPunchingInterval: with 20 s, at 0, 20, 40 s and on until
                            // cancelled.
                            SendHolePunching(relayServer);

                            EventLogger.LogTrace("GalrinorXamarinSDK", $@"ダミーパケット送信済み");

                            await System.Threading.Tasks.Task.Delay(portPunchingInterval, ct);
                        }
                    }
                    catch (OperationCanceledException)
                    {

                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", $@"UDPポートパンチング処理中に予期しないエラーが発生しました。", ex, false);
                    }
                }, ct);
        }

        /// <summary>
        /// 定期パケットを送信する。
        /// </summary>
        /// <param name="relayServer">音声中継サーバー</param>
        private void SendHolePunching(Net.IPEndPoint relayServer)
        {
            try
            {
                //ポートパンチング用のパケット送信
                byte[] holePunch = { 0x01 };
                // _sender is read at send time, so after a close has nulled it the sends do
                // nothing; any send error is ignored.
                _sender?.Send(holePunch, holePunch.Length, relayServer);
            }
            catch
            {

            }
        }
        #endregion

        #endregion


        #region -Stunの内部クラス-
        /// <summary>
        /// 音声中継サーバーへの接続情報
        /// </summary>
        public class StunInfo
        {
            /// <summary>
            /// 音声中継サーバーのアドレス
            /// </summary>
            public Net.IPEndPoint RelayServer;

            /// <summary>
            /// 音声中継サーバーから取得したローカルエンドポイント
            /// </summary>
            public Net.IPEndPoint LocalEndPointFromServer;

            /// <summary>
            /// 音声中継サーバーからの反応待ちの処理
            /// </summary>
            public ManualResetEvent WaitRelayServerCallback = new ManualResetEvent(false);

            /// <summary>
            /// 最後にSTUN応答を取得した日時
            /// </summary>
            public DateTime LastStunResponseTime = DateTime.MinValue;

            /// <summary>
            /// コンストラクター (パッケージ)
            /// </summary>
            /// <param name="relayserver">音声中継サーバー</param>
            public StunInfo(Net.IPEndPoint relayserver)
            {
                // Endpoint and response time stay empty until OnReceive fills them, and the
                // manual-reset handle stays set after a reply until ProcessStun resets it for the
                // next exchange.
                RelayServer = relayserver;

            }
        }
        #endregion
    }
}
