/*
 * Keeps the app's server-delivered settings in step with the device. StartPolling runs a
 * background loop that calls CheckForUpdate, which attaches handlers to Global.UserAgent's
 * SettingUpdated and SettingApplyed events and then asks the user agent to check for settings,
 * sending the app and firmware versions. The handlers either ask for a server-side apply through
 * RequestApply or pass a received SettingInfo to ApplyAsync, which writes each section into
 * Settings and platform services in a fixed order and then raises AppSettingUpdated. The static
 * ShowToast flag, set by the latest CheckForUpdate call, decides whether RequestApply and the
 * handlers show toasts, and _firstSuccess stays true once any check request has gone out without
 * throwing. Sections that change talk modes, break-in or approval scopes announce this through
 * MessagingCenter.
 */
using Plugin.MLoca;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using Galrinor.Shared.MultiProfileSim;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Launcher = Plugin.Galrinor.Models.Launcher;

namespace Galrinor.Shared
{
    /// <summary>
    /// アプリ設定の更新等
    /// </summary>
    public static class AppSettingUtility
    {
        /// <summary>
        /// アプリ設定が更新された場合のイベントハンドラー
        /// </summary>
        public static EventHandler<EventArgs> AppSettingUpdated;

        /// <summary>
        /// トースト表示の有無
        /// </summary>
        private static bool ShowToast = true;

        /// <summary>
        /// 最初のアプリ設定読み込みが成功したか
        /// </summary>
        private static bool _firstSuccess = false;

        /// <summary>
        /// アプリ設定のポーリング
        /// </summary>
        public static void StartPolling()
        {
            // Guard so that repeated calls start only one polling task; _isPolling is set here and
            // never cleared in this class, so polling runs for the life of the process.
            if (_isPolling) return;
            _isPolling = true;

            // Default timing is a full check every 3 hours, with another try about 10 minutes
            // after a failed periodic check; regions other than Japan stretch these to 12 hours
            // and 30 minutes.
            var checkSpan = TimeSpan.FromHours(3);
            var retrySpan = TimeSpan.FromMinutes(10);
            if (Settings.UsageRegion != UsageRegions.Japan)
            {
                checkSpan = TimeSpan.FromHours(12);
                retrySpan = TimeSpan.FromMinutes(30);
            }

            // The task is neither stored nor awaited, so StartPolling returns at once while both
            // loops run in the background.
            Task.Run(async () =>
            {
                int retryCount = 0;
                bool result;
                // First phase: up to 10 attempts, 30 seconds apart (3000 * 10 ms). Waiting while
                // the user agent is missing or in a talk does not use up an attempt, so this phase
                // can wait without limit before its first try. Example: three false results
                // followed by a success break out with retryCount 3.
                while (retryCount < 10)
                {
                    //Global.UserAgentが初期化されていないか Talk 状態の場合は待つ
                    if (Global.UserAgent == null
                        || Global.UserAgent.TalkStatus != 0)
                    {
                        // continue skips the retryCount increment, so time spent waiting here
                        // costs no attempt.
                        await Task.Delay(3000 * 10);
                        continue;
                    }

                    try
                    {
                        // Passing false suppresses toasts and also sets the shared ShowToast flag
                        // to false for the handlers CheckForUpdate attaches. The result is the
                        // latched _firstSuccess, so true means a check request has gone out
                        // without throwing at least once.
                        result = CheckForUpdate(false);
                        if (result)
                        {
                            EventLogger.LogDebug("iMESH", "AppSettingをリフレッシュしました（初回）");
                            break;
                        }
                    }
                    catch
                    {
                        //初回なので、このエラーは無視する
                    }
                    // A false result and a swallowed exception each count as one attempt.
                    retryCount++;
                    await Task.Delay(3000 * 10);
                }

                // retryCount reaches 10 only when every attempt failed; a break leaves it between
                // 0 and 9. In both cases the periodic loop below still starts.
                if (retryCount >= 10)
                {
                    EventLogger.LogWarn("iMESH", "AppSettingのリフレッシュに失敗しました（初回");
                }

                // The periodic clock starts here whether or not the first phase succeeded, so the
                // first periodic check comes about checkSpan after this point.
                var lastCheckTime = DateTime.Now;
                while (true)
                {
                    //Global.UserAgentが初期化されていないか Talk 状態の場合は待つ
                    if (Global.UserAgent == null
                        || Global.UserAgent.TalkStatus != 0)
                    {
                        // Same readiness test as in the first phase, retried once a minute; no
                        // check is made while the user agent is in a talk.
                        await Task.Delay(60 * 1000);
                        continue;
                    }

                    try
                    {
                        //アプリ設定のダウンロードは3時間おきとする
                        var now = DateTime.Now;
                        // The loop wakes every minute, so a check runs within about a minute after
                        // checkSpan has passed since lastCheckTime.
                        if (now - lastCheckTime > checkSpan)
                        {
                            //DACHECKのため
                            Console.WriteLine("DACHECK|@V@|POL|AppSetting Check polling.");

                            // 確認の結果エラーとなったら10分後に再度確認する
                            lastCheckTime = lastCheckTime.AddMinutes(retrySpan.TotalMinutes);
                            // lastCheckTime has just been moved forward by retrySpan. On failure,
                            // or when the call throws, it stays there, so the next try comes
                            // retrySpan later. Example: last success at 09:00, the check at 12:01
                            // fails, lastCheckTime becomes 09:10, and the next try runs once now
                            // passes 12:10.
                            result = CheckForUpdate(false);
                            if (result)
                            {
                                EventLogger.LogDebug("iMESH", "AppSettingをリフレッシュしました（定期）");
                                // Success resets the baseline to the time this pass started, so
                                // the next check is a full checkSpan later.
                                lastCheckTime = now;
                            }
                            else
                            {
                                EventLogger.LogWarn("iMESH", "AppSettingのリフレッシュに失敗しました（定期）");
                            }
                        }
                    }
                    catch
                    {
                        // The retry-advanced lastCheckTime stays in place, so an exception is
                        // retried on the same schedule as a false result.
                        EventLogger.LogWarn("iMESH", "AppSettingのリフレッシュに失敗しました（定期）");
                    }

                    // One-minute tick that drives both the readiness test and the elapsed-time
                    // test.
                    await Task.Delay(60 * 1000);
                }
            });
        }

        /// <summary>
        /// 設定情報の確認を行う
        /// </summary>
        /// <param name="showToast">結果を表示するか</param>
        /// <returns>設定情報の確認結果</returns>
        public static bool CheckForUpdate(bool showToast = true)
        {
            // With no user agent there is nothing to ask, so the latched result of earlier calls
            // is returned and ShowToast is left as it was.
            if (Global.UserAgent == null)
            {
                Console.WriteLine($"AppSettingUtility.CheckForUpdate Global.UserAgent == null. return {_firstSuccess}");
                return _firstSuccess;
            }

            // Shared with RequestApply and both event handlers, so toasts from later events follow
            // the value passed by the most recent caller, whoever that was.
            ShowToast = showToast;

            try
            {
                // Removing and then adding keeps a single subscription per handler however often
                // this runs; removing a handler that is not attached does nothing.
                Global.UserAgent.SettingUpdated -= UserAgent_SettingUpdated;
                Global.UserAgent.SettingApplyed -= UserAgent_SettingApplyed;

                Global.UserAgent.SettingUpdated += UserAgent_SettingUpdated;
                Global.UserAgent.SettingApplyed += UserAgent_SettingApplyed;

                // The app and firmware versions reported by the IDeviceInfo dependency service go
                // out with the request; the handlers above are attached before it is made.
                var device = DependencyService.Get<IDeviceInfo>();
                Global.UserAgent.CheckForUpdatesAppSettitng(device.AppVersion, device.FirmVersion);
                // Once set true, nothing in this class sets it back to false, so a later failing
                // call still returns true.
                _firstSuccess = true;
                Console.WriteLine($"AppSettingUtility.CheckForUpdate Success. return {_firstSuccess}");
            }
            catch (Exception exception)
            {
                //------------------------------------------
                // トースト「更新に失敗しました」
                //------------------------------------------
                if (ViewSettings.IsHandyViewLayout && ShowToast)
                {
                    //運用ポリシーによりアプリで情報を取得できなかったらトースト表示を行います
                    Application.Current.Dispatcher.Dispatch(() =>
                        DependencyService.Get<IEntryAlertService>()
                            .ShowToast(AppResources.Msg_UpdateSetting_CheckError,
                            ViewSettings.Layout == GalrinorViewLayouts.Phone));
                }
                // A failure is only logged and toasted; the return value is whatever earlier calls
                // latched.
                Console.WriteLine($"AppSettingUtility.CheckForUpdate Error {exception.Message}. return {_firstSuccess}");
            }

            return _firstSuccess;
        }

        /// <summary>
        /// Asks the user agent to apply the app settings for the current app and firmware versions;
        /// UserAgent_SettingUpdated calls it when the event reports a current change. Any
        /// exception, including one from a missing user agent, ends in the catch, which only shows
        /// a toast.
        /// </summary>
        public static void RequestApply()
        {
            try
            {
                var device = DependencyService.Get<IDeviceInfo>();
                Global.UserAgent.ApplyAppSettitng(device.AppVersion, device.FirmVersion);
            }
            catch
            {
                // A toast appears only on the handy layout and when the last CheckForUpdate
                // allowed it; Dispatch queues it on the UI dispatcher because this code can run on
                // a background thread.
                if (ViewSettings.IsHandyViewLayout && ShowToast)
                {
                    //運用ポリシーによりアプリで情報を取得できなかったらトースト表示を行います
                    Application.Current.Dispatcher.Dispatch(() =>
                        DependencyService.Get<IEntryAlertService>()
                            .ShowToast(AppResources.Msg_UpdateSetting_ApplyError,
                            ViewSettings.Layout == GalrinorViewLayouts.Phone));
                }
            }
        }

        /// <summary>
        /// 受信した情報を適用する
        /// </summary>
        /// <param name="setting">受信した情報</param>
        /// <param name="isCurrentChanged">設定更新情報か</param>
        /// <returns>非同期タスク</returns>
        public static async Task ApplyAsync(SettingInfo setting, bool isCurrentChanged)
        {
            // A missing setting or a missing Settings block applies nothing and raises no
            // AppSettingUpdated.
            if (setting == null
                || setting.Settings == null) return;

            try
            {
                // The steps run one after another. An exception in any step jumps to the catch,
                // leaving later sections unapplied and AppSettingUpdated unraised. Password,
                // Restrictions, Breakin and CallRejection are passed on without null checks.
                Settings.KittingFmtVersion = setting.Settings.FmtVersion;

                // An invalid password is rejected inside SetPasswordAsync and the stored one is
                // kept; the bool results of these helpers are not used here.
                await SetPasswordAsync(setting.Settings.Password);
                await SetRestrictionsAsync(setting.Settings.Restrictions);

                // Approved and Filtering are alternatives: when an Approved block is present,
                // Filtering is ignored entirely.
                if (setting.Settings.Approved != null)
                {
                    await SetApprovedAsync(setting.Settings.Approved);
                }
                else
                {
                    await SetFiltering(setting.Settings.Filtering);
                }

                await SetBreakinAsync(setting.Settings.Breakin);
                await SetCallRejectionAsync(setting.Settings.CallRejection);

                if (setting.Settings.Notification != null)
                {
                    await SetNotificationAsync(setting.Settings.Notification);
                }

                // A missing Launcher block is still applied, as null, which stores an empty
                // launcher list.
                if (setting.Settings.Launcher != null)
                {
                    await SetLauncherAsync(setting.Settings.Launcher);
                }
                else
                {
                    await SetLauncherAsync(null);
                }

                // MultiProfileSim and PublicSafetyMobile are optional; when a block is absent, its
                // current values stay as they are.
                if (setting.Settings.MultiProfileSim != null)
                {
                    await SetMultiProfileSimAsync(setting.Settings.MultiProfileSim);
                }

                if (setting.Settings.PublicSafetyMobile != null)
                {
                    await SetPublicSafetyMobileServiceAsync(setting.Settings.PublicSafetyMobile);
                }

                // サーバ設定更新指示時は以下は適用しない
                if (isCurrentChanged)
                {
                    // isCurrentChanged is true only on the UserAgent_SettingApplyed path; the
                    // stored-setting path in UserAgent_SettingUpdated passes false and so never
                    // touches auto-update or advanced settings. A null AutoUpdate leaves
                    // auto-update unchanged.
                    if (setting.Settings.AutoUpdate != null)
                    {
                        await SetAutoUpdateEnableAsync((bool)setting.Settings.AutoUpdate, setting.Settings.AutoAppUpdate);
                    }

                    if (setting.Settings.AdvancedSettings != null)
                    {
                        await SetAdvancedSettingsAsync(setting.Settings.AdvancedSettings);
                    }
                }
                // System update is applied on both paths, after the gated sections.
                await SetSystemUpdateEnableAsync(setting.Settings.SystemUpdate);

                // Raised with a null sender, and only after every step above finished without an
                // exception.
                AppSettingUpdated?.Invoke(null, new EventArgs());
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown; neither event handler awaits this task, so they
                // never see them.
                EventLogger.LogError("iMESH", "アプリ設定適用処理中に予期しないエラーが発生しました。", ex, false);
            }
        }

        /// <summary>
        /// ブレイクイン設定が有効であるかを確認する
        /// </summary>
        /// <param name="dialMode">発呼操作の通話モード</param>
        /// <param name="peer">着呼ダイアログの通信相手情報</param>
        /// <returns>ブレイクイン設定が有効であるか</returns>
        public static bool BreakinEnabled(DialModes? dialMode = null, Peer peer = null)
        {
            // When dialMode is given it wins over peer. With neither argument, or with a mode not
            // listed below, the method falls through to false.
            if (dialMode != null)
            {
                switch (dialMode)
                {
                    case DialModes.Personal:
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallIndividual;
                    case DialModes.Group:
                        // Group dialing counts as break-in when either group or channel break-in
                        // is on.
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallGroup || Settings.AdminSettings.FunctionRestrictions.ForceCallChannel;
                    case DialModes.All:
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallAll;
                    case DialModes.Operator:
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallDispatcher;
                    case DialModes.Around:
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallAround;
                    case DialModes.Monitoring:
                        return false;
                }
            }
            else if (peer != null)
            {
                // For an incoming call, peer.Mode picks the flag; the two emergency modes are
                // split by the peer number instead.
                switch (peer.Mode)
                {
                    case TsuuwaModes.Personal:
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallIndividual;
                    case TsuuwaModes.EmergencyAll:
                    case TsuuwaModes.EmergencyGroup:
                        // Peer number "0" is treated as an all-call and any other number as a
                        // group. Example: EmergencyGroup with No "12" returns ForceCallGroup.
                        if (peer.No == "0")
                        {
                            return Settings.AdminSettings.FunctionRestrictions.ForceCallAll;
                        }
                        else
                        {
                            return Settings.AdminSettings.FunctionRestrictions.ForceCallGroup;
                        }
                    case TsuuwaModes.Channel:
                    case TsuuwaModes.Channel_Test:
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallChannel;
                    case TsuuwaModes.DispatcherCall:
                    // Dispatcher calls and public-safety calls both follow the dispatcher break-in
                    // flag.
                    case TsuuwaModes.PublicSafetyMobile:
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallDispatcher;
                    case TsuuwaModes.Around:
                        return Settings.AdminSettings.FunctionRestrictions.ForceCallAround;
                    case TsuuwaModes.Monitoring:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// システムメニューのメニュー番号を取得
        /// </summary>
        /// <param name="menu">メニュー種別</param>
        /// <returns>設定上メニューで使う番号</returns>
        public static int GetMenuContentIndex(MenuContents menu)
        {
            // The index is the enum's underlying integer, so the menu numbers in settings must
            // line up with the MenuContents values.
            return (int)menu;
        }



        #region Private Method

        /// <summary>
        /// パスワード設定
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetPasswordAsync(string password)
        {
            // アプリ設定のパスワードチェック
            if (!ValidateMaintePassword(password)) return false;

            // Only a password that passed validation reaches this point. It is stored and the
            // whole admin settings object is saved on a pool thread.
            await Task.Run(() =>
            {
                EventLogger.LogTrace("iMESH", "AppSettingUtility.SetPassword NewMaintePassword updated.");
                Settings.AdminSettings.MaintePassword = password;
                Settings.SaveAdminSettings(Settings.AdminSettings);
            });

            return true;
        }

        /// <summary>
        /// 機能制限設定
        /// </summary>
        /// <param name="restrictions">機能制限</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetRestrictionsAsync(Restrictions restrictions)
        {
            // Set inside the Task.Run lambda and read after the await; it reports whether any
            // talk-mode flag differed from the stored admin settings.
            bool isChangeTalkMode = false;

            await Task.Run(() =>
            {
                // Works on a copy of the admin settings and saves it as a whole at the end, so the
                // stored settings change in a single SaveAdminSettings call.
                var workAdmin = Settings.AdminSettings.Copy();

                // 通話モードの変更がないかチェック
                if (workAdmin.FunctionRestrictions.TalkModeIndividual != restrictions.TalkMode.UsePersonalTalk
                    || workAdmin.FunctionRestrictions.TalkModeGroup != restrictions.TalkMode.UseGroupTalk
                    || workAdmin.FunctionRestrictions.TalkModeChannel != restrictions.TalkMode.UseChannelTalk
                    || workAdmin.FunctionRestrictions.TalkModeAll != restrictions.TalkMode.UseAllTalk
                    || workAdmin.FunctionRestrictions.TalkModeDispatcher != restrictions.TalkMode.UseOperatorTalk
                    || workAdmin.FunctionRestrictions.TalkModeDispatcherAll != restrictions.TalkMode.UseOperatorAllTalk
                    || workAdmin.FunctionRestrictions.TalkModeAround != restrictions.TalkMode.UseAroundTalk
                    || workAdmin.FunctionRestrictions.Monitoring != restrictions.TalkMode.UseMonitoring
                    || (restrictions.TalkMode.UseIpTalk.HasValue && workAdmin.FunctionRestrictions.TalkModeIpTalk != restrictions.TalkMode.UseIpTalk)
                    || workAdmin.FunctionRestrictions.MLocaChat != restrictions.TalkMode.UseMLocaChat)
                {
                    // IP talk counts as changed only when the server sent a value. MLoca chat is
                    // compared here, although it is assigned further down.
                    isChangeTalkMode = true;
                }
                workAdmin.FunctionRestrictions.TalkModeIndividual = restrictions.TalkMode.UsePersonalTalk;
                workAdmin.FunctionRestrictions.TalkModeGroup = restrictions.TalkMode.UseGroupTalk;
                workAdmin.FunctionRestrictions.TalkModeChannel = restrictions.TalkMode.UseChannelTalk;
                workAdmin.FunctionRestrictions.TalkModeAll = restrictions.TalkMode.UseAllTalk;
                workAdmin.FunctionRestrictions.TalkModeDispatcher = restrictions.TalkMode.UseOperatorTalk;
                workAdmin.FunctionRestrictions.TalkModeDispatcherAll = restrictions.TalkMode.UseOperatorAllTalk;
                workAdmin.FunctionRestrictions.TalkModeAround = restrictions.TalkMode.UseAroundTalk;
                // With no UseIpTalk value, IP talk follows personal talk. Example: UseIpTalk null
                // and UsePersonalTalk true store true.
                workAdmin.FunctionRestrictions.TalkModeIpTalk = restrictions.TalkMode.UseIpTalk ?? restrictions.TalkMode.UsePersonalTalk;
                workAdmin.FunctionRestrictions.Monitoring = restrictions.TalkMode.UseMonitoring;

                // システムメニューの設定
                workAdmin.FunctionRestrictions.TalkDisconnect = restrictions.Menu.UseTalkDisconnect;
                workAdmin.FunctionRestrictions.TalkExit = restrictions.Menu.UseTalkExit;
                workAdmin.FunctionRestrictions.GroupSetting = restrictions.Menu.UseGroupSetting;
                workAdmin.FunctionRestrictions.ChannelSetting = restrictions.Menu.UseChannelSetting;
                workAdmin.FunctionRestrictions.NameChange = restrictions.Menu.UseNameChange;
                workAdmin.FunctionRestrictions.EndCallSetting = restrictions.Menu.UseCallSetting;
                workAdmin.FunctionRestrictions.MissedCallSetting = restrictions.Menu.UseMissedCallSetting;
                workAdmin.FunctionRestrictions.MLocaSetting = restrictions.Menu.UseMLocaSetting;
                workAdmin.FunctionRestrictions.MLocaUserSetting = restrictions.Menu.UseMLocaUserSetting;
                workAdmin.FunctionRestrictions.ChatSetting = restrictions.Menu.UseChatSetting;
                workAdmin.FunctionRestrictions.DrivingMode = restrictions.Menu.UseDrivingMode;
                // Disabling the driving-mode menu also switches driving mode off at once and tells
                // KeyLockUtility; enabling the menu leaves the current state alone.
                if (!workAdmin.FunctionRestrictions.DrivingMode)
                {
                    Settings.DrivingModeOn = false;
                    KeyLockUtility.DrivingMode(Settings.DrivingModeOn);
                }
                workAdmin.FunctionRestrictions.CodeChange = restrictions.Menu.UseCodeChange;
                workAdmin.FunctionRestrictions.AuthCodeGenerate = restrictions.Menu.UseAuthCodeGenerate;
                workAdmin.FunctionRestrictions.Deauthorize = restrictions.Menu.UseDeauthorize;
                workAdmin.FunctionRestrictions.ChangeAppMode = restrictions.Menu.UseAppModeChange;
                workAdmin.FunctionRestrictions.MLocaChat = restrictions.TalkMode.UseMLocaChat;
                workAdmin.FunctionRestrictions.GoogleAppSetting = restrictions.Menu.UseGoogleAppSetting;

                // Saved before the message below is sent, so subscribers that read settings see
                // the new values.
                Settings.SaveAdminSettings(workAdmin);
            });

            // 通話モードの変更があったならメッセンジャーを発信
            // （ブレイクインは機能制限から切り離されたので対象外）
            if (isChangeTalkMode)
            {
                try
                {
                    // Sent only on a talk-mode change; changes to menu items alone send nothing.
                    // Break-in flags are handled separately by SetBreakinAsync.
                    MessagingCenter.Send("AppSettingUtility", "TalkModeUpdate");
                }
                catch (Exception e)
                {
                    EventLogger.LogError("iMESH", "MessagingCenter.Send(TalkModeUpdate) Failed.", e, false);
                }
            }

            return isChangeTalkMode;
        }

        /// <summary>
        /// 人サーフィルタ設定
        /// </summary>
        /// <param name="filtering">人サーフィルタ</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetFiltering(Filtering filtering)
        {
            // Same pattern as the other setters: the flag is set inside the pool task and returned
            // after the await.
            bool isChangeFiltering = false;

            await Task.Run(() =>
            {
                // 現在のグループフィルタと異なるならばグループ情報をキャッシュの読み直し
                if (Settings.ContactListGroupViewMode != filtering.GroupList)
                {
                    // A change in group-list mode reloads the group cache; a failed reload is
                    // swallowed and the setting stays changed.
                    EventLogger.LogTrace("iMESH", "AppSettingUtility.SetFiltering GroupList = " + filtering.GroupList.ToString());
                    isChangeFiltering = true;
                    Settings.ContactListGroupViewMode = filtering.GroupList;
                    try
                    {
                        ContactListUtility.GetGroups(true);
                    }
                    catch
                    {
                        // グループ情報の読み込みが行われていないだけでエラーとはならない
                    }
                }

                // 現在の人サーフィルタと異なるならば移動機情報をキャッシュの読み直し
                if (Settings.ContactListPersonalViewMode != filtering.PersonalList)
                {
                    // A personal-list change only updates the setting; no cache reload is made for
                    // it here.
                    EventLogger.LogTrace("iMESH", "AppSettingUtility.SetFiltering PersonalList = " + filtering.PersonalList.ToString());
                    isChangeFiltering = true;
                    Settings.ContactListPersonalViewMode = filtering.PersonalList;
                }
            });

            return isChangeFiltering;
        }

        /// <summary>
        /// 承認設定
        /// </summary>
        /// <param name="approved">承認設定</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetApprovedAsync(Approved approved)
        {
            // Each of the three blocks below compares the mapped view mode and the custom number
            // list. When either differs, it stores both and reloads that contact cache.
            bool isChangeApproved = false;

            await Task.Run(() =>
            {
                // グループ設定があるか確認
                {
                    // サーバー指定の通知範囲
                    var approvedValue = ConvertApprovedTypeToViewMode(approved.ApprovedGroupType);
                    // A null incoming list is compared as empty but stored as null. SequenceEqual
                    // is order-sensitive, so the same numbers in another order count as a change.
                    // Example: stored mode 3 with an empty list, against ApprovedGroupType 1 (mode
                    // 3) and a null list, counts as unchanged.
                    if (Settings.ContactListGroupViewMode != approvedValue
                        || !Settings.CustomGroupNos.SequenceEqual(approved.CustomGroupNos?.ToList() ?? new System.Collections.Generic.List<string>()))
                    {
                        // 通知範囲を変更する
                        EventLogger.LogTrace("iMESH", "AppSettingUtility.SetApproved GroupType = " + approved.ApprovedGroupType.ToString());
                        isChangeApproved = true;

                        Settings.ContactListGroupViewMode = approvedValue;
                        Settings.CustomGroupNos = approved.CustomGroupNos?.ToList();

                        try
                        {
                            ContactListUtility.GetGroups(true);
                        }
                        catch
                        {
                            // グループ情報の読み込みが行われていないだけでエラーとはならないため、処理を行わない
                        }
                    }
                }

                // 移動機設定があるか確認
                {
                    // サーバー指定の通知範囲
                    var approvedValue = ConvertApprovedTypeToViewMode(approved.ApprovedGalrinorNoType);
                    // Same rule for terminal numbers; a change reloads the user-agent cache.
                    if (Settings.ContactListPersonalViewMode != approvedValue
                        || !Settings.CustomGalrinorNos.SequenceEqual(approved.CustomGalrinorNos?.ToList() ?? new System.Collections.Generic.List<string>()))
                    {
                        // 通知範囲を変更する
                        EventLogger.LogTrace("iMESH", "AppSettingUtility.SetApproved GalrinorNoType = " + approved.ApprovedGalrinorNoType.ToString());
                        isChangeApproved = true;

                        Settings.ContactListPersonalViewMode = approvedValue;
                        Settings.CustomGalrinorNos = approved.CustomGalrinorNos?.ToList();

                        try
                        {
                            ContactListUtility.GetUserAgents(true);
                        }
                        catch
                        {
                            // 利用者情報の読み込みが行われていないだけでエラーとはならないため、処理を行わない
                        }
                    }
                }

                // マルチロケ利用者設定があるか確認
                {
                    // サーバー指定の通知範囲
                    var approvedValue = ConvertApprovedTypeToViewMode(approved.ApprovedMLocaUserType);
                    // Same rule for MLoca users; a change reloads the chat users with
                    // GetChatUsers(true, false).
                    if (Settings.ContactListMLocaUserViewMode != approvedValue
                        || !Settings.CustomMLocaUsers.SequenceEqual(approved.CustomMLocaUsers?.ToList() ?? new System.Collections.Generic.List<string>()))
                    {
                        // 通知範囲を変更する
                        EventLogger.LogTrace("iMESH", "AppSettingUtility.SetApproved MLocaUserType = " + approved.ApprovedMLocaUserType.ToString());
                        isChangeApproved = true;

                        Settings.ContactListMLocaUserViewMode = approvedValue;
                        Settings.CustomMLocaUsers = approved.CustomMLocaUsers?.ToList();

                        try
                        {
                            ContactListUtility.GetChatUsers(true, false);
                        }
                        catch
                        {
                            // 利用者情報の読み込みが行われていないだけでエラーとはならないため、処理を行わない
                        }
                    }
                }
            });

            // 通知範囲変更があったならメッセンジャーを発信
            if (isChangeApproved)
            {
                try
                {
                    // One message covers all three scopes and is sent after every cache reload in
                    // the task above has run.
                    MessagingCenter.Send("AppSettingUtility", "ApprovedUpdate");
                }
                catch (Exception e)
                {
                    EventLogger.LogError("iMESH", "MessagingCenter.Send(ApprovedUpdate) Failed.", e, false);
                }
            }

            return isChangeApproved;
        }

        /// <summary>
        /// 通報設定
        /// </summary>
        /// <param name="notification">通報設定</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetNotificationAsync(Notification notification)
        {
            // Lists are copied with ToList, and a null list is stored as null. SendMode is cast
            // straight to EmergencyMesageMode, so its integer values must line up with that enum.
            await Task.Run(() =>
            {
                Settings.EmergencyMLocaLinkEnable = notification.MLocaLinkEnabled;
                Settings.EmergencyMessageEnable = notification.SendMessage;
                Settings.EmergencyMessageMode = (EmergencyMesageMode)notification.SendMode;
                Settings.EmergencySendGroups = notification.SendGroupNos?.ToList();
                Settings.EmergencySendGalrinorNos = notification.SendGalrinorNos?.ToList();
            });

            return true;
        }

        /// <summary>
        /// PSMS自動切替設定をする
        /// </summary>
        /// <param name="psms">PSMS自動切替機能</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetPublicSafetyMobileServiceAsync(PublicSafetyMobile psms)
        {
            await Task.Run(() =>
            {
                // Stored without any change check; the method always returns true.
                Settings.PsmsAutoSwitchEnable = psms.AutoSwitch;
            });

            return true;
        }
        /// <summary>
        /// 着呼拒否設定
        /// </summary>
        /// <param name="callRejection">着呼拒否</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetCallRejectionAsync(CallRejection callRejection)
        {
            await Task.Run(() =>
            {
                // The value is stored first and then handed to CallRejectionUtility. A failure in
                // either is logged, and the method still returns true.
                try
                {
                    Settings.CallRejection = callRejection;
                    CallRejectionUtility.Instance.ApplySetting(Settings.CallRejection);
                }
                catch (Exception exception)
                {
                    EventLogger.LogError("iMESH", "AppSettingUtility.SetCallRejectionAsync Failed.", exception, false);
                }
            });

            return true;
        }
        /// <summary>
        /// 起動アプリ設定
        /// </summary>
        /// <param name="launcher">起動アプリ</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetLauncherAsync(Launcher launcher)
        {
            await Task.Run(() =>
            {
                //現在の設定を保存
                var currentTelephone = Settings.IsTelephoneEnabled;
                // Both values are read again after LauncherSettings is replaced below; a
                // difference means the new launcher list changed them.
                var currentVoice = Settings.IsVoiceCommAppEnabled;

                //対象機種確認
                var device = DependencyService.Get<IDeviceInfo>();

                //受信した起動アプリ設定を反映
                var appLauncherSettigs = new System.Collections.Generic.List<Plugin.Galrinor.Models.Launcher.LauncherSetttig>();
                // A null launcher or a null list leaves the empty list, which is stored and clears
                // the launchers.
                if (launcher != null
                    && launcher.LauncherSetttigs != null)
                {
                    appLauncherSettigs = launcher.LauncherSetttigs.Where(s =>
                    {
                        //IM560以外では以下のアプリに対応していないので除外
                        if (device.Model != Models.IM560)
                        {
                            // On every model other than IM560 these two launch types are dropped;
                            // all other entries pass through.
                            if(s.LaunchApplicationType == 0x1E) return false;
                            if(s.LaunchApplicationType == 0x1F) return false;
                        }
                        return true;
                    }).ToList();
                }

                // Written even when the list is unchanged.
                Settings.LauncherSettings = appLauncherSettigs;

                if (currentTelephone != Settings.IsTelephoneEnabled
                    || currentVoice != Settings.IsVoiceCommAppEnabled)
                {
                    // The message is posted from a separate task that is not awaited, so this
                    // method can return before subscribers run.
                    Task.Run (() =>
                    {
                        //アプリ起動設定変更に対するメッセージ処理
                        MessagingCenter.Send("AppLancherVoiceAppChanged", "AppLancherVoiceAppChanged");
                    });
                }
            });

            return true;
        }

        /// <summary>
        /// Reads the SIM manager's auto-profile setting, changes two fields and assigns it back
        /// through the setter. AutoResetToMain is cast straight to reset_values.
        /// </summary>
        private static async Task<bool> SetMultiProfileSimAsync(Plugin.Galrinor.Models.MultiProfileSim multiProfileSim)
        {
            await Task.Run(() =>
            {
                var apSetting = DependencyService.Get<ISimManager>().AutoProfileSetting;
                apSetting.AutoSwitch = multiProfileSim.AutoSwitchToSub;
                apSetting.Reset = (AutoProfileSettings.reset_values)multiProfileSim.AutoResetToMain;
                DependencyService.Get<ISimManager>().AutoProfileSetting = apSetting;
            });

            return true;
        }


        /// <summary>
        /// ブレイクイン設定
        /// </summary>
        /// <param name="breakin">ブレイクイン</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetBreakinAsync(Breakin breakin)
        {
            bool isChangeForceCall = false;

            await Task.Run(() =>
            {
                var workAdmin = Settings.AdminSettings.Copy();

                // ブレークインの変更がないかチェック
                if (workAdmin.FunctionRestrictions.ForceCallIndividual != breakin.UsePersonalTalk
                    || workAdmin.FunctionRestrictions.ForceCallGroup != breakin.UseGroupTalk
                    || workAdmin.FunctionRestrictions.ForceCallChannel != breakin.UseChannelTalk
                    || workAdmin.FunctionRestrictions.ForceCallAll != breakin.UseAllTalk
                    || workAdmin.FunctionRestrictions.ForceCallDispatcher != breakin.UseOperatorTalk
                    || workAdmin.FunctionRestrictions.ForceCallAround != breakin.UseAroundTalk)
                {
                    isChangeForceCall = true;
                }
                workAdmin.FunctionRestrictions.ForceCallIndividual = breakin.UsePersonalTalk;
                workAdmin.FunctionRestrictions.ForceCallGroup = breakin.UseGroupTalk;
                workAdmin.FunctionRestrictions.ForceCallChannel = breakin.UseChannelTalk;
                workAdmin.FunctionRestrictions.ForceCallAll = breakin.UseAllTalk;
                workAdmin.FunctionRestrictions.ForceCallDispatcher = breakin.UseOperatorTalk;
                workAdmin.FunctionRestrictions.ForceCallAround = breakin.UseAroundTalk;
                // CallMethod is stored but not part of the change test above.
                // ForceDifferentDestinations is true only for CallMethod 1; for example, 0 or 2
                // give false.
                workAdmin.FunctionRestrictions.ForceCallMethod = breakin.CallMethod;
                workAdmin.FunctionRestrictions.ForceDifferentDestinations = breakin.CallMethod == 1;

                Settings.SaveAdminSettings(workAdmin);
            });

            // ブレークインの変更があったならメッセンジャーを発信
            if (isChangeForceCall)
            {
                try
                {
                    // Sent only when one of the six per-mode break-in flags differs.
                    MessagingCenter.Send("AppSettingUtility", "ForceCallUpdate");
                }
                catch (Exception e)
                {
                    EventLogger.LogError("iMESH", "MessagingCenter.Send(ForceCallUpdate) Failed.", e, false);
                }
            }

            return isChangeForceCall;
        }

        /// <summary>
        /// アプリ更新設定
        /// </summary>
        /// <param name="autoUpdateEnable">アプリ自動更新許可/不可</param>
        /// <param name="autoAppUpdate">アプリ自動アップデートシナリオ</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetAutoUpdateEnableAsync(bool autoUpdateEnable, int autoAppUpdate)
        {
            await Task.Run(() =>
            {
                // アプリ更新設定
                EventLogger.LogTrace("iMESH", "AppSettingUtility.SetAutoUpdateEnable = " + autoUpdateEnable.ToString() + ", AutoAppUpdate = " + autoAppUpdate.ToString());

                // Reached only when isCurrentChanged is true and AutoUpdate is non-null. The
                // stored scenario value is then passed to the application service.
                Settings.AutoUpdateEnable = autoUpdateEnable;
                Settings.AutoAppUpdate = autoAppUpdate;
                DependencyService.Get<IApplicationService>().SetAutoAppUpdate(Settings.AutoAppUpdate);
            });

            return true;
        }

        /// <summary>
        /// システム更新設定
        /// </summary>
        /// <param name="systemUpdateEnable">無線機システム更新許可/不可</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetSystemUpdateEnableAsync(int systemUpdateEnable)
        {
            await Task.Run(() =>
            {
                // システム更新設定
                EventLogger.LogTrace("iMESH", "AppSettingUtility.SetSystemUpdateEnableAsync = " + systemUpdateEnable.ToString());

                // The integer is stored and then passed to SetFirmwareUpdate; this runs on every
                // ApplyAsync that gets this far.
                Settings.SystemUpdateEnable = systemUpdateEnable;
                DependencyService.Get<IApplicationService>().SetFirmwareUpdate(Settings.SystemUpdateEnable);
            });

            return true;
        }

        /// <summary>
        /// 詳細設定を適用する
        /// </summary>
        /// <param name="advancedSettings">詳細設定</param>
        /// <returns>非同期タスク</returns>
        private static async Task<bool> SetAdvancedSettingsAsync(AdvancedSettings advancedSettings)
        {
            await Task.Run(() =>
            {
                EventLogger.LogTrace("iMESH", "AppSettingUtility.SetAppDetailSettingAsync");

                // Most sections below apply only when device.IsHandy. Incoming, the PTT delays,
                // audio volumes, MLoca, MLocaUser, Chat, the battery reboot and DrivingMode apply
                // on any device. Each section is skipped when its part is null.
                var device = DependencyService.Get<IDeviceInfo>();

                if (advancedSettings.SubMenu != null
                    && device.IsHandy)
                {
                    // サブメニュー設定（通勤者・ﾊﾝﾄﾞｼ/IM560）
                    Settings.UseContactList = advancedSettings.SubMenu.UseList;
                    Settings.GoogleAppEnabled = advancedSettings.SubMenu.GoogleAppEnabled;
                }

                if (advancedSettings.Incoming != null)
                {
                    // 着信時の設定（移動機）
                    Settings.NotBringToFrontAppAtIncoming = advancedSettings.Incoming.NotBringToTop;
                    Settings.NotScreenOnAtIncoming = advancedSettings.Incoming.NotScreenOn;

                    // Vibration is nested inside Incoming, so it is applied only when Incoming is
                    // also present. It updates both the live vibration object on Global.UserAgent
                    // and the stored flag.
                    if (advancedSettings.Vibration != null
                        && device.IsHandy)
                    {
                        // バイブレーション設定（着呼バイブレーション）（ﾊﾝﾄﾞｼ/IM560）
                        var vibration = Global.UserAgent.AudioEffect.Vibration;
                        vibration.EnableIncommingCallVibration =
                            advancedSettings.Vibration.IncommingVibration;
                        Settings.IncommingVibrationEnable =
                            advancedSettings.Vibration.IncommingVibration;
                    }
                }

                // EndCallMode 3 is the fixed mode; every other mode resets the fixed type to 0 and
                // the fixed number to "0".
                if (advancedSettings.CallSetting != null
                    && device.IsHandy)
                {
                    // 通信設定（ﾊﾝﾄﾞｼ/IM560）
                    Settings.EndCallMode = advancedSettings.CallSetting.Mode;

                    // 3: 固定モード
                    if (Settings.EndCallMode == 3)
                    {
                        // 固定モードの場合は候補ワードで表示する端末番号を更新する
                        Settings.EndCallFixedType = advancedSettings.CallSetting.FixedMode;

                        // Fixed types 2, 3 and 5 take their number from FixedNum as a string;
                        // other fixed types store "0". Example: FixedMode 3 with FixedNum 42
                        // stores "42".
                        if (Settings.EndCallFixedType == 2
                            || Settings.EndCallFixedType == 3
                            || Settings.EndCallFixedType == 5)
                        {
                            // イニシャル直アクセス番号・MLoca利用者ID・Chat利用者IDの場合は番号を指定
                            Settings.EndCallFixedNum = advancedSettings.CallSetting.FixedNum.ToString();
                        }
                        else
                        {
                            // グループ苦-時/個別の場合は、固定番号で指定される値をクリアしておく
                            Settings.EndCallFixedNum = "0";
                        }
                    }
                    else
                    {
                        // 固定モードでない場合は固定で利用される前提の値をクリア（固定モードになった場合も初期値に戻す）
                        Settings.EndCallFixedType = 0;
                        Settings.EndCallFixedNum = "0";
                    }

                    // These two settings apply in every end-call mode.
                    Settings.ReturnOnTime = advancedSettings.CallSetting.ReturnOnTime;
                    Settings.LongPressToTalk = advancedSettings.CallSetting.LongPressToTalk;
                }

                if (advancedSettings.MissedCall != null
                    && device.IsHandy)
                {
                    // 着信通知設定（着信通知／着信履歴）（ﾊﾝﾄﾞｼ/IM560）
                    Settings.NotificationMissedCallSoundEnable = advancedSettings.MissedCall.UseSound;
                    // Timer goes into NotificationMissedCallLength without any conversion.
                    Settings.NotificationMissedCallVivlationEnable = advancedSettings.MissedCall.UseVivration;
                    Settings.NotificationMissedCallLength = advancedSettings.MissedCall.Timer;
                    Settings.NotificationMissedCallBackEnable = advancedSettings.MissedCall.OpenHistory;
                }

                if (advancedSettings.Monitoring != null
                    && device.IsHandy)
                {
                    // モニタリング設定
                    Settings.MonitoringMode = advancedSettings.Monitoring.Mode;
                    // Timer is stored in MonitoringSec without conversion.
                    Settings.MonitoringSec = advancedSettings.Monitoring.Timer;
                }

                if (advancedSettings.Ptt != null)
                {
                    // ヘッドセットのプラグイン/プラグアウト時のPTT設定
                    if (advancedSettings.Ptt.Mode != 2 || //MP40PTT方式への対応は受信しない
                        device.IsHandy)               //IM560以外は切り替えを行う
                    {
                        // Mode 2 is applied only on handy devices; every other mode applies on all
                        // devices. The cast requires the values to match PttTypes.
                        Settings.PttType = (PttHeadsetUtility.PttTypes)advancedSettings.Ptt.Mode;
                    }


                    // int.MinValue marks a value that was not received, and the current key-down
                    // delay is kept.
                    if (advancedSettings.Ptt.ChatteringMode == int.MinValue)
                    {
                        //キーDOWNの値が取得できなかったら何もしない
                    }
                    else
                    {
                        Settings.PttDelaymsec = advancedSettings.Ptt.ChatteringMode;
                    }
                    if (advancedSettings.Ptt.KeyUpChatteringMode == int.MinValue)
                    {
                        //キーUPの値が取得できなかったら何もしない
                    }
                    else
                    {
                        Settings.PttUpDelaymsec = advancedSettings.Ptt.KeyUpChatteringMode;
                    }
                }

                // オーディオ(再生音量、録音音量、呼出音/音声認識音量)
                if (advancedSettings.Audio != null)
                {
                    try
                    {
                        // Volumes are set through a new AudioSettingPageViewModel, which is
                        // disposed when the try block ends. An exception is logged and the later
                        // sections still run.
                        using var audioSetting = new Screens.AudioSettingPageViewModel();

                        //音量設定
                        audioSetting.PlayVolume = advancedSettings.Audio.Play;
                        audioSetting.RecordVolume = advancedSettings.Audio.Record;

                        //新しい設定値が存在すれば適用
                        if (advancedSettings.Audio.EarphoneMic == int.MinValue)
                        {
                            //EearphoneMicの値が取得できなかったら何もしない
                        }
                        else
                        {
                            // The headset record volume changes only when a value was received.
                            audioSetting.RecordVolumeOnHeadset = advancedSettings.Audio.EarphoneMic;
                        }

                        if (device.IsHandy)
                        {
                            // 効果音量はハンドシだけ設定を読む
                            audioSetting.SoundVolume = advancedSettings.Audio.SoundEffect;
                        }
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "オーディオ設定変更中に予期しないエラーが発生しました。", ex, false);
                    }
                }

                if (advancedSettings.Alarm != null
                    && device.IsHandy)
                {
                    // 緊急通報受信時の制御（ﾊﾝﾄﾞｼ/IM560）
                    Settings.EmergencyIconEnable = advancedSettings.Alarm.IconEnabled;
                    Settings.EmergencySoundEnable = advancedSettings.Alarm.SoundEnabled;

                    // A RingingTimer of 0 keeps the current timer.
                    if (advancedSettings.Alarm.RingingTimer != 0)
                    {
                        Settings.EmergencyRingingTimer = advancedSettings.Alarm.RingingTimer;
                    }
                }

                if (advancedSettings.MLoca != null)
                {
                    Settings.GpsLocatorEnabled = advancedSettings.MLoca.GpsEnabled;
                    // IntervalMode is multiplied by 60 before it is stored; for example, 5 gives
                    // 300.
                    Settings.IntervalModeTimer = advancedSettings.MLoca.IntervalMode * 60;

                    // GPS is paused or restarted to match the setting only when the MLoca plugin
                    // instance exists; the setting itself is stored either way.
                    if (CrossMLoca.Current != null)
                    {
                        if (Settings.GpsLocatorEnabled == false)
                        {
                            CrossMLoca.Current.PauseGps();
                        }
                        if (Settings.GpsLocatorEnabled == true)
                        {
                            CrossMLoca.Current.RestartGps();
                        }
                    }
                }

                if (advancedSettings.MLocaUser != null)
                {
                    Settings.MLocaUserMode = advancedSettings.MLocaUser.Mode;
                    Settings.MLocaUserFixedUserId = advancedSettings.MLocaUser.FixedUserId;
                }

                if (advancedSettings.Chat != null)
                {
                    Settings.VideoDurationEnabled = advancedSettings.Chat.VideoDurationEnabled;
                }

                if (advancedSettings.Battery != null)
                {
                    EventLogger.LogTrace("iMESH", "AppSettingUtility.SetAdvancedSettingsAsync(AutoReboot) Hour = " + advancedSettings.Battery.AutoRebootHour.ToString() + ", DayOfWeek = " + advancedSettings.Battery.AutoRebootDayOfWeek.ToString());

                    Settings.AutoRebootHour = advancedSettings.Battery.AutoRebootHour;
                    Settings.AutoRebootDayOfWeek = advancedSettings.Battery.AutoRebootDayOfWeek;
                    // Only the hour is passed to the application service; the day of week is kept
                    // in settings only.
                    DependencyService.Get<IApplicationService>().SetAutoReboot(Settings.AutoRebootHour);
                }

                if (advancedSettings.DrivingMode != null)
                {
                    // Inverted: IncallScreenEnabled true stores false.
                    Settings.DrivingModeEnableInTalking = !advancedSettings.DrivingMode.IncallScreenEnabled;
                }

                // Device-level OS settings are applied last, still on the pool thread.
                SetDeviceSetting(advancedSettings, device);
            });

            return true;
        }

        /// <summary>
        /// Changes OS-level battery, USB power and wake-on-key settings, only on handy devices and
        /// only when the reported state differs. Each setting has its own try, so one failure does
        /// not stop the others, and a false return from the service is ignored. It is public; in
        /// this class it is called from SetAdvancedSettingsAsync.
        /// </summary>
        public static void SetDeviceSetting(AdvancedSettings advancedSettings, IDeviceInfo device)
        {
            if (advancedSettings.Battery != null
                && device.IsHandy)
            {
                //OSのAPIが利用できるとき
                //※値の取得が -1でAPIが利用できない端末は全て蹴る
                try
                {
                    //電池セーブモード設定
                    try
                    {
                        var state = device.BatteryProtection;
                        var newState = (BatteryProtectionMode)(advancedSettings.Battery.BatteryProtectionEnabled ? 1 : 0);
                        // An unknown current state skips the write. The new state maps true to 1
                        // and false to 0.
                        if (state != BatteryProtectionMode.unknown
                            && state != newState)
                        {
                            var ret = DependencyService.Get<IApplicationService>()
                                .SetBatteryProtection(newState);
                            if (ret == false)
                            {
                                //設定失敗
                            }
                        }
                    }
                    catch
                    {
                    }

                    //スリープ設定
                    try
                    {
                        var state = device.ScreenOffTimeoutMs;
                        // SleepTimer is in seconds; for example, 30 gives 30000 ms. A value of 0
                        // leaves the current timeout unchanged.
                        var newState = advancedSettings.Battery.SleepTimer * 1000;
                        if (newState != 0
                            && newState != state)
                        {
                            var ret = DependencyService.Get<IApplicationService>()
                                .SetScreenOffTimeout(newState);
                            if (ret == false)
                            {
                                //設定失敗
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }

            if (advancedSettings.Vehicle != null
                && device.IsHandy)
            {
                //OSのAPIが利用できるとき
                //※値の取得が -1でAPIが利用できない端末は全て蹴る
                try
                {
                    //クレードル給電設定
                    try
                    {
                        var state = device.UsbPowerMode;
                        var newState = (UsbPowerMode)(advancedSettings.Vehicle.UsbPowerModeEnabled ? 1 : 0);
                        // Skips the write in the same two cases as battery protection: an unknown
                        // state or an equal state.
                        if (state != UsbPowerMode.unknown
                            && state != newState)
                        {
                            var ret = DependencyService.Get<IApplicationService>()
                                .SetUsbPowerMode(newState);
                            if (ret == false)
                            {
                                //設定失敗
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }

            if (advancedSettings.Display != null
                && device.IsHandy)
            {
                //対象機種確認
                if (device.Model == Models.IM560)
                {
                    // Only on the IM560 model. There is no unknown state here, just a bool
                    // comparison.
                    try
                    {
                        //画面内ボタンでもパワーボタンを使うためのトグル設定
                        var state = device.IsWakeOnKeyEnabled;
                        var newState = advancedSettings.Display.WakeOnKeySettingEnabled;
                        if (state != newState)
                        {
                            var ret = DependencyService.Get<IApplicationService>()
                                .SetWakeOnKeySetting(newState);
                            if (ret == false)
                            {
                                //設定失敗
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// メンテPWのバリデーションチェック(4～8桁の10進数であるか)
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        private static bool ValidateMaintePassword(string password)
        {
            // 4～8桁のチェック
            if (string.IsNullOrEmpty(password) || (password.Length < 4 ||  password.Length > 8))
            {
                // A null or empty value fails, and so does any length outside 4 to 8 characters;
                // for example, "123" and "123456789" both fail.
                return false;
            }

            // 数値であるかのチェック
            long result = 0;
            // The text must also parse as a long: "12a4" fails and "0042" passes. The parsed value
            // itself is discarded.
            if (!long.TryParse(password, out result))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// アプリ設定情報の承認設定を表示モードに変換する
        /// </summary>
        /// <param name="approvedType">承認設定</param>
        /// <returns></returns>
        private static int ConvertApprovedTypeToViewMode(int approvedType)
        {
            // Maps approval types to view modes: 0 to 1, 1 to 3, 2 to 2 and 3 to 4; 9 and any
            // other value give 0.
            switch (approvedType)
            {
                case 0:
                    // 職務ごと
                    return 1;
                case 1:
                    // 課ごと
                    return 3;
                case 2:
                    // 通勤所ごと
                    return 2;
                case 3:
                    // 限定承認
                    return 4;
                case 9:
                    // 全員
                    return 0;
                default:
                    // 全員
                    return 0;
            }
        }

        /// <summary>
        /// 設定情報のチェック完了イベントハンドラー
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">情報</param>
        private static void UserAgent_SettingUpdated(object sender, SettingUpdatedEventArgs e)
        {
            // The outer try keeps exceptions from escaping this event handler. The inner try
            // covers the code and group refresh, so a failure there still lets the apply step
            // below run.
            try
            {
                try
                {
                    // 通勤者ID再設定
                    if (Settings.UserAgentCd.ToString() != e.CurrentUserAgentCd)
                    {
                        // The comparison uses the code string from the event, but the value stored
                        // comes from Global.UserAgent.MyCd.
                        Settings.UserAgentCd = Global.UserAgent.MyCd;

                        try
                        {
                            MessagingCenter.Send("GalrinorNo", "GalrinorNoChanged");
                        }
                        catch (Exception exception)
                        {
                            EventLogger.LogError("iMESH", "MessagingCenter.Send(GalrinorNoChanged) Failed.", exception, false);
                        }
                    }

                    // 通信グループCD
                    var groupCd = string.IsNullOrEmpty(e.CurrentMainGroupCd) ? 0 : int.Parse(e.CurrentMainGroupCd);

                    // An empty group code means 0. A non-numeric code makes int.Parse above throw,
                    // which the inner catch logs before the apply step runs.
                    if (Settings.MainGroupCd != groupCd)
                    {
                        Settings.MainGroupCd = groupCd;

                        try
                        {
                            MessagingCenter.Send("GroupManager", "MainGroupChanged");
                        }
                        catch (Exception exception)
                        {
                            EventLogger.LogError("iMESH", "MessagingCenter.Send(MainGroupChanged) Failed.", exception, false);
                        }
                    }
                }
                catch (Exception exception)
                {
                    EventLogger.LogError("iMESH", "AppSettingUtility.UserAgent_SettingUpdated", exception, false);
                }

                // 適用する
                if (e.IsCurrentChanged)
                {
                    // For a current change this only asks the user agent to apply. Settings are
                    // applied by UserAgent_SettingApplyed when its event reports IsCurrentChanged.
                    RequestApply();
                }
                // Toast通知して以前持っているアプリ設定を適用する
                else
                {
                    if (ShowToast)
                    {
                        Application.Current.Dispatcher.Dispatch(() =>
                        {
                            // An Assigned value of null gives the not-found toast; anything else
                            // gives the latest-settings toast.
                            if (e.Assigned == null)
                            {
                                //運用ポリシーによりアプリで情報を取得できなかったらトースト表示を行います
                                DependencyService.Get<IEntryAlertService>()
                                    .ShowToast(AppResources.Msg_UpdateSetting_Notfound,
                                    ViewSettings.Layout == GalrinorViewLayouts.Phone);
                            }
                            else
                            {
                                DependencyService.Get<IEntryAlertService>()
                                    .ShowToast(AppResources.Msg_UpdateSetting_Latest,
                                    ViewSettings.Layout == GalrinorViewLayouts.Phone);
                            }
                        });
                    }

                    // Reapplies the user agent's stored setting without awaiting it. Passing false
                    // skips auto-update and advanced settings. ApplyAsync logs its own errors.
                    var task = ApplyAsync(Global.UserAgent.Setting, false);
                }
            }
            catch (Exception exception)
            {
                EventLogger.LogError("iMESH", "AppSettingUtility.UserAgent_SettingUpdated", exception, false);
            }
        }

        /// <summary>
        /// 受信した情報の適用が完了した場合のイベントハンドラー
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="e">情報</param>
        private static void UserAgent_SettingApplyed(object sender, SettingApplyedEventArgs e)
        {
            try
            {
                // A current change applies the converted setting with isCurrentChanged true, so
                // auto-update and advanced settings are applied too. The task is not awaited, so
                // the toast can appear before applying finishes.
                if (e.IsCurrentChanged)
                {
                    // サーバー設定の更新は通知範囲のキャッシュを更新しないのでTaskを完了を待たない
                    var task = ApplyAsync(e.AppSetting.ToSettingInfo(), true);

                    if (ShowToast)
                    {
                        Application.Current.Dispatcher.Dispatch(() =>
                        {
                            DependencyService.Get<IEntryAlertService>()
                                .ShowToast(AppResources.Msg_UpdateSetting_Applyed,
                                ViewSettings.Layout == GalrinorViewLayouts.Phone);
                        });
                    }
                }
                else
                {
                    // When there is no current change, this path only shows a toast and applies
                    // nothing.
                    if (ShowToast)
                    {
                        Application.Current.Dispatcher.Dispatch(() =>
                        {
                            if (e.AppSetting == null)
                            {
                                //運用ポリシーによりアプリで情報を取得できなかったらトースト表示を行います
                                DependencyService.Get<IEntryAlertService>()
                                    .ShowToast(AppResources.Msg_UpdateSetting_Notfound,
                                    ViewSettings.Layout == GalrinorViewLayouts.Phone);
                            }
                            else
                            {
                                DependencyService.Get<IEntryAlertService>()
                                    .ShowToast(AppResources.Msg_UpdateSetting_Latest,
                                    ViewSettings.Layout == GalrinorViewLayouts.Phone);
                            }
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                EventLogger.LogError("iMESH", "AppSettingUtility.UserAgent_SettingApplyed", exception, false);
            }
        }

        /// <summary>
        /// Set once by StartPolling to keep it from starting a second polling task.
        /// </summary>
        private static bool _isPolling = false;
        #endregion
    }
}
