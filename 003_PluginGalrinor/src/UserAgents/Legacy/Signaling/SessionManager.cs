using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Galrinor.Models;
using Plugin.Galrinor.Net;
using Plugin.Galrinor.Telephony;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Transports;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// Connects the transport to the session server and logs in, and connects
    /// again whenever the link drops, until Stop. The server is the endpoint given at setup; when
    /// that is unset (0.0.0.0) or cannot be reached, the servers of the customer's ServerInfo are
    /// tried in turn (fetched from the web API when none was given). SessionServerChanged tells of
    /// each server connected to other than the last one.
    /// </summary>
    internal class SessionManager : SessionManagerBase
    {
        /// <summary>
        /// Wait before connecting again after the link is lost, and between two failed attempts.
        /// </summary>
        private static readonly TimeSpan _reconnectDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan _reconnectInterval = TimeSpan.FromSeconds(5);

        private ServerInfo _serverInfo;
        private IPEndPoint _sessionServer;
        private IPEndPoint _connectedServer;
        private int _serverInfoIndex = -1;
        private CancellationTokenSource _connectCts;
        private int _connecting;

        public SessionManager(string customerCd, ushort userAgentCd, UATypes userAgentType, IGalrinorDataSource galrinorApi, ITransport transport, VoiceCallManager voiceCallManager, ServerInfo serverInfo, IPEndPoint sessionServer)
            : base(customerCd, userAgentCd, userAgentType, galrinorApi, transport, voiceCallManager)
        {
            _serverInfo = serverInfo;
            if (sessionServer != null && sessionServer.Address != "0.0.0.0")
            {
                _sessionServer = sessionServer;
                _connectedServer = sessionServer;
            }
            _transport.Disconnected += OnDisconnected;
        }

        protected override Task DoStartAsync()
        {
            _connectCts = new CancellationTokenSource();
            return ConnectAsync(_connectCts.Token);
        }

        protected override void DoStop()
        {
            _connectCts?.Cancel();
            _transport.Close();
        }

        private void OnDisconnected(object sender, EventArgs e)
        {
            var cts = _connectCts;
            if (cts == null || cts.IsCancellationRequested)
            {
                return;
            }
            // The receive and keepalive loops raise this; the reconnection runs apart from them.
            Task.Run(() => ConnectAsync(cts.Token, _reconnectDelay));
        }

        /// <summary>
        /// Connects and logs in with the current code; a failure moves on to the next server and
        /// tries again after a pause. Only one attempt runs at a time; a link lost while it ran is
        /// taken up again when it ends.
        /// </summary>
        private async Task ConnectAsync(CancellationToken token, TimeSpan delay = default(TimeSpan))
        {
            if (Interlocked.Exchange(ref _connecting, 1) == 1)
            {
                return;
            }
            try
            {
                while (true)
                {
                    try
                    {
                        await Task.Delay(delay, token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    delay = _reconnectInterval;
                    try
                    {
                        _sessionServer = _sessionServer ?? NextServer();
                        var server = _sessionServer;
                        RaiseConnectionStatusChanged(new ConnectionStatusChangedEventArgs(SessionServerConnectionStatus.Connecting));
                        await _transport.OpenAsync(_customerCd, _userAgentCd, _userAgentType, server);
                        if (!_transport.IsConnected)
                        {
                            // Dropped by the server as soon as it was made.
                            delay = _reconnectDelay;
                            continue;
                        }
                        if (!server.Equals(_connectedServer))
                        {
                            _connectedServer = server;
                            RaiseSessionServerChanged(new SessionServerChangedEventArgs(server));
                        }
                        Status = SessionStatus.Closed;
                        RaiseConnectionStatusChanged(new ConnectionStatusChangedEventArgs(SessionServerConnectionStatus.Connected));
                        return;
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogWarn("GalrinorXamarinSDK", "SessionManager.ConnectAsync セッションサーバに接続できませんでした。" + ex.Message);
                        RaiseConnectionStatusChanged(new ConnectionStatusChangedEventArgs(SessionServerConnectionStatus.Disconnected));
                        try
                        {
                            _sessionServer = NextServer();
                        }
                        catch (Exception next)
                        {
                            // No other server is known: the same one is tried again.
                            EventLogger.LogWarn("GalrinorXamarinSDK", "SessionManager.ConnectAsync セッションサーバ情報を取得できませんでした。" + next.Message);
                        }
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _connecting, 0);
                if (!token.IsCancellationRequested && !_transport.IsConnected)
                {
                    _ = Task.Run(() => ConnectAsync(token, _reconnectDelay));
                }
            }
        }

        /// <summary>
        /// The next session server of the customer's ServerInfo, fetched again once the list has
        /// been gone through.
        /// </summary>
        private IPEndPoint NextServer()
        {
            _serverInfoIndex++;
            var endPoints = _serverInfo?.SessionServerTcpEndPoints;
            if (endPoints == null || _serverInfoIndex >= endPoints.Length)
            {
                _serverInfo = _galrinorApi.GetServerInfo(_customerCd);
                _serverInfoIndex = 0;
                endPoints = _serverInfo?.SessionServerTcpEndPoints;
            }
            if (endPoints == null || endPoints.Length == 0)
            {
                throw new TransportException("セッションサーバ情報がありません。");
            }
            return new IPEndPoint(endPoints[_serverInfoIndex].Address, endPoints[_serverInfoIndex].Port);
        }
    }
}
