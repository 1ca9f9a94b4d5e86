/*
 * Exposes a running user agent to the app. Events report call progress, from calling or an
 * incoming call through talk start and end to missed calls, along with server, session-server and
 * setting changes. Members place and end calls, route audio, and read or change groups, channels,
 * name, code, talk logs, favorite rooms and reject lists. Several getters take a refresh flag that
 * defaults to false. Nothing in the signatures enforces an order between calls.
 */
using Plugin.Galrinor.Audio;
using Plugin.Galrinor.Models;
using Plugin.Galrinor.Telephony;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Plugin.Galrinor.UserAgents.Legacy.Streaming;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Galrinor
{
    public interface IUserAgent
    {
        event EventHandler<CallingEventArgs> Calling;
        /// <summary>
        /// 着信
        /// </summary>
        event EventHandler<CallIncomingEventArgs> CallIncoming;
        /// <summary>
        /// 回線設定要求
        /// </summary>
        event EventHandler<EventArgs> BeforeTalkingStart;
        /// <summary>
        /// Uses the same TalkStartedEventArgs type as StartTalkingSoundCompleted on the next line.
        /// </summary>
        event EventHandler<TalkStartedEventArgs> TalkingStarted;
        event EventHandler<TalkStartedEventArgs> StartTalkingSoundCompleted;
        event EventHandler<TalkEndEventArgs> TalkingEnded;
        event EventHandler<SpeakerChangedEventArgs> SpeakerChanged;
        event EventHandler<ServerStatusChangedEventArgs> ServerStatusChanged;
        event EventHandler<SessionServerChangedEventArgs> SessionServerChanged;
        event EventHandler<EndCallingEventArgs> EndCalling;
        /// <summary>
        /// 設定の更新を受信した時のイベント
        /// </summary>
        event EventHandler<SettingUpdatedEventArgs> SettingUpdated;
        /// <summary>
        /// 設定を反映した時のイベント
        /// </summary>
        event EventHandler<SettingApplyedEventArgs> SettingApplyed;
        event EventHandler<IncomingErrorEventArgs> IncomingError;
        event EventHandler<EventArgs> Batting;
        event EventHandler<UaCdUpdatedEventArgs> UaCdUpdated;
        /// <summary>
        /// Uses plain EventArgs, so handlers get no call details from the arguments.
        /// </summary>
        event EventHandler<EventArgs> MissedCall;

        /// <summary>
        /// Identity of this agent: customer code, numeric code, name and ID.
        /// </summary>
        string MyCustomerCd { get; }
        ushort MyCd { get; }
        string MyName { get; }
        long MyId { get; }
        IEnumerable<TalkLog> TalkLogs { get; }
        IEnumerable<Models.FavoriteTalkRoom> FavoriteTalkRooms { get; }
        /// <summary>
        /// 現在通話中の接続対象
        /// </summary>
        Peer CurrentPeer { get; }
        /// <summary>
        /// 発呼時に固有のPeerを指定する。nullは設定がないときのみ
        /// </summary>
        /// <param name="callSetting"></param>
        void Call(ICallSetting callSetting);

        /// <summary>
        /// Overload that takes the peer directly instead of a call setting.
        /// </summary>
        void Call(Peer peer);


        /// <summary>
        /// The flag defaults to false. ISessionManager.EndTalk documents the same flag as ending
        /// the call on this device only.
        /// </summary>
        void EndTalk(bool onlyMyself = false);

        void AcceptIncomingCall();
        ServerStatus GetServerStatus();

        #region Audio
        bool MicrophoneOn
        {
            set;
            get;
        }

        /// <summary>
        ///　スピーカーフォンの有効無効
        /// </summary>
        OutAudioDeviceType OutAudioDeviceType { get; set; }

        Boolean VadOn { get; set; }

        /// <summary>
        /// Both headset flags are read-only here, as they are in IAudioController and IAudioStream.
        /// </summary>
        bool HeadsetPluggedIn { get; }

        bool WiredHeadsetPluggedIn { get; }
        #endregion

        /// <summary>
        /// Refresh defaults to false for this getter and for the four that follow.
        /// </summary>
        IEnumerable<Group> GetAllGroups(bool refresh = false);
        GroupList GetGroupList(bool refresh = false);
        GroupSettingInfo GetMyGroup(bool refresh = false);
        Models.Channel[] GetMyChannels(bool refresh = false);
        string GetMyName(bool refresh = false);

        GalrinorTalkStatus TalkStatus { get; }

        Audio.AudioSetting AudioEffect { get; }

        VoiceCallManager VoiceCallManager { get; }

        bool SupportLoudness { get; }
        /// <summary>
        /// The size and the path for audio recording files are both settable.
        /// </summary>
        int AudioRecordFileStorageSize { get; set; }
        string AudioRecordFileStoragePath { get; set; }

        /// <summary>
        /// Three settable time spans: one for other agents, one for groups and one for this agent's
        /// own info.
        /// </summary>
        TimeSpan OtherUserAgentRefreshSpan { set; get; }
        TimeSpan GroupsRefreshSpan { set; get; }
        TimeSpan UserAgentInfoRefreshSpan { set; get; }

        SettingInfo Setting { get; }

        IEnumerable<UserAgent> OtherAgents(bool refresh = false);

        UserAgentInfo GetMe(bool refresh = false);

        void SetGroup(Group[] groups, Group mainGroup);
        void SetChannel(Models.Channel channel);

        /// <summary>
        /// Returns the same result type as IGalrinorDataSource.ChangeUserAgentCd. ChangeMyName
        /// likewise returns the same type as EditUserAgent.
        /// </summary>
        ChangeUserAgentCdResults ChangeMyCd(ushort newCd);

        EditUserAgentResults ChangeMyName(string newName);

        void ClearTalkLog();

        /// <summary>
        /// 参照したものは未確認となり、読み出したものは呼び出しが終わる前にSetConfirmTalkLogで確認済みに変更すること
        /// </summary>
        /// <returns></returns>
        List<TalkLog> GetMissedCallTalkLog();
        void SetConfirmTalkLog(List<TalkLog> logs);

        void AddTalkRoom(FavoriteTalkRoom favoriteTalkRoom);

        void UpdateTalkRoom(FavoriteTalkRoom[] favoriteTalkRooms);

        FavoriteTalkRoom GetTalkRoom(string id);

        void DeleteTalkRoom(string id);

        void ClearFavoriteTalkRooms();

        UpdateFunctionalSettingsResults UpdateFunctionalSettings(FunctionalSettings functionalSettings);

        FunctionalSettings GetFunctionalSettings();
        /// <summary>
        /// Takes TsuuwaKbns values. SetCallRejectList keeps a separate list typed RejectTsuuwaKbns,
        /// whose held-state values start at 128.
        /// </summary>
        void SetRejectList(List<TsuuwaKbns> rejectList);

        List<TsuuwaKbns> GetRejectList();

        bool AcceptBreakIn { get; set; }

        int WaitTimeout { get; set; }

        /// <summary>
        /// Write-only long, the same type that IAudioController.SetMaxWaitTimeHALComplete takes.
        /// </summary>
        long MaxWaitTimeHALComplete { set; }

        /// <summary>
        /// Both this method and ApplyAppSettitng take the app version and the firmware version as
        /// strings.
        /// </summary>
        void CheckForUpdatesAppSettitng(string appVersion, string firmVersion);
        void ApplyAppSettitng(string appVersion, string firmVersion);
        Peer GetDefaultPeer(ICallSetting callSetting);
        void DeleteSavedMaster();
        void SetBluetoothAclConnected(bool on);
        bool GetHeadsetHasBluetoothSco();
        void CheckForMyCd();
        string GetMapsApikey();
        Task<TalkLog> SetAndGetSpeechTalkLogAsync(string sessionId, string speaker, string text);
        /// <summary>
        /// Start and stop pairs for play and for record; iOSAudioControlIsPlaying and
        /// iOSAudioControlIsRecording report their state.
        /// </summary>
        void iOSAudioControlStartPlay();
        void iOSAudioControlStopPlay();
        void iOSAudioControlStartRecord();
        void iOSAudioControlStopRecord();
        bool iOSAudioControlIsPlaying { get; }
        bool iOSAudioControlIsRecording { get; }

        ResetRequest GetMultiProfileResetInfo();

        void SetCallRejectList(List<RejectTsuuwaKbns> rejectList);

        List<RejectTsuuwaKbns> GetCallRejectList();

        /// <summary>
        /// SetAuthCodeInfo stores a code together with its expiration time.
        /// </summary>
        AuthCodeInfo GetAuthCodeInfo();

        void SetAuthCodeInfo(string authCode, DateTime expiration);
    }
}
