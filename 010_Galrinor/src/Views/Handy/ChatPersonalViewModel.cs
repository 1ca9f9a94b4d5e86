/*
 * View model for the personal message screen, wrapping the list model from
 * ChatPersonalListModel.GetInstance. Refresh is relayed to the list model, and key events move the
 * selection or open the selected entry. ShowChatCommand runs the personal channel lookup for the
 * chosen user on a background task and races it against a 10-second delay. On success it posts a
 * ChatMessage with the channel id under the "Chat" key of MessagingCenter, and on timeout or no
 * channel it shows a toast instead. IsProcessing blocks a second open while one is running.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using Galrinor.Handy.Views.SharedParts;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

using ChatPlugin = Plugin.Chat;

namespace Galrinor.Views.Handy
{
    /// <summary>
    /// パーソナルメッセージ画面のビューデータ
    /// </summary>
    public class ChatPersonalViewModel : PersonalViewModelBase, IKeyEventHandler
    {
        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        public ChatPersonalViewModel()
        {
            this.ListModel = ChatPersonalListModel.GetInstance();

            // Both execute and can-execute forward to the list model's RefreshCommand with the
            // same parameter.
            this.RefreshCommand = new Command((nothing) =>
                {
                    this.ListModel.RefreshCommand.Execute(nothing);
                },
                (nothing) =>
                {
                    return this.ListModel.RefreshCommand.CanExecute(nothing);
                }
            );

            // The async lambda is not awaited by Command, so exceptions from ShowChatAsync,
            // including the one rethrown after a failed wait, are logged here instead of escaping.
            this.ShowChatCommand = new Command(async (vm) =>
                {
                    try
                    {
                        await this.ShowChatAsync((ChatPersonalListModel.ListItem)vm);
                    }
                    catch (System.Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "ChatPersonalViewModel.BackCommand ShowChatAsync Failed.", ex);
                    }
                },
                (vm) =>
                {
                    // While an open is in progress this returns false, so the view's CanExecute
                    // check skips further taps.
                    return !this.IsProcessing;
                }
            );
        }

        /// <summary>
        /// ビューのデータ
        /// </summary>
        public ChatPersonalListModel ListModel { get; private set; } = null!;

        /// <summary>
        /// パーソナルメッセージを表示する
        /// </summary>
        /// <param name="item"></param>
        private async Task ShowChatAsync(ChatPersonalListModel.ListItem item)
        {
            ChatPlugin.Models.User user = item.User;
            // This check is also needed because OnKeyEvent calls Execute directly without
            // consulting CanExecute.
            if (this.IsProcessing)
            {
                return;
            }
            this.IsProcessing = true;
            bool isTimeout = false;
            ChatPlugin.Models.Channel ch = null!;
            // パーソナルメッセージのチャンネルを取得する
            Task task = Task.Run(() =>
            {
                // ch is written on a pool thread and read only after the wait below returns.
                ch = ChatUtils.GetPersonalChatChannel2(user.Id);
            });
            // タイムアウトを10秒とする
            Task timeoutTask = Task.Run(async () =>
                {
                    // 10000 ms gives the 10-second limit, after which isTimeout becomes true.
                    await Task.Delay(10000); 
                    isTimeout = true;
                } 
            );
            try
            {
                await DependencyService.Get<IEntryAlertService>().WaitTaskAny(task, timeoutTask, true);
            }
            catch
            {
                // IsProcessing is cleared before rethrowing, or later opens would stay blocked.
                this.IsProcessing = false;
                throw;
            }
            // IsProcessing is set before the lookup starts, and every path below resets it to false.
            // Timeout is checked before the channel result, so a lookup that ends late is still
            // reported as a timeout.
            if (isTimeout)
            {
                this.IsProcessing = false;
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Show_ChatPage_Error, false);
                return;
            }
            // A null channel here means the lookup finished in time but found no personal channel,
            // which is reported as unsupported.
            if (ch == null)
            {
                this.IsProcessing = false;
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_ChatNotSupportError, false);
                return;
            }
            // チャット起動メッセージを送信
            var msg = new ChatMessage();
            msg.ChannelId = ch.Id;

            try
            {
                // A send failure is only logged, and processing still ends on the next line.
                MessagingCenter.Send(msg, "Chat");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "MessagingCenter.Send(Chat) Failed.", ex);
            }
            this.IsProcessing = false;
        }

        /// <summary>
        /// 方向キー '上' / '下' / '左' / '右' 押下
        /// </summary>
        /// <returns></returns>
        public bool OnKeyEvent(string keyEvent)
        {
            // It returns true when the key is handled here and false for any other key, so the
            // caller can handle it.
            switch (keyEvent)
            {
                case "DownKeyDown":
                case "RightKeyDown":
                    ListModel.MoveNext();
                    break;
                case "UpKeyDown":
                case "LeftKeyDown":
                    ListModel.MovePrev();
                    break;
                case "CenterKeyDown":
                    // This uses SelectedListItem, while a tap sets FocusedListItem, and it does
                    // nothing when no item is selected.
                    if (ListModel.SelectedListItem != null)
                         this.ShowChatCommand.Execute(ListModel.SelectedListItem);
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
