/*
 * Runs one device's talk client by tying a signalling session to a voice path. Session events set
 * the current peer and talk log, and offers flow into AcceptTalk, which opens the UDP relay,
 * prepares the audio stream and answers the session. OnTalkStarted starts recording and sound, and
 * OnTalkEnded tears everything down and files the log. Directory lookups go through GetCached,
 * which serves the local database copy for a time span before fetching again. Settings and
 * favourite rooms live in that database, and every access to it holds its Sync lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Galrinor.Audio;
using Plugin.Galrinor.Cache;
using Plugin.Galrinor.Models;
using Plugin.Galrinor.Telephony;
using Plugin.Galrinor.UserAgents.Legacy.Signaling;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Channel = Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Channel;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Transports;
using Plugin.Galrinor.UserAgents.Legacy.Streaming;
using Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Galrinor.UserAgents.Legacy
{
    /// <summary>
    /// The user agent of this device: the session (signalling over TCP), the voice (UDP relay,
    /// audio stream and controller), the talk logs and recordings, and the directory of the web API
    /// with its local cache. Session events arrive one at a time on the session's own worker.
    /// Individual calls wait for AcceptIncomingCall; every other kind is taken at once. Dispose
    /// logs out and releases what the agent holds.
    /// </summary>
    internal class LegacyUserAgent : IUserAgent, IDisposable
    {
        #region Events

        public event EventHandler<CallingEventArgs> Calling;
        public event EventHandler<CallIncomingEventArgs> CallIncoming;
        public event EventHandler<EventArgs> BeforeTalkingStart;
        public event EventHandler<TalkStartedEventArgs> TalkingStarted;
        public event EventHandler<TalkStartedEventArgs> StartTalkingSoundCompleted;
        public event EventHandler<TalkEndEventArgs> TalkingEnded;
        public event EventHandler<SpeakerChangedEventArgs> SpeakerChanged;
        public event EventHandler<ServerStatusChangedEventArgs> ServerStatusChanged;
        public event EventHandler<SessionServerChangedEventArgs> SessionServerChanged;
        public event EventHandler<EndCallingEventArgs> EndCalling;
        public event EventHandler<SettingUpdatedEventArgs> SettingUpdated;
        public event EventHandler<SettingApplyedEventArgs> SettingApplyed;
        public event EventHandler<IncomingErrorEventArgs> IncomingError;
        public event EventHandler<EventArgs> Batting;
        public event EventHandler<UaCdUpdatedEventArgs> UaCdUpdated;
        public event EventHandler<EventArgs> MissedCall;

        #endregion

        #region Members

        /// <summary>
        /// The sound file name passed to the audio stream when the call-start sound is enabled.
        /// </summary>
        private const string _START_TALKING_SOUND = "call_start.wav";

        private readonly IGalrinorDataSource _dataSource;
        private readonly string _deviceId;
        private readonly string _customerCd;
        /// <summary>
        /// Not readonly, because ApplyMyCd replaces it when the code changes through ChangeMyCd or
        /// on the server.
        /// </summary>
        private ushort _myCd;
        private readonly SendVoicePacketFormatVersion _sendVoicePacketFormat;
        private readonly bool _useEarSpeaker;
        private readonly AudioSetting _audioSetting;

        private readonly LocalDb _db;
        private readonly TalkLogManager _talkLogManager;
        private readonly RecordingFileManager _recordingFileManager;
        private readonly GalrinorAudioController _audioController;
        /// <summary>
        /// Replaced together with _myCd by ApplyMyCd, but only while the session is closed or
        /// disconnected.
        /// </summary>
        private AudioStream _audioStream;
        private readonly UdpTransport _udpTransport;
        private readonly VoiceCallManager _voiceCallManager;
        private readonly SessionManager _session;
        private readonly GalrinorTelephonyStateListener _telephonyStateListener;
        /// <summary>
        /// Cancelled by Dispose to end the background STUN that the constructor may start.
        /// </summary>
        private readonly CancellationTokenSource _stunCts = new CancellationTokenSource();

        private ServerStatus _serverStatus = ServerStatus.NONE;

        /// <summary>
        /// The offer of an individual call not yet accepted; AcceptIncomingCall takes it.
        /// </summary>
        private O95H_v2_E _incomingO95;

        /// <summary>
        /// The last offer or answer, for a drop-in that re-joins its talk.
        /// </summary>
        private O95H_v2_E _lastO95;

        /// <summary>
        /// Set once AcceptTalk has prepared the stream, so OnTalkEnded stops the stream only when
        /// it was prepared.
        /// </summary>
        private bool _audioPrepared;
        private Peer _currentPeer;
        /// <summary>
        /// True for incoming calls and drop-ins and false for outgoing calls. TalkStatus and
        /// OnTalkStarted read it to recognise a talk in which this device is monitored.
        /// </summary>
        private bool _isIncomingTalk;

        /// <summary>
        /// The log of the talk in progress. It goes into the talk logs when the talk starts, or when
        /// it ends without starting (a failed call, a missed one).
        /// </summary>
        private TalkLog _currentTalkLog;
        /// <summary>
        /// Used with _talkStarted to compute the logged duration when the talk ends.
        /// </summary>
        private DateTime _talkStartedAt;
        /// <summary>
        /// Tells OnTalkEnded whether the log was already added at start and only needs updating, or
        /// still has to be added.
        /// </summary>
        private bool _talkStarted;

        /// <summary>
        /// Held around every read and write of the three refresh times and the cached copies. In
        /// GetCached, SaveMe and DeleteSavedMaster it is always taken before _db.Sync and never
        /// after it.
        /// </summary>
        private readonly object _cacheSync = new object();
        /// <summary>
        /// MinValue means the next read fetches from the data source.
        /// </summary>
        private DateTime _meRefreshedAt = DateTime.MinValue;
        private DateTime _groupsRefreshedAt = DateTime.MinValue;
        private DateTime _otherAgentsRefreshedAt = DateTime.MinValue;

        private AuthCodeInfo _authCodeInfo;

        #endregion

        #region Constructor

        public LegacyUserAgent(
            IGalrinorDataSource dataSource,
            string deviceId,
            string customerCd,
            ushort userAgentCd,
            UATypes uaType,
            ServerInfo serverInfo,
            Net.IPEndPoint sessionServer,
            SendVoicePacketFormatVersion sendVoicePacketFormat,
            bool useEarSpeaker,
            int keepaliveInterval,
            AudioSetting audioSetting,
            bool backgroundstun)
        {
            _dataSource = dataSource;
            _deviceId = deviceId;
            _customerCd = customerCd;
            _myCd = userAgentCd;
            _sendVoicePacketFormat = sendVoicePacketFormat;
            _useEarSpeaker = useEarSpeaker;
            // A null setting falls back on defaults, so _audioSetting is never null afterwards.
            _audioSetting = audioSetting ?? new AudioSetting();

            _db = new LocalDb();
            _talkLogManager = new TalkLogManager(_db);
            // The logs are loaded before any session event can add to them.
            _talkLogManager.LoadTalkLogs();

            var recordPath = Path.Combine(Plugin.XamarinUtil.FileSystem.AppDataDirectory, "rec");
            _recordingFileManager = new RecordingFileManager();
            _recordingFileManager.Init(recordPath);
            _recordingFileManager.BasePath = recordPath;

            _audioController = new GalrinorAudioController();
            _audioController.Initialize(_audioSetting);
            // The first stream sends under the code given to the constructor.
            _audioStream = CreateAudioStream(userAgentCd);

            _udpTransport = new UdpTransport();
            _udpTransport.LocalEndpointChanged += OnLocalEndpointChanged;

            _voiceCallManager = new VoiceCallManager();

            // All session events are subscribed before StartAsync runs further down, so none of
            // them is missed.
            _session = new SessionManager(customerCd, userAgentCd, uaType, dataSource, new TcpTransport(keepaliveInterval), _voiceCallManager, serverInfo, sessionServer);
            _session.Calling += OnCalling;
            _session.Incoming += OnIncoming;
            _session.DropIn += OnDropIn;
            _session.TalkAccepting += OnTalkAccepting;
            _session.TalkStarted += OnTalkStarted;
            _session.TalkEnded += OnTalkEnded;
            // TalkClosed shares the TalkEnded handler, so either way the voice stops and the log
            // is filed.
            _session.TalkClosed += OnTalkEnded;
            _session.CallFailed += OnCallFailed;
            _session.IncomingFailed += OnIncomingFailed;
            _session.ConnectionStatusChanged += OnConnectionStatusChanged;
            _session.SessionServerChanged += OnSessionServerChanged;
            _session.EndCalling += OnEndCalling;
            _session.MissedCall += OnMissedCall;

            _telephonyStateListener = new GalrinorTelephonyStateListener();
            _telephonyStateListener.Start();

            if (backgroundstun)
            {
                _udpTransport.StartStun(_stunCts.Token);
            }

            // The session starts on a pool thread, so the constructor returns at once. A failed
            // start is only logged, and the server status stays NONE until a connection event
            // replaces it.
            Task.Run(async () =>
            {
                try
                {
                    await _session.StartAsync();
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("GalrinorXamarinSDK", "LegacyUserAgent セッションの開始に失敗しました。", ex, false);
                }
            });
        }

        /// <summary>
        /// The session is stopped before the transport and stream it drives are closed, and the
        /// database is released last.
        /// </summary>
        public void Dispose()
        {
            _stunCts.Cancel();
            _session.Stop();
            _udpTransport.Close();
            _audioStream.Dispose();
            _audioController.Dispose();
            _voiceCallManager.Dispose();
            _db.Dispose();
        }

        /// <summary>
        /// The audio stream sends voice under the agent's code, so a new code needs a new stream.
        /// </summary>
        private AudioStream CreateAudioStream(ushort userAgentCd)
        {
            var audioStream = new AudioStream(userAgentCd, _recordingFileManager, _sendVoicePacketFormat, _audioController);
            // Stream events are raised again with this agent as the sender.
            audioStream.SpeakerChanged += (s, e) => SpeakerChanged?.Invoke(this, e);
            // A mic change is reported as a speaker change. The speaker is the agent's current
            // code when the mic turns on and an empty string when it turns off. _myCd is read when
            // the event fires, so a later code change is reflected.
            audioStream.MicChanging += (s, e) => SpeakerChanged?.Invoke(this, new SpeakerChangedEventArgs(e.MicOn ? _myCd.ToString() : string.Empty));
            // An emptied play buffer means nobody is heard, so the speaker is cleared.
            audioStream.PlayBufferEmpty += (s, e) => SpeakerChanged?.Invoke(this, new SpeakerChangedEventArgs(string.Empty));
            audioStream.Batting += (s, e) => Batting?.Invoke(this, e);
            return audioStream;
        }

        #endregion

        #region Calls

        public string MyCustomerCd { get { return _customerCd; } }

        public ushort MyCd { get { return _myCd; } }

        /// <summary>
        /// Goes through GetMe, so reading this may fetch from the data source when the cache is
        /// stale, and can throw when the fetch fails and nothing is cached.
        /// </summary>
        public string MyName { get { return GetMe()?.Name; } }

        /// <summary>
        /// 0 when no agent information is available.
        /// </summary>
        public long MyId { get { return GetMe()?.Id ?? 0; } }

        public Peer CurrentPeer { get { return _currentPeer; } }

        public GalrinorTalkStatus TalkStatus
        {
            get
            {
                switch (_session.Status)
                {
                    case SessionStatus.Calling:
                        return GalrinorTalkStatus.Calling;
                    // An offer that is still pending and one being accepted both count as
                    // incoming.
                    case SessionStatus.Incomming:
                    case SessionStatus.Accepting:
                        return GalrinorTalkStatus.InComming;
                    case SessionStatus.Talking:
                    case SessionStatus.EndCalling:
                        // Being monitored is a talk of its own kind.
                        return _isIncomingTalk && _currentPeer?.Mode == TsuuwaModes.Monitoring ? GalrinorTalkStatus.Monitored : GalrinorTalkStatus.Talking;
                    default:
                        return GalrinorTalkStatus.None;
                }
            }
        }

        public void Call(ICallSetting callSetting)
        {
            Call(GetDefaultPeer(callSetting));
        }

        public void Call(Peer peer)
        {
            // The call is refused before anything reaches the session when a phone call is in
            // progress or this device is being monitored.
            if (_voiceCallManager.Status != VoiceStatus.Idle)
            {
                throw new CallingFailureException(CallingFailureException.FailReasons.OnVoiceCall);
            }
            if (TalkStatus == GalrinorTalkStatus.Monitored)
            {
                throw new CallingFailureException(CallingFailureException.FailReasons.NowMonitored);
            }
            _session.Call(peer);
        }

        public void EndTalk(bool onlyMyself = false)
        {
            // Clearing the pending offer first makes a later AcceptIncomingCall do nothing for the
            // talk being ended.
            _incomingO95 = null;
            _session.EndTalk(onlyMyself);
        }

        public void AcceptIncomingCall()
        {
            // Exchange takes and clears the offer in one step, so two racing accepts, or an accept
            // racing EndTalk, accept the offer at most once.
            var o95 = Interlocked.Exchange(ref _incomingO95, null);
            if (o95 != null)
            {
                AcceptTalk(o95);
            }
        }

        public ServerStatus GetServerStatus()
        {
            return _serverStatus;
        }

        /// <summary>
        /// Opens the voice path to the relay of the offer (or answer) and accepts it.
        /// </summary>
        private void AcceptTalk(O95H_v2_E o95)
        {
            try
            {
                // Waits synchronously for the UDP path to the relay, and TsuuwachuDummySpan is
                // taken as milliseconds.
                _udpTransport.OpenAsync(o95.VoipRelayServer, TimeSpan.FromMilliseconds(o95.TsuuwachuDummySpan), true).GetAwaiter().GetResult();
                // An empty CryptVector means a null key is passed. Otherwise the vector and
                // CryptKey form the stream's key.
                var aesKey = o95.CryptVector.Length > 0 ? new AesKey { IV = o95.CryptVector, Key = o95.CryptKey } : null;
                _audioStream.PrepareStart(_udpTransport, o95.BlockSize, o95.AudioBufferSize1, o95.AudioBufferSize2, o95.AudioBufferSize3, aesKey);
                _audioPrepared = true;
                // The session is answered only after the stream is ready, and the answer carries
                // the local UDP endpoint.
                _session.Accept(o95, _udpTransport.LocalEndPoint);
            }
            catch (Exception ex)
            {
                // On any failure the talk ends for this device only and the exception goes up to
                // the caller. That caller is AcceptIncomingCall or one of the session handlers.
                EventLogger.LogError("GalrinorXamarinSDK", "LegacyUserAgent.AcceptTalk 通話を開始できませんでした。", ex, false);
                _session.EndTalk(onlyMyself: true);
                throw;
            }
        }

        /// <summary>
        /// The peer of an offer, as the talk will show it.
        /// </summary>
        private Peer PeerOf(O95H_v2_E o95)
        {
            Peer peer;
            // Group and Eigyousho take GroupCd as the number. A channel keeps its group and UACCd
            // as the channel. Pstn uses TelNo. Operator, OperatorAll and Around peers have an
            // empty number. Any kind not listed becomes a Personal call from UACCd.
            switch (o95.TsuuwaKbn)
            {
                case TsuuwaKbns.Group:
                    peer = new Peer(o95.GroupCd.ToString()) { Mode = TsuuwaModes.Group };
                    break;
                case TsuuwaKbns.Eigyousho:
                    peer = new Peer(o95.GroupCd.ToString()) { Mode = TsuuwaModes.Eighousho };
                    break;
                case TsuuwaKbns.Channel:
                    peer = new Peer(o95.UACCd.ToString())
                    {
                        Mode = TsuuwaModes.ExtChannel,
                        Channel = new Channel { GroupCd = o95.GroupCd.ToString(), ChannelNo = o95.UACCd.ToString() },
                    };
                    break;
                case TsuuwaKbns.Pstn:
                    peer = new Peer(o95.TelNo) { Mode = TsuuwaModes.Tel };
                    break;
                case TsuuwaKbns.Haishashitsu:
                    peer = new Peer(string.Empty) { Mode = TsuuwaModes.Operator };
                    break;
                case TsuuwaKbns.HaishashitsuAll:
                    peer = new Peer(string.Empty) { Mode = TsuuwaModes.OperatorAll };
                    break;
                case TsuuwaKbns.Moyori:
                    peer = new Peer(string.Empty) { Mode = TsuuwaModes.Around };
                    break;
                case TsuuwaKbns.Monitoring:
                    peer = new Peer(o95.UACCd.ToString()) { Mode = TsuuwaModes.Monitoring };
                    break;
                default:
                    peer = new Peer(o95.UACCd.ToString()) { Mode = TsuuwaModes.Personal };
                    break;
            }
            peer.IsCompulsion = o95.IsCompulsion;
            // FromNo is always UACCd, whatever the kind.
            peer.FromNo = o95.UACCd.ToString();
            return peer;
        }

        private TalkLog NewTalkLog(string id, HacchakuKbns hacchakuKbn, Peer peer)
        {
            // TimePoint is when the log is made, which is when the call is placed or offered, not
            // when the talk starts. For example, a channel with group 12 and channel 3 is stored
            // with No "12#3".
            return new TalkLog
            {
                Id = id,
                TimePoint = DateTimeOffset.Now,
                HacchakuKbn = hacchakuKbn,
                // The kind of call placed (SessionManagerBase's O15H), as the history reads it: an
                // all-call is group 0.
                Mode = peer.Mode == TsuuwaModes.DtmfPersonal ? TsuuwaModes.Personal
                    : peer.Mode == TsuuwaModes.DtmfGroup || peer.Mode == TsuuwaModes.Simultaneous ? TsuuwaModes.Group : peer.Mode,
                // A channel is kept as "group#channel", the form GetDefaultPeer reads back.
                No = peer.Channel != null ? peer.Channel.GroupCd + "#" + peer.Channel.ChannelNo : peer.No,
                FromNo = peer.FromNo,
                IsCompulsion = peer.IsCompulsion,
            };
        }

        #endregion

        #region Session events

        private void OnCalling(object sender, Signaling.CallingEventArgs e)
        {
            // Starts a fresh outgoing talk. The log is only created here and is stored once the
            // talk starts, fails or ends.
            _currentPeer = e.Peer;
            _isIncomingTalk = false;
            _talkStarted = false;
            _currentTalkLog = NewTalkLog(e.TalkId, HacchakuKbns.Hacsshin, e.Peer);
            Calling?.Invoke(this, new CallingEventArgs(e.Peer));
        }

        private void OnIncoming(object sender, IncomingEventArgs e)
        {
            var peer = PeerOf(e.Message);
            // Kept so that a later drop-in can re-join this talk.
            _lastO95 = e.Message;
            _currentPeer = peer;
            _isIncomingTalk = true;
            _talkStarted = false;
            _currentTalkLog = NewTalkLog(e.TalkId, HacchakuKbns.Chakushin, peer);
            // Marks the offer as unanswered until OnTalkStarted sets Responded, so OnTalkEnded
            // counts an incoming talk that never started as missed.
            _currentTalkLog.Responded = false;
            // Only a Personal offer waits for AcceptIncomingCall, and every other kind leaves
            // nothing pending.
            _incomingO95 = peer.Mode == TsuuwaModes.Personal ? e.Message : null;

            // Listeners hear of the offer before an automatic accept, so CallIncoming comes first
            // for every kind.
            CallIncoming?.Invoke(this, new CallIncomingEventArgs(peer));

            if (peer.Mode != TsuuwaModes.Personal)
            {
                // Accepted inside the session handler, so a failure ends the talk for this device
                // and the exception goes back into the session.
                AcceptTalk(e.Message);
            }
        }

        private void OnDropIn(object sender, DropInEventArgs e)
        {
            // The session has matched the O9AH with the last offer: the talk is joined again.
            var o95 = _lastO95;
            // With no earlier offer or answer there is nothing to re-join, and the drop-in is
            // ignored.
            if (o95 == null)
            {
                return;
            }
            var peer = PeerOf(o95);
            _currentPeer = peer;
            _isIncomingTalk = true;
            _talkStarted = false;
            _currentTalkLog = NewTalkLog(e.TalkId, HacchakuKbns.Chakushin, peer);
            AcceptTalk(o95);
        }

        private void OnTalkAccepting(object sender, TalkAcceptingEventArgs e)
        {
            // Answers to this device's own calls also become _lastO95, so a drop-in can re-join an
            // outgoing talk too.
            _lastO95 = e.Message;
            AcceptTalk(e.Message);
        }

        private void OnTalkStarted(object sender, Signaling.TalkStartedEventArgs e)
        {
            _currentPeer = e.Peer;
            _talkStarted = true;
            _talkStartedAt = DateTime.Now;
            BeforeTalkingStart?.Invoke(this, EventArgs.Empty);

            // Recording starts, and is waited on, before the log is written and the audio starts.
            _recordingFileManager.StartAsync(e.TalkId).GetAwaiter().GetResult();

            // A talk that reaches this point without a log gets a new one, whose direction comes
            // from _isIncomingTalk.
            var talkLog = _currentTalkLog ?? NewTalkLog(e.TalkId, _isIncomingTalk ? HacchakuKbns.Chakushin : HacchakuKbns.Hacsshin, e.Peer);
            talkLog.IsSuccess = true;
            talkLog.Responded = true;
            talkLog.FromNo = e.Peer.FromNo;
            talkLog.SessionId = e.SessionId?.ToString() ?? string.Empty;
            _currentTalkLog = talkLog;
            // The log is added as soon as the talk starts, and OnTalkEnded later updates it with
            // the duration and the recording.
            _talkLogManager.AddTalkLogAsync(talkLog).GetAwaiter().GetResult();

            var isMonitoringIncome = _isIncomingTalk && e.Peer.Mode == TsuuwaModes.Monitoring;
            var startSound = _audioSetting.Sound.EnableCallStartSound ? _START_TALKING_SOUND : null;
            // The audio start begins before TalkingStarted is raised and is awaited after it, so
            // handlers run while the start sound plays. StartTalkingSoundCompleted comes once the
            // start has finished.
            var audioStart = _audioStream.StartAsync(false, _useEarSpeaker, startSound, null, null, isMonitoringIncome);

            var args = new TalkStartedEventArgs(e.Peer, e.UACCd, e.SessionId, e.IsSpeechTpTextEnabled);
            TalkingStarted?.Invoke(this, args);
            audioStart.GetAwaiter().GetResult();
            // The monitor instruction (Shiji 3): this handset's microphone goes to the monitoring one.
            if (isMonitoringIncome && _lastO95?.Shiji == O95H.Shijis.Monitoring)
            {
                // Goes through the stream's SetMic, just like a user turning the mic on.
                MicrophoneOn = true;
            }
            StartTalkingSoundCompleted?.Invoke(this, args);
        }

        /// <summary>
        /// TalkEnded and TalkClosed: the voice stops, the recording is closed into its WAV file,
        /// and the talk goes into the logs. An incoming call that never started is a missed call.
        /// </summary>
        private void OnTalkEnded(object sender, TalkEndedEventArgs e)
        {
            _incomingO95 = null;
            // Only a prepared stream is stopped, because a talk that ended before AcceptTalk has
            // no voice to stop. The UDP transport is closed in every case.
            if (_audioPrepared)
            {
                _audioPrepared = false;
                _audioStream.Stop(null);
            }
            _udpTransport.Close();
            // Stopped whether or not recording began. The file path, when there is one, goes into
            // the log and into TalkingEnded.
            var audioFile = _recordingFileManager.Stop();

            var talkLog = _currentTalkLog;
            _currentTalkLog = null;
            _currentPeer = null;
            var missed = false;
            if (talkLog != null)
            {
                if (_talkStarted)
                {
                    // Whole seconds, truncated, so a talk of 65.8 s is logged as 65.
                    talkLog.Duration = (int)(DateTime.Now - _talkStartedAt).TotalSeconds;
                    talkLog.AudioFile = audioFile?.Path;
                    _talkLogManager.UpdateTalkLogAsync(talkLog).GetAwaiter().GetResult();
                }
                else
                {
                    // Only a log never marked as answered counts as missed.
                    missed = !talkLog.Responded;
                    _talkLogManager.AddTalkLogAsync(talkLog).GetAwaiter().GetResult();
                }
            }
            _talkStarted = false;

            TalkingEnded?.Invoke(this, new TalkEndEventArgs(audioFile?.Path));
            // MissedCall is raised after TalkingEnded.
            if (missed)
            {
                MissedCall?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnCallFailed(object sender, CallFailEventArgs e)
        {
            // A failed call never started, so its log is added as it stands, with no duration or
            // recording.
            var talkLog = _currentTalkLog;
            _currentTalkLog = null;
            _currentPeer = null;
            if (talkLog != null)
            {
                _talkLogManager.AddTalkLogAsync(talkLog).GetAwaiter().GetResult();
            }
            // The refusal reasons of O95H_X carry the same values as FailReasons.
            TalkingEnded?.Invoke(this, new TalkEndEventArgs(null, (CallingFailureException.FailReasons)(int)e.ReasonCd));
        }

        private void OnIncomingFailed(object sender, IncomingFailEventArgs e)
        {
            // The reason is converted by its int value, so the two enums must keep the same
            // numbers.
            IncomingError?.Invoke(this, new IncomingErrorEventArgs((IncomingErrorEventArgs.IncomingFailReason)(int)e.Reason));
        }

        private void OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            // Each change replaces the status object that GetServerStatus returns.
            _serverStatus = new ServerStatus(e.Status);
            ServerStatusChanged?.Invoke(this, new ServerStatusChangedEventArgs(_serverStatus));
        }

        private void OnSessionServerChanged(object sender, SessionServerChangedEventArgs e)
        {
            SessionServerChanged?.Invoke(this, e);
        }

        private void OnEndCalling(object sender, EndCallingEventArgs e)
        {
            EndCalling?.Invoke(this, e);
        }

        /// <summary>
        /// An offer dropped because a phone call was in progress.
        /// </summary>
        private void OnMissedCall(object sender, MissedCallEventArgs e)
        {
            // This offer never went through OnIncoming, so it gets its own log under a new Guid,
            // not a session talk id, and is stored as unanswered.
            var talkLog = NewTalkLog(Guid.NewGuid().ToString(), HacchakuKbns.Chakushin, PeerOf(e.Message));
            talkLog.Responded = false;
            _talkLogManager.AddTalkLogAsync(talkLog).GetAwaiter().GetResult();
            MissedCall?.Invoke(this, EventArgs.Empty);
        }

        private void OnLocalEndpointChanged(object sender, LocalEndpointChangedEventArgs e)
        {
            // The session gets each new local endpoint of the UDP transport as it is reported.
            _session.ResetVoipEndpoint(e.LocalEndpoint);
        }

        #endregion

        #region Audio

        public bool MicrophoneOn
        {
            get { return _audioStream.MicOn; }
            // The getter reads the stream and the setter goes through SetMic, so false turns the
            // mic off completely.
            set { _audioStream.SetMic(value ? MicOnSettings.On : MicOnSettings.Off); }
        }

        public OutAudioDeviceType OutAudioDeviceType
        {
            get { return _audioController.OutAudioDeviceType; }
            set { _audioController.OutAudioDeviceType = value; }
        }

        public bool VadOn
        {
            get { return _audioController.VadOn; }
            // The getter reads the controller but the setter writes through the stream. True
            // selects voice activation, and false turns the mic off rather than switching back to
            // manual on.
            set { _audioStream.SetMic(value ? MicOnSettings.Vad : MicOnSettings.Off); }
        }

        public bool HeadsetPluggedIn { get { return _audioStream.HeadsetPluggedIn; } }

        public bool WiredHeadsetPluggedIn { get { return _audioStream.WiredHeadsetPluggedIn; } }

        public AudioSetting AudioEffect { get { return _audioSetting; } }

        public VoiceCallManager VoiceCallManager { get { return _voiceCallManager; } }

        public bool SupportLoudness { get { return _audioStream.SupportLoudness; } }

        public int AudioRecordFileStorageSize
        {
            get { return _recordingFileManager.MaxStorageSize; }
            set { _recordingFileManager.MaxStorageSize = value; }
        }

        public string AudioRecordFileStoragePath
        {
            get { return _recordingFileManager.BasePath; }
            set { _recordingFileManager.BasePath = value; }
        }

        public long MaxWaitTimeHALComplete
        {
            set { _audioController.SetMaxWaitTimeHALComplete(value); }
        }

        public void SetBluetoothAclConnected(bool on)
        {
            _audioController.SetBluetoothSco(on);
        }

        public bool GetHeadsetHasBluetoothSco()
        {
            return _audioController.GetHeadsetHasBluetoothSco();
        }

        /// <summary>
        /// The audio controller of this agent, for IGalrinor.UseBluetoothSco.
        /// </summary>
        internal IAudioController AudioController { get { return _audioController; } }

        public void iOSAudioControlStartPlay()
        {
            _audioController.StartPlay();
        }

        public void iOSAudioControlStopPlay()
        {
            _audioController.StopPlay();
        }

        public void iOSAudioControlStartRecord()
        {
            _audioController.StartRecord();
        }

        public void iOSAudioControlStopRecord()
        {
            _audioController.StopRecord();
        }

        public bool iOSAudioControlIsPlaying { get { return _audioController.PlayOn; } }

        public bool iOSAudioControlIsRecording { get { return _audioController.RecordingOn; } }

        #endregion

        #region Talk logs

        public IEnumerable<TalkLog> TalkLogs { get { return _talkLogManager.TalkLogs; } }

        public void ClearTalkLog()
        {
            _talkLogManager.ClearTalkLog();
        }

        public List<TalkLog> GetMissedCallTalkLog()
        {
            // A missed call is one that was never answered and not yet confirmed, and
            // SetConfirmTalkLog takes logs out of this list.
            return _talkLogManager.TalkLogs.Where(p => !p.Responded && !p.Confirmed).ToList();
        }

        public void SetConfirmTalkLog(List<TalkLog> logs)
        {
            foreach (var log in logs)
            {
                // Logs are found again by id, so the list may hold copies. Unknown ids are
                // skipped.
                var talkLog = _talkLogManager.GetTalkLog(log.Id);
                if (talkLog != null)
                {
                    talkLog.Confirmed = true;
                    _talkLogManager.UpdateTalkLogAsync(talkLog).GetAwaiter().GetResult();
                }
            }
        }

        public async Task<TalkLog> SetAndGetSpeechTalkLogAsync(string sessionId, string speaker, string text)
        {
            // Returns null when no log has this session id. A log is only added by id when its
            // talk starts.
            var talkLog = _talkLogManager.GetTalkLogBySessionId(sessionId);
            if (talkLog == null)
            {
                return null;
            }
            talkLog.SpeechTexts.Add(new SpeechText(speaker, text));
            await _talkLogManager.UpdateTalkLogAsync(talkLog);
            return talkLog;
        }

        /// <summary>
        /// The peer the call key calls: the latest talk out, in or either way, or a fixed one.
        /// </summary>
        public Peer GetDefaultPeer(ICallSetting callSetting)
        {
            if (callSetting == null)
            {
                return null;
            }
            // The first matching log in the order TalkLogs gives is used, and an empty history
            // gives null.
            switch (callSetting.CallMode)
            {
                case CallSettingMode.CallTo:
                    return PeerOf(TalkLogs.FirstOrDefault(p => p.HacchakuKbn == HacchakuKbns.Hacsshin));
                case CallSettingMode.CallFrom:
                    return PeerOf(TalkLogs.FirstOrDefault(p => p.HacchakuKbn == HacchakuKbns.Chakushin));
                case CallSettingMode.CallAny:
                    return PeerOf(TalkLogs.FirstOrDefault());
            }
            // Every other call mode falls through to the fixed settings.
            var num = callSetting.CallFixedNum;
            switch (callSetting.CallFixedType)
            {
                case CallFixedSettingType.TalkModeAll:
                    // The all-call is group 0, the same number NewTalkLog files it under.
                    return new Peer("0") { Mode = TsuuwaModes.Group };
                case CallFixedSettingType.TalkModeDispatcher:
                    return new Peer(string.Empty) { Mode = TsuuwaModes.Operator };
                case CallFixedSettingType.TalkModeDispatcherAll:
                    return new Peer(string.Empty) { Mode = TsuuwaModes.OperatorAll };
                case CallFixedSettingType.TalkModeAround:
                    return new Peer(string.Empty) { Mode = TsuuwaModes.Around };
                case CallFixedSettingType.TalkModeIndividual:
                    return new Peer(num) { Mode = TsuuwaModes.Personal };
                case CallFixedSettingType.TalkModeGroup:
                    return new Peer(num) { Mode = TsuuwaModes.Group };
                case CallFixedSettingType.TalkModeGroupMain:
                    return new Peer(callSetting.MainGroupCd.ToString()) { Mode = TsuuwaModes.Group };
                case CallFixedSettingType.TalkModeChannel:
                    // A fixed channel is written as "group#channel" and parsed by PeerOf, so "5#2"
                    // gives channel 2 in group 5.
                    return PeerOf(new TalkLog { Mode = TsuuwaModes.ExtChannel, No = num });
            }
            // A fixed type not listed above gives null.
            return null;
        }

        private static Peer PeerOf(TalkLog talkLog)
        {
            if (talkLog == null)
            {
                return null;
            }
            // Only the number, mode and compulsion are restored, and FromNo is not.
            var peer = new Peer(talkLog.No) { Mode = talkLog.Mode, IsCompulsion = talkLog.IsCompulsion };
            if (talkLog.Mode == TsuuwaModes.ExtChannel && talkLog.No != null && talkLog.No.Contains("#"))
            {
                // "12#3" gives Peer "3" with GroupCd "12" and ChannelNo "3". When the number has
                // more than one '#', only the first two parts are used.
                var parts = talkLog.No.Split('#');
                peer = new Peer(parts[1]) { Mode = TsuuwaModes.ExtChannel, IsCompulsion = talkLog.IsCompulsion };
                peer.Channel = new Channel { GroupCd = parts[0], ChannelNo = parts[1] };
            }
            return peer;
        }

        #endregion

        #region Favourite talk rooms

        public IEnumerable<FavoriteTalkRoom> FavoriteTalkRooms
        {
            get
            {
                lock (_db.Sync)
                {
                    // Rooms are stored as JSON and sorted by OrderNo on every read. ToArray makes
                    // the query run while the lock is still held.
                    return _db.GetTalkRoomInfos().Select(p => JsonConvert.DeserializeObject<FavoriteTalkRoom>(p.Json)).OrderBy(p => p.OrderNo).ToArray();
                }
            }
        }

        public void AddTalkRoom(FavoriteTalkRoom favoriteTalkRoom)
        {
            // A room without an id gets a new Guid, written into the caller's object so the caller
            // learns the id.
            if (string.IsNullOrEmpty(favoriteTalkRoom.Id))
            {
                favoriteTalkRoom.Id = Guid.NewGuid().ToString();
            }
            lock (_db.Sync)
            {
                _db.AddTalkRoomInfo(new TalkRoomInfo { Id = favoriteTalkRoom.Id, Json = JsonConvert.SerializeObject(favoriteTalkRoom) });
            }
        }

        public void UpdateTalkRoom(FavoriteTalkRoom[] favoriteTalkRooms)
        {
            lock (_db.Sync)
            {
                // All rooms are written under a single lock, so no reader sees a partly updated
                // order.
                foreach (var room in favoriteTalkRooms)
                {
                    _db.UpdateTalkRoomInfo(new TalkRoomInfo { Id = room.Id, Json = JsonConvert.SerializeObject(room) });
                }
            }
        }

        public FavoriteTalkRoom GetTalkRoom(string id)
        {
            // Reads and parses every room to find one.
            return FavoriteTalkRooms.FirstOrDefault(p => p.Id == id);
        }

        public void DeleteTalkRoom(string id)
        {
            lock (_db.Sync)
            {
                _db.DeleteTalkRoomInfo(id);
            }
        }

        public void ClearFavoriteTalkRooms()
        {
            lock (_db.Sync)
            {
                _db.DeleteTalkRoomAll();
            }
        }

        #endregion

        #region Directory

        /// <summary>
        /// All three spans default to 10 minutes and are read on each GetCached call.
        /// </summary>
        public TimeSpan OtherUserAgentRefreshSpan { get; set; } = TimeSpan.FromMinutes(10);

        public TimeSpan GroupsRefreshSpan { get; set; } = TimeSpan.FromMinutes(10);

        public TimeSpan UserAgentInfoRefreshSpan { get; set; } = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Serves the cached copy while it is younger than the span (and refresh is not asked),
        /// else fetches and caches; a failed fetch falls back on the cached copy, if any.
        /// </summary>
        private T GetCached<T>(bool refresh, ref DateTime refreshedAt, TimeSpan span, Func<T> load, Func<T> fetch, Action<T> save) where T : class
        {
            // Everything runs under _cacheSync, so only one load or fetch runs at a time. With a
            // 10-minute span and a refresh 4 minutes ago, the stored copy is returned. At 11
            // minutes, or when refresh is true, a fetch is made. A stored copy that loads as null
            // also forces a fetch.
            lock (_cacheSync)
            {
                T cached;
                if (!refresh && DateTime.Now - refreshedAt < span)
                {
                    lock (_db.Sync)
                    {
                        cached = load();
                    }
                    if (cached != null)
                    {
                        return cached;
                    }
                }
                try
                {
                    var value = fetch();
                    lock (_db.Sync)
                    {
                        save(value);
                    }
                    // The time is set only after a successful save. A failed fetch leaves it
                    // unchanged, so the next call tries again.
                    refreshedAt = DateTime.Now;
                    return value;
                }
                catch (Exception ex)
                {
                    EventLogger.LogWarn("GalrinorXamarinSDK", "LegacyUserAgent 情報を取得できませんでした。" + ex.Message);
                    lock (_db.Sync)
                    {
                        cached = load();
                    }
                    if (cached == null)
                    {
                        // When nothing is stored, the fetch error reaches the caller.
                        throw;
                    }
                    return cached;
                }
            }
        }

        public UserAgentInfo GetMe(bool refresh = false)
        {
            // The field is passed by ref so that GetCached can update this agent's refresh time.
            return GetCached(refresh, ref _meRefreshedAt, UserAgentInfoRefreshSpan, _db.GetUserAgentInfo, () => _dataSource.GetUserAgent(_deviceId), p => _db.UpdateUserAgentInfo(p));
        }

        public string GetMyName(bool refresh = false)
        {
            return GetMe(refresh)?.Name;
        }

        public GroupList GetGroupList(bool refresh = false)
        {
            return GetCached(refresh, ref _groupsRefreshedAt, GroupsRefreshSpan, _db.GetGroupList, () => _dataSource.GetGroups(_customerCd), p => _db.UpdateGroupList(p));
        }

        public IEnumerable<Group> GetAllGroups(bool refresh = false)
        {
            // A missing list, or a group without members, gives empty arrays.
            var groups = GetGroupList(refresh)?.Groups ?? new GroupList.Group[0];
            return groups.Select(p => new Group
            {
                Cd = p.Cd,
                Name = p.Name,
                Members = (p.Members ?? new GroupList.Member[0]).Select(m => new Group.Member { Cd = m.Cd }).ToArray(),
            }).ToArray();
        }

        public GroupSettingInfo GetMyGroup(bool refresh = false)
        {
            var me = GetMe(refresh);
            if (me == null)
            {
                return null;
            }
            var groups = GetAllGroups(refresh);
            var subCds = me.SubGroupCds ?? new string[0];
            // A main group that is not in the list gives null, and unknown sub-group codes are
            // dropped.
            return new GroupSettingInfo(groups.FirstOrDefault(p => p.Cd == me.MainGroupCd), groups.Where(p => subCds.Contains(p.Cd)).ToArray());
        }

        /// <summary>
        /// The joined channels, kept on the server as "group#channel,group#channel...".
        /// </summary>
        public Models.Channel[] GetMyChannels(bool refresh = false)
        {
            var me = GetMe(refresh);
            if (me == null || string.IsNullOrEmpty(me.CurrentChannelNos))
            {
                return new Models.Channel[0];
            }
            var groups = GetAllGroups(refresh);
            // For example, "3#1,3#2,7#5" gives group 3 with channels [1,2] and group 7 with [5].
            // Entries without exactly one '#' are skipped. A group not in the list is given with
            // its Cd only. A channel number that is not numeric makes int.Parse throw.
            return me.CurrentChannelNos.Split(',')
                .Select(p => p.Split('#'))
                .Where(p => p.Length == 2)
                .GroupBy(p => p[0], p => int.Parse(p[1]))
                .Select(g => new Models.Channel
                {
                    Group = groups.FirstOrDefault(p => p.Cd == g.Key) ?? new Group { Cd = g.Key },
                    Nos = g.ToArray(),
                }).ToArray();
        }

        public IEnumerable<UserAgent> OtherAgents(bool refresh = false)
        {
            var agents = GetCached(refresh, ref _otherAgentsRefreshedAt, OtherUserAgentRefreshSpan, _db.GetUserAgentBasicInfos, () => _dataSource.GetUserAgentsAll().ToList(), p => _db.UpdateUserAgentBasicInfos(p));
            // This agent is excluded by comparing codes as strings. Convert.ToUInt16 throws on a
            // code that is not a number or lies outside 0 to 65535. The name fills both Name and
            // DisplayName.
            return agents.Where(p => p.Cd != _myCd.ToString()).Select(p => new UserAgent
            {
                Id = p.Id,
                Cd = Convert.ToUInt16(p.Cd),
                Name = p.Name,
                DisplayName = p.Name,
                IsOperator = p.UaType == (int)UATypes.OpCenter,
                Priority = p.Priority,
            }).ToArray();
        }

        public void SetGroup(Group[] groups, Group mainGroup)
        {
            // The main group is left out of the sub groups that are sent, and the returned agent
            // information replaces the cached copy.
            var me = _dataSource.SetGroup(new GroupSettingRequest
            {
                DeviceId = _deviceId,
                MainGroupCd = mainGroup?.Cd,
                SubGroupCds = (groups ?? new Group[0]).Where(p => p.Cd != mainGroup?.Cd).Select(p => p.Cd).ToArray(),
            });
            SaveMe(me);
            // The members of the groups have changed as well.
            _groupsRefreshedAt = DateTime.MinValue;
        }

        public void SetChannel(Models.Channel channel)
        {
            // The server's answer is stored as this agent's fresh information.
            SaveMe(_dataSource.SetChannel(new ChannelSettingRequest
            {
                DeviceId = _deviceId,
                GroupCd = channel.Group?.Cd,
                ChannelNos = channel.Nos ?? new int[0],
            }));
        }

        private void SaveMe(UserAgentInfo me)
        {
            // Marks the stored copy as fresh, so GetMe does not fetch again within the span.
            lock (_cacheSync)
            {
                lock (_db.Sync)
                {
                    _db.UpdateUserAgentInfo(me);
                }
                _meRefreshedAt = DateTime.Now;
            }
        }

        /// <summary>
        /// A new code takes effect at once: the session logs in again under it.
        /// </summary>
        public ChangeUserAgentCdResults ChangeMyCd(ushort newCd)
        {
            var result = _dataSource.ChangeUserAgentCd(new UserAgentCdSettingRequest { DeviceId = _deviceId, UserAgentCd = newCd });
            // After a change, all three caches are stale, because this agent appears in each of
            // them.
            if (result == ChangeUserAgentCdResults.Success)
            {
                _meRefreshedAt = DateTime.MinValue;
                _groupsRefreshedAt = DateTime.MinValue;
                _otherAgentsRefreshedAt = DateTime.MinValue;
                ApplyMyCd(newCd);
            }
            return result;
        }

        public EditUserAgentResults ChangeMyName(string newName)
        {
            var result = _dataSource.EditUserAgent(new UserAgentEditRequest { DeviceId = _deviceId, DisplayName = newName });
            if (result == EditUserAgentResults.Success)
            {
                _meRefreshedAt = DateTime.MinValue;
                _otherAgentsRefreshedAt = DateTime.MinValue;
            }
            return result;
        }

        /// <summary>
        /// Takes on the code the server holds for this device, when it differs from ours.
        /// </summary>
        public void CheckForMyCd()
        {
            var me = GetMe(true);
            ushort cd;
            // A code that is not numeric is ignored. For example, a server code of "205" while
            // _myCd is 201 applies 205.
            if (me != null && ushort.TryParse(me.Cd, out cd) && cd != _myCd)
            {
                ApplyMyCd(cd);
            }
        }

        private void ApplyMyCd(ushort newCd)
        {
            _myCd = newCd;
            // The stream is rebuilt for the new code only while the session is closed or
            // disconnected, so a talk in progress keeps its stream. Otherwise the current stream
            // is kept.
            if (_session.Status == SessionStatus.Closed || _session.Status == SessionStatus.Disconnected)
            {
                _audioStream.Dispose();
                _audioStream = CreateAudioStream(newCd);
            }
            _session.ChangeUserAgentCd(newCd);
            // The event is raised after the session has been told of the new code.
            UaCdUpdated?.Invoke(this, new UaCdUpdatedEventArgs(newCd));
        }

        public void DeleteSavedMaster()
        {
            lock (_cacheSync)
            {
                lock (_db.Sync)
                {
                    // Removes the stored master data and marks all three caches stale, so the next
                    // reads fetch.
                    _db.DeleteMasterAll();
                }
                _meRefreshedAt = DateTime.MinValue;
                _groupsRefreshedAt = DateTime.MinValue;
                _otherAgentsRefreshedAt = DateTime.MinValue;
            }
        }

        #endregion

        #region Settings

        public SettingInfo Setting
        {
            get
            {
                lock (_db.Sync)
                {
                    // Null when no setting is stored or none is current.
                    return _db.GetAppSettingInfo()?.GetCurrentAppSetting()?.ToSettingInfo();
                }
            }
        }

        /// <summary>
        /// Fetches the settings assigned to this device (the current and the next one) when they
        /// differ from those kept, and tells whether the current one still has to be applied.
        /// </summary>
        public void CheckForUpdatesAppSettitng(string appVersion, string firmVersion)
        {
            // A setting is fetched again only when its id or revision differs from the stored one,
            // for example stored id 4 revision 2 against assigned id 4 revision 3. A null
            // assignment leaves the stored current setting untouched.
            var assigned = _dataSource.GetAppSettingAssigned(_deviceId);
            AppSettingInfo info;
            lock (_db.Sync)
            {
                info = _db.GetAppSettingInfo() ?? new AppSettingInfo();
            }
            var current = assigned?.AssignedCurrent;
            if (current != null && (info.currentSettingID != current.AssignedSettingId || info.currentSettingRevNo != current.SettingRevNo))
            {
                info.currentSetting = _dataSource.GetAppSetting(current.AssignedSettingId).ToJson();
                info.currentSettingID = current.AssignedSettingId;
                info.currentSettingRevNo = current.SettingRevNo;
                info.currentStartDateTime = current.StartDatetime;
            }
            var next = assigned?.AssignedNext;
            // When no next setting is assigned, the stored next setting is cleared.
            if (next == null)
            {
                info.nextSetting = null;
                info.nextSettingID = null;
                info.nextSettingRevNo = null;
                info.nextStartDateTime = null;
            }
            else if (info.nextSettingID != next.AssignedSettingId || info.nextSettingRevNo != next.SettingRevNo)
            {
                info.nextSetting = _dataSource.GetAppSetting(next.AssignedSettingId).ToJson();
                info.nextSettingID = next.AssignedSettingId;
                info.nextSettingRevNo = next.SettingRevNo;
                info.nextStartDateTime = next.StartDatetime;
            }
            // Computed before saving, by comparing the current setting with the one last applied
            // and the versions given.
            var isCurrentChanged = IsCurrentChanged(info, appVersion, firmVersion);
            lock (_db.Sync)
            {
                _db.UpdateOrInsertAppSettingInfo(info);
            }

            // The code check may fetch and apply a new code before SettingUpdated. GetMe then
            // reads the copy that the check has just refreshed.
            CheckForMyCd();
            var me = GetMe();
            SettingUpdated?.Invoke(this, new SettingUpdatedEventArgs(me?.Cd, me?.MainGroupCd, isCurrentChanged, assigned));
        }

        /// <summary>
        /// Applies the current setting: the server is told which revision this device now runs.
        /// </summary>
        public void ApplyAppSettitng(string appVersion, string firmVersion)
        {
            AppSettingInfo info;
            lock (_db.Sync)
            {
                info = _db.GetAppSettingInfo();
            }
            var setting = info?.GetCurrentAppSetting();
            // The apply runs only when a current setting exists and is not yet applied with these
            // versions. Otherwise only the event is raised, with isCurrentChanged false.
            var isCurrentChanged = setting != null && IsCurrentChanged(info, appVersion, firmVersion);
            if (isCurrentChanged)
            {
                // currentSettingID is non-null here because IsCurrentChanged checked it. A missing
                // revision is sent as 0.
                var result = _dataSource.ApplyAppSetting(new AppSettingApplyRequest
                {
                    DeviceId = _deviceId,
                    SettingId = info.currentSettingID.Value,
                    SettingRevNo = info.currentSettingRevNo ?? 0,
                    AppVersion = appVersion,
                    FirmVersion = firmVersion,
                });
                if (result != ApplyAppSettingResults.Success)
                {
                    // A refusal throws before anything is recorded, so the next call tries the
                    // apply again.
                    throw new InvalidOperationException($"ApplyAppSetting {result}");
                }
                // Recording what was applied makes IsCurrentChanged false until the setting or a
                // version changes.
                info.applyedSettingID = info.currentSettingID;
                info.applyedSettingRevNo = info.currentSettingRevNo;
                info.applyedAppVersion = appVersion;
                info.applyedFirmVersion = firmVersion;
                info.applyedDateTime = DateTime.Now;
                lock (_db.Sync)
                {
                    _db.UpdateOrInsertAppSettingInfo(info);
                }
            }
            SettingApplyed?.Invoke(this, new SettingApplyedEventArgs(setting, isCurrentChanged));
        }

        private static bool IsCurrentChanged(AppSettingInfo info, string appVersion, string firmVersion)
        {
            // False when no current setting is stored. A different app or firmware version alone
            // is enough to make it true, even with the same setting and revision.
            return info.currentSettingID != null
                && (info.applyedSettingID != info.currentSettingID
                    || info.applyedSettingRevNo != info.currentSettingRevNo
                    || info.applyedAppVersion != appVersion
                    || info.applyedFirmVersion != firmVersion);
        }

        public UpdateFunctionalSettingsResults UpdateFunctionalSettings(FunctionalSettings functionalSettings)
        {
            // MyId may fetch through GetMe, and 0 is sent when no agent information is known.
            return _dataSource.UpdateFunctionalSettings(MyId, functionalSettings);
        }

        public FunctionalSettings GetFunctionalSettings()
        {
            return _dataSource.GetFunctionalSettings(MyId);
        }

        public string GetMapsApikey()
        {
            return _dataSource.GetMapsApikey()?.Apikey;
        }

        public ResetRequest GetMultiProfileResetInfo()
        {
            return _dataSource.GetMultiProfileResetInfo(_customerCd);
        }

        public AuthCodeInfo GetAuthCodeInfo()
        {
            // Kept in memory only, and the expiration is not checked here.
            return _authCodeInfo;
        }

        public void SetAuthCodeInfo(string authCode, DateTime expiration)
        {
            _authCodeInfo = new AuthCodeInfo { AuthCode = authCode, Expiration = expiration };
        }

        #endregion

        #region Reject lists

        public void SetRejectList(List<TsuuwaKbns> rejectList)
        {
            // The reject lists and the break-in and wait settings below are held by the session.
            _session.SetRejectList(rejectList);
        }

        public List<TsuuwaKbns> GetRejectList()
        {
            return _session.GetRejectList();
        }

        public void SetCallRejectList(List<RejectTsuuwaKbns> rejectList)
        {
            _session.SetCallRejectList(rejectList);
        }

        public List<RejectTsuuwaKbns> GetCallRejectList()
        {
            return _session.GetCallRejectList();
        }

        public bool AcceptBreakIn
        {
            get { return _session.AcceptBreakIn; }
            set { _session.AcceptBreakIn = value; }
        }

        public int WaitTimeout
        {
            get { return _session.WaitTimeout; }
            set { _session.WaitTimeout = value; }
        }

        #endregion
    }
}
