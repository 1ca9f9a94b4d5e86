/*
 * Runs the handheld app: it picks the view the startup page shows (license, login, splash or main)
 * and reacts to call events from the shared user agent and to MLoca changes. The constructor
 * attaches handlers to the startup and license events on Global, and runs the startup handlers at
 * once if startup has already finished. After galrinor startup completes, the call handlers are
 * attached and the main view is shown; before that, OnStart shows the splash. The incoming-call
 * and talk-end handlers share one cancellation source for the incoming-call dialog, and call
 * results become page changes or toasts on the UI thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Galrinor.Controls;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Messages;
using Galrinor.Shared.Resx;
using Galrinor.Shared.Views;
using Galrinor.Views;
using Galrinor.Views.Handy;
using Plugin.MLoca;
using static Plugin.MLoca.MLocaApiClient;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using Galrinor.Handy.Views.v2;

namespace Galrinor
{
    /// <summary>
    /// 実機専用アプリのクラス
    /// </summary>
    public class AppHandy : AppBase, IApp
    {
        // シングルトンインスタンス
        private static AppHandy _instance = null;

        /// <summary>
        /// Cancellation source for the incoming-call dialog that is open now.
        /// UserAgent_CallIncoming replaces it with a new one, and both UserAgent_CallIncoming and
        /// UserAgent_TalkingEnded cancel it so the dialog closes. It stays null until the first
        /// individual incoming call.
        /// </summary>
        private CancellationTokenSource _incommingDialogCts = null;
        /// <summary>
        /// The main view, built once by ShowMainAsync and reused on later calls. Which type it gets
        /// depends on Settings.UiVersion at the first call, so a later change to UiVersion does not
        /// swap it.
        /// </summary>
        private ContentViewBase _mainView = null;

        /// <summary>
        /// Private constructor, so the only instance comes from GetInstance. For each startup event
        /// it runs the handler first if that startup has already finished, and then subscribes for
        /// a later completion.
        /// </summary>
        private AppHandy()
        {
            // Global raises GalrinorStartupCompleted only once, when startup finishes. If that
            // happened before this instance existed, only this direct call attaches the call
            // handlers and shows the main view.
            if (Global.GalrinorStartupIsCompleted)
            {
                // vptのスタートアップを完了している場合はイベントハンドラを呼び出す
                Global_GalrinorStartupCompleted(this, new EventArgs());
            }

            // Same catch-up as for galrinor startup, so the MLoca address and mobile handlers are
            // attached even when MLoca started first.
            if (Global.MLocaStartupIsCompleted)
            {
                // MLocaのスタートアップを完了している場合はイベントハンドラを呼び出す
                Global_MLocaStartupCompleted(this, new EventArgs());
            }

            // vptのスタートアップを完了した時のイベントハンドラを登録
            Global.GalrinorStartupCompleted += Global_GalrinorStartupCompleted;

            // MLocaのスタートアップを完了した時のイベントハンドラを登録
            Global.MLocaStartupCompleted += Global_MLocaStartupCompleted;

            // ライセンス操作で有効化が成功した時のイベントハンドラを登録
            Global.LicenseActivated += Global_LicenseActivated;
        }

        /// <summary>
        /// AppHandy.GetInstance<para>
        /// AppHandyのシングルトンインスタンスを返す</para>
        /// </summary>
        /// <returns>AppHandyのシングルトンインスタンス</returns>
        public static AppHandy GetInstance()
        {
            // The instance is created lazily on the first call. Every later call returns that same
            // object, so the Global event subscriptions made in the constructor are made once.
            if (_instance == null)
            {
                // Creating the instance runs the constructor, which may call ShowMainAsync at once
                // if galrinor startup has already completed.
                _instance = new AppHandy();
            }

            return _instance;
        }

        /// <summary>
        /// AppBase.IsShownPage<para>
        /// ライセンス画面、ログイン画面、メイン画面のいずれかが表示されているかどうかを取得する</para>
        /// </summary>
        /// <returns>bool:ライセンス画面、ログイン画面、メイン画面のいずれかが表示されているか検知フラグ true:表示されている false:表示されていない</returns>
        public bool IsShownPage
        {
            get
            {
                // Returns true only when the main page is a CustomNavigationPage, its root page is
                // a StartupPage, and the current view is not a SplashView. A StartupPage whose
                // CurrentView is null also counts as shown, because null is not a SplashView.
                if (Application.Current.MainPage is CustomNavigationPage page)
                {
                    if (page.RootPage is StartupPage startupPage)
                    {
                        if (!(startupPage.CurrentView is SplashView))
                        {
                            // スプラッシュ画面以外、だったらtrue
                            return true;
                        }
                    }
                }

                // Any other page arrangement, such as a different main page or a root page that is
                // not a StartupPage, counts as not shown.
                return false;
            }
        }

        /// <summary>
        /// AppHandy.StartUseAppPage<para>
        /// Vptアプリを利用開始する画面を表示する</para>
        /// </summary>
        public void StartUseAppPage()
        {
            // Starting to use the app always begins at the license view. Moving on to login or
            // main is handled by other calls.
            ShowLicensePage();
        }

        /// <summary>
        /// AppHandy.ShowLicensePage<para>
        /// ライセンス画面を表示する</para>
        /// </summary>
        public void ShowLicensePage()
        {
            EventLogger.LogTrace("iMESH", "AppHandy.ShowLicensePage()");
            // Dispatched so that page navigation runs on the UI thread, whichever thread called
            // this. The method returns before the view changes.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                // ルート画面を表示
                try
                {
                    // Returns to the root page first so that the StartupPage is on top before its
                    // view is switched.
                    await PopToRootAsync();
                }
                catch (System.Exception e)
                {
                    // A failed pop is only logged, and the view is still switched on the
                    // StartupPage.
                    EventLogger.LogError("iMESH", "AppHandy.ShowLicensePage() PopToRootAsync Failed.", e);
                }

                // If no StartupPage is found, nothing is switched and the call has no visible
                // effect.
                StartupPage page = GetStartupPage();
                if (page != null)
                {
                    page.SwitchView(new LicenseView());
                }
            });
        }

        /// <summary>
        /// AppHandy.ShowLoginPage<para>
        /// ログイン(利用登録)画面を表示する</para>
        /// </summary>
        public void ShowLoginPage()
        {
            EventLogger.LogTrace("iMESH", "AppHandy.ShowLoginPage()");
            // Same pattern as ShowLicensePage: pop to the root on the UI thread, log any failure,
            // then switch the StartupPage's view.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                // ルート画面を表示
                try
                {
                    await PopToRootAsync();
                }
                catch (System.Exception e)
                {
                    EventLogger.LogError("iMESH", "AppHandy.ShowLoginPage() PopToRootAsync Failed.", e);
                }

                StartupPage page = GetStartupPage();
                if (page != null)
                {
                    LoginView loginView = new LoginView();
                    // The login view is bound to a new view model built from the current account,
                    // so each call starts with fresh login state.
                    loginView.BindingContext = new LoginViewModel(App.CurrentMcAccount());
                    page.SwitchView(loginView);
                }
            });
        }

        /// <summary>
        /// AppHandy.ShowSplashPage<para>
        /// スプラッシュ画面を表示する</para>
        /// </summary>
        public void ShowSplashPage()
        {
            EventLogger.LogTrace("iMESH", "AppHandy.ShowSplashAsync()");
            // Same pop-then-switch pattern as the license and login pages. It can run several
            // times, for example from OnStart and from Global_LicenseActivated.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                // ルート画面を表示
                try
                {
                    await PopToRootAsync();
                }
                catch (System.Exception e)
                {
                    EventLogger.LogError("iMESH", "AppHandy.ShowSplashAsync() PopToRootAsync Failed.", e);
                }

                StartupPage page = GetStartupPage();
                // A new SplashView is created only when the splash is not already the current
                // view. Repeated calls therefore leave the splash that is already showing in
                // place.
                if ((page != null) && !(page.CurrentView is SplashView))
                {
                    SplashView splashView = new SplashView();
                    page.SwitchView(splashView);
                }
            });
        }

        /// <summary>
        /// Global.LicenseActivated<para>
        /// ライセンス操作で有効化が成功した時のイベントハンドラ</para>
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">galrinor.shared.LicenseActivatedEventArgs</param>
        private void Global_LicenseActivated(object sender, LicenseActivatedEventArgs e)
        {
            // Both branches set UiVersion to "2", so after this handler UiVersion is "2" whatever
            // the usage region is. ShowMainAsync then builds MainView instead of MainHandyView if
            // it has not built a view yet.
            if (Settings.UsageRegion != 0)
            {
                // 利用地域が設定されている場合は強制的に2.0
                Settings.UiVersion = "2";
            }
            else
            {
                // デフォルトを2.0に変更したので、常に2.0が設定されるように変更。
                Settings.UiVersion = "2";
            }

            // While startup is still in progress, the splash is shown after activation. The main
            // view comes later, from the startup-completed handler.
            if (!Global.StartupIsCompleted)
            {
                // スタートアップ未完了だったらスプラッシュ画面
                ShowSplashPage();
            }
        }

        /// <summary>
        /// AppHandy.ShowMainAsync<para>
        /// メイン画面を表示する</para>
        /// </summary>
        /// <param name="args">StartupArgument</param>
        public Task ShowMainAsync(StartupArgument args)
        {
            EventLogger.LogTrace("iMESH", "AppHandy.ShowMainAsync()");

            // The view is built only on the first call. Later calls skip this block and switch
            // back to the same instance.
            if (_mainView == null)
            {
                // A nonzero usage region forces UiVersion to "2" before the type is chosen, so
                // that case always gets MainView.
                if (Settings.UsageRegion != 0)
                {
                    // 利用地域が設定されている場合は強制的に2.0
                    Settings.UiVersion = "2";
                }

                // An empty or missing UiVersion picks MainHandyView. Any other value, "2" for
                // example, picks MainView, which is also set to fill and expand vertically.
                if (string.IsNullOrEmpty(Settings.UiVersion))
                {
                    _mainView = new MainHandyView();
                }
                else
                {
                    _mainView = new MainView();
                    _mainView.VerticalOptions = LayoutOptions.FillAndExpand;
                }
            }

            // The view switch is queued on the UI thread. The chat message below and the returned
            // completed task do not wait for it.
            Application.Current.Dispatcher.Dispatch(() =>
            {
                StartupPage page = GetStartupPage();
                if (page != null)
                {
                    // The view is switched only if the page content is empty or is some other
                    // view. This avoids reloading the main view when OnStart and the startup
                    // handler both call this method.
                    if ((page.Content == null) || (!(page.Content == _mainView)))
                    {
                        page.SwitchView(_mainView);
                    }
                    else
                    {
                        EventLogger.LogTrace("iMESH", "AppHandy.ShowMainAsync MainView already set.");
                    }
                }
            });
            // A startup argument with a channel id, for example one opened from a notification,
            // sends a Chat message for that channel. A null argument, as passed by the startup
            // handler, sends nothing.
            if (args != null)
            {
                if (string.IsNullOrEmpty(args.ChannelId) == false)
                {
                    try
                    {
                        // The message is sent on the calling thread with the "Chat" key. Whatever
                        // the subscribers throw is logged here, and it does not fail
                        // ShowMainAsync.
                        MessagingCenter.Send(
                            new ChatMessage() { ChannelId = args.ChannelId },
                            "Chat"
                            );
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "MessagingCenter.Send(Chat) Failed.", ex);
                    }
                }
            }
            // All the work is either synchronous or queued on the dispatcher, so the task is
            // already complete when it is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// AppHandy.Exit<para>
        /// Vptアプリを終了する</para>
        /// </summary>
        public void Exit()
        {
            // ExceptedAppとしてトータスを指定しているので、ここで止めておく。
            try
            {
                // The background service is asked to stop before the app exits. If the send fails,
                // the error is logged and the exit still goes ahead.
                MessagingCenter.Send(new BackgroundServiceStopMessage(), "BackgroundServiceStop");
            }
            catch (Exception e)
            {
                EventLogger.LogError("iMESH", "MessagingCenter.Send(GalrinorServiceStop) Failed.", e);
            }
            // The platform application service does the actual exit.
            DependencyService.Get<IApplicationService>().Exit();
        }

        /// <summary>
        /// AppHandy.OnStart<para>
        /// Vptアプリ起動処理</para>
        /// </summary>
        /// <param name="args">StartupArgument</param>
        public async void OnStart(StartupArgument args)
        {
            // A start while Global.IsSleeping is true is treated as a return from sleep first.
            // That clears the flag and may show the talking page.
            if (Global.IsSleeping)
            {
                // スリープ中からの復帰
                Wakeup(args);
            }
            // This method is async void, so any exception from here on would otherwise go
            // unobserved. It is caught and logged.
            try
            {
                // Main view only after galrinor startup; until then the splash is shown and the startup
                // event later calls ShowMainAsync.
                if (Global.GalrinorStartupIsCompleted)
                {
                    // Before galrinor startup completes, only the splash is shown.
                    // Global_GalrinorStartupCompleted later calls ShowMainAsync(null), which
                    // replaces the splash.
                    await ShowMainAsync(args);
                }
                else
                {
                    ShowSplashPage();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "AppHandy.OnStart(). メイン画面表示処理中に予期しないエラーが発生しました。", ex);
            }
        }

        /// <summary>
        /// AppHandy.OnSleep<para>
        /// Vptアプリのスリープ処理</para>
        /// </summary>
        public void OnSleep()
        {
            // Only sets the flag. OnStart or OnResume reads it later to decide whether to run
            // Wakeup.
            Global.IsSleeping = true;
        }

        /// <summary>
        /// AppHandy.OnResume<para>
        /// Vptアプリ再開処理</para>
        /// </summary>
        public void OnResume()
        {
            // Wakeup runs only after an OnSleep. Its null argument means it carries no startup
            // argument.
            if (Global.IsSleeping)
            {
                // スリープ中からの復帰
                Wakeup(null);
            }
        }

        /// <summary>
        /// Global.GalrinorStartupCompleted<para>
        /// vptのスタートアップを完了した時のイベントハンドラ</para>
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">System.EventArgs</param>
        private async void Global_GalrinorStartupCompleted(object sender, EventArgs e)
        {
            // 送話開始イベントを監視
            Global.UserAgent.TalkingStarted += UserAgent_TalkingStarted;

            // 送話終了イベントを監視
            Global.UserAgent.TalkingEnded += UserAgent_TalkingEnded;

            // 着話要求イベントを監視
            Global.UserAgent.Calling += UserAgent_Calling;

            // 着呼イベントを監視
            Global.UserAgent.CallIncoming += UserAgent_CallIncoming;

            // サーバ情報変更イベントを監視
            Global.UserAgent.SessionServerChanged += UserAgent_SessionServerChanged;

            // 着話拒否イベントを監視
            Global.UserAgent.IncomingError += UserAgent_IncomingError;

            // スピーカーを有効にする
            Settings.SpeakerphoneOn = true;
            // Speaker output is set as the default when startup completes. Each talk start may
            // later switch it, depending on the peer's mode.
            Global.UserAgent.OutAudioDeviceType = Plugin.Galrinor.OutAudioDeviceType.Speaker;

            // Device information comes from the dependency service. On devices that report
            // IsHandy, the user agent wait timeout is set to 15000; on other devices the agent
            // keeps its current value.
            IDeviceInfo device = DependencyService.Get<IDeviceInfo>();
            if (device.IsHandy)
            {
                Global.UserAgent.WaitTimeout = 15000;
            }
            // Shows the main view once galrinor is ready, even if the splash was shown earlier.
            await ShowMainAsync(null);
        }

        /// <summary>
        /// Global.MLocaStartupCompleted<para>
        /// MLocaのスタートアップを完了した時のイベントハンドラ</para>
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">System.EventArgs</param>
        private async void Global_MLocaStartupCompleted(object sender, EventArgs e)
        {
            // Both MLoca handlers write the new values straight into Settings, so they persist
            // without any other step.
            CrossMLoca.Current.MGateAddressChanged += MLoca_MGateAddressChanged;

            CrossMLoca.Current.MobileChanged += MLoca_MobileChanged;

        }

        /// <summary>
        /// AppHandy.Wakeup<para>
        /// スリープ中からの復帰</para>
        /// </summary>
        private void Wakeup(StartupArgument args)
        {
            // The flag is cleared first, so another OnResume does not run Wakeup again.
            Global.IsSleeping = false;
            // UserAgent may not exist yet when resuming before galrinor startup, so nothing is shown
            // then.
            if (Global.UserAgent != null)
            {
                // If a call is active on wake, the talking page is brought back. In any other talk
                // state the current screen stays as it is.
                if (Global.UserAgent.TalkStatus == Plugin.Galrinor.GalrinorTalkStatus.Talking)
                {
                    System.Console.WriteLine("ScreenTranslation ShowTalkingPage from Wakeup");
                    ScreenTranslation.ShowTalkingPage();
                }
            }
        }

        // 送話開始イベントを処理
        private void UserAgent_TalkingStarted(object sender, Plugin.Galrinor.TalkStartedEventArgs e)
        {
            // The star lines frame this event in the trace log so it is easy to find.
            EventLogger.LogTrace("iMESH", "************************");
            EventLogger.LogDebug("iMESH", "UserAgent_TalkingStarted");
            EventLogger.LogTrace("iMESH", "************************");

            System.Console.WriteLine("ScreenTranslation ShowTalkingPage from TalkingStarted");
            // The talking page is shown before the audio route is set, so it appears even if the
            // settings below throw.
            ScreenTranslation.ShowTalkingPage();

            try
            {
                // An individual call uses the HandwriteVoice output and turns the microphone on
                // for the caller. Every other mode uses the speaker.
                if (e.Peer.Mode == TsuuwaModes.Individual )
                {
                    // 1:1の場合はスピーカーホンを使わない。
                    Global.UserAgent.OutAudioDeviceType = Plugin.Galrinor.OutAudioDeviceType.HandwriteVoice;
                    Global.UserAgent.MicrophoneOn = true;   // 1:1の送話開始時はマイクをManualで開く
                }
                else
                {
                    // 送話中、通話機器をスピーカホンに切り替える
                    Global.UserAgent.OutAudioDeviceType = Plugin.Galrinor.OutAudioDeviceType.Speaker;
                }
            }
            catch
            {
                // GALRINOR KEPT未対応のサーバだと例外が出るので無視する。
            }

        }

        /// <summary>
        /// AppHandy.UserAgent_TalkingEnded<para>
        /// 送話終了イベントハンドラ</para>
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">TalkEnd</param>
        private void UserAgent_TalkingEnded(object sender, Plugin.Galrinor.TalkEndEventArgs e)
        {
            // The star lines frame this event in the trace log, as in the other call handlers.
            EventLogger.LogTrace("iMESH", "************************");
            EventLogger.LogDebug("iMESH", "UserAgent_TalkingEnded");
            EventLogger.LogTrace("iMESH", "************************");

            // マイクをOFF。
            Global.UserAgent.MicrophoneOn = false;

            // ダイアログが出ている場合は、キャンセルフラグで画面を閉じる
            if (e.FailReason != null)
            {
                // Toasts must be shown on the UI thread, so the failure mapping is queued on the
                // dispatcher. This handler does not wait for it.
                Application.Current.Dispatcher.Dispatch(() =>
                {
                    try
                    {
                        // Each failure reason maps to its own resource message. A reason not
                        // listed here shows no toast.
                        switch (e.FailReason)
                        {
                            case Plugin.Galrinor.CallingFailureException.FailReasons.NoInspection:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_Tsuuwachu, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.Meditation:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_Heikyokuchu, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.NoExist:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_NonTarget, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.NoRegist:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_NonRegist, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.NowUse:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_NowCompulsion, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.Other:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_Etc, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.Busy:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_Busy, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.MachineOver:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_BandwidthOver, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.Timeout:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_Timeout, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.Denial:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_Denial, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.NoContract:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_NoContract, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.OverLimit:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_OverLimit, false);
                                break;
                            case Plugin.Galrinor.CallingFailureException.FailReasons.Unexpected:
                                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_Unexpected, false);
                                break;
                        }
                    }
                    catch
                    {
                    }
                });
            }
            // Cancelling the token tells the incoming-call dialog, if one is open, to close. The
            // token source is not cleared, so a later cancel on the same source is repeated.
            if (_incommingDialogCts != null)
            {
                _incommingDialogCts.Cancel();
            }

            // The talk-end screen is shown for every talk end, whether or not there was a failure.
            ScreenTranslation.ShowTalkEndDefault();
        }

        /// <summary>
        /// AppHandy.UserAgent_Calling<para>
        /// 着話要求イベントハンドラ</para>
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">CallingEventArgs</param>
        private void UserAgent_Calling(object sender, Plugin.Galrinor.CallingEventArgs e)
        {
            EventLogger.LogTrace("iMESH", "************************");
            EventLogger.LogDebug("iMESH", "UserAgent_Calling");
            EventLogger.LogTrace("iMESH", "************************");

            System.Console.WriteLine("ScreenTranslation ShowTalkingPage from Calling");
            // A calling event goes straight to the talking page; no dialog is shown.
            ScreenTranslation.ShowTalkingPage();
        }

        /// <summary>
        /// AppHandy.RingingPeer_CallIncoming<para>
        /// 着呼イベントハンドラ</para>
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">CallIncomingEventArgs</param>
        private void UserAgent_CallIncoming(object sender, Plugin.Galrinor.CallIncomingEventArgs e)
        {
            EventLogger.LogTrace("iMESH", "************************");
            EventLogger.LogDebug("iMESH", "UserAgent_CallIncoming");
            EventLogger.LogTrace("iMESH", "************************");

            // Any dialog still open from an earlier incoming call is closed before this call is
            // handled.
            if (_incommingDialogCts != null)
            {
                _incommingDialogCts.Cancel();
            }
            // Group and other non-individual calls skip the dialog and go straight to the talking
            // page.
            if (e.Peer.Mode != TsuuwaModes.Individual)
            {
                System.Console.WriteLine("ScreenTranslation ShowTalkingPage from CallIncoming");
                ScreenTranslation.ShowTalkingPage();
                return;
            }
            // The dialog title is the peer number in brackets. For example, a peer number of 12
            // gives "(12)".
            string title = "(" + e.Peer.No + ")";
            // A new token source is stored so that UserAgent_TalkingEnded or the next incoming
            // call can close this dialog.
            _incommingDialogCts = new CancellationTokenSource();
            DependencyService.Get<IApplicationService>().ShowIncomingDialog(title, _incommingDialogCts.Token);
            return;
        }

        /// <summary>
        /// AppHandy.RingingPeer_IncomingError<para>
        /// 着話拒否イベントハンドラ</para>
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">IncomingErrorEventArgs</param>
        private void UserAgent_IncomingError(object sender, Plugin.Galrinor.IncomingErrorEventArgs e)
        {
            EventLogger.LogTrace("iMESH", "************************");
            EventLogger.LogDebug("iMESH", "UserAgent_IncomingError");
            EventLogger.LogTrace("iMESH", "************************");

            // The reason code is logged as a warning and also appended to the toast text. For
            // example, code 3 gives the message followed by "(3)".
            EventLogger.LogWarn("iMESH", "App.UserAgent_IncomingError e.ReasonCd = " + e.ReasonCd.ToString());
            Application.Current.Dispatcher.Dispatch(() =>
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_IncomingFailure + "(" + e.ReasonCd.ToString() + ")", false);
            });
        }

        /// <summary>
        /// App.UserAgent_SessionServerChanged<para>
        /// サーバ情報変更イベントハンドラ</para>
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">galrinor.galrinor_media_sdk.SessionServerChangedEventArgs</param>
        private void UserAgent_SessionServerChanged(object sender, Plugin.Galrinor.SessionServerChangedEventArgs e)
        {
            // The new session server endpoint is saved to Settings each time the user agent
            // reports a change.
            Settings.SessionServer = e.Endpoint;
        }

        /// <summary>
        /// MLoca_MGateAddressChanged<para>
        /// GWアドレス変更イベントハンドラ</para>
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">MGateAddressChangedEventArgs</param>
        private void MLoca_MGateAddressChanged(object sender, IMLoca.MGateAddressChangedEventArgs e)
        {
            // The gateway endpoint saved to Settings takes its address and port from the event.
            // Port is set in the initializer, after the constructor argument.
            Settings.MGateServer = new IpEndpoint(1800) { Address = e.Address, Port = e.Port };
        }

        /// <summary>
        /// MLoca_MobileChanged<para>
        /// 携帯番号変更イベントハンドラ</para>
        /// </summary>
        /// <param name="sender">System.Object</param>
        /// <param name="e">MobileChangedEventArgs</param>
        private void MLoca_MobileChanged(object sender, IMLoca.MobileChangedEventArgs e)
        {
            // The mobile number reported by MLoca replaces the one stored in Settings.
            Settings.MLocaMobile = e.Mobile;
        }

        /// <summary>
        /// Vptアプリのメイン画面を取得する
        /// </summary>
        /// <returns>Vptアプリのメイン画面</returns>
        StartupPage IApp.GetStartupPage()
        {
            // The explicit IApp implementation hands the call to the base class's GetStartupPage.
            return base.GetStartupPage();
        }
    }
}
