/*
 * The view model behind the chat part of the main view. It wraps the list model from
 * ChatPersonalListModel.GetInstance with the filter for MLoca users turned on. It can refresh that
 * list and open a chat room with the selected user, showing a progress indicator and toasts
 * through DependencyService.
 */
using Plugin.XamarinUtil.Logging;
using Galrinor.Handy.Views.SharedParts;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Shared.Resx;

namespace Galrinor.Handy.Views.v2
{
    /// <summary>
    /// The MLoca chat content of the main view: the list of MLoca users to chat with.
    /// </summary>
    public class MainViewChatContentModel : ViewModelBase, IDisposable
    {
        public MainViewChatContentModel()
        {
            PersonalListModel = ChatPersonalListModel.GetInstance();
            // The filter is switched on in the constructor, so every refresh made through this
            // view model lists only MLoca users.
            PersonalListModel.MLocaUserOnlyFilter = true;
        }

        public ChatPersonalListModel PersonalListModel { get; private set; }

        /// <summary>
        /// Reloads the list from the chat users.
        /// </summary>
        public void RefreshListItems()
        {
            // Execute is called only when the command allows it. A refresh that is not allowed at
            // the moment is skipped without any message.
            if (PersonalListModel.RefreshCommand.CanExecute(null))
            {
                PersonalListModel.RefreshCommand.Execute(null);
            }
        }

        /// <summary>
        /// Opens the chat room with the selected user.
        /// </summary>
        public void ShowChatTalkPage(bool showProgress)
        {
            var item = PersonalListModel.SelectedListItem;
            // Nothing is selected, so nothing opens, and no progress indicator is shown either.
            if (item == null)
            {
                return;
            }
            try
            {
                if (showProgress)
                {
                    DependencyService.Get<IHUDProvider>().ShowProgress();
                }
                // A null channel means no personal chat channel could be obtained for this user.
                // This is reported as a toast rather than treated as an error.
                var channel = ChatUtils.GetPersonalChatChannel2(item.User.Id);
                if (channel != null)
                {
                    ScreenTranslation.ShowChatRoom(channel, false);
                }
                else
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_ChatNotSupportError, false);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure and tells the user with a toast, instead of letting the
                // exception leave the view model.
                EventLogger.LogError("iMESH", "MainViewChatContentModel.ShowChatTalkPage failed.", ex);
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Show_ChatPage_Error, false);
            }
            finally
            {
                // In finally, so the progress indicator is dismissed on success, on a missing
                // channel and on failure alike.
                if (showProgress)
                {
                    DependencyService.Get<IHUDProvider>().Dismiss();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
