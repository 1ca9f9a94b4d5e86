/*
 * Keeps the user's channel assignment for one group and the group list in static fields, and runs
 * the channel-setting dialog. CreateChannelSettingDialog refreshes both through UpdateInfo before
 * building the dialog. On OK, the handler sends the shared _myChannel to the server, refetches the
 * channels and broadcasts ChannelSettingChanged so listeners reload, whether or not the save
 * succeeded.
 */
using Microsoft.Maui.Controls;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Galrinor.Screens;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Views;

namespace Galrinor.Shared
{
    public class ChannelSettingManager
    {
        /// <summary>
        /// Replaced by each UpdateInfo call with a non-empty group code; otherwise it keeps its
        /// previous value.
        /// </summary>
        private static Channel _myChannel = null;
        private static GroupList _groupList = null;

        // チャンネルの桁数
        public const int CHANNEL_DIGIT = 3;

        /// <summary>
        /// 自分のチャンネル
        /// </summary>
        public static Channel MyChannel => _myChannel;

        /// <summary>
        /// グループ一覧
        /// </summary>
        public static GroupList GroupList => _groupList;

        /// <summary>
        /// チャンネル設定一覧更新
        /// </summary>
        public static void UpdateInfo(string groupCd)
        {
            // A null or empty group code leaves MyChannel and GroupList untouched. Otherwise
            // MyChannel becomes the entry whose Group.Cd matches, with Nos sorted ascending; for
            // example, {12, 3, 7} becomes {3, 7, 12}.
            if (string.IsNullOrEmpty(groupCd))
            {
                return;
            }

            // チャンネル設定一覧取得
            Channel[] channels;
            try
            {
                // GetMyChannels(true) is tried first and GetMyChannels(false) only if it throws.
                // If both throw, the second exception reaches the caller and both fields stay
                // unchanged; GetGroupList below uses the same fallback.
                channels = Global.UserAgent.GetMyChannels(true);
            }
            catch { try { channels = Global.UserAgent.GetMyChannels(false); } catch { throw; } }

            // グループ一覧更新
            try { _groupList = Global.UserAgent.GetGroupList(true); } catch { try { _groupList = Global.UserAgent.GetGroupList(false); } catch { throw; } }

            // チャンネル設定一覧取得成功した場合
            if (channels?.Length > 0)
            {
                // 指定Idだけのチャンネル設定取得(自分のチャンネル)
                _myChannel = channels.FirstOrDefault(p => p.Group.Cd == groupCd)
                    ?? new Channel() { Nos = new int[0], Group = new Group { Cd = groupCd } };

                // 表示用ソート
                _myChannel.Nos = _myChannel.Nos.OrderBy(p => p).ToArray();
            }
            else
            {
                // An empty or null result yields the same empty channel for the group that the
                // lookup above falls back to when no entry matches.
                _myChannel = new Channel()
                {
                    Nos = new int[0],
                    Group = new Group { Cd = groupCd }
                };
            }
        }

        /// <summary>
        /// チャンネル設定ポップアップダイアログ作成
        /// </summary>
        /// <returns></returns>
        public static OkCancelDialogPage CreateChannelSettingDialog(string groupCd)
        {
            // チャンネル一覧更新
            UpdateInfo(groupCd);

            // Any exception from UpdateInfo has already reached the caller before the view is
            // built.
            var view = new ChannelSettingContentView(groupCd);
            var dialog = new OkCancelDialogPage(
                AppResources.Phone_ChannelSettingPage_Title,
                string.Empty,
                view,
                OnChannelSettingPageResult,
                null,
            null, false, false);

            return dialog;
        }

        /// <summary>
        /// チャンネル設定Okタップ
        /// </summary>
        /// <param name="dialogResult"></param>
        /// <returns></returns>
        private static async Task OnChannelSettingPageResult(OkCancelDialogPageResult dialogResult)
        {
            // キャンセルで終了
            if (dialogResult.PressedButtonType == OkCancelDialogPagePressedButton.Cancel)
            {
                return;
            }

            // チャンネル設定登録
            var channelSettingView = (ChannelSettingContentView)dialogResult.ContentView;

            // The HUD brackets the background call and is dismissed in finally.
            var hudProvider = DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance);
            hudProvider.ShowProgress();
            bool success = false;

            try
            {
                // SetChannel and the refetch both run off the UI thread, and an exception from
                // either marks the save as failed. The refetched channels are discarded, so
                // MyChannel is not updated from them.
                await Task.Run(() =>
                {
                    // チャンネルを登録
                    Global.UserAgent.SetChannel(_myChannel);

                    // NOTE:ここで再度チャンネル情報取得しておく
                    Global.UserAgent.GetMyChannels(true);
                });

                success = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "チャンネル設定中に予期しないエラーが発生しました。", ex, false);
            }
            finally
            {
                hudProvider.Dismiss();
            }

            if (!success)
            {
                var entryAlertService = DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance);
                entryAlertService.ShowToast(AppResources.Msg_ChannelSetting_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            }

            // Sent even after a failed save, so subscribers reload after every OK.
            try
            {
                // 再読込
                MessagingCenter.Send<string>("ChannelSettingManager", "ChannelSettingChanged");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "MessagingCenter.Send(ChannelSettingChanged) Failed.", ex, false);
            }
        }
    }

}
