/*
 * Shows the conversation of a single chat channel and opens a full-screen photo or video page when
 * media in it is tapped. The page creates its view model at construction, and callers choose the
 * channel through SetChannel. The view model builds the underlying chat view model lazily from the
 * first channel id and, after that, only updates that instance's channel. Key and number-key
 * events go straight to the chat view model, so a channel must be set before keys arrive.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;
using Plugin.Chat.Models;
using Plugin.MLoca;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using Galrinor.Controls;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Views.Handy;

namespace Galrinor.Screens.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatTalkPage : ContentPageBase, IFocusController
    {
        /// <summary>
        /// The chat control is the only focusable view registered; GetFocasables returns a copy of
        /// this list as an array.
        /// </summary>
        private List<View> _focusables = new List<View>();

        public ChatTalkPage()
        {
            InitializeComponent();

            this.chat.VideoTapped += OnVideoTapped;
            this.chat.PhotoTapped += OnPhotoTapped;
            this._focusables.Add(this.chat);

            this.BindingContext = new ChatTalkPageViewModel();
        }

        public string GetChannelId()
        {
            var viewModel = (ChatTalkPageViewModel)this.BindingContext;
            if (viewModel != null)
            {
                return viewModel.ChannelId;
            }
            return null;
        }

        /// <summary>
        /// Nothing changes when the channel is already shown, so the title and posting flag are
        /// refreshed only on a channel switch. CanPost is set before ChannelId because the
        /// ChannelId setter reads it when it first creates the chat view model.
        /// </summary>
        public void SetChannel(Channel channel, bool canPost)
        {
            var viewModel = (ChatTalkPageViewModel)this.BindingContext;
            if (viewModel.ChannelId != channel.Id)
            {
                viewModel.CanPost = canPost;
                viewModel.ChannelId = channel.Id;
                viewModel.NavigationBarTitle = channel.DisplayName;
            }
        }

        private void OnVideoTapped(object sender, VideoTappedEventArgs e)
        {
            // The page is built on the event's thread, while the modal push is dispatched to the
            // UI thread. Push failures are logged, not thrown.
            var videoPage = new ChatVideoPage();
            videoPage.FilePath = e.FilePath;

            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(videoPage, true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "ChatTalkPage.OnVideoTapped SafePushModalAsync Failed.", ex, false);
                };
            });
        }

        private void OnPhotoTapped(object sender, PhotoTappedEventArgs e)
        {
            var photoPage = new ChatPhotoPage();
            photoPage.FilePath = e.FilePath;

            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(photoPage, true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "ChatTalkPage.OnPhotoTapped SafePushModalAsync Failed.", ex, false);
                };
            });
        }

        public View[] GetFocasables()
        {
            return this._focusables.ToArray();
        }
    }

    public class ChatTalkPageViewModel : ViewModelBase, IDisposable
        , IKeyEventHandler
        , INumKeyEventHandler
    {
        private string _channelId;
        private Views.Handy.ChatViewModel _chatViewModel;
        private string _navigationBarTitle;

        public ChatTalkPageViewModel()
        {
            SetupCommands();
        }

        public void Dispose()
        {
            if (this.ChatViewModel != null)
                this.ChatViewModel.Dispose();
        }

        /// <summary>
        /// Raises a change notification on every set, even when the same instance is assigned
        /// again.
        /// </summary>
        public Views.Handy.ChatViewModel ChatViewModel
        {
            get { return _chatViewModel; }
            set
            {
                _chatViewModel = value;
                OnPropertyChanged("ChatViewModel");
            }
        }

        public string NavigationBarTitle
        {
            get { return _navigationBarTitle; }
            set
            {
                _navigationBarTitle = value;
                OnPropertyChanged("NavigationBarTitle");
            }
        }

        public string ChannelId
        {
            get { return _channelId; }
            set
            {
                // Setting the same id again does nothing, so the chat view model is not reset.
                if (_channelId != value)
                {
                    _channelId = value;
                    // Created once, with the CanPost value current at that moment. Later CanPost
                    // changes are not passed on here, and later ids only update ChannelId on this
                    // same instance.
                    if (this.ChatViewModel == null)
                    {
                        this.ChatViewModel = new Views.Handy.ChatViewModel(
                            Global.ChatWorkspace.Id, _channelId, this.CanPost
                            );
                    }
                    this.ChatViewModel.ChannelId = value;
                }
            }
        }

        public bool CanPost { get; set; }

        public ICommand BackCommand { get; protected set; }

        private void SetupCommands()
        {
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
                        EventLogger.LogError("iMESH", "ChatTalkPageViewModel.BackCommand SafePushModalAsync Failed.", ex, false);
                    };
                });
            });
        }

        public bool OnKeyEvent(string keyEvent)
        {
            // The chat view model always receives the key, but its result is reported only while
            // the plot setting list is visible. Otherwise the key counts as unhandled.
            var ret = this.ChatViewModel.OnKeyEvent(keyEvent);
            return this.ChatViewModel.IsPlotSettingListVisible ? ret : false;
        }

        public bool OnNumKeyEvent(NumKeyEventArgs e)
        {
            return this.ChatViewModel.OnNumKeyEvent(e);
        }
    }
}
