/*
 * Drives the app's two-stage startup through shared static state plus the Global and Settings
 * stores. Start begins initialization without waiting for it and at once shows either the main app
 * or the use-app page, depending on whether licence codes are stored. Step 1 prepares the account
 * object and the licence manager. Step 2 runs only once licence codes exist: it sets up voice, the
 * resident background task, MLoca polling and chat, and retries every 10 seconds until it gets
 * through. Step 2 can also be started later by the licence-activated and account-authorised
 * handlers, and a private Status value keeps each step from running out of order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Plugin.Chat;
using Plugin.MLoca;
using Plugin.Galrinor;
using Plugin.Galrinor.Audio;
using Plugin.Galrinor.Net;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Data.WebServices;
using Galrinor.Shared.Devices;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Shared.Initializing
{
    /// <summary>
    /// Base for platform startups. Subclasses supply the background task, audio settings and device
    /// info through the four abstract hooks. All initialization state is static, so every instance
    /// in the process shares it.
    /// </summary>
    public abstract class StartupBase : IStartup
    {
        /// <summary>
        /// Static, so the resident background task is started at most once per process, even when
        /// step 2 is retried or run from another instance. It is set only after StartBackgroundTask
        /// returns without throwing.
        /// </summary>
        static bool BackgroundServiceStarted = false;
        static IApp _app;

        /// <summary>
        /// Runs step 1 and then step 2 on a thread-pool thread. Step 1 runs only from None. Step 2
        /// runs only when licence codes are stored and step 1 ended in Step1Initialized. Otherwise
        /// step 2 waits for a later call from OnLicenseActivated or OnAuthorided.
        /// </summary>
        protected static async Task StartInitializeAsync(StartupBase startup)
        {
            await Task.Run(async () =>
            {
                if (Status == StartupStatus.None)
                {
                    await StartInitializeStep1Async(startup);
                }

                if (HasLicense() && Status == StartupStatus.Step1Initialized)
                {
                    await StartInitializeStep2Async(startup);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// True only when UserAgentCd is positive and CustomerCd is non-empty. For example,
        /// UserAgentCd 0 with any customer code gives false.
        /// </summary>
        protected static bool HasLicense()
        {
            var hasLicense = Settings.UserAgentCd > 0 && !string.IsNullOrEmpty(Settings.CustomerCd);
            return hasLicense;
        }

        /// <summary>
        /// Builds the account and the licence manager, moving Status from None through
        /// Step1Initializing to Step1Initialized. Any exception sets Status back to None, so a
        /// later StartInitializeAsync call can run step 1 again. The end log is written either way.
        /// </summary>
        private static async Task StartInitializeStep1Async(StartupBase startup)
        {
            // Keeps a second caller from repeating step 1 once it has started or finished.
            if (Status != StartupStatus.None)
            {
                return;
            }

            EventLogger.LogStartMedhot("StartupBase.InitializeStep1()");
            Status = StartupStatus.Step1Initializing;
            try
            {
                await Task.Run(() =>
                {
                    // 初期化
                    if (Settings.SessionServer == null)
                    {
                        // Default endpoint, used only when no session server has been stored.
                        Settings.SessionServer = new IPEndPoint("0.0.0.0", 40000);
                    }

                    // Each run of step 1 creates a fresh account object that replaces the current
                    // one. ReplaceMcAccount also moves the Authorided handler onto it.
                    var mcAccount = new McAccount(AppConfiguration.GetIntance());
                    ReplaceMcAccount(startup, mcAccount);
                    if (HasLicense())
                    {
                        string refreshToken = null;
                        // Reading the token is wrapped on its own, so a storage failure is logged
                        // and only skips the refresh; the rest of step 1 still runs.
                        try
                        {
                            refreshToken = Settings.McAccountRefreshToken;
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogError("iMESH", "設定情報にアクセスできませんでした。セキュアストレージへアクセスできなくなっている可能性があります。", ex);
                        }

                        if (!string.IsNullOrEmpty(refreshToken))
                        {
                            Global.McAccount.ForceAuthorizedAndBackgroundRefresh(Settings.McAccountRefreshToken); // オンライン確認してリフレッシュトークンを保存ところまでバックグラウンド処理で実行
                        }

                    }

                    // The licence manager is created once and kept across step 1 retries, so
                    // OnLicenseActivated is attached only once.
                    if (Global.LicenseManager == null)
                    {
                        Global.LicenseManager = new LicenseManager(Settings.CustomerCd);
                        Global.LicenseManager.LicenseActivated += startup.OnLicenseActivated;
                    }

                    // Start is called only when the manager is not already running, so a retried
                    // step 1 doesn't start it twice.
                    if (!Global.LicenseManager.IsStarted)
                    {
                        Global.LicenseManager.Start();
                    }

                    // Set inside the lambda, so it is reached only when every step above completed
                    // without throwing.
                    Status = StartupStatus.Step1Initialized;
                });
            }
            catch (Exception ex)
            {
                Status = StartupStatus.None;
                EventLogger.LogError("iMESH", "StartupBase.InitializeStep1() Error.", ex);
            }
            finally
            {
                EventLogger.LogEndMedhot("StartupBase.InitializeStep1()");
            }
        }

        /// <summary>
        /// Sets up voice, the background service, MLoca and chat, moving Status from
        /// Step1Initialized through Step2Initializing to Step2Initialized. It is called from
        /// StartInitializeAsync, OnLicenseActivated and OnAuthorided. The Status check makes every
        /// caller after the first one from Step1Initialized return at once. A failure outside the
        /// retry loop sets Status back to Step1Initialized, so a later call can try again.
        /// </summary>
        private static async Task StartInitializeStep2Async(StartupBase startup)
        {
            if (Status != StartupStatus.Step1Initialized)
            {
                return;
            }

            EventLogger.LogStartMedhot("StartupBase.InitializeStep2()");
            Status = StartupStatus.Step2Initializing;
            try
            {
                await Task.Run(async () =>
                {
                    // Retry loop: any exception not caught inside is logged, and the whole
                    // sequence starts over after 10 seconds. Each part is guarded by a null check
                    // or a completion flag in Global. Parts that already succeeded are skipped on
                    // the next pass, so only the failed part and the parts after it run again.
                    while (true)
                    {
                        try
                        {
                            if (Global.UserAgent == null)
                            {
                                EventLogger.LogDebug("iMESH", "音声処理のセットアップ開始");
                                Global.UserAgent = startup.SetupGalrinor();
                                EventLogger.LogDebug("iMESH", "音声処理のセットアップ終了");
                            }

                            if (!BackgroundServiceStarted)
                            {
                                EventLogger.LogDebug("iMESH", "バックグラウンド(常駐)サービスの開始処理開始");
                                startup.StartBackgroundTask();
                                EventLogger.LogDebug("iMESH", "バックグラウンド(常駐)サービスの開始処理終了");

                                BackgroundServiceStarted = true;
                            }

                            // Voice startup covers the licence check, the master data load, call
                            // rejection and settings polling. It runs once and is then marked
                            // complete.
                            if (!Global.GalrinorStartupIsCompleted)
                            {
                                if (Global.UserAgentInfo == null)
                                {
                                    EventLogger.LogDebug("iMESH", "音声サービスのライセンス確認");
                                    try
                                    {
                                        // A null result means the voice licence is invalid. The
                                        // licence manager is deactivated, and the throw is caught
                                        // just below, so it is only logged and does not restart
                                        // step 2. UserAgentInfo stays null in that case.
                                        var userAgentInfo = CrossGalrinor.Current.GetMe();
                                        if (userAgentInfo == null)
                                        {
                                            Global.LicenseManager.Deactiveate();
                                            throw new Exception("音声サービスのライセンスが無効です。");
                                        }
                                        else
                                        {
                                            Global.UserAgentInfo = userAgentInfo;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        EventLogger.LogError("iMESH", "音声サービスライセンスチェック処理中のエラー。", ex);
                                    }
                                }

                                EventLogger.LogDebug("iMESH", "音声の初期データロードの開始");
                                // SetupVoipMaster throws when any master list is missing. Catching
                                // it here means a failed load is logged, but voice startup is
                                // still marked complete.
                                try
                                {
                                    StartupBase.SetupVoipMaster();
                                }
                                catch (Exception ex)
                                {
                                    EventLogger.LogError("iMESH", "音声の初期データロード処理中のエラー。", ex);
                                }
                                
                                EventLogger.LogDebug("iMESH", "音声の初期データロードの終了");
                                // 着信拒否処理を初期化
                                EventLogger.LogDebug("iMESH", "着信拒否処理を開始");
                                CallRejectionUtility.Instance.Initilize();
                                EventLogger.LogDebug("iMESH", "着信拒否処理を終了");

                                AppSettingUtility.StartPolling();

                                Global.GalrinorStartupIsCompleted = true;
                            }

                            // This only starts the MLoca polling loop in the background and
                            // returns at once. The flag is therefore set before the first licence
                            // check, which runs 10 seconds later.
                            if (!Global.MLocaStartupIsCompleted)
                            {
                                EventLogger.LogDebug("iMESH", "モバロケセットアップと有効状態の監視の開始処理を開始");
                                StartupBase.SetupMLocaAndStartLicenseCheck();
                                EventLogger.LogDebug("iMESH", "モバロケセットアップと有効状態の監視の開始処理を終了");
                                Global.MLocaStartupIsCompleted = true;
                            }

                            // SetupChat returns null when no chat user id is stored. ChatWorkspace
                            // then stays null and setup is tried again on each retry pass, while
                            // the chat data loading below still runs.
                            if (Global.ChatWorkspace == null)
                            {
                                EventLogger.LogDebug("iMESH", "チャットのセットアップを開始");
                                Global.ChatWorkspace = startup.SetupChat();
                                EventLogger.LogDebug("iMESH", "チャットのセットアップを終了");
                            }

                            // Loads chat users and groups, runs a first channel sync and starts
                            // the resync loop. If that first sync throws, the handler below is not
                            // yet attached and the whole block runs again on the next pass.
                            if (!Global.ChatStartupIsCompleted)
                            {
                                EventLogger.LogDebug("iMESH", "チャットの初期データロードを開始");
                                ContactListUtility.GetChatUsers(false, false);
                                ContactListUtility.GetChatGroups(false, false);
                                StartupBase.SetupSyncSubscribeChannels();
                                // Attached just before the flag is set, so it is added at most
                                // once while the flag stays set.
                                Global.SubscribeError += StartupBase.OnSubscribeError;
                                EventLogger.LogDebug("iMESH", "チャットの初期データロードを終了");
                                Global.ChatStartupIsCompleted = true;
                            }
                            // Reached only when every part above succeeded or had already been
                            // done.
                            break;
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogError("iMESH", "StartupBase.InitializeStep2() Error.", ex);
                            await Task.Delay(TimeSpan.FromSeconds(10));
                        }
                    }

                    // リフレッシュスパンはリージョンごとに変更する
                    var span = TimeSpan.FromHours(3);
                    // The span is 3 hours in the JP region and 12 hours elsewhere. The same span
                    // is applied to the voice agent's three refresh spans and to the chat cache.
                    if (Settings.UsageRegion != UsageRegions.JP)
                    {
                        span = TimeSpan.FromHours(12);
                    }

                    // From here on, an exception is caught by the outer handler, which sets Status
                    // back to Step1Initialized.
                    Global.UserAgent.OtherUserAgentRefreshSpan = span;
                    Global.UserAgent.UserAgentInfoRefreshSpan = span;
                    Global.UserAgent.GroupsRefreshSpan = span;
                    // Chat is optional, so its cache span is set only when a workspace exists.
                    if (Global.ChatWorkspace != null)
                    {
                        Global.ChatWorkspace.CacheRefreshSpan = span;
                    }

                    Status = StartupStatus.Step2Initialized;

                    // UIから呼ばれるイベントハンドラ登録
                    MessagingCenter.Subscribe<Messages.BackgroundServiceStopMessage>(startup, "BackgroundServiceStop", (message) =>
                    {
                        // Registered with the startup instance as the subscriber. When the UI
                        // sends BackgroundServiceStop, this calls the subclass hook that stops the
                        // background task.
                        startup.StopBackgroundTask();
                    });

                    // Set after Status and the message subscription, so it marks that the whole
                    // step 2 sequence finished.
                    Global.StartupIsCompleted = true;
                });
            }
            catch (Exception ex)
            {
                Status = StartupStatus.Step1Initialized;
                EventLogger.LogError("iMESH", "StartupBase.InitializeStep2() Error.", ex);
            }
            finally
            {
                EventLogger.LogEndMedhot("StartupBase.InitializeStep2()");
            }
        }

        /// <summary>
        /// Performs one channel sync. A failure is logged as a warning and rethrown, so each caller
        /// decides whether to retry, ignore it or restart step 2. The end log is written only on
        /// success.
        /// </summary>
        private static void DoSyncSubscribeChannels()
        {
            EventLogger.LogStartMedhot("StartupBase.DoSyncSubscribeChannels()");
            try
            {
                ChatUtils.SyncSubscribeChannels(false);
            }
            catch (Exception ex)
            {
                EventLogger.LogWarn("iMESH", $"音声グループと購読するチャンネルの同期が失敗しました。{ex.Message}, {ex.StackTrace}");
                throw;
            }

            EventLogger.LogEndMedhot("StartupBase.DoSyncSubscribeChannels()");
        }

        /// <summary>
        /// Runs one sync right away, letting its exception reach step 2's retry loop. Only after
        /// that succeeds does it start a loop that resyncs every 1,800,000 ms (30 minutes) and
        /// retries after 30,000 ms (30 seconds) when a sync fails.
        /// </summary>
        private static void SetupSyncSubscribeChannels()
        {
            EventLogger.LogStartMedhot("StartupBase.SetupSyncSubscribeChannels()");
            DoSyncSubscribeChannels();
            // StartNew with an async lambda returns a task for the outer delegate, which completes
            // at its first await. The result is discarded, so nothing waits on this endless loop.
            var _ = Task.Factory.StartNew(async () =>
            {
                await Task.Delay(1800000);
                while (true)
                {
                    try
                    {
                        DoSyncSubscribeChannels();
                    }
                    catch (Exception)
                    {
                        await Task.Delay(30000);
                        continue;
                    }

                    await Task.Delay(1800000);
                }
            });
            EventLogger.LogEndMedhot("StartupBase.SetupSyncSubscribeChannels()");
        }

        /// <summary>
        /// Handles Global.SubscribeError by resyncing channels. It swallows the rethrown exception,
        /// which DoSyncSubscribeChannels has already logged, so a failed resync ends quietly.
        /// </summary>
        private static void OnSubscribeError(object sender, SubscribeErrorEventArgs e)
        {
            EventLogger.LogStartMedhot("StartupBase.OnSubscribeError()");
            try
            {
                DoSyncSubscribeChannels();
            }
            catch
            {
            }

            EventLogger.LogEndMedhot("StartupBase.OnSubscribeError()");
        }

        /// <summary>
        /// Loads the other agents, all groups and the own group through Global.UserAgent, passing
        /// true to each call. If a call fails, the error is logged and the later values stay null.
        /// The null check then throws, so a thrown call and a null result both end in the same
        /// exception.
        /// </summary>
        private static void SetupVoipMaster()
        {
            IEnumerable<Plugin.Galrinor.Models.UserAgent> userAgents = null;
            IEnumerable<Plugin.Galrinor.Models.Group> groups = null;
            Plugin.Galrinor.Models.GroupSettingInfo groupSettingInfo = null;

            try
            {
                userAgents = Global.UserAgent.OtherAgents(true);
                groups = Global.UserAgent.GetAllGroups(true);
                groupSettingInfo = Global.UserAgent.GetMyGroup(true);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "音声の初期データロード処理中のエラー。", ex);
            }

            if (userAgents == null || groups == null || groupSettingInfo == null)
            {
                throw new Exception("音声のマスタデータ取得に失敗しました。");
            }
        }

        /// <summary>
        /// Starts a background loop that keeps the MLoca service running in step with the device
        /// licence and reports changes through MessagingCenter. It waits 10 seconds before the
        /// first check. Errors are logged and polling continues. The loop ends when the licence is
        /// missing or the mobile id has changed.
        /// </summary>
        private static void SetupMLocaAndStartLicenseCheck()
        {
            var _ = Task.Factory.StartNew(async () =>
            {
                await Task.Delay(10000);

                while (true)
                {
                    try
                    {
                        Console.WriteLine($"DACHECK|@M@|POL|MLoca License Check polling.");

                        // Starts the service before the licence check when it isn't running.
                        // MLocaServiceStarted is sent only if the start actually left the service
                        // running.
                        if (!CrossMLoca.Current.IsRunning)
                        {
                            await CrossMLoca.Current.StartAsync(Global.McAccount, Settings.MlocaMobileId, Settings.MGateServer, Settings.MLocaMobile);

                            if (CrossMLoca.Current.IsRunning)
                            {
                                try
                                {
                                    MessagingCenter.Send(new Messages.MLocaLicenseChangedMessage(), "MLocaServiceStarted");
                                }
                                catch (Exception ex)
                                {
                                    EventLogger.LogError("iMESH", "MessagingCenter.Send(MLocaServiceStarted) Failed.", ex);
                                }
                            }
                        }

                        // A non-null result means the device licence is valid. Null leads to the
                        // else branch, which stops the service if it had been licensed and always
                        // ends the loop.
                        var me = CrossMLoca.Current.CheckDeviceLicense();
                        if (me != null)
                        {
                            // ライセンスが有効の場合

                            bool isComebackLicense = false;
                            // First time licensed: store the id from Me and set the flag. The id
                            // comparison below then matches, and the change message is sent once
                            // further down.
                            if (!Settings.MlocaLicensed)
                            {
                                // 最初のとき
                                Settings.MlocaLicensed = true;
                                Settings.MlocaMobileId = CrossMLoca.Current.Me.Id;
                                isComebackLicense = true;
                            }

                            // Example: stored id A, Me.Id B. The stored id becomes B, licensed is
                            // cleared, the service is stopped, MLocaLicenseChanged is sent and the
                            // loop ends. The loop also ends if Stop throws.
                            if (Settings.MlocaMobileId != CrossMLoca.Current.Me.Id)
                            {
                                // モバロケのモバイルIDが変わった場合
                                Settings.MlocaMobileId = CrossMLoca.Current.Me.Id;

                                try
                                {
                                    // ライセンスの有効が切り替わらないように次回までライセンスを切り替えておく
                                    Settings.MlocaLicensed = false;
                                    CrossMLoca.Current.Stop();

                                    try
                                    {
                                        MessagingCenter.Send(new Messages.MLocaLicenseChangedMessage(), "MLocaLicenseChanged");
                                    }
                                    catch (Exception ex)
                                    {
                                        EventLogger.LogError("iMESH", "MessagingCenter.Send(MLocaLicenseChanged) Failed.", ex);
                                    }

                                    break;
                                }
                                catch(Exception ex)
                                {
                                    EventLogger.LogError("iMESH", "CrossMLoca.Current.Stop() Failed.", ex);
                                    break;
                                }
                            }

                            // If the service is not running, it is restarted and the change is
                            // announced. If it was already running, the change is announced only
                            // when the licence was newly recognised in this pass, so a steady
                            // valid licence sends nothing.
                            if (!CrossMLoca.Current.IsRunning)
                            {
                                await CrossMLoca.Current.StartAsync(Global.McAccount, Settings.MlocaMobileId, Settings.MGateServer, Settings.MLocaMobile);

                                try
                                {
                                    MessagingCenter.Send(new Messages.MLocaLicenseChangedMessage(), "MLocaLicenseChanged");
                                }
                                catch (Exception ex)
                                {
                                    EventLogger.LogError("iMESH", "MessagingCenter.Send(MLocaLicenseChanged) Failed.", ex);
                                }
                            }
                            else if (isComebackLicense)
                            {
                                // 新規でライセンスが有効になった場合だけ
                                try
                                {
                                    MessagingCenter.Send(new Messages.MLocaLicenseChangedMessage(), "MLocaLicenseChanged");
                                }
                                catch (Exception ex)
                                {
                                    EventLogger.LogError("iMESH", "MessagingCenter.Send(MLocaLicenseChanged) Failed.", ex);
                                }
                            }
                        }
                        else
                        {
                            // Only a change from licensed to unlicensed clears the stored id,
                            // stops the service and sends a change message.
                            if (Settings.MlocaLicensed)
                            {
                                Settings.MlocaLicensed = false;
                                Settings.MlocaMobileId = null;
                                CrossMLoca.Current.Stop();

                                try
                                {
                                    MessagingCenter.Send(new Messages.MLocaLicenseChangedMessage(), "MLocaLicenseChanged");
                                }
                                catch (Exception ex)
                                {
                                    EventLogger.LogError("iMESH", "MessagingCenter.Send(MLocaLicenseChanged) Failed.", ex);
                                }
                            }

                            break;
                        }
                    }
                    catch(Exception ex)
                    {
                        EventLogger.LogWarn("iMESH", $"モバロケサービスの有効状態の定期チェックが失敗しました。{ex.Message}, {ex.StackTrace}");
                    }

                    // Polls every 30 seconds while MLocaMobile is null, otherwise every 3,600,000
                    // ms (one hour).
                    if (Settings.MLocaMobile == null)
                        await Task.Delay(1000 * 30);
                    else
                        await Task.Delay(1000 * 60 * 60 * 1);
                }
            });
        }

        /// <summary>
        /// Initialization starts without being awaited, so it runs in the background while the page
        /// is chosen right away from the stored licence codes. With codes, the app starts through
        /// OnStart. Without them, the use-app page is shown and step 2 waits for a licence or
        /// authorisation event.
        /// </summary>
        public void Start(IApp app, StartupArgument args)
        {
            StartInitializeAsync(this);

            _app = app;
            if (HasLicense())
            {
                _app.OnStart(args);
            }
            else
            {
                _app.StartUseAppPage();
            }
        }

        /// <summary>
        /// Shared progress of the two steps. Each step checks it on entry, sets the in-progress
        /// value, and on failure resets it to the value it started from.
        /// </summary>
        private static StartupStatus Status { get; set; } = StartupStatus.None;

        /// <summary>
        /// Moves the OnAuthorided handler from the previous account to the new one, so only the
        /// current account can trigger step 2. If the same instance is passed again, removing and
        /// then adding leaves exactly one subscription.
        /// </summary>
        private static void ReplaceMcAccount(StartupBase startup, IMcAccount mcAccount)
        {
            if (Global.McAccount != null)
            {
                Global.McAccount.Authorided -= startup.OnAuthorided;
            }

            mcAccount.Authorided += startup.OnAuthorided;

            Global.McAccount = mcAccount;
        }

        /// <summary>
        /// Creates the voice user agent from stored settings. The packet format is Version2 in the
        /// JP region and Version3 elsewhere, and the phone flag is set when the view layout is
        /// Phone.
        /// </summary>
        private IUserAgent SetupGalrinor()
        {
            IUserAgent _userAgent = null;
            
            var vm = GetDeviceInfo();
            SendVoicePacketFormatVersion version = SendVoicePacketFormatVersion.Version3;
            if (Settings.UsageRegion == UsageRegions.JP)
            {
                version = SendVoicePacketFormatVersion.Version2;
            }
            var audioSetting = CreateAudioSetting();
            bool useSendDifeAmbientData = false;
            useSendDifeAmbientData = true;
            _userAgent = CrossGalrinor.Current.Setup(Global.McAccount, Settings.CustomerCd, Settings.UserAgentCd, Settings.UserAgentType, Settings.ServerInfo, Settings.SessionServer, version, ViewSettings.Layout == GalrinorViewLayouts.Phone, vm.FirmVersion, Settings.SessionServerKeepaliveInterval, audioSetting, useSendDifeAmbientData);

            // 開発者モード時は開発者が確認しやすいように蓄積先のプラットフォーム非依存のパス決定(通話中録音は除く)
            if (Settings.IsDeveloperMode)
            {
                // The path is the document directory, then the package name, then rec, joined with
                // slashes.
                string fileSystemPath = Plugin.XamarinUtil.FileSystem.DocumentDirectory;
                string appName = Plugin.XamarinUtil.AppInfo.PackageName;
                _userAgent.AudioRecordFileStoragePath = $"{fileSystemPath}/{appName}/rec";
            }

            // After a successful setup, a background loop waits 60 seconds and then calls
            // UpdateAppInfo every 10,800,000 ms (3 hours). When the call throws, it retries after
            // 60 seconds. The task is neither awaited nor stored.
            if (_userAgent != null)
            {
                // 3時間ごと
                var cycleTime = 3 * 60 * 60 * 1000;
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(60 * 1000);

                    while (true)
                    {
                        try
                        {
                            Console.WriteLine($"DACHECK|@V@|POL|AppInfo Update polling.");
                            CrossGalrinor.Current.UpdateAppInfo();
                        }
                        catch (Exception)
                        {
                            await Task.Delay(60 * 1000);
                            continue;
                        }

                        await Task.Delay(cycleTime);
                    }
                });
            }

            return _userAgent;
        }

        /// <summary>
        /// Starts the chat workspace for the stored chat user id, or returns null when none is
        /// stored.
        /// </summary>
        private IWorkspace SetupChat()
        {
            var workspaceId = Settings.ChatUserId;
            if (workspaceId != null)
            {
                var workspace = CrossChat.Current.Start(Global.McAccount, workspaceId);
                return workspace;
            }

            return null;
        }

        /// <summary>
        /// Called by the licence manager when a licence is activated. It copies the licence data
        /// into Settings and reloads the interval and GPS values from AppConfiguration. It then
        /// switches to the event's account, announces the activation and tries step 2.
        /// </summary>
        private void OnLicenseActivated(object sender, LicenseActivatedEventArgs e)
        {
            EventLogger.LogDebug("iMESH", "StartupBase.OnLicenseActivated()");

            Settings.CustomerCd = e.CustomerCd;
            Settings.UserAgentCd = e.UserAgentCd;
            Settings.UserAgentType = (Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.UATypes)e.UaType;
            Settings.McAccountRefreshToken = e.McAccount.RefreshToken;
            Settings.ChatUserId = e.ChatUserId;
            
            // ライセンス認証のMLoca情報を保存
            Settings.MlocaMobileId = e.MlocaMobileId;
            // MLoca counts as licensed only when the event carries a non-empty mobile id.
            Settings.MlocaLicensed = !string.IsNullOrEmpty(e.MlocaMobileId);
            
            // ライセンス認証のMGate情報を保存
            Settings.GgwTerminalId = e.GgwTerminalId;
            // ライセンス認証のUA種別情報を保存
            Settings.UaType = e.UaType;

            var appConfiguration = AppConfiguration.GetIntance();
            Settings.SessionServerKeepaliveInterval = appConfiguration.GetSessionServerKeepaliveInterval();
            // IntervalModeタイマをライセンスチェックで常に初期化するために0を設定
            Settings.IntervalModeTimer = 0;
            Settings.MlocaGpsSpan = appConfiguration.GetMlocaGpsSpan();
            Settings.MlocaGpsMinTime = appConfiguration.GetGpsMinTime();
            Settings.MlocaGpsMinDistance = appConfiguration.GetGpsMinDistance();
            
            Settings.LicensePageUpdateDisabled = false;

            // The account is replaced before step 2, so voice, MLoca and chat setup use the newly
            // activated account.
            ReplaceMcAccount(this, e.McAccount);
            // A send failure is only logged, so step 2 is still attempted.
            try
            {
                MessagingCenter.Send("License", "LicenseActivated");
            }
            catch(Exception ex)
            {
                EventLogger.LogError("iMESH", "MessagingCenter.Send(LicenseActivated) Failed.", ex);
            }

            // Not awaited. Step 2 runs only if Status is Step1Initialized, so an activation during
            // or after step 2 only updates the stored settings.
            StartInitializeStep2Async(this);
        }

        /// <summary>
        /// Raised by the current account after authorisation. It stores the account's refresh
        /// token, which the next step 1 passes to ForceAuthorizedAndBackgroundRefresh, then tries
        /// step 2 under the same Status guard.
        /// </summary>
        private void OnAuthorided(object sender, EventArgs e)
        {
            EventLogger.LogDebug("iMESH", "StartupBase.OnAuthorided()");

            Settings.McAccountRefreshToken = Global.McAccount.RefreshToken;

            StartInitializeStep2Async(this);
        }

        /// <summary>
        /// Platform hooks. StartBackgroundTask is called from step 2 until it first succeeds, and
        /// StopBackgroundTask on the BackgroundServiceStop message. CreateAudioSetting and
        /// GetDeviceInfo supply SetupGalrinor.
        /// </summary>
        protected abstract void StartBackgroundTask();
        protected abstract void StopBackgroundTask();
        protected abstract AudioSetting CreateAudioSetting();
        protected abstract IDeviceInfo GetDeviceInfo();
    }
}
