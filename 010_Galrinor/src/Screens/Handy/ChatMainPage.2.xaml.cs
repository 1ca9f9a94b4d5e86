/*
 * Drives the chat home screen, which shows one of three child views (message list, personal,
 * group) at a time. The constructor builds the commands and the three child view models, then
 * selects the message view. SwitchView and the left/right keys only flip the three visibility
 * flags, which the bound page uses to show or hide each view. Any other key event goes to
 * whichever child is visible. Dispose releases the child view models, so the owner must call it
 * when the screen goes away.
 */
using System.Windows.Input;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Screens.Handy
{
    public class ChatMainPageViewModel : ViewModelBase, IDisposable
        , IKeyEventHandler
    {
        /// <summary>
        /// After SwitchView with a known key exactly one of these three flags is true; an unknown
        /// key leaves all three false.
        /// </summary>
        private bool _isVisibleChatMessageView = false;
        private bool _isVisibleChatPersonalView = false;
        private bool _isVisibleChatGroupView = false;

        public ChatMainPageViewModel()
        {
            SetupCommands();

            this.ChatGroupViewModel = new Views.Handy.ChatGroupViewModel();
            this.ChatPersonalViewModel = new Views.Handy.ChatPersonalViewModel();
            // The list is tied to the chat workspace id as read once here, at construction.
            this.ChatListViewModel = new Views.Handy.ChatListViewModel(Global.ChatWorkspace.Id);
            // Starts on the message list so that one view is visible from the first render.
            SwitchView("message");
        }

        public string NavigationBarTitle
        {
            get
            {
                return Shared.Resx.AppResources.TopMenu_Chat;
            }
        }

        public void Dispose()
        {
            if (this.ChatGroupViewModel != null)
                this.ChatGroupViewModel.Dispose();
            if (this.ChatPersonalViewModel != null)
                this.ChatPersonalViewModel.Dispose();
            if (this.ChatListViewModel != null)
                this.ChatListViewModel.Dispose();
        }

        public Views.Handy.ChatGroupViewModel ChatGroupViewModel { get; set; }
        public Views.Handy.ChatPersonalViewModel ChatPersonalViewModel { get; set; }
        public Views.Handy.ChatListViewModel ChatListViewModel { get; set; }

        public bool IsVisibleChatMessageView
        {
            get { return _isVisibleChatMessageView; }
            private set
            {
                // A change notification is raised only on an actual change, so repeating
                // SwitchView with the same key causes no extra UI updates.
                if (_isVisibleChatMessageView != value)
                {
                    _isVisibleChatMessageView = value;
                    OnPropertyChanged("IsVisibleChatMessageView");
                }
            }
        }

        public bool IsVisibleChatPersonalView
        {
            get { return _isVisibleChatPersonalView; }
            private set
            {
                if (_isVisibleChatPersonalView != value)
                {
                    _isVisibleChatPersonalView = value;
                    OnPropertyChanged("IsVisibleChatPersonalView");
                }
            }
        }


        public bool IsVisibleChatGroupView
        {
            get { return _isVisibleChatGroupView; }
            private set
            {
                if (_isVisibleChatGroupView != value)
                {
                    _isVisibleChatGroupView = value;
                    OnPropertyChanged("IsVisibleChatGroupView");
                }
            }
        }


        public ICommand BackCommand { get; protected set; }
        public ICommand SwitchViewCommand { get; protected set; }

        private void SetupCommands()
        {
            // The string parameter is ignored. The modal pop is dispatched to the UI thread and
            // runs without animation, and any failure is logged rather than thrown out of the
            // dispatched async lambda.
            BackCommand = new Command<string>((key) =>
            {
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePopModalAsync(false);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "ChatMainPageViewModel.BackCommand SafePushModalAsync Failed.", ex, false);
                    };
                });
            });

            // The second lambda is the can-execute check; it always allows switching, so bound
            // controls stay enabled.
            SwitchViewCommand = new Command<string>((key) =>
            {
                SwitchView(key);
            },
            (key) =>
            {
                return true;
            });
        }

        /// <summary>
        /// Each flag is compared with one key, so "personal" gives false, true, false. The order of
        /// the three assignments sets the order of the change notifications.
        /// </summary>
        private void SwitchView(string key)
        {
            this.IsVisibleChatMessageView = (key == "message");
            this.IsVisibleChatPersonalView = (key == "personal");
            this.IsVisibleChatGroupView = (key == "group");
        }

        public bool OnKeyEvent(string keyEvent)
        {
            // Left and right step through message, personal, group in that order and stop at
            // either end. Both always report the key as handled, even when nothing moved.
            switch (keyEvent)
            {
                case "LeftKeyDown":
                    if (this.IsVisibleChatGroupView)
                    {
                        this.IsVisibleChatPersonalView = true;
                        this.IsVisibleChatGroupView = false;
                    }
                    else if (this.IsVisibleChatPersonalView)
                    {
                        this.IsVisibleChatMessageView = true;
                        this.IsVisibleChatPersonalView = false;
                    }
                    break;
                case "RightKeyDown":
                    if (this.IsVisibleChatMessageView)
                    {
                        this.IsVisibleChatPersonalView = true;
                        this.IsVisibleChatMessageView = false;
                    }
                    else if (this.IsVisibleChatPersonalView)
                    {
                        this.IsVisibleChatGroupView = true;
                        this.IsVisibleChatPersonalView = false;
                    }
                    break;
                default:
                    // Any other key goes only to the visible child, and the child's result is
                    // discarded: the method returns false, so the caller still treats the key as
                    // unhandled.
                    if (this.IsVisibleChatPersonalView)
                    {
                        this.ChatPersonalViewModel.OnKeyEvent(keyEvent);
                    }
                    else if (this.IsVisibleChatGroupView)
                    {
                        this.ChatGroupViewModel.OnKeyEvent(keyEvent);
                    }
                    else if (this.IsVisibleChatMessageView)
                    {
                        this.ChatListViewModel.OnKeyEvent(keyEvent);
                    }
                    return false;
            }
            return true;
        }
    }
}
