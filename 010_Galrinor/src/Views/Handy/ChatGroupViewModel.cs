/*
 * Shows the user's chat groups as a sorted list, keeps one item highlighted as the selection, and
 * opens a group's chat when asked. Items are built lazily through LoadItems and rebuilt by
 * Refresh, which asks ContactListUtility to fetch fresh data. Arrow-key events move the selection,
 * and the center key runs ShowChatCommand on the selected item. ShowChatCommand resolves the
 * group's channel on a worker thread, racing a 10-second timer, and then publishes a ChatMessage
 * with the channel id on MessagingCenter. IsProcessing blocks a second open while one is running,
 * and IsLoading gates RefreshCommand.
 */
using Plugin.Galrinor;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Views.Handy;

public class ChatGroupViewModel : GroupViewModelBase, IKeyEventHandler
{
    #region Properties

    /// <summary>
    /// Holds the list until it is first read. Refresh swaps in a new Lazy so that the next read
    /// rebuilds the list.
    /// </summary>
    private Lazy<AddressListGroupItem[]> _groups = null;
    public AddressListGroupItem[] Items
    {
        get
        {
            AddressListGroupItem[] bind = null;
            // A Lazy caches an exception thrown by its factory. The catch therefore installs a
            // fresh Lazy before rethrowing, so the next read of Items retries LoadItems instead of
            // rethrowing the cached failure.
            try
            {
                bind = _groups.Value;
            }
            catch
            {
                _groups = new Lazy<AddressListGroupItem[]>(() => LoadItems());
                throw;
            }
            return bind;
        }
    }

    private AddressListGroupItem _selectedItem = null;
    public AddressListGroupItem SelectedItem
    {
        get { return _selectedItem; }
        set
        {
            // Only a real change repaints and notifies. The new item gets the highlight resource
            // color, and the old item goes back to transparent, so at most one row is highlighted.
            if (_selectedItem != value)
            {
                if (value != null)
                {
                    value.BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_HeighLight"];
                }
                if (_selectedItem != null)
                {
                    _selectedItem.BackgroundColor = Colors.Transparent;
                }
                _selectedItem = value;
                //  変更通知。
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
    }

    /// <summary>
    /// One row of the list. GroupCd identifies the group for sorting and for opening its chat, and
    /// DisplayName is the shown text.
    /// </summary>
    public class AddressListGroupItem : ViewModelBase
    {
        // 表示項目
        public string GroupCd { get; set; }
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        // その他
        public new Color BackgroundColor {
            get { return _backgroundColor; }
            set { _backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor)); }
        }
        /// <summary>
        /// Starts transparent to match the unselected state that SelectedItem restores.
        /// </summary>
        private Color _backgroundColor = Colors.Transparent;
        private string _displayName = string.Empty;
    }
    #endregion

    public ChatGroupViewModel()
    {

        // 宛先アイテムを読み込む
        _groups = new Lazy<AddressListGroupItem[]>(() => LoadItems());


        #region コマンド関連
        // 最新の情報に更新する
        RefreshCommand = new Command(nothing =>
        {
            Refresh();
        }, nothing =>
        {
            // Refresh is disabled while IsLoading is true.
            return !IsLoading;
        });


        // チャット画面を表示する
        ShowChatCommand = new Command(async vm =>
        {
            try
            {
                // The command parameter must be an AddressListGroupItem, because any other value
                // fails the cast. That failure, and anything ShowChatAsync rethrows, is logged
                // rather than raised.
                await ShowChatAsync(((AddressListGroupItem)vm).GroupCd);
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "ChatGroupViewModel.ShowChatCommand SafePopModalAsync Failed.", ex, false);
            }
        }, nothing =>
        {
            return !IsProcessing;
        });
        #endregion
    }

    /// <summary>
    /// グループリストを読み込む。
    /// </summary>
    /// <param name="refresh">
    /// リフレッシュする場合は true。
    /// </param>
    /// <returns>
    /// 表示用グループリスト。
    /// </returns>
    private AddressListGroupItem[] LoadItems(bool refresh = false)
    {
        List<AddressListGroupItem> list = new List<AddressListGroupItem>();

        // グループ一覧取得
        var groups = ContactListUtility.GetChatGroups(refresh, refresh) ?? new Plugin.Galrinor.Models.Group[0].ToList();

        // A null group list was replaced by an empty one, so the loop does nothing and Items
        // becomes empty.
        foreach (var group in groups)
        {
            string displayName = $"[{group.Cd}]{group.Name}";
            // For Cd "12" and Name "Sales" the text is "[12]Sales". When Cd and Name are both
            // "12", the text is the group label followed by ":12".
            if (group.Cd == group.Name)
            {
                displayName = $"{AppResources.Label_Group}:{group.Cd}";
            }
            list.Add(new AddressListGroupItem()
            {
                DisplayName = displayName,
                GroupCd = group.Cd,
            });
        }

        list.Sort(GroupCompare);
        return list.ToArray();
    }

    private static int GroupCompare(AddressListGroupItem x, AddressListGroupItem y)
    {
        // When both codes parse as integers they compare by value, so "2" sorts before "10".
        // Otherwise they compare as strings, so "A" and "10" use string order.
        if (int.TryParse(x.GroupCd, out int xi) && int.TryParse(y.GroupCd, out int yi))
        {
            return xi - yi;
        }
        else
        {
            return x.GroupCd.CompareTo(y.GroupCd);
        }
    }

    // チャット画面表示
    private async Task ShowChatAsync(string groupCd)
    {
        // A second call made while one is still running returns at once. This matches the
        // command's CanExecute.
        if (IsProcessing)
        {
            return;
        }
        // 通信開始
        IsProcessing = true;
        bool isTimeout = false;
        Plugin.Chat.Models.Channel ch = null;

        // 別スレッドで通信を行う
        Task invokeTask = Task.Run(() =>
        {
            // Writes the result into the captured ch, which is read only after the wait below
            // returns.
            ch = ChatUtils.GetGroupChatChannel(groupCd);
        });

        // 10 秒非同期で処理を待つ場合のタスク
        Task timeoutTask = Task.Run(async () =>
        {
            await Task.Delay(10000);
            // The flag is set only after the full 10000 ms. If the lookup finishes first, the flag
            // is still false when it is checked below.
            isTimeout = true;
        });

        // 処理が終了するか、10秒経過するまでアラートを表示する。
        try
        {
            await DependencyService.Get<IEntryAlertService>().WaitTaskAny(invokeTask, timeoutTask, true);
        }
        catch
        {
            // Clears the busy flag before rethrowing, so the command becomes usable again. The
            // command handler logs the exception.
            IsProcessing = false;
            throw;
        }

        // After a timeout the lookup may still be running, but its result is discarded and a toast
        // is shown instead.
        if (isTimeout)
        {
            IsProcessing = false;
            DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Show_ChatPage_Error, false);
            return;
        }
        // A null channel means the lookup produced no channel for this group, which is reported as
        // chat not supported.
        if (ch == null)
        {
            IsProcessing = false;
            DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_ChatNotSupportError, false);
            return;
        }
        // メッセージを送信する
        ChatMessage msg = new ChatMessage();
        msg.ChannelId = ch.Id;

        try
        {
            // The ChatMessage, carrying only ChannelId, is published under the "Chat" key. A
            // failure to send is logged, and IsProcessing is still cleared afterward.
            MessagingCenter.Send(msg, "Chat");
        }
        catch (Exception ex)
        {
            Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(Chat) Failed.", ex, false);
        }
        IsProcessing = false;
    }

    /// <summary>
    /// 最新の情報に更新する。
    /// </summary>
    private void Refresh()
    {
        // リフレッシュ時はキャッシュしない
        _groups = new Lazy<AddressListGroupItem[]>(() => LoadItems(refresh: true));
        // Reading Value here forces the reload to run now, on the calling thread, instead of
        // waiting for the next binding read.
        var loaded = _groups.Value;

        ChatUtils.SyncSubscribeChannels(false);

        // 更新完了
        IsLoading = false;
        // Raised last, so bindings re-read Items only after the new list and the channel
        // subscriptions are in place.
        OnPropertyChanged(nameof(Items));
    }

    public bool OnKeyEvent(string keyEvent)
    {
        int selected = 0;
        switch (keyEvent)
        {
            case "DownKeyDown":        // [▼]
                // With no selection IndexOf returns -1, so Down selects index 0, the first item.
                // On the last item nothing changes.
                selected = Array.IndexOf(Items, SelectedItem);
                if (Items.Length > selected + 1)
                {
                    SelectedItem = Items[selected + 1];
                }
                return true;

            case "UpKeyDown":        // [▲]
                selected = Array.IndexOf(Items, SelectedItem);
                // With no selection, selected - 1 is -2, so Up does nothing. On the first item the
                // selection also stays put.
                if (Items.Length > selected - 1 && selected - 1 >= 0)
                {
                    SelectedItem = Items[selected - 1];
                }
                return true;

            case "LeftKeyDown":        // [◀]
                selected = Array.IndexOf(Items, SelectedItem);
                if (Items.Length > selected - 1 && selected - 1 >= 0)
                {
                    SelectedItem = Items[selected - 1];
                }
                return true;

            case "RightKeyDown":        // [▶]
                selected = Array.IndexOf(Items, SelectedItem);
                if (Items.Length > selected + 1)
                {
                    SelectedItem = Items[selected + 1];
                }
                return true;

            case "CenterKeyDown":        // [◎]
                if (SelectedItem != null)
                {
                    // The chat is opened through the command, so the key handler returns at once.
                    ShowChatCommand.Execute(SelectedItem);
                }
                return true;
        }
        // Keys other than these five are not handled here, which the false result reports.
        return false;
    }
}
