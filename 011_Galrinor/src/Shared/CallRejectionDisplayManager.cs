/*
 * Drives the incoming-call rejection setup as a chain of modal dialogs that share static state.
 * ShowCallRejectionSetting pushes the list dialog on the UI thread. Its OK handler stores the
 * chosen entries in RejectList and, if there are any, opens a second dialog for the rejection
 * period, whose OK handler registers RejectList with that period. Choosing none releases the
 * user's rejections instead. Both paths go through RegisterAsync, which lets one registration run
 * at a time via _uploadLock and _lastuploaded, shows a progress HUD, and on success closes every
 * stacked OkCancelDialogPage.
 */
using Microsoft.Maui.Controls;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galrinor.Screens;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Views;

namespace Galrinor.Shared
{
    public class CallRejectionDisplayManager
    {
        /// <summary>
        /// Shared between the two dialogs: filled from saved settings when the list dialog is
        /// built, replaced by the user's selection on OK, then read by the period dialog's OK
        /// handler.
        /// </summary>
        public static List<RejectTsuuwaKbns> RejectList { get; set; }

        /// <summary>
        /// 着信拒否設定一覧を表示
        /// </summary>
        public static void ShowCallRejectionSetting()
        {
            // The push is dispatched to the UI thread so this can be called from any thread; a
            // failure is only logged, so the caller gets no signal.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = CreateSettingDialog();

                    await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.SafePushModalAsync(page, false);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "CallRejectionManager.ShowCallRejectionSetting() SafePushModalAsync Failed.", ex, false);
                }
            });
        }

        /// <summary>
        /// 着信拒否ポップアップダイアログ作成
        /// </summary>
        /// <returns></returns>
        public static OkCancelDialogPage CreateSettingDialog()
        {
            // 着信拒否設定リストを保存済み設定から取得
            RejectList = Data.Local.Settings.UserAgentRejectList.Copy().RejectList;

            // OnSettingPageResultAsync receives the OK/Cancel result together with this view, from
            // which it reads the selection.
            var view = new CallRejectionSettingContentView();
            var dialog = new OkCancelDialogPage(
                AppResources.CallRejectionSettingPage_Title,
                string.Empty,
                view,
                OnSettingPageResultAsync,
                null,
                null, false, true);

            return dialog;
        }

        /// <summary>
        /// 着信拒否設定Okタップ
        /// </summary>
        /// <param name="dialogResult"></param>
        /// <returns></returns>
        private static async Task OnSettingPageResultAsync(OkCancelDialogPageResult dialogResult)
        {
            // キャンセルで終了
            if (dialogResult.PressedButtonType == OkCancelDialogPagePressedButton.Cancel)
            {
                // Cancel registers nothing; RejectList keeps the values loaded from settings when
                // the dialog was built.
                return;
            }

            var view = (CallRejectionSettingContentView)dialogResult.ContentView;
            // A null or empty selection fails the Count check below and goes to the release path
            // instead of asking for a period.
            RejectList = view.Selected;

            // 全利用者以外がOKの場合は期限を設定させる
            if (RejectList?.Count > 0)
            {
                // The period dialog is built now but pushed through the dispatcher without
                // awaiting, so this handler returns before a period is chosen; registration
                // happens later in OnTimerSettingPageResult.
                var timerDialog = CreateTimerSettingDialog();

                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.SafePushModalAsync(timerDialog, true);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "CallRejectionManager.OnSettingPageResult() SafePushModalAsync Failed.", ex, false);
                    }
                });

                return;
            }

            // 利用者着信拒否設定登録
            await RegisterAsync(() =>
            {
                // 上書きで登録
                CallRejectionUtility.Instance.ReleaseRejectListByUser();
            });
        }

        /// <summary>
        /// 着信拒否保持期限設定ポップアップダイアログ作成
        /// </summary>
        /// <returns></returns>
        public static OkCancelDialogPage CreateTimerSettingDialog()
        {
            var view = new CallRejectionTimerSettingContentView();
            var dialog = new OkCancelDialogPage(
                AppResources.CallRejectionTimerSettingPage_Title,
                string.Empty,
                view,
                OnTimerSettingPageResult,
                OnTimerSettingValidator,
                null, false, true);

            return dialog;
        }

        /// <summary>
        /// 着信拒否期間設定Okタップ
        /// </summary>
        /// <param name="dialogResult"></param>
        /// <returns></returns>
        private static async Task OnTimerSettingPageResult(OkCancelDialogPageResult dialogResult)
        {
            // キャンセルで終了
            if (dialogResult.PressedButtonType == OkCancelDialogPagePressedButton.Cancel)
            {
                return;
            }

            // The period chosen here is paired with the shared RejectList selected in the previous
            // dialog.
            var timerView = (CallRejectionTimerSettingContentView)dialogResult.ContentView;

            // 着信拒否利用者設定登録
            await RegisterAsync(() =>
            {
                CallRejectionUtility.Instance.RegisterRejectListByUser(RejectList, timerView.Selected);
            });
        }

        /// <summary>
        /// 着信拒否期間設定バリデーション
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private static bool OnTimerSettingValidator(ContentViewBase content)
        {
            // 未選択で登録不可
            if (((CallRejectionTimerSettingContentView)content).IsSelected) return true;

            // Reached only when no period is selected: warns with a toast and returns false.
            var entryAlertService = DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance);
            entryAlertService.ShowToast(AppResources.Msg_CallRejectionTimerSetting_RequireError, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            return false;
        }

        /// <summary>
        /// 着信拒否設定登録
        /// （着信拒否利用者設定登録　or 着信拒否顧客設定登録）
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        private static async Task RegisterAsync(Action action)
        {
            // A call within 15000 minutes of _lastuploaded is dropped and logged. Because
            // _lastuploaded is reset to MinValue after each attempt (at once on timeout, three
            // seconds later otherwise), in practice this blocks overlapping registrations and any
            // within about three seconds of the previous one.
            var currentTime = DateTimeOffset.Now;
            lock (_uploadLock)
            {
                if ((currentTime - _lastuploaded).TotalMinutes < 15000)
                {
                    EventLogger.LogInfo("iMESH", $"CallRejectionDisplayManager.RegisterAsync canceled.");
                    return;
                }

                // Stamping inside the same lock as the check makes check-and-set atomic, so of two
                // concurrent calls only one proceeds.
                _lastuploaded = currentTime;
            }

            var hudProvider = DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance);
            hudProvider.ShowProgress();
            bool success = false;
            bool isTimeout = false;

            try
            {
                // 登録
                await Task.Run(() =>
                {
                    // The action runs on a thread-pool thread; its exceptions resurface at the
                    // await and are classified by the catches below.
                    action.Invoke();
                });

                success = true;
            }
            catch (TimeoutException ex)
            {
                isTimeout = true;
                EventLogger.LogError("iMESH", "着信拒否設定の処理がタイムアウトしました。", ex, false);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "着信拒否設定中に予期しないエラーが発生しました。", ex, false);
            }
            finally
            {
                // A timeout reopens registration immediately; any other outcome, success or
                // failure, reopens it only after a three-second delay on a task that is not
                // awaited.
                if (isTimeout)
                {
                    lock (_uploadLock)
                    {
                        _lastuploaded = DateTimeOffset.MinValue;
                    }
                }
                else
                {
                    // サーバ側処理がバックグラウンド実行されてるのにリトライ可能にする。
                    Task.Run(async () =>
                    {
                        await Task.Delay(3000);
                        lock (_uploadLock)
                        {
                            _lastuploaded = DateTimeOffset.MinValue;
                        }
                    });
                }

                // Dismissed in finally so the HUD shown above is cleared on every path after it
                // was shown.
                hudProvider.Dismiss();
            }

            if (!success)
            {
                var entryAlertService = DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance);
                // On failure the dialogs stay open; on success every stacked rejection dialog is
                // closed.
                entryAlertService.ShowToast(AppResources.Msg_CallRejectionSetting_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            }
            else
            {
                // 着信拒否設定　開いているダイアログは全て閉じる。
                AllDialogClose();
            }
        }

        /// <summary>
        /// 着信拒否設定ダイアログ　閉じる
        /// </summary>
        private static void AllDialogClose()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    // Pops the top modal, then checks the new top: each further OkCancelDialogPage
                    // is made transparent and closed by a recursive, re-dispatched call, so
                    // popping stops at the first non-dialog page or an empty stack.
                    await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.SafePopModalAsync();
                    var page = Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();
                    // 着信拒否ポップアップダイアログだった場合隠す
                    if (page is OkCancelDialogPage)
                    {
                        page.Opacity = 0;
                        AllDialogClose();
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "OkCancelDialogPage.Close() SafePopModalAsync Failed.", ex, false);
                }
            });
        }

        private static object _uploadLock = new object();
        private static DateTimeOffset _lastuploaded = DateTimeOffset.MinValue;
    }
}
