using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

using ChatPlugin = Plugin.Chat;
using ChatModels = Plugin.Chat.Models;

namespace Galrinor.Views.Handy
{
    public class ChatListViewModel : ViewModelBase, IDisposable, IKeyEventHandler
    {
        public event EventHandler ChannelTapped;

        public ICommand RefreshCommand { get; private set; }
        private Lazy<ObservableCollection<ChatListItemViewModel>> _items = null!;
        private ChatListItemViewModel? _selectedItem = null;
        private bool _isLoading = false;

        public ChatListViewModel(string workspaceId)
        {
            // Items are built on first read of Items, so the workspace and its events are in place
            // before LoadItems runs.
            _items = new Lazy<ObservableCollection<ChatListItemViewModel>>(LoadItems);

            this.RefreshCommand = new Command((nothing) =>
            {
                this.RedrawListItems(null, true);
                this.IsLoading = false;
            }, (nothing) =>
            {
                // Refresh is refused while IsLoading is true; the execute body sets it back to
                // false after queuing the redraw, not after the redraw finishes.
                return !this.IsLoading;
            });

            this.Workspace = ChatPlugin.CrossChat.Current.GetWorkspace(workspaceId);

            // These handlers keep this view model reachable from the workspace until Dispose
            // removes them.
            this.Workspace.PostCreated += OnPostCreated;
            this.Workspace.PostRead += OnPostRead;

            this.SelectedCommand = new Command<ChatListItemViewModel>((p) =>
                {
                    this.SelectChannel(p);

                    this.ChannelTapped?.Invoke(this, EventArgs.Empty);
                }
            );
        }

        public void Dispose()
        {
            this.Workspace.PostCreated -= OnPostCreated;
            this.Workspace.PostRead -= OnPostRead;
            // Clearing the event drops page handlers so a disposed list cannot open a channel.
            this.ChannelTapped = null;
        }

        public ChatPlugin.IWorkspace Workspace { get; private set; } = null!;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

        public ObservableCollection<ChatListItemViewModel> Items
        {
            get
            {
                try
                {
                    return _items.Value;
                }
                catch
                {
                    // A failed load is not cached: the Lazy is replaced so the next read of Items
                    // tries LoadItems again, and the caller still gets the exception.
                    this._items = new Lazy<ObservableCollection<ChatListItemViewModel>>(this.LoadItems);
                    throw;
                }
            }
        }

        public ICommand SelectedCommand { get; set; }

        public ChatListItemViewModel Selected
        {
            get => _selectedItem;
            set
            {
                this.SelectChannel(value);
            }
        }

        /// <summary>
        /// ラベルビューの状態から１行のビューの状態に変更する。
        /// </summary>
        /// <param name="value"></param>
        private void SelectChannel(ChatListItemViewModel? value)
        {
            // Null and the already selected item are ignored, so pressing a key at either end of
            // the list raises no change notice.
            if (value != null && _selectedItem != value)
            {
                // 選択したビューの状態を変更する。
                if (value != null)
                {
                    // The highlight only applies when the style key resolves; otherwise the item
                    // keeps its current colour.
                    object? color = StyleUtil.GetValue("Chat_BackgroundColor_HeighLight");
                    if (color != null)
                        value.BackgroundColor = (Color)color;
                }


                // 前回選択したビューの状態を戻す。
                if (_selectedItem != null)
                {
                    _selectedItem.BackgroundColor = Colors.Transparent;
                }

                // 選択したビューを保持する。
                _selectedItem = value;

                OnPropertyChanged("Selected");
            }
        }

        /// <summary>
        /// Load item lists.
        /// </summary>
        /// <returns>
        /// item list.
        /// </returns>
        private ObservableCollection<ChatListItemViewModel> LoadItems()
        {
            ChatModels.ReadOnlyObservableList<ChatModels.Channel> joinedChannels = this.Workspace.Team.JoinedChannels;
            List<ChatListItemViewModel> list = new List<ChatListItemViewModel>();

            foreach (var channel in joinedChannels)
            {
                // Channels with no posts are left out, so every row has a last post time to sort
                // by.
                if (channel.Posts.Count() <= 0)
                {
                    continue;
                }

                list.Add(new ChatListItemViewModel()
                {
                    Id = channel.Id,
                    DisplayName = channel.DisplayName,
                    LastChatTime = channel.Posts.Last().Time.UtcTicks,
                    HasNewArrivalPost = channel.Posts.Any((p) => p.IsAlreadyRead == false),
                });
            }

            // Newest activity first: LastChatTime holds UtcTicks, so a larger value is more recent
            // regardless of time zone.
            list = list.OrderByDescending((p) => p.LastChatTime).ToList();

            ObservableCollection<ChatListItemViewModel> collection = new ObservableCollection<ChatListItemViewModel>(list);

            return collection;
        }

        private void RedrawListItems(string? selId = null, bool refresh = false)
        {
            // Posts can arrive off the UI thread, and the bound collection must only change on the
            // dispatcher.
            Application.Current.Dispatcher.Dispatch(() =>
            {
                if (refresh)
                {
                    try
                    {
                        // 他のVPTから音声系データをロードする
                        _ = Global.UserAgent.OtherAgents(true);
                        // グループを取得
                        _ = Global.UserAgent.GetAllGroups(true);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "音声の定期データロード処理中のエラー。", ex);
                    }

                    // キャッシュを破棄して再取得させる
                    this.Workspace.Team.RefreshCaches();

                    try
                    {
                        // 所属チャンネルと同期させる
                        ChatUtils.SyncSubscribeChannels(false);
                    }
                    catch (Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "チャットのチャンネルと同期中に予期しないエラーが発生しました。", ex);
                    }
                }

                // The same collection instance is cleared and refilled so the bound list keeps its
                // reference.
                this._items.Value.Clear();

                var list = this.LoadItems();
                ChatListItemViewModel? item = null;
                foreach (var i in list)
                {
                    _items.Value.Add(i);
                    if (selId != null && i.Id == selId)
                    {
                        item = i;
                    }
                }

                foreach (var i in _items.Value)
                {
                    var channel = Workspace.Team.GetChannel(i.Id);

                    // Names are checked again against the team's current channel after rebuilding.
                    if (!i.DisplayName.Equals(channel.DisplayName))
                        i.DisplayName = channel.DisplayName;
                }

                if (item != null)
                {
                    // Clear dropped the old rows, so the selection is restored by id onto the new
                    // instance; without a matching id the old selection remains.
                    this.Selected = item;
                    OnPropertyChanged("Selected");
                }
            });

        }

        private void OnPostCreated(object? sender, ChatPlugin.PostCreatedEventArgs e)
        {
            // 作成されたポストを含むチャンネルがまだアイテム一覧に含まれていない場合は再描画する。
            if (!this._items.IsValueCreated)
            {
            }
            else if (_items.Value.Any((p) => p.Id == e.Post.ChannelId) &&
               _items.Value.First().Id == e.Post.ChannelId)
            {
                foreach (var item in _items.Value)
                {
                    if (item.Id == e.Post.ChannelId)
                    {
                        var channel = Workspace.Team.GetChannel(e.Post.ChannelId);

                        item.LastChatTime = e.Post.Time.UtcTicks;
                        item.HasNewArrivalPost = channel.Posts.Any((p) => p.IsAlreadyRead == false);

                        if (!item.DisplayName.Equals(channel.DisplayName))
                            item.DisplayName = channel.DisplayName;

                        break;
                    }
                }
            }
            else
            {
                string? sel = null;
                if (this.Selected != null)
                {
                    sel = this.Selected.Id;
                }
                // Pass the selected id so the highlight survives the rebuild.
                this.RedrawListItems(sel);
            }
        }

        private void OnPostRead(object? sender, ChatPlugin.PostReadEventArgs e)
        {
            // リストアイテムの通知アイコンを非通知に設定する。
            if (!this._items.IsValueCreated)
            {
            }
            else
            {
                var item = _items.Value.FirstOrDefault((p) => p.Id == e.Post.ChannelId);

                if (item != null)
                {
                    // Rows already shown as read are left alone, so reading them again costs no
                    // channel lookup.
                    if (item.HasNewArrivalPost)
                    {
                        var channel = Workspace.Team.GetChannel(item.Id);

                        item.HasNewArrivalPost = channel.HasNewArrivalPost;

                        if (!item.DisplayName.Equals(channel.DisplayName))
                            item.DisplayName = channel.DisplayName;
                    }

                }
            }
        }

        /// <summary>
        /// 方向キー '上' / '下' / '左' / '右' 押下
        /// </summary>
        /// <returns></returns>
        public bool OnKeyEvent(string keyEvent)
        {
            int i = 0;
            switch (keyEvent)
            {
                case "DownKeyDown":
                case "RightKeyDown":
                    // 次の値を選んで、カーソルを移動する
                    i = Items.IndexOf(Selected);
                    if (Items.Count > i + 1)
                    {
                        Selected = Items[i + 1];
                    }
                    break;
                case "UpKeyDown":
                case "LeftKeyDown":
                    // 前の値を選んで、カーソルを移動する
                    i = Items.IndexOf(Selected);
                    // At the first row, or with no selection, Up does nothing.
                    if (Items.Count > i - 1 && i - 1 >= 0)
                    {
                        Selected = Items[i - 1];
                    }
                    break;
                case "CenterKeyDown":
                    // 選択されている投稿先ビューモデルを表示
                    this.SelectedCommand.Execute(Selected);
                    // Centre returns false even after opening the channel, so the key is still
                    // passed on.
                    return false;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// One row of the channel list; Id is the channel id used to match posts and lookups.
        /// </summary>
        public class ChatListItemViewModel : ViewModelBase
        {
            private bool _hasNewArrivalPost;
            private string? _displayName = string.Empty;

            public string Id { get; set; }

            public string? DisplayName
            {
                get => _displayName;
                set
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }

            public long LastChatTime { get; set; }

            public bool HasNewArrivalPost
            {
                get => _hasNewArrivalPost;
                set
                {
                    // Notice only on change, so repeated updates with the same unread state do not
                    // redraw the icon.
                    if (_hasNewArrivalPost != value)
                    {
                        _hasNewArrivalPost = value;
                        OnPropertyChanged("HasNewArrivalPost");
                    }
                }
            }

            public Color BackgroundColor
            {
                get => _backgroundColor;
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
            private Color _backgroundColor = Colors.Transparent;
        }
    }
}
