/*
 * Helpers around the signed-in user's display name, plus a sort comparison for user entries. A
 * name counts as unset when it equals the user code's string form: UserAgentCompare orders such
 * entries after named ones, and GetDisplayName shows a placeholder for them. ChangeDisplayName
 * changes the name through Global.UserAgent first. Only if that succeeds does it change it in
 * CrossMLoca when licensed and in the chat team when CrossChat is supported. Each step runs in a
 * background task with its own optional progress HUD, and the outcome is reported as a toast and a
 * bool.
 */
using Microsoft.Maui.Controls;
using Plugin.Chat;
using Plugin.MLoca;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using System;
using System.Threading.Tasks;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Shared
{
    public class CommonUtil
    {
        /// <summary>
        /// UserAgentの並び替え依頼
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int UserAgentCompare(UserAgent x, UserAgent y)
        {
            // X,Yともに利用者コードと利用者名が等しくない場合
            if (x.Cd.ToString() != x.Name && y.Cd.ToString() != y.Name)
            {
                // 利用者ｺｰﾄﾞの昇順で並び変え
                return x.Cd.CompareTo(y.Cd);
            }
            // X:仮登録者、Y:正式登録者
            else if (x.Cd.ToString() != x.Name && y.Cd.ToString() == y.Name)
            {
                // Y側が大きくなるように-1で返す
                return -1;
            }
            // X:正式登録者、Y:仮登録者
            else if (x.Cd.ToString() == x.Name && y.Cd.ToString() != y.Name)
            {
                // X側が大きくなるように1で返す
                return 1;
            }
            // X,Yともに登録者
            else
            {
                // Here both names equal their codes, so they are ordered by code as in the first
                // case. Overall, entries whose Name differs from Cd sort first, each group
                // ascending by Cd; for example, {5,"5"}, {7,"A"}, {3,"B"} sorts as 3, 7, 5.
                return x.Cd.CompareTo(y.Cd);
            }
        }

        /// <summary>
        /// UserAgentの表示名取得
        /// MyName = Cdの場合は未登録文字列に置き換える
        /// </summary>
        /// <returns></returns>
        public static string GetDisplayName()
        {
            // Compares against MyCd's string form, so MyCd 1024 with MyName "1024" returns the
            // unregistered placeholder.
            if (Global.UserAgent.MyName == Global.UserAgent.MyCd.ToString())
            {
                return AppResources.DisplayNameSettingPage_Unregistered;
            }
            else
            {
                return Global.UserAgent.MyName;
            }
        }

        /// <summary>
        /// 表示名称の変更、ポーリング端末含めて
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public static async Task<bool> ChangeDisplayName(string displayName, bool isShowProgress = true)
        {
            // toastMsg stays empty on success, so no toast appears; any non-empty value is shown
            // on the UI thread at the end.
            string toastMsg = string.Empty;
            bool ret = false;

            try
            {
                // The initial Success is overwritten by ChangeMyName; if that call throws, the
                // outer catch runs instead.
                EditUserAgentResults editResult = EditUserAgentResults.Success;

                // The HUD is shown and dismissed separately around each background step, and only
                // when isShowProgress is true.
                if (isShowProgress) DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance).ShowProgress();
                try
                {
                    await Task.Run(() =>
                    {
                        editResult = Global.UserAgent.ChangeMyName(displayName);
                    });
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "iMESHの表示名称の変更時に予期しないエラーが発生しました。", ex, false);
                    // Rethrown to the outer catch, which turns any failure into the generic error
                    // toast and a false result.
                    throw;
                }
                finally
                {
                    if (isShowProgress) DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance).Dismiss();
                }

                // モバロケの表示名称の変更、ポーリング端末の場合はここで変更しておく
                if (CrossMLoca.Current.IsLicensed && editResult == EditUserAgentResults.Success)
                {
                    // Runs only after a successful ChangeMyName. If this step or the chat step
                    // throws, the method returns false with the generic error toast, although the
                    // name was already changed through Global.UserAgent.
                    if (isShowProgress) DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance).ShowProgress();
                    try
                    {
                        await Task.Run(() =>
                        {
                            CrossMLoca.Current.EditMyName(displayName);
                        });
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "モバロケの表示名称の変更時に予期しないエラーが発生しました。", ex, false);
                        throw;
                    }
                    finally
                    {
                        if (isShowProgress) DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance).Dismiss();
                    }
                }

                // チャットの表示名称の変更
                if (CrossChat.IsSupported && editResult == EditUserAgentResults.Success)
                {
                    if (isShowProgress) DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance).ShowProgress();
                    try
                    {
                        await Task.Run(() =>
                        {
                            // Both the team and the user id are read from Global.ChatWorkspace
                            // inside the task.
                            Plugin.Chat.Models.Team team = Global.ChatWorkspace.Team;
                            team.EditUsername(Global.ChatWorkspace.Me.Id, displayName);
                        });
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "チャットの表示名称の変更時に予期しないエラーが発生しました。", ex, false);
                        throw;
                    }
                    finally
                    {
                        if (isShowProgress) DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance).Dismiss();
                    }
                }

                // Result values not listed here leave toastMsg empty, so the method returns false
                // without a toast.
                switch (editResult)
                {
                    case EditUserAgentResults.Success:
                        ret = true;
                        break;
                    case EditUserAgentResults.ServerError:
                        toastMsg = AppResources.Msg_DisplayNameSetting_ServerError;
                        ret = false;
                        break;
                    case EditUserAgentResults.FormatError:
                        toastMsg = AppResources.Msg_DisplayNameSetting_InvalidDisplayName;
                        ret = false;
                        break;
                    case EditUserAgentResults.UserAgentNotFoundError:
                        toastMsg = AppResources.Msg_DisplayNameSetting_UserAgentNotFound;
                        ret = false;
                        break;
                }
            }
            catch
            {
                toastMsg = AppResources.Msg_DisplayNameSetting_Error;
                ret = false;
            }

            if (!string.IsNullOrEmpty(toastMsg))
            {
                // Dispatched so the toast is shown on the UI thread, whichever thread this method
                // resumes on.
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    var entryAlertService = DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance);
                    entryAlertService.ShowToast(toastMsg, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                });
            }

            return ret;
        }
    }
}
