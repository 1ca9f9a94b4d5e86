/*
 * Keeps a single shared list of chat partners for a screen driven by hardware keys. Users are
 * fetched on a background task and turned into ListItems. The list is then optionally narrowed to
 * ids that start with "MLOCA-" (FilteredListItems) and matched against a typed search keyword
 * (ListViewItems). The view model reacts to its own PropertyChanged events to rebuild the visible
 * list. Focus and selection mirror each other and move a highlight colour between items. The view
 * must assign EntrySearchKeyword, LayoutGrid, ChatPersonalListView and MaxViewlistHeight before
 * key events arrive, because the key handling reads them.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Chat.Models;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galrinor.Controls;
using Galrinor.Shared;
using static Galrinor.Shared.Data.Local.Settings;
using Galrinor.Shared.ViewHelpers;
using MauiApp = Microsoft.Maui.Controls.Application;

namespace Galrinor.Handy.Views.SharedParts
{
    /// <summary>
    /// チャット個別リスト画面のviewmodelクラス。
    /// </summary>
    /// General/TalkComposeListModelを元に作成
    public class ChatPersonalListModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for IsLoading; the constructor sets it to true before any command exists.
        /// </summary>
        bool _isLoading = false;
        #region シングルトン
        /// <summary>
        /// Reached only through GetInstance. Initializing and IsLoading start true so that both
        /// commands report CanExecute false until the first load finishes. If chat startup has not
        /// completed yet, loading waits for the startup event.
        /// </summary>
        private ChatPersonalListModel()
        {
            Initializing = true;
            IsLoading = true;

            if (Global.ChatStartupIsCompleted)
            {
                InitializeListItems();
            }
            else
            {
                Global.ChatStartupCompleted += Global_ChatStartupCompleted;
            }

            // A manual refresh passes true to RefreshListItemsAsync, which forwards it as both
            // arguments of GetChatUsers. Errors are logged and not rethrown, so a failed refresh
            // leaves the previous list on screen.
            RefreshCommand = new Command(
            async nothing =>
            {
                try
                {
                    await RefreshListItemsAsync(true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "チャット個別リスト更新中にエラーが発生", ex);
                }
            },
            nothing => !IsLoading && !Initializing);

            // Setting SelectedListItem also sets FocusedListItem through its setter, so a tap
            // highlights the item before ItemTapped is raised.
            TapCommand = new Command<ListItem>(
            tappedItem =>
            {
                SelectedListItem = tappedItem;
                ItemTapped?.Invoke(this, new EventArgs());
            },
            key =>
            {
                if (IsBusy) return false;
                if (IsLoading) return false;
                return true;
            });

            // Listening to its own notifications is what rebuilds ListViewItems whenever
            // SearchKeyword or FilteredListItems changes.
            this.PropertyChanged += vm_PropertyChnaged;
        }

        private void Global_ChatStartupCompleted(object sender, EventArgs e)
        {
            InitializeListItems();
        }

        /// <summary>
        /// The work runs on the UI dispatcher. Initializing stays true for the whole first load,
        /// which stops the MLocaUserOnlyFilter setter from starting a second, overlapping refresh.
        /// </summary>
        private void InitializeListItems()
        {
            MauiApp.Current.Dispatcher.Dispatch(async () =>
            {

                OnPropertyChanged("Initializing");

                try
                {
                    await RefreshListItemsAsync();
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "チャット個別リスト更新中にエラーが発生", ex);
                }
                finally
                {
                    // Initializing is a plain auto-property, so its change and the command's
                    // CanExecute re-check must be raised by hand here.
                    Initializing = false;
                    OnPropertyChanged("Initializing");
                    if (RefreshCommand != null)
                    {
                        ((Command)RefreshCommand).ChangeCanExecute();
                    }
                }
            });
        }

        /// <summary>
        /// The first call builds the instance and starts its load. Later calls reuse it and request
        /// a refresh, which is skipped while a load is still running.
        /// </summary>
        public static ChatPersonalListModel GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ChatPersonalListModel();
            }
            else
            {
                _instance.RefreshListItems();
            }

            return _instance;
        }
        #endregion

        #region コマンド宣言

        #region ICommand(MVVM対応)
        public ICommand TapCommand { get; protected set; }
        public ICommand RefreshCommand { get; protected set; }
        #endregion
        #endregion

        #region Eventhander
        //EventHandlerArgs(Item選択...EventArgsをそのまま使う)
        public event EventHandler<EventArgs> ItemTapped;
        #endregion

        #region プロパティ
        private static ChatPersonalListModel _instance;
        /// <summary>初期化中か？</summary>
        public bool Initializing { get; set; }
        /// <summary>チャット履歴のロード中か？</summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                // Acts only on a real change. It re-evaluates RefreshCommand because that
                // command's CanExecute reads IsLoading; the null check covers the constructor
                // setting IsLoading before the command exists.
                if (!_isLoading.Equals(value))
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");

                    if (RefreshCommand != null)
                    {
                        ((Command)RefreshCommand).ChangeCanExecute();
                    }
                }
            }
        }

        /// <summary>チャット先のプルダウン</summary>
        private List<ListItem> _listItems;
        private List<ListItem> _filteredListItems;
        private bool _mlocaUserOnlyFilter;

        private ListItem _selectedListItem;
        private ListItem _focusedListItem;

        /// <summary>
        /// Changing the flag reloads the list so the "MLOCA-" filter and the last-partner selection
        /// are applied. Before startup or during initialisation the first load reads the flag
        /// itself, so no reload is started. The reload task is started without being awaited.
        /// </summary>
        public bool MLocaUserOnlyFilter
        {
            get
            {
                return _mlocaUserOnlyFilter;
            }
            set
            {
                if (!_mlocaUserOnlyFilter.Equals(value))
                {
                    _mlocaUserOnlyFilter = value;

                    if (Global.ChatStartupIsCompleted && !Initializing)
                    {
                        RefreshListItemsAsync();
                    }
                }
            }
        }

        public List<ListItem> FilteredListItems
        {
            get
            {
                // When the MLocaChat restriction is off, every read returns a new empty list while
                // the stored list is kept unchanged. Search extraction and selection then see no
                // items.
                if (AdminSettings.FunctionRestrictions.MLocaChat)
                { return _filteredListItems; }
                else
                { return new List<ListItem>(); }
            }
            set
            {
                _filteredListItems = value;
                OnPropertyChanged("FilteredListItems");
            }
        }


        /// <summary>チャット先(可視オンライン中ユーザー)のリスト</summary>
        public List<ListItem> ListItems
        {
            get { return _listItems; }
            set
            {
                _listItems = value;
                OnPropertyChanged("ListItems");
            }
        }

        /// <summary>現在フォーカスのあるListItemオブジェクト</summary>
        public ListItem FocusedListItem
        {
            get
            {
                return _focusedListItem;
            }
            set
            {
                // The new item is highlighted before the old one is cleared. The inequality guard
                // ensures the two are never the same item.
                if (_focusedListItem != value)
                {
                    if (value != null)
                    {
                        value.BackgroundColor = (Color)MauiApp.Current.Resources["BackgroundColor_HeighLight"];
                    }

                    if (_focusedListItem != null)
                    {
                        _focusedListItem.BackgroundColor = Colors.Transparent;
                    }

                    _focusedListItem = value;
                    // FocusedListItem and SelectedListItem call each other, and the recursion ends
                    // because each backing field is assigned first. Setting Focused = A stores A,
                    // then Selected = A stores A and sets Focused = A, which is already equal and
                    // does nothing.
                    SelectedListItem = _focusedListItem;

                    OnPropertyChanged("FocusedListItem");
                }
            }
        }

        /// <summary>現在選択中のListItemオブジェクト</summary>
        public ListItem SelectedListItem
        {
            get
            {
                return _selectedListItem;
            }
            set
            {
                if (_selectedListItem != value)
                {
                    _selectedListItem = value;
                    FocusedListItem = _selectedListItem;

                    OnPropertyChanged("SelectedListItem");
                }
            }
        }

        /// <summary>テキストの色</summary>
        public Color ListItemTextColor { get { return (Color)StyleUtil.GetValue(ListItemTextColorStyle); } }
        /// <summary>
        /// Style key read by ListItemTextColor through StyleUtil. Setting it to null restores this
        /// default key.
        /// </summary>
        string _listItemTextColorStyle = "Font_Color_White";
        internal string ListItemTextColorStyle
        {
            get
            {
                return _listItemTextColorStyle;
            }
            set
            {
                if (_listItemTextColorStyle != value)
                {
                    if (value == null)
                    {
                        _listItemTextColorStyle = "Font_Color_White";
                    }
                    else
                    {
                        _listItemTextColorStyle = value;
                    }
                    OnPropertyChanged("ListItemTextColorStyle");
                }
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Sets IsLoading, fetches users on the thread pool, then queues the list rebuild onto the
        /// UI dispatcher. The await ends once that work is queued, so IsLoading is cleared at the
        /// end of the dispatched block. The catch only sees failures from the fetch itself.
        /// </summary>
        private async Task RefreshListItemsAsync(bool refresh = false)
        {
            IsLoading = true;

            try
            {
            await Task.Run(() =>
            {
                // A null result is treated as no users, which gives empty lists and a null
                // selection.
                IEnumerable<User> uaList = ContactListUtility.GetChatUsers(refresh, refresh);
                if (uaList == null)
                {
                    uaList = new List<User>();
                }

                MauiApp.Current.Dispatcher.Dispatch(() =>
                {
                    // The previous selection is saved before ListItems is replaced. The new
                    // ListItem objects are different instances, so the old selection is found
                    // again by user Id.
                    ListItem selectItemBK = SelectedListItem;

                    {
                        ListItems = uaList.Select(p => new ListItem
                        {
                            User = p
                        }).ToList();
                    }

                    if (MLocaUserOnlyFilter)
                    {
                        // Ids are upper-cased before the prefix test, so "mloca-7" matches and
                        // "x-MLOCA-7" does not.
                        FilteredListItems = ListItems.Where(p => p.User.Id.ToUpper().StartsWith("MLOCA-")).ToList();
                    }
                    else
                    {
                        // Without the filter, both properties hold the same list instance.
                        FilteredListItems = ListItems;
                    }

                    // Selection order: with the filter on, use the last MLoca partner; otherwise,
                    // or if there is none, use the previous selection by Id; failing both, use the
                    // first item.
                    if (FilteredListItems != null)
                    {
                        bool isSelected = false;
                        //最後に会話をした相手を取得する
                        if (MLocaUserOnlyFilter)
                        {
                            string lastUser = ChatUtils.GetLatestMLocaUser();
                            SelectedListItem = null;
                            if (!string.IsNullOrEmpty(lastUser))
                            {
                                var firstItem = FilteredListItems.Where(p => p.User.Id == lastUser).FirstOrDefault();
                                SelectedListItem = firstItem as ListItem;
                                // isSelected becomes true even when lastUser is not in the list.
                                // In that case SelectedListItem stays null and the first-item
                                // fallback applies.
                                isSelected = true;
                            }
                        }

                        if (!isSelected)
                        {
                            if (selectItemBK != null)
                            {
                                // Example: the previous selection had Id "u2" and the new list is
                                // u1, u2, u3. Index 1 is found and the new u2 object is selected.
                                // If u2 is gone, selection becomes null and then falls back to u1.
                                int index = FilteredListItems.FindIndex(p => p.User.Id == selectItemBK.User.Id);
                                if (index >= 0 && FilteredListItems.Count > index)
                                {
                                    SelectedListItem = FilteredListItems[index];
                                }
                                else
                                {
                                    SelectedListItem = null;
                                }
                            }
                        }

                        if (SelectedListItem == null)
                        {
                            SelectedListItem = FilteredListItems.FirstOrDefault();
                        }
                    }

                    // Clearing IsLoading re-enables RefreshCommand and the key navigation methods.
                    IsLoading = false;
                });
            });
            }
            catch
            {
                IsLoading = false;
                throw;
            }
        }

        /// <summary>先頭のアイテムへ移動</summary>
        internal void MoveFirst()
        {
            // Navigation is ignored during a load, because ListViewItems may be replaced. On an
            // empty list this clears focus and selection.
            if (IsLoading) return;
            if (ListViewItems != null)
            {
                FocusedListItem = ListViewItems.FirstOrDefault();
            }
        }

        /// <summary>下矢印操作(リストが１つ下に行く)</summary>
        internal void MoveNext()
        {
            if (IsLoading) return;
            if (ListViewItems != null)
            {
                // FindIndex gives -1 when nothing is focused, so the first down press focuses item
                // 0. Example with 3 items: focus at 2 becomes 3, is clamped back to 2, and stays
                // on the last item.
                int pos = ListViewItems.FindIndex(o => o == FocusedListItem);

                //下のアイテムになる
                ++pos;

                if (pos > ListViewItems.Count - 1)
                {
                    pos = ListViewItems.Count - 1;
                }

                // With an empty list the clamp gives -1, and this check skips the assignment.
                if (pos >= 0 && ListViewItems.Count > pos)
                {
                    FocusedListItem = ListViewItems[pos];
                }
            }
        }
        /// <summary>上矢印操作(リストが１つ上に行く)</summary>
        internal void MovePrev()
        {
            if (IsLoading) return;
            if (ListViewItems != null)
            {
                // With no focus, pos becomes 0, then -1, then is clamped back to 0, so up also
                // focuses the first item. At the top the focus stays at index 0.
                int pos = ListViewItems.FindIndex(o => o == FocusedListItem);
                if (pos < 0)
                {
                    pos = 0;
                }

                //上のアイテムになる
                --pos;
                if (pos < 0)
                {
                    pos = 0;
                }

                // Fails only for an empty list, where index 0 does not exist.
                if (ListViewItems.Count > pos)
                {
                    FocusedListItem = ListViewItems[pos];
                }
            }
        }
        /// <summary>リスト再取得処理呼び出し</summary>
        internal void RefreshListItems()
        {
            // Skipped during a load instead of queued. The refresh uses refresh=false and logs
            // errors instead of throwing them.
            if (IsLoading) return;

            MauiApp.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await RefreshListItemsAsync();
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "チャット個別リスト更新中にエラーが発生", ex);
                }
            });
        }

        /// <summary>検索キーワード入力Entry画面のCustomEntry</summary>
        internal CustomEntry EntrySearchKeyword { get; set; }
        /// <summary>通話・話相手選択画面のListView</summary>
        internal Microsoft.Maui.Controls.CollectionView ChatPersonalListView { get; set; }
        /// <summary>リスト表示処理エリア</summary>
        internal Grid LayoutGrid { get; set; }
        #endregion

        #region プロパティ
        /// <summary>
        /// Built from number, '#' and Back key presses in HandleKeyEvent and HandleNumKeyEvent.
        /// </summary>
        private string _searchKeyword = string.Empty;
        /// <summary>検索キーワード。</summary>
        public string SearchKeyword
        {
            get => _searchKeyword;
            set
            {
                // Raising the change only on a real difference avoids a redundant re-extraction
                // and jump to the first item.
                if (_searchKeyword!=value)
                {
                    _searchKeyword = value;
                    OnPropertyChanged(nameof(SearchKeyword));
                }
            }
        }

        /// <summary>
        /// The list actually shown and navigated. It is set only by the PropertyChanged handler and
        /// by ResetSearchKey.
        /// </summary>
        private List<ListItem> _listViewItems = null;
        /// <summary>表示非表示判断済みの監視先リスト</summary>
        public List<ListItem> ListViewItems
        {
            get => _listViewItems;
            private set
            {
                _listViewItems = value;
                OnPropertyChanged(nameof(ListViewItems));
            }
        }
        #endregion

        #region  キーワード抽出処理
        /// <summary>キーワードされたアイテムにシフトさせるための抽出処理</summary>
        /// <param name="srclist">対象となるアイテムリスト</param>
        /// <returns>抽出結果してのアイテムリスト</returns>
        public List<ListItem> ExtractListItem(List<ListItem> srclist)
        {
            // An empty keyword returns the same list instance unchanged. Otherwise an item is kept
            // if the keyword appears anywhere in DisplayName, ignoring case, full/half width and
            // hiragana/katakana. For example, "たなか" matches "タナカ" and "ab" matches "ＡＢ".
            if (string.IsNullOrEmpty(SearchKeyword) || srclist == null)
            {
                return srclist;
            }
            else
            {
                var compareInfo = CultureInfo.CurrentCulture.CompareInfo;
                var retList = srclist.Where(p => CultureInfo.CurrentCulture.CompareInfo.IndexOf(p.User.DisplayName, SearchKeyword, CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth | CompareOptions.IgnoreCase) >= 0);
                return retList != null ? retList.ToList() : null;
            }
        }

        /// <summary>リストタテ幅を再計算しなおし</summary>
        private void RecalcListHeight()
        {
            // Switching VerticalOptions to Start and back raises two property changes on the list
            // view, which makes the layout measure the list again after its items change.
            if (ChatPersonalListView != null)
            {
                var prevOpt = ChatPersonalListView.VerticalOptions;
                ChatPersonalListView.VerticalOptions = LayoutOptions.Start;
                ChatPersonalListView.VerticalOptions = prevOpt;
            }
        }

        /// <summary>プロパティ変更通知受診処理</summary>
        /// <param name="sender">発信元</param>
        /// <param name="e">パラメータクラス</param>
        private void vm_PropertyChnaged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A keyword change moves focus to the first match. A new filtered list only
            // re-measures, because RefreshListItemsAsync has already chosen the selection.
            if (e.PropertyName == nameof(SearchKeyword))
            {
                this.ListViewItems = ExtractListItem(FilteredListItems);
                this.MoveFirst();
            }
            else if(e.PropertyName == nameof(FilteredListItems))
            {
                this.ListViewItems = ExtractListItem(FilteredListItems);
                RecalcListHeight();
            }
        }
        #endregion

        #region キー操作
        /// <summary>画面上の物理キー入力でのチャット個別リスト画面部品の操作</summary>
        /// <param name="keyEvent">物理キー・KeyName</param>
        /// <returns></returns>
        public string HandleKeyEvent(string keyEvent)
        {
            // Returns an empty string when the key was handled here. It returns "CenterKeyDown" or
            // "Back" when the caller should act, and unknown keys are treated as handled.
            EventLogger.LogTrace("iMESH", "ChatPersonalListModel.HandleKeyEvent KeyCode=" + keyEvent);

            switch (keyEvent)
            {
                #region 矢印キー操作
                // Right moves the search cursor forward one place; Left moves it back but stops at
                // 0.
                case "RightKeyDown":
                    EntrySearchKeyword.CursorPosition = EntrySearchKeyword.CursorPosition + 1;
                    return string.Empty;
                case "LeftKeyDown":
                    EntrySearchKeyword.CursorPosition = (EntrySearchKeyword.CursorPosition > 0) ? EntrySearchKeyword.CursorPosition - 1 : 0;
                    return string.Empty;
                // Up and down move the focus, and through it the selection, within the visible
                // list.
                case "UpKeyDown":
                    this.MovePrev();
                    return string.Empty;
                case "DownKeyDown":
                    this.MoveNext();
                    return string.Empty;
                #endregion

                #region 決定・キャンセルキー操作
                // While the keyboard is shown the press is swallowed and the matching key-up hides
                // the keyboard. Otherwise it is passed up only when an item is selected.
                case "CenterKeyDown":
                    if (this.IsKeyboardVisible())
                    {
                        return string.Empty;
                    }
                    else
                    {
                        if (SelectedListItem == null)
                        {
                            return string.Empty;
                        }

                        return "CenterKeyDown";
                    }

                // Removes focus from the entry and hides the keyboard, which ends keyword entry.
                case "CenterKeyUp":
                    if (this.IsKeyboardVisible())
                    {
                        EntrySearchKeyword.Unfocus();
                        DependencyService.Get<IApplicationService>().HideKeyboard(EntrySearchKeyword);
                    }

                    return string.Empty;
                // A non-empty keyword loses its last character, for example "12#" becomes "12",
                // and the list is re-filtered. With an empty keyword, Back closes the keyboard if
                // it is shown, or else is passed to the caller.
                case "Back":
                    if (this.SearchKeyword.Length == 0)
                    {
                        if (this.IsKeyboardVisible())
                        {
                            ResetSearchKey();
                            DependencyService.Get<IApplicationService>().HideKeyboard(EntrySearchKeyword);
                            return string.Empty;
                        }
                        else
                        {
                            return "Back";
                        }
                    }
                    else
                    {
                        this.SearchKeyword = this.SearchKeyword.Substring(0, SearchKeyword.Length - 1);
                        return string.Empty;
                    }
                // Appends '#' to the keyword; the change handler re-filters and refocuses the
                // first match.
                case "SharpKeyDown":
                    this.SearchKeyword += "#";
                    return string.Empty;
                case "AstKeyDown":
                    return string.Empty;
                // Only the key release acts: it gives focus to the search entry.
                case "AstKeyUp":
                    EventLogger.LogTrace("iMESH", "ChatPersonalListModel.HandleKeyEvent<AstKeyUp> keyEvent=" + keyEvent);
                    EntrySearchKeyword.Focus();
                    return string.Empty;
                #endregion

                // Behaves like Back with an empty keyword but never deletes characters: it resets
                // the search and hides the keyboard, or returns "Back".
                case "EndcallKeyDown":
                    if (this.IsKeyboardVisible())
                    {
                        ResetSearchKey();
                        DependencyService.Get<IApplicationService>().HideKeyboard(EntrySearchKeyword);
                        return string.Empty;
                    }
                    else
                    {
                        return "Back";
                    }
                default:
                    break;
            }

            return string.Empty;
        }

        /// <summary>画面上での数値キー入力でのチャット個別リスト画面部品の操作</summary>
        /// <param name="keyEvent">数値キー・引数クラス</param>
        /// <returns></returns>
        public string HandleNumKeyEvent(NumKeyEventArgs keyEvent)
        {
            // Appends the digit, for example "1" followed by 2 gives "12", which triggers
            // re-extraction and MoveFirst.
            this.SearchKeyword = SearchKeyword + keyEvent.Num.ToString();
            return string.Empty;
        }

        /// <summary>検索キーワードのリセット</summary>
        public void ResetSearchKey()
        {
            // Writes the backing field directly, so no SearchKeyword change is raised and focus is
            // not moved. The full filtered list is shown again.
            this._searchKeyword = string.Empty;
            this.ListViewItems = FilteredListItems;
        }

        /// <summary>入力エリア表示されている物理Virtual Keyboard表示されているかどうか取得する処理</summary>
        /// <returns>true:Keyboardが表示されている,false:非表示</returns>
        private bool IsKeyboardVisible()
        {
            //本来は数値は要素近い論理的な判断しなければならない
            //本当に正解な実装方法がわからないので、近似値を持って判断する
            //=> チャット個別リストビューが表示されているかつレイアウトグリッドの高さが上限のときはキーボードさえずと判断
            //=> それ以外は入力エリア表示されている
            if (ChatPersonalListView != null && LayoutGrid.Height < this.MaxViewlistHeight)
            {
                // Treated as keyboard shown because the layout grid is shorter than its recorded
                // full height.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Full height of the layout grid without a keyboard, set by the view. Example: a maximum
        /// of 600 and a grid height of 350 count as keyboard visible; a grid height of 600 does
        /// not.
        /// </summary>
        internal double MaxViewlistHeight { get; set; } = 0;
        #endregion

        #region 内部クラス
        /// <summary>
        /// Wraps a chat User with its own BackgroundColor. Because that colour raises change
        /// notifications, focus highlighting updates without rebuilding the list.
        /// </summary>
        public class ListItem : ViewModelBase
        {
            /// <summary>送信者情報</summary>
            public Plugin.Chat.Models.User User { get; set; }

            /// <summary>背景色</summary>
            public Color BackgroundColor
            {
                get { return _backgroundColor; }
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
            /// <summary>
            /// Transparent matches the colour FocusedListItem restores on unfocus, so new items
            /// start out unhighlighted.
            /// </summary>
            private Color _backgroundColor = Colors.Transparent;
        }
        #endregion
    }
}
