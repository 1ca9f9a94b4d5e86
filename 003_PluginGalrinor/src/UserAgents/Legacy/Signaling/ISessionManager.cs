/*
 * Contract for the call session with the session server. StartAsync and Stop bracket the session,
 * and Call, Accept, Reject, EndTalk and CloseTalk drive each call. The events report each step,
 * from an incoming call or a placed call through talk start to talk end or failure. Status exposes
 * the SessionStatus values declared below. Accept and ResetVoipEndpoint both take a local
 * endpoint.
 */
using Plugin.Galrinor.Models;
using Plugin.Galrinor.Net;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Plugin.Galrinor.UserAgents.Legacy.Streaming;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// 通話状態の管理を行う
    /// </summary>
    internal interface ISessionManager
    {
        event EventHandler<IncomingEventArgs> Incoming;

        event EventHandler<DropInEventArgs> DropIn;

        event EventHandler<CallingEventArgs> Calling;

        event EventHandler<CallFailEventArgs> CallFailed;

        event EventHandler<IncomingFailEventArgs> IncomingFailed;

        /// <summary>
        /// TalkClosed and TalkEnded carry the same TalkEndedEventArgs type.
        /// </summary>
        event EventHandler<TalkEndedEventArgs> TalkClosed;

        event EventHandler<TalkEndedEventArgs> TalkEnded;

        event EventHandler<TalkStartedEventArgs> TalkStarted;

        event EventHandler<TalkAcceptingEventArgs> TalkAccepting;

        event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;
        event EventHandler<SessionServerChangedEventArgs> SessionServerChanged;
        event EventHandler<EndCallingEventArgs> EndCalling;

        event EventHandler<MissedCallEventArgs> MissedCall;

        /// <summary>
        /// SLE側の状態
        /// </summary>
        SessionStatus Status { get; }

        /// <summary>
        /// セッション処理を開始する
        /// </summary>
        /// <returns></returns>
        Task StartAsync();

        /// <summary>
        /// セッション処理を終了する
        /// </summary>
        void Stop();

        /// <summary>
        /// 呼を受付ける
        /// </summary>
        /// <param name="o95"></param>
        /// <param name="localEndPoint"></param>
        void Accept(Messages.O95H_v2_E o95, IPEndPoint localEndPoint);



        /// <summary>
        /// Takes a new local endpoint without a message to accept, unlike Accept.
        /// </summary>
        void ResetVoipEndpoint(IPEndPoint localEndPoint);

        /// <summary>
        /// 呼を拒否する
        /// </summary>
        /// <param name="o95"></param>
        void Reject(Messages.O95H_v2_E o95);

        /// <summary>
        /// 発呼する
        /// </summary>
        /// <param name="peer"></param>
        void Call(Peer peer);

        /// <summary>
        /// 通話相手の切断を確認し、切断完了処理を行う
        /// </summary>
        void CloseTalk();

        /// <summary>
        /// 通話を切断する
        /// </summary>
        /// <param name="onlyMyself">自分の端末のみ終了したいときに使用する</param>
        void EndTalk(bool onlyMyself = false);

        /// <summary>
        /// ユーザーエージェントコードを変更する
        /// </summary>
        /// <param name="newCd"></param>
        void ChangeUserAgentCd(ushort newCd);

        /// <summary>
        /// Reject list typed TsuuwaKbns. SetCallRejectList keeps a separate RejectTsuuwaKbns list.
        /// </summary>
        void SetRejectList(List<TsuuwaKbns> rejectList);

        List<TsuuwaKbns> GetRejectList();

        /// <summary>
        /// 割込み時に呼解放通知または受諾中断を送信して自動で応答を受け入れられるかどうか
        /// </summary>
        bool AcceptBreakIn { get; set; }
        /// <summary>
        /// 着信に失敗した場合のタイムアウト時間
        /// </summary>
        int WaitTimeout { get; set; }

        void CheckTalkSession();
        void SetCallRejectList(List<RejectTsuuwaKbns> rejectList);

        List<RejectTsuuwaKbns> GetCallRejectList();
    }

    /// <summary>
    /// Values run from 0 through 6 with no gaps. Disconnected is zero, so a default-initialized
    /// field reads as Disconnected.
    /// </summary>
    internal enum SessionStatus
    {
        Disconnected = 0,
        Closed = 1,
        Incomming = 2,
        Talking = 3,
        Calling = 4,
        Accepting = 5,
        EndCalling = 6
    }

    /// <summary>
    /// Values match the IP protocol numbers: 17 for UDP and 6 for TCP.
    /// </summary>
    public enum ProtocolType
    {
        Udp = 17,
        Tcp = 6,
    }
}
