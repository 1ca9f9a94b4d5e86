/*
 * Keeps the posts of one chat channel of a workspace as a bindable list. Setting ChannelId reloads
 * the whole list from the channel, disposing the old items after the swap. The workspace's
 * post-created and post-updated events, filtered to this channel, add new items or update existing
 * ones on the UI thread. Each is followed by this class's own PostCreated or PostUpdated event.
 * Items for files still being sent are added through AddUploading, and a post shown to the user is
 * marked read. Dispose unsubscribes from the workspace and disposes every item, so it must be
 * called when the view goes away.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Plugin.Chat;
using Plugin.Chat.Models;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;

namespace Galrinor.Views.Handy;

/// <summary>
/// The posts of one chat channel, oldest first (PostListView): new and updated posts of the
/// channel are added as the workspace reports them, a post that comes into view is marked read,
/// and a file being sent shows as an uploading entry until its post arrives.
/// </summary>
public class PostListViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Fetched once in the constructor and kept for the lifetime of this object. Its events stay
    /// subscribed until Dispose.
    /// </summary>
    private readonly IWorkspace _workspace;
    private string _channelId;
    private ObservableCollection<PostListItemViewModel> _items;
    private PostListItemViewModel _selectedItem;
    private bool _isLoading;

    public PostListViewModel(string workspaceId, string channelId)
    {
        _workspace = CrossChat.Current.GetWorkspace(workspaceId);
        // Subscribing to the events before ChannelId is set means a post that arrives during the
        // first load is still handled.
        _workspace.PostCreated += OnPostCreated;
        _workspace.PostUpdated += OnPostUpdated;
        // The more-load command only reloads the whole channel through Load; it does not page.
        MoreLoadCommand = new Command(() => Load());
        // Setting ChannelId through the property runs the first Load.
        ChannelId = channelId;
    }

    public event EventHandler PostCreated;

    public event EventHandler PostUpdated;

    public string ChannelId
    {
        get { return _channelId; }
        set
        {
            if (_channelId != value)
            {
                _channelId = value;
                OnPropertyChanged(nameof(ChannelId));
                // Every real change of the channel id rebuilds the list; setting the same id again
                // does nothing.
                Load();
            }
        }
    }

    public ObservableCollection<PostListItemViewModel> Items
    {
        get { return _items; }
        private set { _items = value; OnPropertyChanged(nameof(Items)); }
    }

    public PostListItemViewModel SelectedItem
    {
        get { return _selectedItem; }
        set
        {
            if (_selectedItem != value)
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
    }

    public bool IsLoading
    {
        get { return _isLoading; }
        set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
    }

    public ICommand MoreLoadCommand { get; }

    /// <summary>
    /// Null when no channel id is set. The channel is looked up in the workspace's team on every
    /// read.
    /// </summary>
    private Channel Channel => string.IsNullOrEmpty(_channelId) ? null : _workspace.Team.GetChannel(_channelId);

    private void Load()
    {
        IsLoading = true;
        try
        {
            var channel = Channel;
            var old = _items;
            // A new collection is assigned instead of clearing the old one, so the view rebinds
            // once rather than getting one notification per removed item.
            Items = channel == null
                ? new ObservableCollection<PostListItemViewModel>()
                : new ObservableCollection<PostListItemViewModel>(channel.Posts.Select(p => new PostListItemViewModel(p)));
            // The old items are disposed only after the new list is in place, so the view never
            // shows disposed items.
            if (old != null)
            {
                foreach (var item in old) item.Dispose();
            }
        }
        catch (Exception ex)
        {
            // A failed load is only logged. IsLoading is still reset in finally.
            EventLogger.LogError("ChatXamarinSDK", "PostListViewModel.Load() failed.", ex, false);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void OnPostCreated(object sender, PostCreatedEventArgs e)
    {
        // Events for other channels are ignored. The check runs on the raising thread, before the
        // dispatch.
        if (e.Post.ChannelId != _channelId) return;
        // Items is bound to the view, so it is changed only on the UI thread.
        Application.Current.Dispatcher.Dispatch(() =>
        {
            // A post that is already in the list, for example from a reload that happened
            // meanwhile, is not added twice.
            if (Items.Any(p => p.Post?.Id == e.Post.Id)) return;
            // The post of a finished upload takes the place of its uploading entry.
            foreach (var uploading in Items.Where(p => p.Post == null && !p.Content.IsUploading).ToList())
            {
                Items.Remove(uploading);
                uploading.Dispose();
            }
            Items.Add(new PostListItemViewModel(e.Post));
            // Raised after the add, so listeners such as a scroll-to-end see the new item in
            // place.
            PostCreated?.Invoke(this, EventArgs.Empty);
        });
    }

    private void OnPostUpdated(object sender, PostUpdatedEventArgs e)
    {
        if (e.Post.ChannelId != _channelId) return;
        Application.Current.Dispatcher.Dispatch(() =>
        {
            var item = Items.FirstOrDefault(p => p.Post?.Id == e.Post.Id);
            // An update for a post not in the list, such as one loaded after it, is dropped.
            if (item == null) return;
            item.Content.UpdateContents(e.Post.Content);
            PostUpdated?.Invoke(this, EventArgs.Empty);
        });
    }

    /// <summary>
    /// A post of another user that comes into view is marked read by me.
    /// </summary>
    public void OnListItemAppearing(object sender, ItemVisibilityEventArgs e)
    {
        // Uploading entries count as read, and posts of the current user are skipped, so only
        // other users' unread posts are marked.
        if (e.Item is PostListItemViewModel item && item.Post != null && !item.IsAlreadyRead && item.Post.User?.Id != _workspace.Me?.Id)
        {
            var me = _workspace.Me.Id;
            // Marking runs off the UI thread, and a failure is only logged. A post that comes into
            // view again before its read state changes may be marked a second time.
            Task.Run(() => item.Post.MarkReadAsync(me)).ContinueWith(t =>
                EventLogger.LogError("ChatXamarinSDK", "PostListViewModel.MarkReadAsync failed.", t.Exception, false), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    /// <summary>
    /// Shows a file being sent to the channel until its post arrives.
    /// </summary>
    public void AddUploading(Channel channel, User user, IFileUploader uploader)
    {
        Application.Current.Dispatcher.Dispatch(() =>
        {
            // An uploading entry stays until the next post of the channel arrives and the entry
            // has stopped uploading.
            Items.Add(new PostListItemViewModel(user, uploader));
            PostCreated?.Invoke(this, EventArgs.Empty);
        });
    }

    /// <summary>
    /// Up and down move through the posts.
    /// </summary>
    public bool OnKeyEvent(string keyEvent)
    {
        if (Items == null || Items.Count == 0) return false;
        // With no selection the index starts past the end. Example: with 5 items and none
        // selected, Up selects Items[4] and Down also selects Items[4]. With Items[0] selected, Up
        // stays at Items[0].
        var index = SelectedItem == null ? Items.Count : Items.IndexOf(SelectedItem);
        switch (keyEvent)
        {
            case "UpKeyDown":
                SelectedItem = Items[Math.Max(0, index - 1)];
                return true;
            case "DownKeyDown":
                SelectedItem = Items[Math.Min(Items.Count - 1, index + 1)];
                return true;
            default:
                return false;
        }
    }

    public bool OnNumKeyEvent(NumKeyEventArgs e)
    {
        // Number keys are never handled here, so they pass on to the caller.
        return false;
    }

    public void Dispose()
    {
        _workspace.PostCreated -= OnPostCreated;
        _workspace.PostUpdated -= OnPostUpdated;
        if (_items != null)
        {
            // The items are disposed, but Items is not cleared.
            foreach (var item in _items) item.Dispose();
        }
    }
}

/// <summary>
/// One post of the list, or a file still being sent (Post null).
/// </summary>
public class PostListItemViewModel : ViewModelBase, IDisposable
{
    public PostListItemViewModel(Post post)
    {
        Post = post;
        UserName = post.User?.DisplayName;
        Time = post.TimeForDisplay;
        Content = new PostContentViewModel(post.Content);
    }

    /// <summary>
    /// An uploading entry has no Post, so it has no time and no read state.
    /// </summary>
    public PostListItemViewModel(IUser user, IFileUploader uploader)
    {
        UserName = user?.DisplayName;
        Content = new PostContentViewModel(uploader);
    }

    public Post Post { get; }

    public string UserName { get; }

    public string Time { get; }

    public PostContentViewModel Content { get; }

    /// <summary>
    /// True when there is no post, so uploading entries are never marked read.
    /// </summary>
    public bool IsAlreadyRead => Post?.IsAlreadyRead ?? true;

    public void Dispose()
    {
        Content.Dispose();
    }
}
