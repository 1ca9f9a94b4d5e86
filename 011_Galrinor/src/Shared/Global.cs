/*
 * Global relays events from the user agent, chat workspace, account and license manager into
 * app-wide static events, and it also holds shared talk and device state. Each source property's
 * setter unhooks the old object and hooks the new one, so swapping or nulling a source never
 * leaves a stale or duplicate subscription. Talk events go out only once
 * GalrinorStartupIsCompleted is true, and chat events only once StartupIsCompleted is true.
 * UserAgent_TalkingStarted records the session, peer and UACCd in static fields.
 * UserAgent_TalkingEnded and speech command handling read those fields, so the recorded-file
 * upload and SpeechToTextReceived depend on a talk start arriving before them.
 */
using Plugin.Chat;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using System;
using System.Linq;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Messages;
using Galrinor.Shared.Data.WebServices;
using Galrinor.Shared.Devices;

namespace Galrinor.Shared
{
    /// <summary>
    /// Every forwarded event carries the private singleton as sender, not the object that raised
    /// it, so subscribers can't tell the sources apart through the sender.
    /// </summary>
    public class Global
    {
        /// <summary>
        /// Created lazily by GetInstance on the first forwarded event. All state is static, so the
        /// instance has no use other than as a sender.
        /// </summary>
        static Global _instance;
        private Global() { }
        private static Global GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Global();
            }

            return _instance;
        }

        /// <summary>
        /// These are static events, so handlers stay attached for the life of the process unless
        /// they remove themselves.
        /// </summary>
        public static event EventHandler<EventArgs> BeforeTalkingStart;
        public static event EventHandler<TalkStartedEventArgs> TalkingStarted;
        public static event EventHandler<TalkStartedEventArgs> StartTalkingSoundCompleted;
        public static event EventHandler<TalkEndEventArgs> TalkingEnd;
        public static event EventHandler<CallIncomingEventArgs> CallIncomming;
        public static event EventHandler<EventArgs> MissedCall;
        public static event EventHandler<EventArgs> Batting;
        public static event EventHandler<PostCreatedEventArgs> ChatPostCreated;
        public static event EventHandler<PostCanceledEventArgs> ChatPostCanceled;
        public static event EventHandler<PostReadEventArgs> ChatPostRead;
        public static event EventHandler<PostUpdatedEventArgs> ChatPostUpdated;
        public static event EventHandler<SpeechToTextReceivedEventArgs> SpeechToTextReceived;
        public static event EventHandler<SubscribeErrorEventArgs> SubscribeError;
        public static event EventHandler<EventArgs> Logout;
        public static event EventHandler<LicenseDeactivatedEventArgs> LicenseDeactivated;
        public static event EventHandler<LicenseActivatedEventArgs> LicenseActivated;
        public static event EventHandler<LicenseReactivatedEventArgs> LicenseReactivated;
        public static event EventHandler<EventArgs> StartupCompleted;
        public static event EventHandler<EventArgs> GalrinorStartupCompleted;
        public static event EventHandler<EventArgs> ChatStartupCompleted;
        public static event EventHandler<EventArgs> MLocaStartupCompleted;
        /// <summary>
        /// Assigning the same instance again does nothing. Assigning a new one moves the
        /// UnAuthorided subscription, so only the current account can raise Logout.
        /// </summary>
        public static IMcAccount McAccount
        {
            get
            {
                return _mcAccount;
            }
            set
            {
                if (_mcAccount != value)
                {
                    if (_mcAccount != null)
                    {
                        _mcAccount.UnAuthorided -= McAccount_UnAuthorided;
                    }
                    _mcAccount = value;
                    if (_mcAccount != null)
                    {
                        _mcAccount.UnAuthorided += McAccount_UnAuthorided;
                    }
                }
            }
        }
        private static Galrinor.Shared.Data.WebServices.IMcAccount _mcAccount;

        /// <summary>
        /// Moves all three license subscriptions together, so activation, deactivation and
        /// reactivation are heard only from the current manager.
        /// </summary>
        public static LicenseManager LicenseManager
        {
            get
            {
                return _licenseManager;
            }
            set
            {
                if (_licenseManager != value)
                {
                    if (_licenseManager != null)
                    {
                        _licenseManager.LicenseActivated -= LicenseManager_LicenseActivated;
                        _licenseManager.LicenseDeactivated -= LicenseManager_LicenseDeactivated;
                        _licenseManager.LicenseReactivated -= LicenseManager_LicenseReactivated;
                    }
                    _licenseManager = value;
                    if (_licenseManager != null)
                    {
                        _licenseManager.LicenseActivated += LicenseManager_LicenseActivated;
                        _licenseManager.LicenseDeactivated += LicenseManager_LicenseDeactivated;
                        _licenseManager.LicenseReactivated += LicenseManager_LicenseReactivated;
                    }
                }
            }
        }
        private static LicenseManager _licenseManager;

        /// <summary>
        /// All eight user agent events are moved together. SpeakerChanged is not re-raised; it only
        /// updates TalkStatus and SpeakerNo.
        /// </summary>
        public static IUserAgent UserAgent
        {
            get
            {
                return _userAgent;
            }
            set
            {
                if (_userAgent != value)
                {
                    if (_userAgent != null)
                    {
                        _userAgent.BeforeTalkingStart -= UserAgent_BeforeTalkingStart;
                        _userAgent.TalkingStarted -= UserAgent_TalkingStarted;
                        _userAgent.StartTalkingSoundCompleted -= UserAgent_StartTalkingSoundCompleted;
                        _userAgent.TalkingEnded -= UserAgent_TalkingEnded;
                        _userAgent.CallIncoming -= UserAgent_CallIncomming;
                        _userAgent.SpeakerChanged -= UserAgent_SpeakerChanged;
                        _userAgent.Batting -= UserAgent_Batting;
                        _userAgent.MissedCall -= UserAgent_MissedCall;
                    }
                    _userAgent = value;
                    if (_userAgent != null)
                    {
                        _userAgent.BeforeTalkingStart += UserAgent_BeforeTalkingStart;
                        _userAgent.TalkingStarted += UserAgent_TalkingStarted;
                        _userAgent.StartTalkingSoundCompleted += UserAgent_StartTalkingSoundCompleted;
                        _userAgent.TalkingEnded += UserAgent_TalkingEnded;
                        _userAgent.CallIncoming += UserAgent_CallIncomming;
                        _userAgent.SpeakerChanged += UserAgent_SpeakerChanged;
                        _userAgent.Batting += UserAgent_Batting;
                        _userAgent.MissedCall += UserAgent_MissedCall;
                    }
                }
            }
        }
        private static IUserAgent _userAgent;
        /// <summary>
        /// Plain holder with no events or checks.
        /// </summary>
        public static UserAgentInfo UserAgentInfo { get; set; }

        /// <summary>
        /// CommandRecieved is not re-raised as is. Only "speech" commands are turned into
        /// SpeechToTextReceived.
        /// </summary>
        public static IWorkspace ChatWorkspace
        {
            get
            {
                return _chatWorkspace;
            }
            set
            {
                if (_chatWorkspace != value)
                {
                    if (_chatWorkspace != null)
                    {
                        _chatWorkspace.PostCreated -= ChatWorkspace_PostCreated;
                        _chatWorkspace.PostRead -= ChatWorkspace_PostRead;
                        _chatWorkspace.SubscribeError -= ChatWorkspace_SubscribeError;
                        _chatWorkspace.PostCanceled -= ChatWorkspace_PostCanceled;
                        _chatWorkspace.CommandRecieved -= ChatWorkspace_CommandRecieved;
                        _chatWorkspace.PostUpdated -= ChatWorkspace_PostUpdated;
                    }
                    _chatWorkspace = value;
                    if (_chatWorkspace != null)
                    {
                        _chatWorkspace.PostCreated += ChatWorkspace_PostCreated;
                        _chatWorkspace.PostRead += ChatWorkspace_PostRead;
                        _chatWorkspace.SubscribeError += ChatWorkspace_SubscribeError;
                        _chatWorkspace.PostCanceled += ChatWorkspace_PostCanceled;
                        _chatWorkspace.CommandRecieved += ChatWorkspace_CommandRecieved;
                        _chatWorkspace.PostUpdated += ChatWorkspace_PostUpdated;
                    }
                }
            }
        }
        private static IWorkspace _chatWorkspace;
        /// <summary>
        /// Raises StartupCompleted only on a change from false to true. Setting true twice raises
        /// it once; setting it back to false raises nothing, and a later true raises it again.
        /// </summary>
        public static bool StartupIsCompleted
        {
            get
            {
                return _startupIsCompleted;
            }

            set
            {
                if (_startupIsCompleted != value)
                {
                    _startupIsCompleted = value;
                    if (value)
                    {
                        StartupCompleted?.Invoke(GetInstance(), new EventArgs());
                    }
                }
            }
        }
        private static bool _startupIsCompleted = false;

        /// <summary>
        /// Same change rule as StartupIsCompleted. This flag gates every forwarded user agent event
        /// except SpeakerChanged.
        /// </summary>
        public static bool GalrinorStartupIsCompleted
        {
            get
            {
                return _galrinorStartupIsCompleted;
            }

            set
            {
                if (_galrinorStartupIsCompleted != value)
                {
                    _galrinorStartupIsCompleted = value;
                    if (value)
                    {
                        GalrinorStartupCompleted?.Invoke(GetInstance(), new EventArgs());
                    }
                }
            }
        }
        private static bool _galrinorStartupIsCompleted = false;

        /// <summary>
        /// Same change rule as StartupIsCompleted, raising ChatStartupCompleted.
        /// </summary>
        public static bool ChatStartupIsCompleted
        {
            get
            {
                return _chatStartupIsCompleted;
            }

            set
            {
                if (_chatStartupIsCompleted != value)
                {
                    _chatStartupIsCompleted = value;
                    if (value)
                    {
                        ChatStartupCompleted?.Invoke(GetInstance(), new EventArgs());
                    }
                }
            }
        }
        private static bool _chatStartupIsCompleted = false;

        /// <summary>
        /// Same change rule as StartupIsCompleted, raising MLocaStartupCompleted.
        /// </summary>
        public static bool MLocaStartupIsCompleted
        {
            get
            {
                return _mlocaStartupIsCompleted;
            }

            set
            {
                if (_mlocaStartupIsCompleted != value)
                {
                    _mlocaStartupIsCompleted = value;
                    if (value)
                    {
                        MLocaStartupCompleted?.Invoke(GetInstance(), new EventArgs());
                    }
                }
            }
        }
        private static bool _mlocaStartupIsCompleted = false;

        /// <summary>
        /// These three fields describe the talk in progress. They are set in
        /// UserAgent_TalkingStarted and reset in UserAgent_TalkingEnded; an empty string, -1 and
        /// null mean no talk is recorded.
        /// </summary>
        static string _preSessionId = string.Empty;
        static int _preUacCd = -1;
        static Peer _prePeer = null;
        /// <summary>
        /// Set only when someone other than this user speaks. It is not cleared when the speaker
        /// becomes this user or nobody.
        /// </summary>
        public static string SpeakerNo = string.Empty;
        /// <summary>
        /// Written by UserAgent_SpeakerChanged without a startup check.
        /// </summary>
        public static TalkStatus TalkStatus;
        public static bool IsSleeping = false;
        public static int MLocaState = -1;
        /// <summary>
        /// Initial and maximum count are both 1, so at most one caller holds it at a time.
        /// </summary>
        public static System.Threading.SemaphoreSlim MediaSemaphoreSlim = new System.Threading.SemaphoreSlim(1, 1);
        public static System.Threading.CancellationTokenSource MediaCts = new System.Threading.CancellationTokenSource();
        public static IBluetoothSppConnector BTSppConnector = null;
        public static int? LatestBatteryLevel = null;

        /// <summary>
        /// Talk events are dropped until GalrinorStartupIsCompleted is true, and handler exceptions are
        /// swallowed so they never reach the user agent.
        /// </summary>
        private static void UserAgent_BeforeTalkingStart(object sender, EventArgs e)
        {
            try
            {
                if (GalrinorStartupIsCompleted)
                {
                    BeforeTalkingStart?.Invoke(GetInstance(), e);
                }
            }
            catch { }
        }
        private static void UserAgent_TalkingStarted(object sender, TalkStartedEventArgs e)
        {
            try
            {
                if (GalrinorStartupIsCompleted)
                {
                    // The talk is recorded before TalkingStarted is raised, so its handlers and
                    // any speech command arriving afterwards see the current session. Without a
                    // SessionId, _preSessionId stays empty, and no speech command can match it.
                    _preUacCd = e.UACCd;
                    _prePeer = e.Peer;
                    _preSessionId = e.SessionId.HasValue ? e.SessionId.Value.ToString() : string.Empty;

                    TalkingStarted?.Invoke(GetInstance(), e);

                    // Session work runs after subscribers have handled TalkingStarted. With no
                    // chat workspace the method returns here, which also skips the phone-layout
                    // speech start.
                    if (e.SessionId.HasValue)
                    {
                        var chatWorkspace = ChatWorkspace;
                        if (chatWorkspace == null) return;

                        // The workspace subscribes to the VoIP session only when speech-to-text is
                        // enabled for this talk. This is what lets "speech" commands reach
                        // ChatWorkspace_CommandRecieved.
                        if (e.IsSpeechTpTextEnabled)
                        {
                            chatWorkspace.StartVoipSessionSubscribe(e.SessionId.Value);
                        }

                        if (ViewSettings.Layout == GalrinorViewLayouts.Phone)
                        {
                            SpeechManager.PostSpeechStart(e.Peer, e.Peer.FromNo, e.SessionId.Value.ToString());
                        }
                    }
                }
            }
            catch { }
        }
        private static void UserAgent_StartTalkingSoundCompleted(object sender, TalkStartedEventArgs e)
        {
            try
            {
                if (GalrinorStartupIsCompleted)
                {
                    StartTalkingSoundCompleted?.Invoke(GetInstance(), e);
                }
            }
            catch { }
        }
        private static void UserAgent_CallIncomming(object sender, CallIncomingEventArgs e)
        {
            try
            {
                if (GalrinorStartupIsCompleted)
                {
                    CallIncomming?.Invoke(GetInstance(), e);
                }
            }
            catch { }
        }

        private static void UserAgent_TalkingEnded(object sender, TalkEndEventArgs e)
        {
            try
            {
                if (GalrinorStartupIsCompleted)
                {
                    // The recording is uploaded only in the phone layout, and only when a talk
                    // start was recorded (peer set and UACCd not -1). It is uploaded under that
                    // talk's session id.
                    if (ViewSettings.Layout == GalrinorViewLayouts.Phone)
                    {
                        if (_prePeer != null && _preUacCd != -1)
                        {
                            SpeechManager.PostRecordingFile(e.AudioFile, _preSessionId);
                        }
                    }

                    // The talk state is cleared before TalkingEnd is raised, so its handlers see
                    // no active talk and later speech commands no longer match.
                    _preSessionId = string.Empty;
                    _preUacCd = -1;
                    _prePeer = null;

                    TalkingEnd?.Invoke(GetInstance(), e);
                }
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "UserAgent_TalkingEnded Failed.", ex);
            }
            // This runs whether or not startup is complete and even if the block above failed. It
            // refreshes admin settings on the main view model only when the root page is a
            // StartupPage; a failed cast or a missing page is swallowed.
            try
            {
                var navigationPage = (CustomNavigationPage)Microsoft.Maui.Controls.Application.Current.MainPage;
                if (navigationPage.RootPage is Screens.StartupPage)
                {
                    var startupPage = (Screens.StartupPage)navigationPage.RootPage;
                    if (startupPage.CurrentView != null && startupPage.CurrentView.BindingContext is Galrinor.Views.MainViewModelBase)
                    {
                        var viewModel = (Galrinor.Views.MainViewModelBase)startupPage.CurrentView.BindingContext;
                        viewModel.RefreshAdminSettings(refreshLastTiem: true);
                    }
                }
            }
            catch { }
        }
        private static void UserAgent_Batting(object sender, EventArgs e)
        {
            try
            {
                if (GalrinorStartupIsCompleted)
                {
                    Batting?.Invoke(GetInstance(), e);
                }
            }
            catch { }
        }
        private static void UserAgent_MissedCall(object sender, EventArgs e)
        {
            try
            {
                if (GalrinorStartupIsCompleted)
                {
                    MissedCall?.Invoke(GetInstance(), e);
                }
            }
            catch { }
        }

        /// <summary>
        /// Not gated on startup and not wrapped in try. With MyCd 12, e.No "12" gives Speaking.
        /// "34" matching another agent gives Listening, with SpeakerNo set to that agent's display
        /// name; an unmatched "34" keeps the raw "34". An empty No gives Connected.
        /// </summary>
        private static void UserAgent_SpeakerChanged(object sender, SpeakerChangedEventArgs e)
        {
            if (UserAgent == null || string.IsNullOrEmpty(e.No))
            {
                TalkStatus = TalkStatus.Connected;
            }
            else if (UserAgent != null && UserAgent.MyCd.ToString() == e.No)
            {
                TalkStatus = TalkStatus.Speaking;
            }
            else
            {
                var agents = UserAgent.OtherAgents();
                // Matches by comparing the agent's Cd as a string with e.No, so the formats on
                // both sides must agree.
                var agent = agents.FirstOrDefault(p => p.Cd.ToString() == e.No);
                SpeakerNo = agent != null ? ViewUtils.GetUserDisplayName(agent, false) : e.No;
                TalkStatus = TalkStatus.Listening;
            }
        }

        /// <summary>
        /// Chat events are gated on overall startup, not GALRINOR startup.
        /// </summary>
        static void ChatWorkspace_PostCreated(object sender, PostCreatedEventArgs e)
        {
            if (StartupIsCompleted)
            {
                ChatPostCreated?.Invoke(GetInstance(), e);
            }
        }

        private static void ChatWorkspace_PostUpdated(object sender, PostUpdatedEventArgs e)
        {
            if (StartupIsCompleted)
            {
                ChatPostUpdated?.Invoke(GetInstance(), e);
            }
        }

        private static void ChatWorkspace_PostCanceled(object sender, PostCanceledEventArgs e)
        {
            if (StartupIsCompleted)
            {
                ChatPostCanceled?.Invoke(GetInstance(), e);
            }
        }

        private static void ChatWorkspace_PostRead(object sender, PostReadEventArgs e)
        {
            if (StartupIsCompleted)
            {
                ChatPostRead?.Invoke(GetInstance(), e);
            }
        }

        /// <summary>
        /// Commands other than "speech" are dropped without notice.
        /// </summary>
        private static void ChatWorkspace_CommandRecieved(object sender, CommandRecievedEventArgs e)
        {
            if (StartupIsCompleted)
            {
                if (e.Command == "speech")
                {
                    // The command text is parsed once here. Its SessionId, SpeakerId, Text and Seq
                    // feed both the dispatched work and the event below.
                    var speech = new SpeechToText(e.Text);

                    // Storing the talk log and posting the text run later on the UI dispatcher.
                    // The lambda is async, so exceptions are caught and logged inside it,
                    // including the one from a null _userAgent.
                    Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () => 
                    {
                        try
                        {
                        TalkLog talklog = await _userAgent.SetAndGetSpeechTalkLogAsync(speech.SessionId, speech.SpeakerId, speech.Text);

                        if (ViewSettings.Layout == GalrinorViewLayouts.Phone)
                        {
                            // Text is posted only in the phone layout, and only when the user
                            // agent returned a talk log for this session.
                            if (talklog != null)
                            {
                                await SpeechManager.PostSpeechTextAsync(speech.SpeakerId, speech.Text, speech.Seq, speech.SessionId);
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "ChatWorkspace_CommandRecieved Failed.", ex);
                        }
                    });

                    // Raised at once, without waiting for the dispatched work, and only for the
                    // current talk. With _preSessionId "abc", a speech command for "abc" is
                    // raised; after the talk ends _preSessionId is empty, so nothing matches.
                    if (!string.IsNullOrEmpty(speech.SessionId) && _preSessionId == speech.SessionId)
                    {
                        SpeechToTextReceived?.Invoke(GetInstance(), new SpeechToTextReceivedEventArgs(speech));
                    }
                }
            }
        }

        private static void ChatWorkspace_SubscribeError(object sender, SubscribeErrorEventArgs e)
        {
            if (StartupIsCompleted)
            {
                SubscribeError?.Invoke(GetInstance(), e);
            }
        }
        /// <summary>
        /// Not gated on startup, so an unauthorized account logs out even during startup.
        /// </summary>
        private static void McAccount_UnAuthorided(object sender, EventArgs e)
        {
            Logout?.Invoke(GetInstance(), new EventArgs());
        }
        /// <summary>
        /// Forwarded unchanged and without a startup check.
        /// </summary>
        private static void LicenseManager_LicenseActivated(object sender, LicenseActivatedEventArgs e)
        {
            LicenseActivated?.Invoke(GetInstance(), e);
        }
        /// <summary>
        /// Background services are told to stop before settings are wiped, and listeners are
        /// notified both through MessagingCenter and through the LicenseDeactivated event.
        /// </summary>
        private static void LicenseManager_LicenseDeactivated(object sender, EventArgs e)
        {
            Microsoft.Maui.Controls.MessagingCenter.Send(new BackgroundServiceStopMessage(), "BackgroundServiceStop");
            // This must be read before ClearAll, because clearing settings loses the
            // exclusive-mode value that the event carries.
            bool isExclusiveMode = Settings.IsExclusiveMode();
            Settings.ClearAll();
            try
            {
                // A failing MessagingCenter subscriber is logged, so the LicenseDeactivated event
                // below is still raised.
                Microsoft.Maui.Controls.MessagingCenter.Send<string>("License", "LicenseDeactivated");
            }
            catch(Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(LicenseDeactivated) Failed.", ex);
            }
            LicenseDeactivated?.Invoke(GetInstance(), new LicenseDeactivatedEventArgs(isExclusiveMode));
        }
        /// <summary>
        /// Like deactivation, but the refresh token is kept across ClearAll and passed along with
        /// the original activation args. No "LicenseDeactivated" MessagingCenter message is sent
        /// here.
        /// </summary>
        private static void LicenseManager_LicenseReactivated(object sender, LicenseActivatedEventArgs e)
        {
            Microsoft.Maui.Controls.MessagingCenter.Send(new BackgroundServiceStopMessage(), "BackgroundServiceStop");
            bool isExclusiveMode = Settings.IsExclusiveMode();
            string currentRefreshToken = Settings.McAccountRefreshToken;
            Settings.ClearAll();
            LicenseReactivated?.Invoke(GetInstance(), new LicenseReactivatedEventArgs(currentRefreshToken, e, new LicenseDeactivatedEventArgs(isExclusiveMode)));
        }
    }
}
