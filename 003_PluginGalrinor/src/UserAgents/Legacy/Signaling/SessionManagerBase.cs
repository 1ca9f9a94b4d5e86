/*
 * Runs the signalling half of a call session over an ITransport. Incoming messages reach
 * OnRecieved, which picks a branch by the message's content type and uses Status (Closed, Calling,
 * Incomming, Accepting, Talking, EndCalling, Disconnected) to decide whether to accept, ring, end
 * or ignore. Public methods such as Call, Accept, EndTalk and SendRejectRequest build request
 * messages and send them through the same transport. Every subscriber event is wrapped and
 * enqueued on a SessionEventManager: StartAsync calls StartProcess on it before the subclass
 * start, and Stop calls StopProcess before the subclass stop. Background tasks end a call left
 * waiting too long, poll talk status with O1AH, or end a Pstn talk at its time limit; one
 * cancellation source is shared by whichever poll is running.
 */
using System;
using System.Collections.Generic;
using Plugin.Galrinor.Models;
using System.Threading.Tasks;
using Plugin.Galrinor.Devices;
using Plugin.Galrinor.Telephony;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Transports;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Channel = Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Channel;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions.Reject;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// Subclasses supply DoStartAsync and DoStop; all message handling, status changes and event
    /// raising are done here against the protected transport, data source and voice call manager
    /// fields.
    /// </summary>
    internal abstract class SessionManagerBase : ISessionManager
    {
        #region イベント

        public event EventHandler<IncomingEventArgs> Incoming;

        public event EventHandler<DropInEventArgs> DropIn;

        public event EventHandler<TalkEndedEventArgs> TalkClosed;

        public event EventHandler<TalkEndedEventArgs> TalkEnded;

        public event EventHandler<CallingEventArgs> Calling;

        public event EventHandler<CallFailEventArgs> CallFailed;

        public event EventHandler<IncomingFailEventArgs> IncomingFailed;

        public event EventHandler<TalkStartedEventArgs> TalkStarted;

        public event EventHandler<TalkAcceptingEventArgs> TalkAccepting;

        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        public event EventHandler<SessionServerChangedEventArgs> SessionServerChanged;

        public event EventHandler<EndCallingEventArgs> EndCalling;

        public event EventHandler<MissedCallEventArgs> MissedCall;

        #endregion 

        #region プロパティ

        /// <summary>
        /// When false, a new incoming O95H that arrives while Talking still closes the current talk
        /// through CloseTalk, but the handler returns before raising Incoming, so the new call is
        /// dropped.
        /// </summary>
        public bool AcceptBreakIn { get; set; } = true;

        /// <summary>
        /// Milliseconds Call waits in Calling before the no-response watcher ends the call;
        /// CallMain replaces it with 35000 for Tel mode only.
        /// </summary>
        public int WaitTimeout { get; set; } = 5000;

        /// <summary>
        /// Read and written from the transport receive callback, caller threads and background
        /// tasks; only EndTalk(bool) and Accept change it while holding _endTalkSync.
        /// </summary>
        public SessionStatus Status { get; protected set; }

        #endregion

        #region メンバー

        protected string _customerCd;
        /// <summary>
        /// Placed in the UaCd of every outgoing message, and compared with an O95H's UACCd to tell
        /// a reply to this agent's own call from a call from someone else.
        /// </summary>
        protected ushort _userAgentCd;
        protected UATypes _userAgentType;
        protected ITransport _transport;
        protected IGalrinorDataSource _galrinorApi;
        protected VoiceCallManager _voiceCallManager;

        /// <summary>
        /// Makes EndTalk's check-then-set of Status atomic with respect to Accept and
        /// ResetVoipEndpoint, which send O25H under the same lock.
        /// </summary>
        private readonly object _endTalkSync = new object();

        /// <summary>
        /// Lets only one SendRejectRequest wait at a time, because every request shares the single
        /// _rejectResponseExt slot and the _isRejectRequesting flag.
        /// </summary>
        private readonly object _rejectSync = new object();

        /// <summary>
        /// Replaced by a new Guid at each Call, each Incoming and each DropIn; its string goes into
        /// every event's args so a subscriber can tie events to one talk.
        /// </summary>
        private Guid _currentTalkId = Guid.Empty;

        /// <summary>
        /// Target of the last Call as text; Channel answers are matched against it either as
        /// group#channel or as the channel number alone, and StartTalking rebuilds the Peer from it
        /// for this agent's own Kobetsu or Monitoring calls.
        /// </summary>
        private string _callingPeerNo = string.Empty;

        /// <summary>
        /// Holds the several targets of a multi-target call; StartTalking uses it instead of
        /// _callingPeerNo only when it has two or more entries.
        /// </summary>
        private List<string> _callingPeerNos = new List<string>();

        /// <summary>
        /// Null until the first Call, so the Channel answer checks in OnRecieved fail until this
        /// agent has called.
        /// </summary>
        private TsuuwaKbns? _callingTsuuwaKbn;

        /// <summary>
        /// Stamped on every O9AH; the status poll copies it before sending O1AH and treats an
        /// unchanged value two seconds later as no reply.
        /// </summary>
        private DateTime _lastO9AReceivedTime = DateTime.MinValue;

        /// <summary>
        /// Stored at the end of OnRecieved, so while a message is being routed it still holds the
        /// previous O95H; used to skip repeated Pstn calls and to check that a Connected O9AH
        /// belongs to the last call.
        /// </summary>
        private O95H_v2_E _lastReceivedO95H;

        private SessionEventManager _sessionEventManager;

        /// <summary>
        /// True only while SendRejectRequest waits; during that time OnRecieved ignores non-Channel
        /// O95H messages that are not replies to this agent.
        /// </summary>
        private bool _isRejectRequesting;

        /// <summary>
        /// One-message slot filled by OnRecieved from an O9CH's first extension and emptied by
        /// SendRejectRequest, which clears it before sending and after finishing.
        /// </summary>
        private Ext _rejectResponseExt;

        /// <summary>
        /// Cancelling it stops whichever polling task was started with its token; StartTalking and
        /// CheckTalkSession cancel the old source and create a new one before starting another
        /// poll.
        /// </summary>
        private System.Threading.CancellationTokenSource _tsuuwaChuPollingCts;

        /// <summary>
        /// Local list of TsuuwaKbns values whose incoming calls OnRecieved ignores without reply;
        /// null means nothing is rejected.
        /// </summary>
        private List<TsuuwaKbns> _rejectList = new List<TsuuwaKbns>();
        private object _rejectListLockObj = new object();

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Subscribes to the transport and voice call manager here, so messages can be handled as
        /// soon as the object exists; Status starts at the enum's default value.
        /// </summary>
        public SessionManagerBase(string customerCd, ushort userAgentCd, UATypes userAgentType, IGalrinorDataSource galrinorApi, ITransport transport, VoiceCallManager voiceCallManager)
        {
            _customerCd = customerCd;
            _userAgentCd = userAgentCd;
            _userAgentType = userAgentType;
            _transport = transport;
            _galrinorApi = galrinorApi;
            _voiceCallManager = voiceCallManager;

            _transport.Recieved += OnRecieved;
            _transport.Disconnected += OnTransportDisconnected;
            _voiceCallManager.StatusRecieved += OnVoiceStatusRecieved;
            // Created up front so the cancel checks in the end and receive handlers find a source
            // before any poll has started.
            _tsuuwaChuPollingCts = new System.Threading.CancellationTokenSource();

            // Events enqueued before StartAsync wait on this manager until StartProcess is called.
            _sessionEventManager = new SessionEventManager();
        }
        #endregion

        #region メソッド

        public Task StartAsync()
        {
            // The event manager is started before the subclass's DoStartAsync, so events raised
            // while connecting can be delivered.
            _sessionEventManager.StartProcess(this);

            return DoStartAsync();
        }

        protected abstract Task DoStartAsync();

        public void Stop()
        {
            // Event processing is stopped before the subclass stops its connection.
            _sessionEventManager.StopProcess();

            DoStop();
        }

        protected abstract void DoStop();

        /// <summary>
        /// Event handlers run from the queue instead of inside the caller, so handlers that must
        /// catch their own errors do so inside the queued lambda.
        /// </summary>
        private void InvokeEvent(Action eventInvokeAction)
        {
            _sessionEventManager.Enqueue(new SessionEvent(eventInvokeAction));
        }

        #endregion

        #region イベントハンドラ

        /// <summary>
        /// SessionストリームでDisconnectedイベントが発生した場合の処理です。
        /// </summary>
        private void OnTransportDisconnected(object sender, EventArgs e)
        {
            // Status is forced to Disconnected before the event is queued, so anything that reads
            // Status from then on sees the drop.
            EventLogger.LogTrace("GalrinorXamarinSDK", "SessionManagerBase.OnTransportDisconnected()");

            var oldStatus = this.Status;
            this.Status = SessionStatus.Disconnected;

            try
            {
                this.InvokeEvent(() => { this.ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(Models.SessionServerConnectionStatus.Disconnected)); });
            }
            catch (Exception exp)
            {
                EventLogger.LogError("GalrinorXamarinSDK", "ConnectionStatusChangedイベント処理中に予期しないエラー。", exp, false);
            }

            // TalkEnded with reason Etc is reported only when the drop interrupts a live state; a
            // second disconnect, or a drop while already Closed, reports nothing more.
            if ((oldStatus != SessionStatus.Closed) && (oldStatus != SessionStatus.Disconnected))
            {
                try
                {
                    this.InvokeEvent(() =>
                    {
                        this.TalkEnded?.Invoke(
                            this,
                            new TalkEndedEventArgs(
                            _currentTalkId.ToString(),
                            new Messages.O96H() { ReasonCd = Messages.O96H.ReasonCds.Etc }));
                    });
                }
                catch
                {
                }
            }
        }

        private void OnVoiceStatusRecieved(object sender, VoiceStatusRecieveEventArgs e)
        {
            // Only Offhook matters; every other voice status returns here.
            EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnVoiceStatusRecieved {e.ReciveStatus}");

            if (VoiceStatus.Offhook != e.ReciveStatus)
            {
                return;
            }

            // While ringing or accepting only this agent leaves the talk; while Talking or
            // EndCalling the end request covers all participants.
            var sts = this.Status;

            if (sts == SessionStatus.Incomming || sts == SessionStatus.Accepting)
            {
                this.EndTalkByVoiceCall(true);
            }
            else if (sts == SessionStatus.Talking || sts == SessionStatus.EndCalling)
            {
                this.EndTalkByVoiceCall();
            }
        }

        private void EndTalkByVoiceCall(bool onlyMyself = false, O95H_v2_E incomingO95e = null)
        {
            // EndTalk runs inside the queued event, after events already in the queue, not on the
            // thread that called this method.
            EventLogger.LogTrace("GalrinorXamarinSDK", "SessionManagerBase EndTalk By VoiceCall");
            InvokeEvent(() =>
            {
                try
                {
                    this.EndTalk(onlyMyself);
                    // A non-null O95H means a new call arrived while the voice call manager was
                    // busy; MissedCall reports it after this side's talk has been ended.
                    if (incomingO95e != null)
                    {
                        MissedCall?.Invoke(this, new MissedCallEventArgs(incomingO95e));
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("GalrinorXamarinSDK", "SessionManagerBase.EndTalkByVoiceCall Error", ex, false);
                }
            });
        }

        #region 受信ハンドラ

        /// <summary>
        /// TransportからメッセージWebSocket内に受信されたイベントに対しメッセージの内容に応じた処理を行いイベントを発生させます。
        /// </summary>
        private void OnRecieved(object sender, RecieveEventArgs e)
        {
            // Routes by content type in this order: O95H_v2_E, O96H, O95H_X, O9AH; then, for any
            // message, remembers an O95H_v2_E and captures an O9CH response. Status is changed
            // before an event is queued so later messages see the new state.
            EventLogger.LogStartMedhot($"SessionManagerBase.OnRecieved {e.Message.Command:X}");

#pragma warning disable CS0618 // O95H_v2_E は O95H_E と互換性のある O95H の L バージョンです。
            if (e.Message.Content is O95H_v2_E)
            {
                var o95e = (O95H_v2_E)e.Message.Content;

                //通話中の内容によって処理を分ける
                if (o95e.TsuuwaKbn == TsuuwaKbns.Channel)
                {
                    //チャンネル通話で、かつ現在チャンネル通話を発信中の場合に対する受信（相手を待たずに呼出す場合）
                    //着信処理が重なるのを防止するため、発信側は、受信側が応答した際のメッセージを受けとる。
                    if (Status == SessionStatus.Calling && (_callingTsuuwaKbn == TsuuwaKbns.Channel && _callingPeerNo.Contains("#") && _callingPeerNo.Split('#')[0] == o95e.GroupCd.ToString() && _callingPeerNo.Split('#')[1] == o95e.UACCd.ToString()))
                    {
                        // Reached while calling a channel given as group#channel when this O95H
                        // names the same pair, e.g. _callingPeerNo "5#7" with GroupCd 5 and UACCd
                        // 7; it is taken as the answer to this agent's call.
                        EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (1)");
                        // If the voice call manager is not Idle the answer cannot be taken up, so
                        // the call is ended for all participants instead of moving to Accepting.
                        if (this._voiceCallManager.Status != VoiceStatus.Idle)
                        {
                            EndTalkByVoiceCall(onlyMyself: false);
                        }
                        else
                        {
                            // Set before the event is queued so a second matching O95H is not
                            // treated as another answer while the event waits.
                            this.Status = SessionStatus.Accepting;
                            InvokeEvent(() =>
                            {
                                // If a TalkAccepting handler throws, only this agent leaves and
                                // IncomingFailed is queued; the reasons TalkAccepting1, 2 and 3
                                // tell which answer branch failed.
                                try { this.TalkAccepting?.Invoke(this, new TalkAcceptingEventArgs((O95H_v2_E)e.Message.Content)); }
                                catch (Exception exp)
                                {
                                    EventLogger.LogError("GalrinorXamarinSDK", "SessionManagerBase.TalkAcceptingイベント内でエラーが発生しました(1)。", exp, false);
                                    EndTalk(onlyMyself: true);
                                    InvokeEvent(() => this.IncomingFailed?.Invoke(this, new IncomingFailEventArgs(IncomingFailEventArgs.IncomingFailReason.TalkAccepting1)));
                                }
                            });
                        }
                    }
                    //チャンネル発呼に対する折返し通知
                    //応答側の番号が同じで、チャンネルの場合は、発信時のチャンネル番号を応答のroomという認識です。
                    else if (Status == SessionStatus.Calling && (_callingTsuuwaKbn == TsuuwaKbns.Channel && _callingPeerNo == o95e.UACCd.ToString()))
                    {
                        // Reached when the channel was called by its number alone and the O95H
                        // carries that number in UACCd, e.g. _callingPeerNo "7" with UACCd 7;
                        // unlike the group#channel branch, Status becomes Accepting before the
                        // voice check.
                        EventLogger.LogTrace("GalrinorXamarinSDK", "SessionManagerBase.OnRecieved (2)");
                        Status = SessionStatus.Accepting;
                        if (this._voiceCallManager.Status != VoiceStatus.Idle)
                        {
                            EndTalkByVoiceCall(onlyMyself: false);
                        }
                        else
                        {
                            InvokeEvent(() =>
                            {
                                try { this.TalkAccepting?.Invoke(this, new TalkAcceptingEventArgs((O95H_v2_E)e.Message.Content)); }
                                catch (Exception exp)
                                {
                                    EventLogger.LogError("GalrinorXamarinSDK", "SessionManagerBase.TalkAcceptingイベント内でエラーが発生しました(2)。", exp, false);
                                    EndTalk(onlyMyself: true);
                                    InvokeEvent(() => this.IncomingFailed?.Invoke(this, new IncomingFailEventArgs(IncomingFailEventArgs.IncomingFailReason.TalkAccepting2)));
                                }
                            });
                        }
                    }
                    else if (this.CheckReject(o95e.TsuuwaKbn))
                    {
                        // A rejected call type is dropped without any reply and without changing
                        // Status.
                        EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved Reject");
                        //拒否設定時は通知に合わせてO96Hを送信しない
                        //何もせず終了する
                        return;
                    }
                    else
                    {
                        // A new channel call while Talking breaks in: the current talk is closed
                        // locally before the new call can ring.
                        if (this.Status == SessionStatus.Talking)
                        {
                            this.CloseTalk();
                            if (!this.AcceptBreakIn)
                            {
                                return;
                            }
                        }

                        // With the voice call manager busy, this agent leaves alone and the new
                        // call is reported as MissedCall instead of Incoming.
                        if (this._voiceCallManager.Status != VoiceStatus.Idle)
                        {
                            EndTalkByVoiceCall(onlyMyself: true, o95e);
                        }
                        else if (this.Status != SessionStatus.Incomming)
                        {
                            // Only the first O95H while not already Incomming raises Incoming; a
                            // repeat while ringing keeps the same talk id and raises nothing.
                            EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (3)");
                            this.Status = SessionStatus.Incomming;
                            this._currentTalkId = Guid.NewGuid();
                            InvokeEvent(() =>
                            {
                                try { this.Incoming?.Invoke(this, new IncomingEventArgs(this._currentTalkId.ToString(), (O95H_v2_E)e.Message.Content)); }
                                catch (Exception exp)
                                {
                                    EventLogger.LogError("GalrinorXamarinSDK", "SessionManagerBase.Incomingイベント内でエラーが発生しました(1)。", exp, false);
                                    EndTalk(onlyMyself: true);
                                    InvokeEvent(() => this.IncomingFailed?.Invoke(this, new IncomingFailEventArgs(IncomingFailEventArgs.IncomingFailReason.Incomming1)));
                                }
                            });
                        }
                    }
                }
                else
                {
                    //自端末からの発呼に対する応答
                    if (o95e.UACCd == _userAgentCd)
                    {
                        // An O95H carrying this agent's own code counts only while Calling; in any
                        // other state it is ignored.
                        if (this.Status == SessionStatus.Calling)
                        {
                            EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (4)");
                            if (this._voiceCallManager.Status != VoiceStatus.Idle)
                            {
                                EndTalkByVoiceCall(onlyMyself: false);
                            }
                            else
                            {
                                this.Status = SessionStatus.Accepting;
                                InvokeEvent(() =>
                                {
                                    try { this.TalkAccepting?.Invoke(this, new TalkAcceptingEventArgs((O95H_v2_E)e.Message.Content)); }
                                    catch (Exception exp)
                                    {
                                        EventLogger.LogError("GalrinorXamarinSDK", "SessionManagerBase.TalkAcceptingイベント内でエラーが発生しました(2)。", exp, false);
                                        EndTalk(onlyMyself: true);
                                        InvokeEvent(() => this.IncomingFailed?.Invoke(this, new IncomingFailEventArgs(IncomingFailEventArgs.IncomingFailReason.TalkAccepting3)));
                                    }
                                });
                            }
                        }
                    }
                    else
                    {
                        // Rejection is checked before the request flag and the duplicate check, so
                        // a rejected type is dropped even while a reject request is pending.
                        if (this.CheckReject(o95e.TsuuwaKbn))
                        {
                            EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved Reject");
                            //拒否設定時は通知に合わせてO96Hを送信しない
                            //何もせず終了する
                            return;
                        }
                        else if (this._isRejectRequesting)
                        {
                            EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved RejectRequesting");
                            return;
                        }
                        //着信中・通話中に同じ電話番号のO95Hを重ねて受け取らないようにする
                        else if (_lastReceivedO95H != null && _lastReceivedO95H.TsuuwaKbn == TsuuwaKbns.Pstn && o95e.TsuuwaKbn == TsuuwaKbns.Pstn && _lastReceivedO95H.TelNo == o95e.TelNo
                            && (this.Status == SessionStatus.Incomming || this.Status == SessionStatus.Talking))
                        {
                            // Example: while ringing from a Pstn number, a second Pstn O95H with
                            // the same TelNo is only logged, so no second Incoming is raised and
                            // the talk id stays the same.
                            EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (5)");
                        }
                        else
                        {
                            // Same break-in rule as the channel path: a live talk is closed, then
                            // the new call rings only if AcceptBreakIn allows it.
                            if (this.Status == SessionStatus.Talking)
                            {
                                this.CloseTalk();
                                if (!this.AcceptBreakIn)
                                {
                                    return;
                                }
                            }

                            if (this._voiceCallManager.Status != VoiceStatus.Idle)
                            {
                                EndTalkByVoiceCall(onlyMyself: true, o95e);
                            }
                            else if (this.Status != SessionStatus.Incomming)
                            {
                                // Non-channel incoming call from another agent; the new talk id is
                                // set before the event is queued so Incoming carries it.
                                EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (6)");
                                this.Status = SessionStatus.Incomming;
                                this._currentTalkId = Guid.NewGuid();
                                InvokeEvent(() =>
                                {
                                    try { this.Incoming?.Invoke(this, new IncomingEventArgs(this._currentTalkId.ToString(), (O95H_v2_E)e.Message.Content)); }
                                    catch (Exception exp)
                                    {
                                        EventLogger.LogError("GalrinorXamarinSDK", "SessionManagerBase.Incomingイベント内でエラーが発生しました(3)。", exp, false);
                                        EndTalk(onlyMyself: true);
                                        InvokeEvent(() => this.IncomingFailed?.Invoke(this, new IncomingFailEventArgs(IncomingFailEventArgs.IncomingFailReason.Incomming2)));
                                    }
                                });
                            }
                        }
                    }
                }
            }
            else if (e.Message.Content is O96H)
            {
                // A call that is still ringing (an individual or a phone call the caller gave up)
                // must end from the Incomming state as well. The plain O96H handler would leave that
                // state unchanged.
                if (this.Status == SessionStatus.Incomming)
                {
                    EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (8)");
                    this.EndTalk050((O96H)e.Message.Content);
                }
                else
                {
                    // Other states go to EndTalk(O96H), which always sends O26H but moves to
                    // Closed only from Talking or EndCalling.
                    EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (7)");
                    this.EndTalk((O96H)e.Message.Content);
                }
            }
            else if (e.Message.Content is O95H_X)
            {
                // EndTalk(O95H_X) acts only while Calling, turning the message into CallFailed
                // with its reason code.
                EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (9)");
                this.EndTalk((O95H_X)e.Message.Content);
            }
            else if (e.Message.Content is O9AH)
            {
                // Stamped before any branch can return, so the status poll sees every O9AH as a
                // reply.
                _lastO9AReceivedTime = SystemDT.Now.Invoke();

                var o9ah = (O9AH)e.Message.Content;
                // Any O9AH while not Talking stops the running poll, which is how a poll from
                // CheckTalkSession outside a talk ends once the server answers.
                if (Status != SessionStatus.Talking && _tsuuwaChuPollingCts != null)
                {
                    if (_tsuuwaChuPollingCts.Token.CanBeCanceled)
                    {
                        _tsuuwaChuPollingCts.Cancel();
                    }
                }

                // NotConnect ends the talk only from Talking; in any other state it does nothing
                // further.
                if (o9ah.TsuuwaStatus == TsuuwaStatus.NotConnect)
                {
                    EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.OnRecieved (10)");
                    if (this.Status == SessionStatus.Talking)
                    {
                        this.EndTalk((O9AH)e.Message.Content);
                    }
                }
                else if (o9ah.TsuuwaStatus == TsuuwaStatus.Connected && Status == SessionStatus.Closed)
                {
                    //直前の着信と一致しない通話状態通知は無視し、不測の着信を防止する。
                    if (_lastReceivedO95H == null || _lastReceivedO95H.TsuuwaKbn != o9ah.Tsuuwa.TsuuwaKbn || (o9ah.Tsuuwa.TsuuwaKbn != TsuuwaKbns.Channel && _lastReceivedO95H.GroupCd != ((o9ah.Tsuuwa.GroupIDs.Count > 0) ? o9ah.Tsuuwa.GroupIDs[0] : 0)) || (o9ah.Tsuuwa.TsuuwaKbn != TsuuwaKbns.Channel && _lastReceivedO95H.UACCd != o9ah.Tsuuwa.SrcUaCd) || (o9ah.Tsuuwa.TsuuwaKbn == TsuuwaKbns.Channel && _lastReceivedO95H.UACCd != o9ah.Tsuuwa.ChannelNo) || _lastReceivedO95H.VoipRelayServerForTCP.Address != o9ah.Setsuzokusaki.VoipRelayServer.Address.ToString() || _lastReceivedO95H.VoipRelayServerForTCP.Port != o9ah.Setsuzokusaki.VoipRelayServer.Port)
                    {
                        // A Connected O9AH while Closed counts as a drop-in only if it matches the
                        // last O95H on call type, group (first GroupIDs entry, or 0 if empty),
                        // source agent (channel number for Channel calls) and relay address and
                        // port; e.g. last O95H Kobetsu from agent 20 in group 3 matches an O9AH
                        // with SrcUaCd 20, GroupIDs [3] and the same relay.
                        EventLogger.LogTrace("GalrinorXamarinSDK", "SessionManagerBase Other Session");
                        return;
                    }
                    else if (CheckReject(o9ah.Tsuuwa.TsuuwaKbn))
                    {
                        EventLogger.LogTrace("GalrinorXamarinSDK", "SessionManagerBase Reject");
                        return;
                    }
                    else
                    {
                        if (this._voiceCallManager.Status != VoiceStatus.Idle)
                        {
                            // With the voice call manager busy, the stored O95H is reported as a
                            // missed call instead of raising DropIn.
                            EndTalkByVoiceCall(onlyMyself: true, _lastReceivedO95H);
                        }
                        else
                        {
                            // The drop-in rings like a normal incoming call: Status Incomming and
                            // a fresh talk id before DropIn is queued.
                            this.Status = SessionStatus.Incomming;
                            this._currentTalkId = Guid.NewGuid();
                            InvokeEvent(() =>
                            {
                                try { this.DropIn?.Invoke(this, new DropInEventArgs(this._currentTalkId.ToString(), (O9AH)e.Message.Content)); }
                                catch (Exception exp)
                                {
                                    EventLogger.LogError("GalrinorXamarinSDK", "SessionManagerBase.DropInイベント内でエラーが発生しました(3)。", exp, false);
                                    EndTalk(onlyMyself: true);
                                    InvokeEvent(() => this.IncomingFailed?.Invoke(this, new IncomingFailEventArgs(IncomingFailEventArgs.IncomingFailReason.Incomming2)));
                                }
                            });
                        }
                    }
                }
            }
#pragma warning restore CS0618

#pragma warning disable CS0618 // O95H_v2_E は O95H_E と互換性のある O95H の L バージョンです。
            // Stored only after routing, so the checks above compared against the previous O95H
            // rather than this one.
            if (e.Message.Content is O95H_v2_E)
            {
                _lastReceivedO95H = (O95H_v2_E)e.Message.Content;
            }
#pragma warning restore CS0618
            if (e.Message.Content is O9CH)
            {
                var o9ch = (O9CH)e.Message.Content;
                // Any O9CH fills the slot, whether or not a reject request is waiting;
                // SendRejectRequest clears the slot before it sends.
                this._rejectResponseExt = o9ch.ExtFirst;
            }

            EventLogger.LogEndMedhot($"SessionManagerBase.OnRecieved {e.Message.Command:X}");
        }

        #endregion

        #endregion

        #region パブリックメソッド

        #region 着信

        /// <summary>
        /// 着信を受けました。通話を開始します。
        /// </summary>
        /// <param name="o95">着信メッセージ</param>
        /// <param name="localEndPoint">ローカルエンドポイント</param>
        public void Accept(O95H_v2_E o95, Net.IPEndPoint localEndPoint)
        {
            // Accept does nothing once the session is Closed, e.g. after Reject or after the
            // caller hung up.
            if (Status == SessionStatus.Closed)
            {
                return;
            }

            EventLogger.LogStartMedhot("SessionManagerBase.Accept");
            // Held so that EndTalk cannot set EndCalling between the O25H send and the move to
            // Talking.
            lock (this._endTalkSync)
            {
                // O25H with the local VoIP address and port is sent only when the O95H asks for a
                // return; StartTalking runs either way.
                if (o95.IsRequireReturn)
                {
                    O25H_E o25 = new O25H_E
                    {
                        UaCd = this._userAgentCd,
                        VoipLocalIP = localEndPoint.Address,
                        VoipLocalPort = localEndPoint.Port
                    };
                    this._transport.Send(new McMessage(MessageCodes.O25H_V2_E, this._userAgentType, o25));
                }
                //応答側の通話が始まったら通話確立としたいため仮に通話中としておく
                this.StartTalking(o95);
            }
            EventLogger.LogEndMedhot("SessionManagerBase.Accept");
        }

        /// <summary>
        /// Acceptメッセージを送信。<br/>
        /// Android 13で電波レベルが切り替った場合にVoIP着信ができなくなる現象に対する<br/>
        /// 対応で、ネットワーク更新検知を元にAcceptメッセージを再送信。
        /// </summary>
        /// <param name="localEndPoint"></param>
        public void ResetVoipEndpoint(Net.IPEndPoint localEndPoint)
        {
            // Sends the local endpoint again whatever Status is, under the same lock as Accept.
            lock (this._endTalkSync)
            {
                O25H_E o25 = new O25H_E
                {
                    UaCd = this._userAgentCd,
                    VoipLocalIP = localEndPoint.Address,
                    VoipLocalPort = localEndPoint.Port
                };
                this._transport.Send(new McMessage(MessageCodes.O25H_V2_E, this._userAgentType, o25));
            }
        }

        /// <summary>
        /// 着信を拒否しました。セッションを終了します。
        /// </summary>
        /// <param name="o95">着信メッセージ</param>
        public void Reject(O95H_v2_E o95)
        {
            // Sends no message; it only sets Status to Closed unless it already is.
            if (Status == SessionStatus.Closed)
            {
                return;
            }

            EventLogger.LogStartMedhot("SessionManagerBase.Reject");
            Status = SessionStatus.Closed;
            EventLogger.LogEndMedhot("SessionManagerBase.Reject");
        }

        #endregion

        #region 発信

        /// <summary>
        /// 通話を発呼します。
        /// </summary>
        /// <param name="peer">通話宛先</param>
        public void Call(Peer peer)
        {
            EventLogger.LogStartMedhot("SessionManagerBase.Call");

            // The talk id is replaced before the status check, so even a refused call changes
            // _currentTalkId.
            this._currentTalkId = Guid.NewGuid();

            // A call can start only from Closed; any other state throws after logging.
            if (Status != SessionStatus.Closed)
            {
                PMonLog.CallFailed($"SessionManagerBase.Call 現在のスタータスが[{Status}]のため呼び出しは行なえません。");
                throw new InvalidOperationException($"SessionManagerBase.Call 現在のスタータスが[{Status}]のため呼び出しは行なえません。");
            }

            // oldStatus is always Closed here, so a failure in CallMain returns Status to Closed
            // and rethrows; the Calling event is already queued by then.
            var oldStatus = Status;
            try
            {
                Status = SessionStatus.Calling;

                this.InvokeEvent(() =>
                {
                    this.Calling?.Invoke(this, new CallingEventArgs(
                        this._currentTalkId.ToString(),
                        peer));
                });

                int waitTime;
                this.CallMain(peer, out waitTime);

                // Starts a watcher that ends the call if Status is still Calling after waitTime
                // milliseconds.
                this.EndTalkIfNoResponseAsync(SessionStatus.Calling, waitTime);
            }
            catch
            {
                Status = oldStatus;

                throw;
            }

            EventLogger.LogEndMedhot("SessionManagerBase.Call");
        }

        private void CallMain(Peer peer, out int waitTime)
        {
            // Builds an O15H for the peer's mode, sends it, and records the call type and target
            // so OnRecieved and StartTalking can match the answer; waitTime starts at WaitTimeout
            // and only Tel mode changes it.
            waitTime = this.WaitTimeout;

            if (peer.Mode == TsuuwaModes.Operator)
            {
                O15H o15 = new O15H
                {
                    TsuuwaKbn = TsuuwaKbns.Haishashitsu,
                    UaCd = _userAgentCd,
                    IsCompulsion = peer.IsCompulsion
                };

                this._transport.Send(new McMessage(MessageCodes.O15H_V2_E, _userAgentType, o15));
                // Group-less call types keep no target number, so their answers are matched only
                // by this agent's own code in UACCd.
                this._callingPeerNo = string.Empty;
                this._callingPeerNos = new List<string>();
                this._callingTsuuwaKbn = TsuuwaKbns.Haishashitsu;
            }
            else if (peer.Mode == TsuuwaModes.OperatorAll)
            {
                O15H o15 = new O15H
                {
                    TsuuwaKbn = TsuuwaKbns.HaishashitsuAll,
                    UaCd = _userAgentCd,
                    IsCompulsion = peer.IsCompulsion
                };

                this._transport.Send(new McMessage(MessageCodes.O15H_V2_E, _userAgentType, o15));
                _callingPeerNo = string.Empty;
                _callingPeerNos = new List<string>();
                _callingTsuuwaKbn = TsuuwaKbns.HaishashitsuAll;
            }
            else if (peer.Mode == TsuuwaModes.Around)
            {
                O15H o15 = new O15H
                {
                    TsuuwaKbn = TsuuwaKbns.Moyori,
                    UaCd = _userAgentCd,
                    IsCompulsion = peer.IsCompulsion
                };

                this._transport.Send(new McMessage(MessageCodes.O15H_V2_E, _userAgentType, o15));
                this._callingPeerNo = string.Empty;
                this._callingPeerNos = new List<string>();
                this._callingTsuuwaKbn = TsuuwaKbns.Moyori;
            }
            else if (peer.Mode == TsuuwaModes.Monitoring)
            {
                O15H o15 = new O15H
                {
                    TsuuwaKbn = TsuuwaKbns.Monitoring
                };

                // Convert.ToUInt16 throws on non-numeric text or values above 65535, e.g. "70000"
                // gives an OverflowException that reaches Call, which restores Closed.
                var no = Convert.ToUInt16(peer.No);
                o15.UasCds = new int[] { no };

                o15.UaCd = _userAgentCd;
                o15.MonitoringSec = peer.MonitoringSec;
                o15.IsCompulsion = peer.IsCompulsion;
                o15.ExceptJissha = false;

                this._transport.Send(new McMessage(MessageCodes.O15H_V2_E, _userAgentType, o15));
                _callingPeerNo = no.ToString();
                _callingPeerNos = new List<string>();
                _callingTsuuwaKbn = TsuuwaKbns.Monitoring;
            }
            else if (peer.Mode == TsuuwaModes.Tel)
            {
                O15H_PSTN o15 = new O15H_PSTN
                {
                    TsuuwaKbn = TsuuwaKbns.Pstn,
                    UaCd = _userAgentCd
                };

                o15.SetTelNo(peer.No);

                this._transport.Send(new McMessage(MessageCodes.O15H_V2_E, _userAgentType, o15));
                // Tel calls wait 35 seconds for an answer instead of WaitTimeout.
                waitTime = 35 * 1000;
                _callingPeerNo = peer.No;
                _callingPeerNos = new List<string>();
                _callingTsuuwaKbn = o15.TsuuwaKbn;
            }
            else
            {
                // Modes without their own branch map to a call type here; any unlisted mode
                // becomes Kobetsu, and DtmfGroup and Simultaneous are sent as Group.
                O15H o15 = new O15H();

                switch (peer.Mode)
                {
                    case TsuuwaModes.Eighousho:
                        o15.TsuuwaKbn = TsuuwaKbns.Eigyousho;
                        break;
                    case TsuuwaModes.Channel:
                        o15.TsuuwaKbn = TsuuwaKbns.Channel;
                        break;
                    case TsuuwaModes.Group:
                        o15.TsuuwaKbn = TsuuwaKbns.Group;
                        break;
                    case TsuuwaModes.ExtChannel:
                        o15.TsuuwaKbn = TsuuwaKbns.Channel;
                        o15.IsExChannel = true;
                        o15.ChannelNos = new Channel[] { peer.Channel };
                        break;
                    case TsuuwaModes.DtmfGroup:
                    case TsuuwaModes.Simultaneous:
                        o15.TsuuwaKbn = TsuuwaKbns.Group;
                        break;
                    default:
                        o15.TsuuwaKbn = TsuuwaKbns.Kobetsu;
                        break;
                }

                o15.IsCompulsion = peer.IsCompulsion;
                o15.ExceptJissha = false;

                if (peer.Mode != TsuuwaModes.ExtChannel)
                {
                    var intNo = new List<int>();
                    // With no Nos the single No is used, otherwise every entry of Nos; e.g. Nos
                    // ["4","9"] gives UasCds [4, 9] and _callingPeerNo "4".
                    if (peer.Nos.Count < 1)
                    {
                        var no = Convert.ToUInt16(peer.No);
                        intNo.Add(no);
                    }
                    else
                    {
                        foreach (var n in peer.Nos)
                        {
                            var no = Convert.ToUInt16(n);
                            intNo.Add(no);
                        }
                    }
                    o15.UasCds = intNo.ToArray();

                    o15.UaCd = _userAgentCd;

                    this._transport.Send(new McMessage(MessageCodes.O15H_V2_E, _userAgentType, o15));
                    this._callingPeerNo = intNo[0].ToString();
                    // Keeps a reference to the peer's own list, not a copy.
                    _callingPeerNos = peer.Nos;
                    _callingTsuuwaKbn = o15.TsuuwaKbn;
                }
                else
                {
                    // ExtChannel sends its target only in ChannelNos, without UasCds, and keeps
                    // peer.No as given for the answer checks.
                    o15.UaCd = _userAgentCd;

                    this._transport.Send(new McMessage(MessageCodes.O15H_V2_E, _userAgentType, o15));
                    this._callingPeerNo = peer.No;
                    _callingPeerNos = new List<string>();
                    _callingTsuuwaKbn = o15.TsuuwaKbn;
                }
            }

        }
        #endregion

        /// <summary>
        /// （受信側又は発信側から）終話要求です。
        /// </summary>
        private void EndTalk(O95H_X o95X)
        {
            EventLogger.LogStartMedhot("SessionManagerBase.EndTalk(O95H_X)");
            // Only a call still in Calling is failed; in other states the message just stops the
            // poll.
            var oldStatus = Status;

            if (_tsuuwaChuPollingCts != null)
            {
                if (_tsuuwaChuPollingCts.Token.CanBeCanceled)
                {
                    _tsuuwaChuPollingCts.Cancel();
                }
            }
            if (oldStatus == SessionStatus.Calling)
            {
                Status = SessionStatus.Closed;

                InvokeEvent(() =>
                {
                    this.CallFailed?.Invoke(
                    this,
                    new CallFailEventArgs(
                        _currentTalkId.ToString(),
                        o95X.ReasonCd));
                });
            }
            EventLogger.LogEndMedhot("SessionManagerBase.EndTalk(O95H_X)");
        }

        /// <summary>
        /// （受話側又は発呼側から）終話要求です。
        /// </summary>
        private void EndTalk(O96H o96)
        {
            EventLogger.LogStartMedhot("SessionManagerBase.EndTalk(O96H)");
            // Order matters: EndCalling is queued first, the poll is cancelled, O26H is always
            // sent, and only Talking or EndCalling then moves to Closed with TalkEnded.
            var oldStatus = Status;

            if (oldStatus == SessionStatus.Talking || oldStatus == SessionStatus.EndCalling)
            {
                InvokeEvent(() =>
                {
                    this.EndCalling?.Invoke(
                    this,
                    new EndCallingEventArgs(
                        _currentTalkId.ToString()));
                });
            }
            else
            {
                EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.EndTalk(O96H) <skip EndCalling Invoke> status={oldStatus}");
            }

            if (_tsuuwaChuPollingCts != null)
            {
                if (_tsuuwaChuPollingCts.Token.CanBeCanceled)
                {
                    _tsuuwaChuPollingCts.Cancel();
                }
            }

            var o26 = new O26H
            {
                UaCd = _userAgentCd
            };

            this._transport.Send(new McMessage(MessageCodes.O26H_E, _userAgentType, o26));

            if (oldStatus == SessionStatus.Talking || oldStatus == SessionStatus.EndCalling)
            {
                Status = SessionStatus.Closed;

                InvokeEvent(() =>
                {
                    this.TalkEnded?.Invoke(
                    this,
                    new TalkEndedEventArgs(
                        _currentTalkId.ToString(),
                        o96));
                });
            }

            EventLogger.LogEndMedhot("SessionManagerBase.EndTalk(O96H)");
        }

        private void EndTalk050(O96H o96)
        {
            EventLogger.LogStartMedhot("SessionManagerBase.EndTalk050");
            // Same steps as EndTalk(O96H) except that no EndCalling event is queued and Incomming
            // also moves to Closed.
            var oldStatus = Status;

            if (_tsuuwaChuPollingCts != null)
            {
                if (_tsuuwaChuPollingCts.Token.CanBeCanceled)
                {
                    _tsuuwaChuPollingCts.Cancel();
                }
            }

            var o26 = new O26H
            {
                UaCd = _userAgentCd
            };
            this._transport.Send(new McMessage(MessageCodes.O26H_E, _userAgentType, o26));

            // Unlike EndTalk(O96H), Incomming also moves to Closed, so an unanswered call that
            // the far end hangs up clears the ringing state.
            if (
                    oldStatus == SessionStatus.Talking ||
                    oldStatus == SessionStatus.EndCalling ||
                    oldStatus == SessionStatus.Incomming
                )
            {
                Status = SessionStatus.Closed;

                InvokeEvent(() =>
                {
                    this.TalkEnded?.Invoke(
                    this,
                    new TalkEndedEventArgs(
                        _currentTalkId.ToString(),
                        o96));
                });
            }

            EventLogger.LogEndMedhot("SessionManagerBase.EndTalk050");
        }

        /// <summary>
        /// （受話側又は発呼側から）終話要求です。
        /// </summary>
        private void EndTalk(O9AH o9ah)
        {
            EventLogger.LogStartMedhot("SessionManagerBase.EndTalk(O9AH)");
            // Sends O26H in every state, but reports TalkEnded, with no O96H attached, only from
            // Talking or EndCalling.
            var oldStatus = Status;

            if (_tsuuwaChuPollingCts != null)
            {
                if (_tsuuwaChuPollingCts.Token.CanBeCanceled)
                {
                    _tsuuwaChuPollingCts.Cancel();
                }
            }

            var o26 = new O26H
            {
                UaCd = _userAgentCd
            };
            this._transport.Send(new McMessage(MessageCodes.O26H_E, _userAgentType, o26));

            if (oldStatus == SessionStatus.Talking || oldStatus == SessionStatus.EndCalling)
            {
                Status = SessionStatus.Closed;

                InvokeEvent(() =>
                {
                    this.TalkEnded?.Invoke(
                        this,
                        new TalkEndedEventArgs(
                            _currentTalkId.ToString(),
                            null));
                });
            }

            EventLogger.LogEndMedhot("SessionManagerBase.EndTalk(O9AH)");
        }

        /// <summary>
        /// 通話を（通話を開始した側が）終了します。
        /// </summary>
        public void CloseTalk()
        {
            EventLogger.LogStartMedhot("SessionManagerBase.CloseTalk()");
            // Sends no message and leaves the poll token alone; from Talking or EndCalling it
            // queues EndCalling, then sets Closed and queues TalkClosed.
            var oldStatus = Status;

            if (oldStatus == SessionStatus.Talking || oldStatus == SessionStatus.EndCalling)
            {
                InvokeEvent(() =>
                {
                    this.EndCalling?.Invoke(
                    this,
                    new EndCallingEventArgs(
                        _currentTalkId.ToString()));
                });
            }
            else
            {
                EventLogger.LogTrace("GalrinorXamarinSDK", $"SessionManagerBase.CloseTalk <skip EndCalling Invoke> status={oldStatus}");
            }

            if (oldStatus == SessionStatus.Talking || oldStatus == SessionStatus.EndCalling)
            {
                Status = SessionStatus.Closed;

                InvokeEvent(() =>
                {
                    this.TalkClosed?.Invoke(
                    this,
                    new TalkEndedEventArgs(
                        _currentTalkId.ToString(),
                        null));
                });
            }
            EventLogger.LogEndMedhot("SessionManagerBase.CloseTalk()");
        }

        /// <summary>
        /// 通話を（通話を開始した側が）終了します。
        /// </summary>
        public void EndTalk(bool onlyMyself = false)
        {
            // The first check avoids taking the lock when ending is already under way; the second,
            // under the lock, covers a caller that won the race.
            EventLogger.LogStartMedhot("SessionManagerBase.EndTalk()");
            //2重送信防止
            if (Status == SessionStatus.EndCalling || Status == SessionStatus.Closed)
            {
                return;
            }

            lock (this._endTalkSync)
            {
                if (Status == SessionStatus.EndCalling || Status == SessionStatus.Closed)
                {
                    return;
                }

                // EndCalling is set before the request goes out: the server's O96H may be handled
                // on the receive thread before Send returns, and closes the talk from EndCalling.
                var oldStatus = Status;
                Status = SessionStatus.EndCalling;
                //XamarinAndroidでほぼ瞬断で通信を切断した場合、サーバから応答メッセージが受信できないため、
                //一定時間後に強制的に通話を終了する。
                this.EndTalkIfNoResponseAsync(SessionStatus.EndCalling, 2 * 1000);

                // A call not yet answered is cancelled with O16H; anything later sends O17H.
                if (oldStatus == SessionStatus.Calling)
                {
                    var o16 = new O16H
                    {
                        UaCd = _userAgentCd
                    };

                    this._transport.Send(new McMessage(MessageCodes.O16H_E, _userAgentType, o16));
                }
                else
                {
                    var o17 = new O17H
                    {
                        UaCd = _userAgentCd
                    };
                    // Ending for all uses ParticipatingTaskDes with terminal 0; ending for this
                    // agent alone uses Kobetsu with its own code.
                    if (!onlyMyself)
                    {
                        o17.TsuuwaControlKbn = TsuuwaControlKbns.ParticipatingTaskDes;
                        o17.ControlTerminalNo = 0;
                    }
                    else
                    {
                        o17.TsuuwaControlKbn = TsuuwaControlKbns.Kobetsu;
                        o17.ControlTerminalNo = _userAgentCd;
                    }
                    
                    this._transport.Send(new McMessage(MessageCodes.O17H_E, _userAgentType, o17));
                }
            }

            EventLogger.LogEndMedhot("SessionManagerBase.EndTalk()");
        }

        /// <summary>
        /// ユーザーエージェントCDを変更します。
        /// </summary>
        public void ChangeUserAgentCd(ushort newCd)
        {
            // The new code is used from the next message sent; the transport is closed right
            // after.
            _userAgentCd = newCd;
            _transport.Close();
        }

        /// <summary>
        /// 拒否設定を行う
        /// </summary>
        public void SetRejectList(List<TsuuwaKbns> rejectList)
        {
            // Stores the caller's list itself, not a copy; null is allowed and CheckReject then
            // rejects nothing.
            lock (_rejectListLockObj)
            {
                this._rejectList = rejectList;
            }
        }

        /// <summary>
        /// 拒否設定を取得する
        /// </summary>
        public List<TsuuwaKbns> GetRejectList()
        {
            // Returns the stored list itself, so changes made by the caller affect CheckReject.
            return this._rejectList;
        }

        /// <summary>
        /// 案件受信時に拒否設定になっているかをチェック
        /// </summary>
        public bool CheckReject(TsuuwaKbns TsuuwaKbn)
        {
            // Reads _rejectList without taking _rejectListLockObj; returns true only for a
            // non-null list that contains the given type.
            if (_rejectList != null)
            {
                if (_rejectList.Contains(TsuuwaKbn))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion


        #region 非パブリック:ヘルパーメソッド

        /// <summary>
        /// 指定したIPアドレスがプライベートIPアドレスかどうかを判定します。
        /// </summary>
        /// <param name="ip">判定対象のIPアドレス</param>
        protected bool IsPrivateIp(string ip)
        {
            return ip.StartsWith("192.") || ip.StartsWith("172.") || ip.StartsWith("10.");
        }

        /// <summary>
        /// 自身のインターネットアドレスを返します。
        /// </summary>
        protected string GetMyAddress()
        {
            // A new DeviceInfo is created on each call.
            DeviceInfo deviceInfo = new DeviceInfo();
            return deviceInfo.GetIpAddress();
        }

        /// <summary>
        /// Lets subclasses raise these events through the same queue as the rest.
        /// </summary>
        protected virtual void RaiseConnectionStatusChanged(ConnectionStatusChangedEventArgs e)
        {
            this.InvokeEvent(() => { this.ConnectionStatusChanged?.Invoke(this, e); });
        }

        protected virtual void RaiseSessionServerChanged(SessionServerChangedEventArgs e)
        {
            this.InvokeEvent(() => { this.SessionServerChanged?.Invoke(this, e); });
        }

        #endregion

        #region タイムアウト

        /// <summary>
        /// 通話がぶら下がっていた場合の終了処理です。
        /// </summary>
        private void EndTalkIfNoResponseAsync(SessionStatus curStatus, int waitTime)
        {
            // Polls every 100 ms on a separate task while Status equals curStatus; if Status
            // changes first the loop just ends. After the deadline, Calling is cancelled for all
            // participants and any other state is ended with an Etc O96H.
            var timeout = SystemDT.Now.Invoke().AddMilliseconds(waitTime);

            Task.Factory.StartNew(() =>
            {
                while (this.Status == curStatus)
                {
                    if (SystemDT.Now.Invoke() > timeout)
                    {
                        EventLogger.LogTrace("GalrinorXamarinSDK", "SessionManagerBase Timeout");

                        if (this.Status == SessionStatus.Calling)
                        {
                            PMonLog.SendTimeOut("SessionManagerBase Calling", waitTime);
                            this.EndTalk(onlyMyself: false);
                            break;
                        }
                        //ぶら下がり通話が残っていた可能性があるので強制的に終了する
                        this.EndTalk(new O96H() { ReasonCd = O96H.ReasonCds.Etc });
                        break;
                    }
                    // Blocks the task's thread 100 ms between checks.
                    Task.Delay(100).Wait();
                }
            });
        }

        #endregion

        #region 開始

        /// <summary>
        /// 応答が来たら通話を開始します。
        /// </summary>
        private void StartTalking(O95H_v2_E o95e)
        {
            // A second answer while already Talking changes nothing, so TalkStarted and the poll
            // start only once per talk.
            if (this.Status == SessionStatus.Talking)
            {
                return;
            }

            // Set before the Peer is built; for an unsupported call type the method returns below
            // with Status left at Talking and no event or poll.
            this.Status = SessionStatus.Talking;

            Peer peer = null;
            switch (o95e.TsuuwaKbn)
            {
                case TsuuwaKbns.Kobetsu:
                    if (o95e.UACCd == _userAgentCd)
                    {
                        // For this agent's own call, one or no recorded targets rebuild the Peer
                        // from _callingPeerNo; e.g. Nos ["4","9"] rebuild it from the list.
                        if (_callingPeerNos.Count < 2)
                        {
                            peer = new Peer(_callingPeerNo)
                            {
                                Mode = TsuuwaModes.Personal
                            };
                        }
                        else
                        {
                            peer = new Peer(_callingPeerNos)
                            {
                                Mode = TsuuwaModes.Personal
                            };
                        }
                    }
                    else
                    {
                        peer = new Peer(o95e.UACCd.ToString())
                        {
                            Mode = TsuuwaModes.Personal
                        };
                    }
                    break;
                case TsuuwaKbns.Eigyousho:
                    peer = new Peer(o95e.GroupCd.ToString())
                    {
                        Mode = TsuuwaModes.Eighousho
                    };
                    break;
                case TsuuwaKbns.Channel:
                    // For Channel, the group comes from GroupCd and the channel number from UACCd.
                    string groupCd = o95e.GroupCd.ToString();
                    string chNo = o95e.UACCd.ToString();
                    peer = new Peer(o95e.UACCd.ToString())
                    {
                        Mode = TsuuwaModes.ExtChannel,
                        Channel = new Channel()
                        {
                            GroupCd = groupCd,
                            ChannelNo = chNo
                        }
                    };
                    break;
                case TsuuwaKbns.Pstn:
                    peer = new Peer(o95e.TelNo)
                    {
                        Mode = TsuuwaModes.Tel
                    };
                    break;
                case TsuuwaKbns.Haishashitsu:
                    peer = new Peer(string.Empty)
                    {
                        Mode = TsuuwaModes.Operator
                    };
                    break;
                case TsuuwaKbns.HaishashitsuAll:
                    peer = new Peer(string.Empty)
                    {
                        Mode = TsuuwaModes.OperatorAll
                    };
                    break;
                case TsuuwaKbns.Moyori:
                    peer = new Peer(string.Empty)
                    {
                        Mode = TsuuwaModes.Around
                    };
                    break;
                case TsuuwaKbns.Group:
                    peer = new Peer(o95e.GroupCd.ToString())
                    {
                        Mode = TsuuwaModes.Group
                    };
                    break;
                case TsuuwaKbns.Monitoring:
                    // For this agent's own monitoring call the Peer uses the recorded target;
                    // otherwise it uses the sender's code.
                    peer = (o95e.UACCd == _userAgentCd) ? new Peer(_callingPeerNo)
                    {
                        Mode = TsuuwaModes.Monitoring
                    } : new Peer(o95e.UACCd.ToString())
                    {
                        Mode = TsuuwaModes.Monitoring
                    };
                    break;
                default:
                    EventLogger.LogWarn("GalrinorXamarinSDK", "対応していない通話区分です。Plugin.Galrinor.UserAgents.Legacy.Signaling.SessionManagerBase.OnRecieved");
                    return;
            }

            // FromNo is always the O95H's UACCd, even when this agent made the call.
            peer.IsCompulsion = o95e.IsCompulsion;
            peer.FromNo = o95e.UACCd.ToString();

            try
            {
                InvokeEvent(() =>
                {
                    try
                    {
                        // A 16-byte CryptVector becomes a Guid, the size the Guid byte constructor
                        // takes; any other length passes null.
                        this.TalkStarted?.Invoke(
                    this,
                    new TalkStartedEventArgs(
                        _currentTalkId.ToString(),
                        peer,
                        o95e.UACCd,
                        o95e.CryptVector.Length == 16 ? new Guid(o95e.CryptVector) : (Guid?)null,
                        o95e.IsSpeechToTextEnabled));
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", "予期しないエラー。Plugin.Galrinor.UserAgents.Legacy.Signaling.SessionManagerBase.StartTalking Call TalkStarted", ex, false);
                    }
                });
            }
            catch (Exception e)
            {
                EventLogger.LogError("GalrinorXamarinSDK", "予期しないエラー。Plugin.Galrinor.UserAgents.Legacy.Signaling.SessionManagerBase.StartTalking", e, false);
            }

            // Any running poll is cancelled before a fresh source is made, so only the new talk's
            // poll stays alive.
            if (_tsuuwaChuPollingCts != null)
            {
                if (_tsuuwaChuPollingCts.Token.CanBeCanceled)
                {
                    _tsuuwaChuPollingCts.Cancel();
                }
            }
            // Non-Pstn talks are polled for status for up to 180 seconds; Pstn talks instead get a
            // timer of TsuuwaKaijoTime seconds.
            if (o95e.TsuuwaKbn != TsuuwaKbns.Pstn)
            {
                _tsuuwaChuPollingCts = new System.Threading.CancellationTokenSource();
                StartTsuuwaStatusPolling(_tsuuwaChuPollingCts.Token, 180);
            }
            else
            {
                _tsuuwaChuPollingCts = new System.Threading.CancellationTokenSource();
                StartTsuuwaKaijoPolling(_tsuuwaChuPollingCts.Token, o95e.TsuuwaKaijoTime);
            }

        }

        private void StartTsuuwaStatusPolling(System.Threading.CancellationToken token, int timeout, int delay = 10)
        {
            // Checks every 100 ms: first O1AH after delay seconds, later ones every 10 seconds;
            // after each send it waits 2 seconds for _lastO9AReceivedTime to change. Three failed
            // sends or three missing replies end a Talking talk for this agent only. With timeout
            // 0 it sends once and exits; e.g. timeout 180 stops it after 180 seconds.
            Task.Factory.StartNew(() =>
            {
                DateTime startTime = DateTime.Now;
                DateTime prevTime = startTime;
                bool isWaitQcw = true;
                int retry = 0;
                int retry2 = 0;
                while (true)
                {
                    try
                    {
                        token.ThrowIfCancellationRequested();
                    }
                    catch (System.OperationCanceledException)
                    {
                        break;
                    }

                    if (timeout > 0)
                    {
                        if ((DateTime.Now - startTime).TotalMilliseconds > timeout * 1000)
                        {
                            break;
                        }
                    }

                    // isWaitQcw is true only before the first send, so delay applies just to that
                    // send.
                    int sendInterval = isWaitQcw ? delay * 1000 : 10 * 1000;
                    // A pending retry count forces an immediate resend without waiting for the
                    // interval.
                    if ((DateTime.Now - prevTime).TotalMilliseconds > sendInterval || retry > 0 || retry2 > 0)
                    {
                        var o1a = new O1AH
                        {
                            UaCd = _userAgentCd
                        };

                        // Copied before sending, so an O9AH handled on the receive thread during
                        // the wait makes the two values differ.
                        var prevLastO9AReceivedTime = _lastO9AReceivedTime;
                        try
                        {
                            this._transport.Send(new McMessage(MessageCodes.O1AH_E, _userAgentType, o1a));
                            retry = 0;
                        }
                        catch (Exception ex)
                        {
                            // Up to three resends 100 ms apart; the fourth failure ends the loop,
                            // and the talk only if still Talking.
                            if (retry < 3)
                            {
                                EventLogger.LogWarn("GalrinorXamarinSDK", "通話状態確認(O1AH)送信処理でエラーのためリトライします。");
                                retry++;
                                Task.Delay(100).Wait();
                                continue;
                            }
                            else
                            {
                                if (this.Status == SessionStatus.Talking)
                                {
                                    EventLogger.LogError("GalrinorXamarinSDK", "通話状態確認(O1AH)送信処理でエラーのため通話を終了します。", ex, false);
                                    this.EndTalk(true);
                                    this.InvokeEvent(() => this.IncomingFailed?.Invoke(this, new IncomingFailEventArgs(IncomingFailEventArgs.IncomingFailReason.SendO1AH)));
                                }
                            }
                            break;
                        }

                        // With timeout 0 the loop ends right after the send; any reply is handled
                        // by OnRecieved alone.
                        if (timeout == 0)
                        {
                            break;
                        }

                        prevTime = DateTime.Now;
                        isWaitQcw = false;
                        //o9ahの返信を待つ
                        try
                        {
                            // Wait(token) throws when the poll is cancelled; the empty catch
                            // swallows it and the cancel check at the top of the loop then exits.
                            Task.Delay(2000).Wait(token);
                            // No newer O9AH within 2 seconds counts as a missing reply; a reply
                            // resets the count.
                            if (prevLastO9AReceivedTime == _lastO9AReceivedTime)
                            {
                                if (retry2 < 3)
                                {
                                    EventLogger.LogWarn("GalrinorXamarinSDK", "通話状態確認(O1AH)送信後の応答がないためリトライします。");
                                    retry2++;
                                    Task.Delay(100).Wait();
                                    continue;
                                }
                                else
                                {
                                    if (this.Status == SessionStatus.Talking)
                                    {
                                        EventLogger.LogWarn("GalrinorXamarinSDK", "通話状態確認(O1AH)送信後の応答がないため通話を終了します。");
                                        this.EndTalk(true);
                                        this.InvokeEvent(() => this.IncomingFailed?.Invoke(this, new IncomingFailEventArgs(IncomingFailEventArgs.IncomingFailReason.TimeoutO1AH)));
                                    }
                                }
                                break;
                            }
                            else
                            {
                                retry2 = 0;
                            }
                        }
                        catch
                        {
                        }
                    }
                    Task.Delay(100).Wait();
                }
            });
        }

        private void StartTsuuwaKaijoPolling(System.Threading.CancellationToken token, int tsuuwaKaijoTime)
        {
            // Checks every 100 ms; once tsuuwaKaijoTime seconds pass, e.g. 60, it ends the talk
            // for all participants and stops. If EndTalk throws, the loop keeps trying 100 ms
            // later.
            Task.Factory.StartNew(() =>
            {
                DateTime startTime = DateTime.Now;

                while (true)
                {
                    try
                    {
                        token.ThrowIfCancellationRequested();
                    }
                    catch (System.OperationCanceledException)
                    {
                        break;
                    }

                    if ((DateTime.Now - startTime).TotalMilliseconds > tsuuwaKaijoTime * 1000)
                    {
                        //通話タイムアウト
                        try
                        {
                            this.EndTalk(onlyMyself: false);
                            break;
                        }
                        catch
                        {
                        }
                    }
                    Task.Delay(100).Wait();
                }
            });
        }
        #endregion

        /// <summary>
        /// Sessionサーバに対しO1AHを送信し、案件状態の確認を行う
        /// </summary>
        public void CheckTalkSession()
        {
            // Replaces any running poll with a single O1AH sent after about one second; the reply
            // goes through OnRecieved.
            if (_tsuuwaChuPollingCts != null)
            {
                if (_tsuuwaChuPollingCts.Token.CanBeCanceled)
                {
                    _tsuuwaChuPollingCts.Cancel();
                }
            }
            _tsuuwaChuPollingCts = new System.Threading.CancellationTokenSource();
            StartTsuuwaStatusPolling(_tsuuwaChuPollingCts.Token, 0, 1);
        }

        #region 拒否設定の取得・設定

        /// <summary>
        /// Sessionサーバに対し拒否設定情報登録依頼を送信
        /// </summary>
        public void SetCallRejectList(List<RejectTsuuwaKbns> rejectList)
        {
            // Sends a registration request and throws unless the response is an extension of this
            // type whose Result is Success; a missing or other-typed response also throws. The
            // local _rejectList is not changed.
            EventLogger.LogStartMedhot("SessionManagerBase.SetCallRejectList(O1CH)");
            var ext = new RejectRegistRequestExt();
            ext.TssuwaKbns.AddRange(rejectList);
            var extRes = SendRejectRequest(ext) as RejectRegistResponseExt;
            Ox9CStatusCds checkFlg = Ox9CStatusCds.Success;
            if (!checkFlg.Equals(extRes?.Result))
            {
                throw new Exception("SessionManagerBase.SendRejectRequest Seesionサーバー応答: Failed");
            }
            EventLogger.LogEndMedhot("SessionManagerBase.SetCallRejectList(O1CH)");
        }

        /// <summary>
        /// Sessionサーバに対し拒否設定情報参照依頼を送信
        /// </summary>
        public List<RejectTsuuwaKbns> GetCallRejectList()
        {
            // A missing or other-typed response yields an empty list rather than null.
            EventLogger.LogStartMedhot("SessionManagerBase.GetCallRejectList(O1CH)");
            var ext = new RejectInfoRequestExt();
            var extRes = SendRejectRequest(ext) as RejectInfoResponseExt;
            EventLogger.LogEndMedhot("SessionManagerBase.GetCallRejectList(O1CH)");
            return extRes?.TssuwaKbns ?? new List<RejectTsuuwaKbns>();
        }

        /// <summary>
        /// O1CH経由でセッション管理サーバにリクエスト送信する。
        /// </summary>
        /// <param name="request">要求拡張オブジェクト</param>
        /// <param name="timeoutMillis">タイムアウト時間</param>
        /// <returns>レスポンス拡張オブジェクト</returns>
        public Ext SendRejectRequest(Ext request, double timeoutMillis = 5000)
        {
            // Blocks the calling thread under _rejectSync: sets the request flag, clears the slot,
            // sends O1CH, then checks the slot every 100 ms until an O9CH fills it or
            // timeoutMillis passes and TimeoutException is thrown.
            Ext res = null;
            lock (_rejectSync)
            {
                _isRejectRequesting = true;
                _rejectResponseExt = null;
                try
                {
                    var utsuu = new O1CH
                    {
                        UaCd = _userAgentCd
                    };
                    utsuu.ExtParts.Add(request);

                    this._transport.Send(new McMessage(MessageCodes.O1CH_E, _userAgentType, utsuu));

                    var timeout = SystemDT.Now.Invoke().AddMilliseconds(timeoutMillis);
                    while (true)
                    {
                        if (_rejectResponseExt != null)
                        {
                            res = _rejectResponseExt;
                            _rejectResponseExt = null;
                            break;
                        }

                        if (SystemDT.Now.Invoke() > timeout)
                        {
                            throw new TimeoutException();
                        }

                        Task.Delay(100).Wait();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Runs on success, timeout and send failure alike, so incoming calls are
                    // accepted again and a late O9CH cannot be read by the next request.
                    _isRejectRequesting = false;
                    _rejectResponseExt = null;
                }
            }

            return res;
        }
        #endregion 拒否設定の取得・設定
    }
}
