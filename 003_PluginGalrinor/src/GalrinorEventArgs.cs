/*
 * Event-argument classes, each carrying one event's data: calling, incoming calls, talk start and
 * end, speaker, server and connection status, settings, incoming errors and code changes. Every
 * EventArgs class here sets its properties only in its constructor, because each setter is
 * private, so a handler gets a snapshot it cannot alter. AuthCodeInfo is the one plain data
 * holder, with public setters, and does not derive from EventArgs.
 */
using System;
using Plugin.Galrinor.Models;

namespace Plugin.Galrinor
{
    /// <summary>
    /// 発呼: the peer being called.
    /// </summary>
    public class CallingEventArgs : EventArgs
    {
        public Peer Peer { get; private set; }

        public CallingEventArgs(Peer peer)
        {
            Peer = peer;
        }
    }

    /// <summary>
    /// 着信: the peer calling in.
    /// </summary>
    public class CallIncomingEventArgs : EventArgs
    {
        public Peer Peer { get; private set; }

        public CallIncomingEventArgs(Peer peer)
        {
            Peer = peer;
        }
    }

    /// <summary>
    /// 通話開始. UACCd is the originator's code; SessionId is set for an encrypted talk.
    /// </summary>
    public class TalkStartedEventArgs : EventArgs
    {
        public Peer Peer { get; private set; }

        public ushort UACCd { get; private set; }

        public Guid? SessionId { get; private set; }

        public bool IsSpeechTpTextEnabled { get; private set; }

        /// <summary>
        /// Both trailing parameters are optional, and leaving them out gives SessionId null and
        /// IsSpeechTpTextEnabled false. For example, new TalkStartedEventArgs(peer, 12) yields
        /// UACCd 12 with no session.
        /// </summary>
        public TalkStartedEventArgs(Peer peer, ushort uacCd, Guid? sessionId = null, bool isSpeechTpTextEnabled = false)
        {
            Peer = peer;
            UACCd = uacCd;
            SessionId = sessionId;
            IsSpeechTpTextEnabled = isSpeechTpTextEnabled;
        }
    }

    /// <summary>
    /// 通話終了. FailReason is null unless the call failed; AudioFile is the recording, if any.
    /// </summary>
    public class TalkEndEventArgs : EventArgs
    {
        public string AudioFile { get; private set; }

        /// <summary>
        /// Nullable because FailReasons has no member for success, so null marks a call that ended
        /// without failing.
        /// </summary>
        public CallingFailureException.FailReasons? FailReason { get; private set; }

        public TalkEndEventArgs(string audioFile, CallingFailureException.FailReasons? failReason = null)
        {
            AudioFile = audioFile;
            FailReason = failReason;
        }
    }

    /// <summary>
    /// 話者変更: the code of the one now speaking.
    /// </summary>
    public class SpeakerChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Kept as a string, so a code such as 007 keeps its leading zeros.
        /// </summary>
        public string No { get; private set; }

        public SpeakerChangedEventArgs(string no)
        {
            No = no;
        }
    }

    /// <summary>
    /// Carries only the status after the change, and the previous status is not included.
    /// </summary>
    public class ServerStatusChangedEventArgs : EventArgs
    {
        public ServerStatus ServerStatus { get; private set; }

        public ServerStatusChangedEventArgs(ServerStatus serverStatus)
        {
            ServerStatus = serverStatus;
        }
    }

    /// <summary>
    /// セッションサーバとの接続状態の変化
    /// </summary>
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public SessionServerConnectionStatus Status { get; private set; }

        public ConnectionStatusChangedEventArgs(SessionServerConnectionStatus status)
        {
            Status = status;
        }
    }

    /// <summary>
    /// The session server now in use.
    /// </summary>
    public class SessionServerChangedEventArgs : EventArgs
    {
        public Net.IPEndPoint Endpoint { get; private set; }

        public SessionServerChangedEventArgs(Net.IPEndPoint endpoint)
        {
            Endpoint = endpoint;
        }
    }

    /// <summary>
    /// Identifies the ended call by its talk ID as a string, not by peer.
    /// </summary>
    public class EndCallingEventArgs : EventArgs
    {
        public string TalkId { get; private set; }

        public EndCallingEventArgs(string talkId)
        {
            TalkId = talkId;
        }
    }

    /// <summary>
    /// 設定の更新を受信: the assignment now in force, and whether the current setting changed.
    /// </summary>
    public class SettingUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// These codes are strings rather than numbers, unlike UaCdUpdatedEventArgs.NewCd, which is
        /// a ushort.
        /// </summary>
        public string CurrentUserAgentCd { get; private set; }

        public string CurrentMainGroupCd { get; private set; }

        public bool IsCurrentChanged { get; private set; }

        public AppSettingAssigned Assigned { get; private set; }

        public SettingUpdatedEventArgs(string currentUserAgentCd, string currentMainGroupCd, bool isCurrentChanged, AppSettingAssigned assigned)
        {
            CurrentUserAgentCd = currentUserAgentCd;
            CurrentMainGroupCd = currentMainGroupCd;
            IsCurrentChanged = isCurrentChanged;
            Assigned = assigned;
        }
    }

    /// <summary>
    /// 設定を反映
    /// </summary>
    public class SettingApplyedEventArgs : EventArgs
    {
        public AppSetting AppSetting { get; private set; }

        public bool IsCurrentChanged { get; private set; }

        public SettingApplyedEventArgs(AppSetting appSetting, bool isCurrentChanged)
        {
            AppSetting = appSetting;
            IsCurrentChanged = isCurrentChanged;
        }
    }

    /// <summary>
    /// 着信処理の失敗. The reasons are those of the signalling layer, with the same values.
    /// </summary>
    public class IncomingErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Reasons are grouped by tens: 10 to 12 are TalkAccepting1 to 3, 20 and 21 are Incomming1
        /// and 2, and 30 and 31 are SendO1AH and TimeoutO1AH. Unnumbered members take the previous
        /// value plus one, so inserting a member mid-group shifts the ones after it and breaks the
        /// match with the signalling layer.
        /// </summary>
        public enum IncomingFailReason
        {
            TalkAccepting1 = 10,
            TalkAccepting2,
            TalkAccepting3,
            Incomming1 = 20,
            Incomming2,
            SendO1AH = 30,
            TimeoutO1AH,
        }

        public IncomingFailReason ReasonCd { get; private set; }

        public IncomingErrorEventArgs(IncomingFailReason reasonCd)
        {
            ReasonCd = reasonCd;
        }
    }

    /// <summary>
    /// 局番号の変更
    /// </summary>
    public class UaCdUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// A ushort, so the new code lies in 0 to 65535 and is never negative.
        /// </summary>
        public ushort NewCd { get; private set; }

        public UaCdUpdatedEventArgs(ushort newCd)
        {
            NewCd = newCd;
        }
    }

    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Only the message text travels here, with no exception or code attached.
        /// </summary>
        public string Message { get; private set; }

        public ErrorEventArgs(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// 認可コードとその有効期限
    /// </summary>
    public class AuthCodeInfo
    {
        public string AuthCode { get; set; }

        public DateTime Expiration { get; set; }
    }
}
