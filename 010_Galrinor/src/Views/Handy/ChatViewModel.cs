/*
 * Runs the chat screen for one channel on a handset. It builds an input view model and a post-list
 * view model for the same workspace and channel, and re-raises photo and video taps received
 * through MessagingCenter as its own events. Hardware key events go either to a plot-setting
 * selection list or to the post list. ShowPlotSetting either sends a message and file at once, or
 * holds them until a list item is chosen (center key or a SelectedItem change) or the list is
 * dismissed (Back or mic/call keys), in which case the held file is deleted. Dispose disposes both
 * child view models and unhooks the subscriptions.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Chat;
using Plugin.Media.Abstractions;
using Plugin.XamarinUtil.Logging;
using System;
using Galrinor.Handy.Views.SharedParts;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Messages;

namespace Galrinor.Views.Handy
{
    public class ChatViewModel : ViewModelBase, IDisposable, IKeyEventHandler, INumKeyEventHandler
    {
        public bool MLocaLicensed => Settings.MlocaLicensed;
        public ChatPlotSettingModel ChatPlotSettingListViewModel { get; private set; }
        public bool IsPlotSettingListVisible { get; private set; } = false;
        public Thickness PlotSettingListMargin { get; private set; } = new Thickness(20, 30, 20, 30);

        /// <summary>
        /// Both child view models are created before ChannelId is assigned, because the ChannelId
        /// setter writes the id into both of them. Since _channelId starts null, a non-null
        /// channelId here always passes the change check, reaches the children and raises a change
        /// notification.
        /// </summary>
        public ChatViewModel(string workspaceId, string channelId, bool canPost)
        {
            PostInputViewModel = new PostInputViewModel(workspaceId, channelId);
            PostListViewModel = new PostListViewModel(workspaceId, channelId);
            Workspace = CrossChat.Current.GetWorkspace(workspaceId);
            CanPost = canPost;
            ChannelId = channelId;

            PostInputViewModel.FileUploading += PostInputViewModel_FileUploading;

            MessagingCenter.Subscribe<VideoTappedEventArgs>(this, "VideoTapped", OnVideoTapped);
            MessagingCenter.Subscribe<PhotoTappedEventArgs>(this, "PhotoTapped", OnPhotoTapped);

            ChatPlotSettingListViewModel = new ChatPlotSettingModel();
            ChatPlotSettingListViewModel.PropertyChanged += ChatPlotSettingListViewModel_PropertyChanged;

            // The license-change subscription is made only when the app is unlicensed at
            // construction. Each message refreshes the plot-setting list items, so items can
            // appear once a license arrives.
            if (!MLocaLicensed)
            {
                MessagingCenter.Subscribe<MLocaLicenseChangedMessage>(this, "MLocaLicenseChanged", ((message) => { ChatPlotSettingListViewModel.RefreshListItems(false); }));
            }
        }

        /// <summary>
        /// The children are disposed before FileUploading is unhooked from the input view model.
        /// Setting the internal events to null drops every view subscriber, and any exception while
        /// removing the PropertyChanged handler is swallowed.
        /// </summary>
        public void Dispose()
        {
            PostInputViewModel.Dispose();
            PostListViewModel.Dispose();

            VideoTapped = null;
            PhotoTapped = null;

            PostInputViewModel.FileUploading -= PostInputViewModel_FileUploading;
            try { ChatPlotSettingListViewModel.PropertyChanged -= ChatPlotSettingListViewModel_PropertyChanged; } catch { }

            MessagingCenter.Unsubscribe<VideoTappedEventArgs>(this, "VideoTapped");
            MessagingCenter.Unsubscribe<PhotoTappedEventArgs>(this, "PhotoTapped");
        }

        public IWorkspace? Workspace { get; private set; }

        string _channelId = null;
        /// <summary>
        /// The id is pushed to both child view models only when it differs from the current one, so
        /// setting the same id again raises no notification.
        /// </summary>
        public string ChannelId
        {
            get { return this._channelId; }
            set
            {
                if (_channelId != value)
                {
                    _channelId = value;
                    PostInputViewModel.ChannelId = _channelId;
                    PostListViewModel.ChannelId = _channelId;
                    OnPropertyChanged(nameof(ChannelId));
                }
            }
        }

        internal event EventHandler<VideoTappedEventArgs> VideoTapped;
        internal event EventHandler<PhotoTappedEventArgs> PhotoTapped;
        public PostInputViewModel PostInputViewModel { get; private set; }
        public PostListViewModel PostListViewModel { get; private set; }

        public bool CanPost { get; set; }

        /// <summary>
        /// Forwards the MessagingCenter "VideoTapped" message as the VideoTapped event. An
        /// exception thrown by a subscriber is logged with the file path and not rethrown.
        /// </summary>
        private void OnVideoTapped(VideoTappedEventArgs e)
        {
            try
            {
                VideoTapped?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("ChatXamarinSDK", "PostListViewModel.OnVideoTapped() : FilePath = " + e.FilePath, ex, false);
            }
        }

        /// <summary>
        /// Forwards the "PhotoTapped" message as the PhotoTapped event in the same way, logging
        /// subscriber exceptions with the file path.
        /// </summary>
        private void OnPhotoTapped(PhotoTappedEventArgs e)
        {
            try
            {
                PhotoTapped?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("ChatXamarinSDK", "PostListViewModel.OnPhotoTapped() : FilePath = " + e.FilePath, ex, false);
            }
        }

        /// <summary>
        /// Uploads reported for another channel are ignored. For example, if the event's channel is
        /// "B" while ChannelId is "A", nothing is added to the post list.
        /// </summary>
        private void PostInputViewModel_FileUploading(object? sender, FileUploadingEventArgs e)
        {
            if (e.Channel.Id != ChannelId)
                return;

            PostListViewModel.AddUploading(e.Channel, e.User, e.Uploader);
        }

        /// <summary>
        /// Returns true when the key is consumed. Up, Down and Center always return true, whatever
        /// the post list does with them. Back and the mic/call keys return the post list's result
        /// unless the plot list consumes Back. While the plot list is visible, Up and Down move its
        /// selection, and Center sends the held message with the selected item's Value as the
        /// plot-setting id, or null if nothing is selected.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            switch (keyEvent)
            {
                case "UpKeyDown":
                    if (IsPlotSettingListVisible)
                    {
                        ChatPlotSettingListViewModel.MovePrev();
                        return true;
                    }
                    else
                    {
                        PostListViewModel.OnKeyEvent(keyEvent);
                        return true;
                    }

                case "DownKeyDown":
                    if (IsPlotSettingListVisible)
                    {
                        ChatPlotSettingListViewModel.MoveNext();
                        return true;
                    }
                    else
                    {
                        PostListViewModel.OnKeyEvent(keyEvent);
                        return true;
                    }

                case "CenterKeyDown":
                    if (IsPlotSettingListVisible)
                    {
                        var item = ChatPlotSettingListViewModel.SelectedItem;
                        // The list is refreshed after the selected item has been read, so the
                        // refresh cannot change the id that is sent.
                        ChatPlotSettingListViewModel.RefreshListItems(false);
                        ClosePlotSettingList(true, item?.Value);
                        return true;
                    }
                    else
                    {
                        PostListViewModel.OnKeyEvent(keyEvent);
                        return true;
                    }

                case "Back":
                    if (IsPlotSettingListVisible)
                    {
                        // Closing without sending is queued on the UI dispatcher, so it runs after
                        // this method has already returned true.
                        Application.Current!.Dispatcher.Dispatch(() =>
                        {
                            ClosePlotSettingList(false);
                        });
                        return true;
                    }
                    else
                    {
                        return PostListViewModel.OnKeyEvent(keyEvent);
                    }

                case "MicPressed":
                case "CallKeyDown":
                case "MicPressHold":
                    // Mic and call keys dismiss the list and delete the held file, but unlike Back
                    // they still pass the key on to the post list.
                    if (IsPlotSettingListVisible)
                    {
                        Application.Current!.Dispatcher.Dispatch(() =>
                        {
                            ClosePlotSettingList(false);
                        });
                    }
                    return PostListViewModel.OnKeyEvent(keyEvent);

                default:
                    return PostListViewModel.OnKeyEvent(keyEvent);
            }
        }

        /// <summary>
        /// Number keys always go to the post list, even while the plot-setting list is visible.
        /// </summary>
        public bool OnNumKeyEvent(NumKeyEventArgs e)
        {
            return PostListViewModel.OnNumKeyEvent(e);
        }

        /// <summary>
        /// The list is shown only when all four conditions hold: the input requires a plot setting,
        /// the list is not already visible, the app is licensed, and the list has items. Otherwise
        /// the message and file are sent at once with no plot-setting id. For example, if the app
        /// is licensed but ListItems is empty, the file goes out immediately. A second call while
        /// the list is visible also sends immediately and does not overwrite the held values.
        /// </summary>
        public void ShowPlotSetting(string message, string filepath)
        {
            if (PostInputViewModel.IsPlotSettingRequired() && !IsPlotSettingListVisible && MLocaLicensed && ChatPlotSettingListViewModel.ListItems.Count > 0)
            {
                _protMessage = message;
                _protFilepath = filepath;
                IsPlotSettingListVisible = true;
                OnPropertyChanged(nameof(IsPlotSettingListVisible));
            }
            else
            {
                PostInputViewModel.Message = message;
                PostInputViewModel.SendFile(filepath);
            }
        }

        /// <summary>
        /// These hold the pending message and file path between ShowPlotSetting and
        /// ClosePlotSettingList. Both are reset to empty once the list closes.
        /// </summary>
        string _protMessage = string.Empty;
        string _protFilepath = string.Empty;

        /// <summary>
        /// Does nothing unless the list is visible, so a second close queued after the first finds
        /// the list already closed. If send is true, the held message and file are posted with the
        /// given id. Otherwise the held file is deleted, and delete errors are ignored. If sending
        /// throws, the error is logged and the reset lines are skipped, so the list stays visible
        /// with its held values.
        /// </summary>
        private void ClosePlotSettingList(bool send, int? plotSettingId = null)
        {
            if (IsPlotSettingListVisible)
            {
                try
                {
                    if (send)
                    {
                        PostInputViewModel.Message = _protMessage;
                        PostInputViewModel.SendFile(_protFilepath, plotSettingId);
                    }
                    else
                    {
                        try { if (!string.IsNullOrEmpty(_protFilepath)) System.IO.File.Delete(_protFilepath); } catch { }
                    }
                    _protMessage = string.Empty;
                    _protFilepath = string.Empty;
                    IsPlotSettingListVisible = false;
                    OnPropertyChanged(nameof(IsPlotSettingListVisible));
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "PostInputViewModel.SendFile Failed.", ex, false);
                }
            }
        }

        /// <summary>
        /// A SelectedItem change, such as a tap, takes the same select-and-send path as the center
        /// key, but on the dispatcher. SelectedItem is read inside the queued action, so the value
        /// current when the action runs is the one used.
        /// </summary>
        void ChatPlotSettingListViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChatPlotSettingListViewModel.SelectedItem))
            {
                Application.Current!.Dispatcher.Dispatch(() =>
                {
                    var item = ChatPlotSettingListViewModel.SelectedItem;
                    ChatPlotSettingListViewModel.RefreshListItems(false);
                    ClosePlotSettingList(true, item?.Value);
                });
            }
            else if (e.PropertyName == nameof(ChatPlotSettingListViewModel.IsBusy))
            {
                ;
            }
            else if (e.PropertyName == nameof(ChatPlotSettingListViewModel.ListItems))
            {
                ;
            }
        }
    }
}
