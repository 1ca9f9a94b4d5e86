/*
 * Static page navigation for the handheld UI, run through the MAUI dispatcher and steered by
 * settings. An empty or "1" UiVersion picks the UI1 path and any other value picks UI2. Generic
 * modal pages are built off the UI thread and pushed on it, and a done callback tells the caller
 * when the attempt is over. Call start and call end share one reset event. ShowTalkingPage and
 * ShowTalkEndDefaultV1 each wait up to one second for an unfinished run, reset the event while
 * changing the modal stack, and set it when finished. One TalkingPage instance is cached and
 * reused between calls, and a static flag stops UI1 dial pages from being requested again while
 * one is still opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Plugin.Chat.Models;
using Channel = Plugin.Chat.Models.Channel;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using Galrinor.Screens.Handy;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using static Galrinor.Shared.Global;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Screens
{
    /// <summary>
    /// 各種画面を遷移する処理です。
    /// </summary>
    public class ScreenTranslation
    {
        #region Fields

        /// <summary>
        /// Set true just before a UI1 dial page is requested and back to false by that page's done
        /// callback; while true, ShowHandyDefaultDialPageV1 returns at once without showing
        /// anything.
        /// </summary>
        static bool _pageShowBlocking = false;
        /// <summary>
        /// Shared by ShowTalkingPage and ShowTalkEndDefaultV1: unset while one of them is changing
        /// the modal stack, set when it finishes, and null until the first of them runs.
        /// </summary>
        static System.Threading.ManualResetEventSlim _talkingNavigationSync = null;
        /// <summary>
        /// Cached TalkingPage handed out and replaced by GetTalkingPageInstance.
        /// </summary>
        static Handy.TalkingPage _talkingPage = null;
        #endregion

        #region Methods

        /// <summary>
        /// モーダルページを表示。
        /// </summary>
        /// <param name="done"></param>
        /// <param name="createPage"></param>
        /// <param name="errorMsg"></param>
        /// <param name="isShowDrivingModeOnMessage">While driving mode is on the page stays closed and the driving mode message is shown.</param>
        public static async void ShowModalPageAsync(Action done, Func<Page> createPage, string errorMsg = null, bool showProgress = true, bool isShowDrivingModeOnMessage = false)
        {
            // The driving-mode gate applies only when the caller asks for it and both the admin
            // restriction and the user setting are on; the page is then never built, and done
            // still runs so the caller isn't left waiting.
            if (isShowDrivingModeOnMessage && Settings.AdminSettings.FunctionRestrictions.DrivingMode && Settings.DrivingModeOn)
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.DrivingMode_Comment, false);
                done?.Invoke();
                return;
            }
            try
            {
                if (showProgress)
                {
                    DependencyService.Get<IHUDProvider>().ShowProgress();
                }

                Page newPage = null;
                try
                {
                    // createPage runs on a thread-pool thread, so building the page doesn't block
                    // the UI thread while the progress HUD is showing; the push happens later on
                    // the UI thread.
                    await Task.Run(() =>
                    {
                        newPage = createPage();
                    });
                }
                catch (Exception e)
                {
                    EventLogger.LogError("iMESH", "ScreenTranslation.ShowModalPage() Failed.", e);
                    // Rethrown so the outer catch shows the error toast and calls done; the
                    // finally below dismisses the HUD first.
                    throw;
                }
                finally
                {
                    if (showProgress)
                    {
                        DependencyService.Get<IHUDProvider>().Dismiss();
                    }
                }

                // Dispatch queues the push and returns, so push errors are handled inside the
                // lambda, not by the outer catch; done is called once, either in this lambda's
                // finally, in the outer catch, or in the driving-mode branch.
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        if (newPage is DialPage)
                        {
                            Page mainPage = Application.Current.MainPage;
                            // Only DialPage is de-duplicated: if one is already anywhere in the
                            // modal stack, or there is no main page, nothing is pushed, though the
                            // finally below still calls done.
                            if (mainPage == null || mainPage.Navigation.ModalStack.Any(p => p.GetType().Equals(typeof(DialPage))))
                            {
                                // すでに表示されているのでやり過ごす
                                return;
                            }
                        }
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(newPage, false);
                    }
                    catch (Exception e)
                    {
                        // Push failures are only logged; unlike failures before the dispatch, no
                        // toast is shown on this path.
                        EventLogger.LogError("iMESH", "ScreenTranslation.ShowModalPage() Failed.", e);
                    }
                    finally
                    {
                        done();
                    }
                });
            }
            catch (Exception)
            {
                // A caller-supplied errorMsg takes precedence; null or empty falls back to the
                // generic page-display error text.
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(errorMsg);
                }
                else
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.TopMenu_Msg_ShowPage_Error);
                }
                done();
            }
        }

        /// <summary>
        /// 発話スイッチで表示する画面
        /// </summary>
        public static void ShowPttDefault()
        {
            // The bool returned by the UI1 method is discarded here.
            if (string.IsNullOrEmpty(Settings.UiVersion) || Settings.UiVersion == "1")
            {
                // HandyUI1の場合
                ShowHandyDefaultDialPageV1();
            }
            else
            {
                // HandyUI2の場合
                ShowHandyDefaultDialPageV2();
            }
        }

        /// <summary>
        /// 通話開始直後の画面表示
        /// </summary>
        public static void ShowTalkingPage()
        {
            // The whole navigation runs on the UI thread, since it reads and changes the modal
            // stack.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                EventLogger.LogStartMedhot("ScreenTranslation.ShowTalkingPage");

                // 待機する
                if (_talkingNavigationSync != null && !_talkingNavigationSync.IsSet)
                {
                    // Reached only while another start or end run is still in progress; the event
                    // is copied to a local so the wait keeps targeting it even if the field is
                    // replaced meanwhile. The wait runs on a pool thread and gives up after one
                    // second, so this run proceeds even if the other hasn't finished.
                    System.Threading.ManualResetEventSlim sync = _talkingNavigationSync;
                    await Task.Run(() => sync.Wait(TimeSpan.FromSeconds(1)));
                }
                else
                {
                    // Taken when no event exists yet or the last run has already set it; a fresh
                    // unset event replaces it.
                    _talkingNavigationSync = new System.Threading.ManualResetEventSlim(false);
                }
                // Marks this run as in progress; the finally below sets it again on every exit,
                // including the early return when there is no main page.
                _talkingNavigationSync.Reset();
                Console.WriteLine("ScreenTranslation ShowTalkingPage start");

                try
                {
                    Page mainPage = Application.Current.MainPage;
                    if (mainPage == null)
                    {
                        EventLogger.LogTrace("iMESH", "ScreenTranslation.ShowTalkingPage mainPage = null");
                        // Returning here still runs the finally, so the event is set, but it skips
                        // the end-of-method log call below.
                        return;
                    }
                    // A TalkingPage anywhere in the modal stack counts as already shown, so
                    // repeated call-start events push nothing.
                    if (!mainPage.Navigation.ModalStack.Any(p => p.GetType().Equals(typeof(Handy.TalkingPage))))
                    {
                        // TalkingPage に遷移する
                        Console.WriteLine("ScreenTranslation ShowTalkingPage TalkingPage のスタックないので遷移");
                        try
                        {
                            // The status bar is hidden during a call except in exclusive mode, and
                            // ShowTalkEndDefaultV1 shows it again; a failure here is logged in its
                            // own catch so the push below still happens.
                            if (!Settings.IsExclusiveMode())
                            {
                                IStatusBar statusBar = DependencyService.Get<IStatusBar>();
                                if (statusBar != null)
                                {
                                    statusBar.Hide();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            EventLogger.LogError("iMESH", "ScreenTranslation.ShowTalkingPageステータスバー制御で予期しないエラー", e);
                        }
                        try
                        {
                            // Reuses the cached page when it qualifies; see
                            // GetTalkingPageInstance.
                            Handy.TalkingPage page = GetTalkingPageInstance();

                            await mainPage.Navigation.SafePushModalAsync(page, false);
                        }
                        catch (Exception e)
                        {
                            EventLogger.LogError("iMESH", "ScreenTranslation.ShowTalkingPageで予期しないエラー", e);
                        }
                    }
                    else
                    {
                        Console.WriteLine("ScreenTranslation ShowTalkingPage TalkingPage のスタックあり");
                    }
                }
                finally
                {
                    Console.WriteLine("ScreenTranslation ShowTalkingPage end");
                    _talkingNavigationSync.Set();
                }

                EventLogger.LogEndMedhot("ScreenTranslation.ShowTalkingPage");
            });
        }

        public static void ShowTalkEndDefault()
        {
            try
            {
                // Both branches call ShowTalkEndDefaultV1, so UiVersion doesn't change call-end
                // handling; only errors raised before that work is queued reach the catch below.
                if (string.IsNullOrEmpty(Settings.UiVersion) || Settings.UiVersion == "1")
                {
                    // HandyUI1の場合
                    ShowTalkEndDefaultV1();
                }
                else
                {
                    // HandyUI2の場合
                    ShowTalkEndDefaultV1();
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError("iMESH", "ScreenTranslation.ShowTalkEndDefaultで予期しないエラー", e);
            }
        }

        public static void ShowChatHistoryPage(Action doneCallback)
        {
            // Same UiVersion rule as ShowPttDefault; both pages go through ShowModalPageAsync with
            // the progress HUD and its default error toast.
            if (string.IsNullOrEmpty(Settings.UiVersion) || Settings.UiVersion == "1")
            {
                ShowModalPageAsync(doneCallback, () =>
                {
                    return new ChatMainPage();
                });
            }
            else
            {
                ShowModalPageAsync(doneCallback, () =>
                {
                    return new Galrinor.Handy.Screens.v2.ChatHistoryPage();
                });
            }
        }

        /// <summary>
        /// チャット会話画面を表示します。
        /// </summary>
        /// <param name="channel">会話対象のチャンネル</param>
        /// <param name="showProgress">プログレスダイアログを表示する</param>
        public static void ShowChatRoom(Channel channel, bool showProgress = false)
        {
            // Runs on the UI thread; when requested, the HUD is dismissed in the finally whether
            // or not the channel gets set.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    if (showProgress)
                    {
                        DependencyService.Get<IHUDProvider>().ShowProgress();
                    }

                    // 最上部に表示されているページが ChatTalkPage 以外の場合は、ChatTalkPage をプッシュする
                    ChatTalkPage chatTalkPage = GetCurrentChatTalkPage();
                    // A ChatTalkPage is reused only if it is the topmost modal page; otherwise a
                    // new one is pushed, even if another ChatTalkPage sits lower in the stack.
                    if (chatTalkPage == null)
                    {
                        chatTalkPage = new ChatTalkPage();
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(chatTalkPage, false);
                    }

                    // 発言できるかどうかチェック
                    bool canPost = true;
                    // canPost starts true, so channels of types other than "D" and "P" are always
                    // postable.
                    if (channel.Type == "D")
                    {
                        System.Collections.Generic.IEnumerable<User> chatUsers = ContactListUtility.GetChatUsers(false, false);
                        System.Collections.Generic.List<User> users = chatUsers == null ? null : chatUsers.ToList();

                        if (users == null)
                        {
                            // ユーザ一般メッセージ（TOP画面で相手先一般のメッセージ表示）は発言できない
                            canPost = false;
                        }
                        else
                        {
                            // The partner is the first member id that isn't the signed-in user's
                            // own; posting is allowed only if that id belongs to one of the
                            // returned chat users.
                            string chatUserId = channel.DirectMemberIds.FirstOrDefault(p => p != ChatWorkspace.Me.Id);
                            canPost = users.Exists(p => p.Id == chatUserId);
                        }
                    }
                    else if (channel.Type == "P")
                    {
                        System.Collections.Generic.IEnumerable<Group> chatGroups = ContactListUtility.GetChatGroups(false, false);
                        System.Collections.Generic.List<Group> groups = chatGroups == null ? null : chatGroups.ToList();
                        if (groups == null)
                        {
                            // グループ一般メッセージ（TOP画面で相手先一般のメッセージ表示）は発言できない
                            canPost = false;
                        }
                        else
                        {
                            // The group code is the fourth '/'-separated segment of SearchKey, so
                            // a key k0/k1/k2/k3 gives k3; a key with fewer than four segments
                            // throws, the catch below logs it, and SetChannel is then not called.
                            string[] keys = channel.SearchKey.Split('/');
                            string code = keys[3];
                            canPost = groups.Exists(p => p.Cd == code);
                        }
                    }
                    // Called after any push, so the page receives the channel and posting
                    // permission whether it was reused or new.
                    chatTalkPage.SetChannel(channel, canPost);
                }
                catch (Exception e)
                {
                    EventLogger.LogError("iMESH", "ScreenTranslation.ShowChatPage Failed.", e);
                }
                finally
                {
                    if (showProgress)
                    {
                        DependencyService.Get<IHUDProvider>().Dismiss();
                    }
                }
            });
        }

        /// <summary>
        /// 表示中の ChatTalkPage を取得する。
        /// </summary>
        /// <returns></returns>
        internal static ChatTalkPage GetCurrentChatTalkPage()
        {
            // Only the topmost modal page is checked, and an empty stack yields null through
            // LastOrDefault.
            Page p = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();
            if (p is ChatTalkPage)
            {
                return (ChatTalkPage)p;
            }
            return null;
        }

        /// <summary>
        /// デフォルト画面の表示(HandyUI1)
        /// </summary>
        private static bool ShowHandyDefaultDialPageV1()
        {
            // A request made while a dial page is still opening counts as handled and returns true
            // without showing anything.
            if (_pageShowBlocking)
            {
                // 画面表示のブロック中に実行されようとした場合は返事だけする（あとで）
                return true;
            }

            // When missed-call notification is on, pending missed calls take precedence over the
            // default peer: the history page is shown instead and the method returns true.
            if (Settings.NotificationMissedCallBackEnable)
            {
                System.Collections.Generic.List<TalkLog> missedCalls = Global.UserAgent.GetMissedCallTalkLog();
                if (missedCalls != null && missedCalls.Count > 0)
                {
                    // 不在着信情報を保持している場合、不在着信を表示する
                    DialPageUtility.ShowModalPageAsync(
                        () =>
                        {
                            _pageShowBlocking = false;
                        },
                      () =>
                       {
                           return new HistoryPage();
                       }, "履歴");
                    return true;
                }
            }

            // All-Green(iOS)
            var peer = Global.UserAgent.GetDefaultPeer(Settings.GetCallSetting());  // この処理時間が 500ms 以上かかると問題

            // With no default peer, nothing is shown and false is returned.
            if (peer == null)
            {
                return false;
            }

            // Each handled mode sets the blocking flag before requesting its page and clears it in
            // that page's done callback; an unhandled mode returns false without touching the
            // flag.
            switch (peer.Mode)
            {
                // Individual and Dual share the personal dial page, the only request here that
                // passes an extra true argument.
                case TsuuwaModes.Individual:
                case TsuuwaModes.Dual:
                    // 在着歴または自分相手資料は，送受信バーを表示したIndividual資料を表示する
                    _pageShowBlocking = true;
                    DialPageUtility.ShowPersonalDialPage(() =>
                    {
                        _pageShowBlocking = false;
                    }, true);

                    break;
                // A peer number of "0" selects the all-members dial page; any other number selects
                // the group dial page.
                case TsuuwaModes.Multisite:
                    // 相手がグループの場合
                    if (peer.No == "0")
                    {
                        //グループ会議資料を表示する
                        _pageShowBlocking = true;
                        DialPageUtility.ShowAllDialPage(() =>
                        {
                            _pageShowBlocking = false;
                        });
                    }
                    else
                    {
                        // グループ資料を表示する
                        _pageShowBlocking = true;
                        DialPageUtility.ShowGroupDialPage(() =>
                        {
                            _pageShowBlocking = false;
                        });
                    }
                    break;
                case TsuuwaModes.Channel:
                    //PublicChannelであったグループ会議資料（チャンネル資料）を表示する
                    _pageShowBlocking = true;
                    DialPageUtility.ShowChannelDialPage(() =>
                    {
                        _pageShowBlocking = false;
                    });
                    break;
                case TsuuwaModes.MyChannel:
                    // MyChannelのチャンネル資料を表示する
                    _pageShowBlocking = true;
                    DialPageUtility.ShowExtChannelDialPage(() =>
                    {
                        _pageShowBlocking = false;
                    });
                    break;
                case TsuuwaModes.OperatorPerson:
                    // オペレーター資料を表示する
                    _pageShowBlocking = true;
                    DialPageUtility.ShowOperatorDialPage(() =>
                    {
                        _pageShowBlocking = false;
                    });
                    break;
                case TsuuwaModes.Monitoring:
                    _pageShowBlocking = true;
                    DialPageUtility.ShowMonitoringDialPage(() =>
                    {
                        _pageShowBlocking = false;
                    });
                    break;
                default:
                    return false;
            }

            // True means a page was requested for the peer's mode.
            return true;
        }

        /// <summary>
        /// デフォルト画面の表示(HandyUI2)
        /// </summary>
        public static void ShowHandyDefaultDialPageV2(bool setdefault = true)
        {
            // 全画面を閉じて起動直後の画面を表示
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    Page mainPage = Application.Current.MainPage;

                    // Pops modal pages one at a time without animation until the modal stack is
                    // empty, so only the main page is left showing.
                    while (mainPage.Navigation.ModalStack.Count() > 0)
                    {
                        await mainPage.Navigation.SafePopModalAsync(false);
                        // SetDefault runs once per popped page, and only when both setdefault and
                        // ReturnOnTime are on.
                        // The startup page is the root of the main page (a CustomNavigationPage).
                        if (setdefault && Settings.ReturnOnTime && (mainPage as CustomNavigationPage)?.RootPage is StartupPage) // タイムアウト時だけ直前の通話先にセット
                        {
                            StartupPage startupPage = ((CustomNavigationPage)mainPage).RootPage as StartupPage;
                            if (startupPage != null)
                            {
                                Galrinor.Handy.Views.v2.MainView mainViewV2 = startupPage.CurrentView as Galrinor.Handy.Views.v2.MainView;
                                mainViewV2.ViewModel.SetDefault();
                            }
                        }
                    }
                    // 起動直後の画面はモーダルスタックにないようだ。
                }
                catch (Exception e)
                {
                    // A failure stops the popping and is only logged, so any pages not yet popped
                    // stay on the stack.
                    EventLogger.LogError("iMESH", "AppHandy.ShowLicensePage() PopToRootAsync Failed.", e);
                }
            });
        }

        /// <summary>
        /// 通話終了後の画面表示
        /// </summary>
        private static void ShowTalkEndDefaultV1()
        {
            // Uses the same wait, reset and set sequence on _talkingNavigationSync as
            // ShowTalkingPage, so call-end cleanup and call-start pushes don't change the modal
            // stack over each other unless the one-second wait runs out.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                // 待機する
                if (_talkingNavigationSync != null && !_talkingNavigationSync.IsSet)
                {
                    System.Threading.ManualResetEventSlim sync = _talkingNavigationSync;
                    await Task.Run(() => sync.Wait(TimeSpan.FromSeconds(1)));
                }
                else
                {
                    _talkingNavigationSync = new System.Threading.ManualResetEventSlim(false);
                }
                _talkingNavigationSync.Reset();
                Console.WriteLine("ScreenTranslation ShowTalkEndDefaultV1 start");

                try
                {
                    try
                    {
                        // Undoes the status bar hiding from ShowTalkingPage, again skipped in
                        // exclusive mode, and logged on its own so the cleanup below still runs.
                        if (!Settings.IsExclusiveMode())
                        {
                            IStatusBar statusBar = DependencyService.Get<IStatusBar>();
                            if (statusBar != null)
                            {
                                statusBar.Show();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogError("iMESH", "ScreenTranslation.ShowTalkEndDefaultV1ステータスバー制御で予期しないエラー", e);
                    }



                    // The mic and popup are released on the view model from
                    // TalkingPageViewModel.GetInstance(), the same call that supplies the binding
                    // context for new talking pages, before any call page is popped.
                    TalkingPageViewModel.GetInstance().ReleaseMic();
                    TalkingPageViewModel.GetInstance().ClosePopup();


                    Page mainPage = Application.Current.MainPage;

                    if (mainPage != null)
                    {
                        if (mainPage.Navigation.ModalStack.Count() != 0)
                        {
                            // モーダルスタックにあれば消す
                            for (int counter = 0; counter < 2; counter++)
                            {
                                // At most two pages are popped, each only if the top page is a
                                // CallingPage, TalkingPage or IncomingPage. For a stack of
                                // DialPage, IncomingPage and TalkingPage, the first pass pops
                                // TalkingPage and the second pops IncomingPage, leaving DialPage.
                                // If the top page is of another type, neither pass pops anything,
                                // so call pages beneath it stay.
                                if (mainPage.Navigation.ModalStack.Count() > 0)
                                {
                                    Page page = mainPage.Navigation.ModalStack.Last();
                                    if (page is Galrinor.Screens.Handy.CallingPage || page is Galrinor.Screens.Handy.TalkingPage || page is Galrinor.Screens.Handy.IncomingPage)
                                    {
                                        await mainPage.Navigation.SafePopModalAsync(false);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    EventLogger.LogError("iMESH", "AppHandy.UserAgent_TalkingEndedで予期しないエラー", e);
                }
                finally
                {
                    Console.WriteLine("ScreenTranslation ShowTalkEndDefaultV1 end");
                    // Set on every exit, including after a logged error, so a waiting
                    // ShowTalkingPage can proceed.
                    _talkingNavigationSync.Set();
                }
            });
        }

        /// <summary>
        /// TalkingPage のインスタンスを取得する。
        /// </summary>
        /// <returns></returns>
        private static Handy.TalkingPage GetTalkingPageInstance()
        {
            try
            {
                // The cached page is reused only when its Parent is null; when nothing is cached
                // or the cached page still has a Parent, a new page replaces it in the cache.
                if (_talkingPage == null || _talkingPage.Parent != null)
                {
                    Console.WriteLine("ScreenTranslation GetTalkingPageInstance 新規作成");
                    _talkingPage = new Handy.TalkingPage();
                    // Each new page is bound to TalkingPageViewModel.GetInstance() rather than its
                    // own view model.
                    _talkingPage.BindingContext = TalkingPageViewModel.GetInstance();
                }
                else
                {
                    Console.WriteLine("ScreenTranslation GetTalkingPageInstance 使いまわし");
                }
                return _talkingPage;
            }
            catch (Exception e)
            {
                EventLogger.LogError("iMESH", "ScreenTranslation.CreateTalkingPage Failed.", e);
                // Rethrown after logging; ShowTalkingPage catches it there and skips the push.
                throw;
            }
        }
        #endregion
    }
}
