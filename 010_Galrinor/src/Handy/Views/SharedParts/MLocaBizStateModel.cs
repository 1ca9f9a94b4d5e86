/*
 * A view model that builds a selectable list of business-state buttons from the MLoca plugin's
 * cached button setting, marks the device's current state in it, and uploads a button press
 * followed by a fresh state read. The list is built at construction and again when global MLoca
 * startup completes: items are made on a background task, then swapped in on the UI dispatcher,
 * and RefreshCommand rebuilds it for pull-to-refresh. UploadButtonStateAsync is guarded by a
 * static timestamp shared by every instance, runs the upload under a 10-second cancellation, and
 * afterwards reselects the item that matches the state it read back. SelectItemByIndex and the
 * Move methods change the highlighted item by position.
 */
using Microsoft.Maui.Graphics;
using Plugin.MLoca;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;

namespace Galrinor.Handy.Views.SharedParts
{
    /// <summary>
    /// MLocaビジネス機能のViewModelクラスです。
    /// </summary>
    class MLocaBizStateModel : ViewModelBase
    {
        #region リスト項目のクラスビュー
        /// <summary>
        /// One row of the list: Value is the 1-based button key (i + 1 in RefreshListItems) and
        /// DisplayName is that button's name. IsSelected marks the device's current state, while
        /// BackgroundColor marks the highlighted row, and the two are kept separately.
        /// </summary>
        public class ListItem : ViewModelBase
        {
            private bool _isSelected = false;
            private Microsoft.Maui.Graphics.Color _backgroundColor = Colors.Transparent;

            public int Value
            {
                get;
                set;
            }

            public string DisplayName
            {
                get;
                set;
            }
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    // Notifies only on a real change, so re-marking the same state does not
                    // refresh bindings.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        OnPropertyChanged("IsSelected");
                    }
                }

            }

            public Microsoft.Maui.Graphics.Color BackgroundColor
            {
                get { return _backgroundColor; }
                set
                {
                    // Unlike IsSelected, this raises a change notification on every set, even when
                    // the color is the same.
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
        }

        #endregion

        #region インスタンス変数
        /// <summary>
        /// Backs IsLoading, which also switches off RefreshCommand through its can-execute check.
        /// </summary>
        protected bool _isLoading = false;

        /// <summary>
        /// Both fields are static, so the double-press guard in UploadButtonStateAsync is shared by
        /// every instance of this model, not kept per view. DateTimeOffset.MinValue means the next
        /// press is accepted.
        /// </summary>
        private static object _uploadLock = new object();
        private static DateTimeOffset _lastuploaded = DateTimeOffset.MinValue;
        private ListItem _selectedListItem = null;
        private List<ListItem> _listItems = null;

        /// <summary>
        /// リスト項目を取得（もしくは設定）します。
        /// </summary>
        public List<ListItem> ListItems
        {
            get { return _listItems; }
            // The whole list is replaced rather than edited in place, so one ListItems
            // notification rebinds every row.
            private set
            {
                _listItems = value;
                OnPropertyChanged("ListItems");
            }
        }

        /// <summary>
        /// 選択中のリスト項目を取得（もしくは設定）します。
        /// </summary>
        public ListItem SelectedListItem
        {
            get
            {
                return _selectedListItem;
            }
            set
            {
                // Setting the same item again returns early, so its highlight is not reapplied.
                if (_selectedListItem == value)
                    return;

                // The incoming item is colored from the style value under this key, and then the
                // outgoing one is reset to transparent. Selection changes only colors here and
                // never touches IsSelected.
                if (value != null)
                {
                    value.BackgroundColor = (Microsoft.Maui.Graphics.Color)StyleUtil.GetValue("Galrinor_BackgroundColor_HeighLight");
                }

                if (_selectedListItem != null)
                {
                    _selectedListItem.BackgroundColor = Colors.Transparent;
                }
                _selectedListItem = value;
                OnPropertyChanged("SelectedListItem");
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// MLocaBizStateModelクラスのインスタンスを初期化します。
        /// </summary>
        public MLocaBizStateModel() : base()
        {
            // UploadCommand is created before any list exists, and its can-execute reads only the
            // plugin's button setting.
            SetupCommands();

            this.RefreshCommand = new Microsoft.Maui.Controls.Command((nothing) =>
            {
                // Passing true makes RefreshListItems clear IsLoading when it finishes, which
                // re-enables this command through the can-execute below.
                RefreshListItems(true);
            }, (nothing) =>
            {
                return !this.IsLoading;
            });

            // The list is built at once; if MLoca startup is not yet complete, the handler
            // rebuilds it when startup finishes and the button setting is available.
            InitializeListItems();
            if (!Global.MLocaStartupIsCompleted)
            {
                Global.MLocaStartupCompleted += Global_MLocaStartupCompleted;
            }
        }

        private void Global_MLocaStartupCompleted(object sender, EventArgs e)
        {
            InitializeListItems();
        }

        private void InitializeListItems()
        {
            // StartBusy and EndBusy run on the UI thread, while RefreshListItems(false) runs on
            // the thread pool. EndBusy sits in finally, so the busy state is cleared even if
            // building the list throws.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                this.StartBusy();
                try
                {
                    await System.Threading.Tasks.Task.Run(() =>
               {
                   this.RefreshListItems(false);
               });
                }
                finally
                {
                    this.EndBusy();
                }
            });

        }

        #endregion

        #region ユーザエラー通知要求イベント

        /// <summary>
        /// 状態取得時、処理内でエラーが発生したときに通知します。
        /// </summary>
        public event EventHandler<MLocaErrorEventArgs> Error;

        /// <summary>
        /// 状態通知処理の完了後に通知します。
        /// </summary>
        public event EventHandler<EventArgs> Updated;

        #endregion
        
        #region 状態

        /// <summary>
        /// 状態取得処理中にtrue、それ以外にfalseを返します。
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                // Notifies only on change. RefreshListItems is the only place here that clears it,
                // after a pull refresh.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 現在状態を取得します。
        /// </summary>
        public ListItem CurrentStateItem
        {
            get
            {
                // Returns null whenever the plugin is unlicensed, even if items are listed.
                if (!CrossMLoca.Current.IsLicensed) return null;
                // This follows IsSelected (the reported state), not SelectedListItem (the
                // highlight). It has no backing field, so the code raises CurrentStateItem itself
                // after each refresh and upload.
                return this.ListItems?.FirstOrDefault(p => p.IsSelected == true);
            }
        }
        #endregion

        #region コマンド
        public ICommand RefreshCommand { get; set; }

        public ICommand UploadCommand { get; protected set; }

        /// <summary>
        /// The default style key. Setting null restores it.
        /// </summary>
        private string _listItemTextColorStyle = "Font_Color_White";

        /// <summary>
        /// リスト項目の文字色を取得します。
        /// </summary>
        public Microsoft.Maui.Graphics.Color ListItemTextColor
        {
            get
            {
                // Looked up and cast on every read. A change of ListItemTextColorStyle raises only
                // that property's own notification.
                return (Microsoft.Maui.Graphics.Color)StyleUtil.GetValue(this.ListItemTextColorStyle);
            }
        }

        /// <summary>
        /// リスト項目の文字色のスタイル名を取得（もしくは設定）します。
        /// </summary>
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
        

        /// <summary>
        /// 先頭へ移動します。
        /// </summary>
        internal void MoveFirst()
        {
            // With a null or empty list the selection becomes null.
            this.SelectedListItem = this.ListItems?.FirstOrDefault();
        }

        /// <summary>
        /// 後の項目へ移動します。
        /// </summary>
        internal void MoveNext()
        {
            // FindIndex gives -1 when nothing is selected, so the first item is chosen, and the
            // last item stays selected at the end. With 3 items and index 2 selected: 2 → 3 →
            // clamped to 2. With an empty list: -1 → 0 → clamped to -1, and the guard skips the
            // assignment.
            var cur = this.ListItems.FindIndex(o => o == this.SelectedListItem);
            cur++;
            if (cur > this.ListItems.Count - 1)
            {
                cur = this.ListItems.Count - 1;
            }

            if (cur >= 0 && this.ListItems.Count > cur)
            {
                this.SelectedListItem = this.ListItems[cur];
            }
        }

        /// <summary>
        /// 前の項目へ移動します。
        /// </summary>
        internal void MovePrev()
        {
            // With nothing selected: -1 → -2 → 0, the first item. From index 0 it stays at 0. An
            // empty list fails the Count check and leaves the selection unchanged.
            var cur = this.ListItems.FindIndex(o => o == this.SelectedListItem);
            cur--;
            if (cur < 0)
            {
                cur = 0;
            }
            if (this.ListItems.Count > cur)
            {
                this.SelectedListItem = this.ListItems[cur];
            }
        }

        /// <summary>
        /// キー押下に伴う端末状態のアップロードを実行する。
        /// </summary>
        /// <param name="key"></param>
        internal async Task UploadButtonStateAsync(int key)
        {
            // ダブル・トリプルクリック対策（連続実行抑止）
            {
                // The check and the update of _lastuploaded share one lock, so of two
                // near-simultaneous presses only one passes. For example, a press 4 s after the
                // last accepted one gives margin 4000 < 15000 and is dropped. The finally block
                // later resets the timestamp, so in practice the window covers the upload in
                // flight plus a short tail.
                DateTimeOffset currenttime = DateTimeOffset.Now;
                lock (_uploadLock)
                {
                    var margin_ms = (currenttime - _lastuploaded).TotalMilliseconds;
                    if (margin_ms < 15000)
                    {
                        EventLogger.LogInfo("MLocaXamarinSDK", $"MLocaBizStateModel.UploadButtonStateAsync canceled. ");
                        return;
                    }
                    else
                    {
                        _lastuploaded = currenttime;
                    }
                }
            }

            // タイムアウト監視付きキャンセル能力設定
            CancellationTokenSource cts = new System.Threading.CancellationTokenSource();
            CancellationToken ct = cts.Token;

            // 端末状態変更中表示アリ
            int currentState = (int)Plugin.MLoca.Constants.BizState.Unknown;
            bool isTimeout = false;
            try
            {
                this.StartBusy();
                // The 10-second cancellation is seen only at the ThrowIfCancellationRequested
                // checkpoints and inside the plugin upload. GetMyState(true) is not given the
                // token.
                cts.CancelAfter(10000);

                await Task.Run(async () =>
                {
                    ct.ThrowIfCancellationRequested();

                    // ビジネス・ボタンは押下毎に、ここにきて、キー毎の名前は現在保持している
                    // 名前に強制変更している。表示上は状態変更確認後はリストを再描画しているので自動的に最新名に変わるはず。
                    var nameIndex = key - 1;
                    EventLogger.LogStartMedhot($"MLocaBizStateModel.UploadButtonStateAsync RunThread");

                    var pos = CrossMLoca.Current.GetLatestPosition();

                    ct.ThrowIfCancellationRequested();
                    await CrossMLoca.Current.UploadButtonStateAsync(
                      DateTimeOffset.Now,
                      "mloca10key",
                      key,
                      CrossMLoca.Current.BizButtonSetting.BtnNames[nameIndex],
                      pos,
                      ct);
                    EventLogger.LogTrace("iMESH", $"MLocaBizStateModel.UploadButtonStateAsync RunThread(after UploadButtonStateAsync) cancelreq={ct.IsCancellationRequested}");

                    ct.ThrowIfCancellationRequested();
                    // Reads the state over the network after the upload, so the list reflects what
                    // was actually accepted.
                    currentState = CrossMLoca.Current.GetMyState(true);  // ネットワーク通信して状態取得
                    EventLogger.LogEndMedhot($"MLocaBizStateModel.UploadButtonStateAsync RunThread(after GetMyState Thread-end) currentState={currentState} cancelreq={ct.IsCancellationRequested}");
                }).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // isTimeout makes the finally block clear the press guard at once, so the user can
                // retry immediately.
                isTimeout = true;
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("MLocaXamarinSDK", $"MLocaBizStateModel.UploadButtonState() <OperationCanceledException> operation cancelled.");

                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    Microsoft.Maui.Controls.DependencyService.Get<IEntryAlertService>().ShowToast(
                        AppResources.Msg_Wait_Timeout_Cancel, !ViewSettings.IsHandyViewLayout);
                });
            }
            catch (Exception ex)
            {
                var msg = "状態通知処理が失敗しました。";
                EventLogger.LogError("MLocaXamarinSDK", $"MLocaBizStateModel.UploadButtonState(). {msg}", ex, false);
                // This can be raised on a thread-pool thread because of the ConfigureAwait(false)
                // above.
                this.Error?.Invoke(this, new MLocaErrorEventArgs(msg));
            }
            finally // 端末状態更新が成功していてもしていなくても（失敗しても）、いまの端末状態を再取得して画面表示
            {
                // Runs on every outcome. Every item except the match loses IsSelected; the match,
                // if any, is marked and highlighted. With no match, all items are cleared and the
                // highlight stays where it was. Updated and CurrentStateItem are raised
                // afterwards.
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    try
                    {
                        this.EndBusy();

                        var item = ListItems.FirstOrDefault(p => p.Value == currentState);
                        foreach (var i in ListItems)
                        {
                            if (i != item)
                            {
                                i.IsSelected = false;
                            }
                        }
                        if (item != null)
                        {
                            item.IsSelected = true;
                            this.SelectedListItem = item;
                        }
                        this.Updated?.Invoke(this, new EventArgs());

                        OnPropertyChanged("CurrentStateItem");
                    }
                    catch { }
                    finally
                    {
                        // After a timeout the guard is cleared immediately. Otherwise it is
                        // cleared 3 s later, so a press within 3 s of a completed upload is still
                        // dropped.
                        if (isTimeout)
                        {
                            lock (_uploadLock)
                            {
                                _lastuploaded = DateTimeOffset.MinValue;
                            }
                        }
                        else
                        {
                            System.Threading.Tasks.Task.Run(async () =>
                            {
                                await System.Threading.Tasks.Task.Delay(3000);
                                lock (_uploadLock)
                                {
                                    _lastuploaded = DateTimeOffset.MinValue;
                                }
                            }
                            );
                        }
                    }
                });
            }
        }

        #endregion

        #region プライベートメソッド
        /// <summary>
        /// Called on a background thread. When unlicensed, an empty list is assigned directly on
        /// that thread and the method returns. Otherwise one item is built per button from the
        /// cached setting, numbered 1..BtnCount, and a null setting yields an empty list.
        /// </summary>
        private void RefreshListItems(bool pullRefresh = false)
        {
            var items = new List<ListItem>();

            if (!Settings.MlocaLicensed)
            {
                ListItems = items;
                OnPropertyChanged("CurrentStateItem");
                if (pullRefresh)
                {
                    this.IsLoading = false;
                }
                return;
            }

            // 端末状態リスト
            var setting = CrossMLoca.Current.GetMLocaBizButtonSetting(false);// キャッシュ参照
            if (setting != null)
            {
                for (int i = 0; i < setting.BtnCount; i++)
                {
                    var item = new ListItem { DisplayName = setting.BtnNames[i], Value = i + 1 };
                    items.Add(item);
                }
            }

            // Assigns the new list first, so renamed buttons appear before the state lookup. The
            // item matching GetMyState(false) is highlighted and marked. If no item matches or the
            // lookup throws, the first item is only highlighted, so CurrentStateItem stays null.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                try
                {
                    // ビュー表示中は最新の状態よりも先に「ビジネスボタン名称」の更新及び再表示をしておく
                    // （ビジネスボタン名称が変わっていることを知らせることって重要よね、、と）
                    this.ListItems = items;

                    if (items.Count > 0)
                    {
                        try
                        {
                            var curValue = CrossMLoca.Current.GetMyState(false);
                            var item = items.FirstOrDefault(p => p.Value == curValue);
                            if (item != null)
                            {
                                this.SelectedListItem = item;
                                item.IsSelected = true;
                            }
                            else
                            {
                                this.SelectedListItem = items.FirstOrDefault();
                            }
                        }
                        catch
                        {
                            this.SelectedListItem = items.FirstOrDefault();
                        }
                    }
                    else
                    {
                        // 現在態容態が得られない。
                        this.SelectedListItem = null;
                    }

                    if (!pullRefresh)
                    {
                        OnPropertyChanged("CurrentStateItem");
                    }
                }
                catch { }
                finally
                {
                    // In finally, IsLoading is cleared even when the UI update throws, which
                    // re-enables RefreshCommand.
                    if (pullRefresh)
                    {
                        this.IsLoading = false;
                    }
                }
            });
        }

        private void SetupCommands()
        {
            // Can-execute is false while busy, when there is no button setting, or when the key is
            // outside 1..BtnCount. With BtnCount 4, key 5 is refused.
            this.UploadCommand = new Microsoft.Maui.Controls.Command<int>(async (key) =>
            {
                await this.UploadButtonStateAsync(key);
            }, (key) =>
            {
                if (this.IsBusy)
                {
                    return false;
                }
                if (CrossMLoca.Current.BizButtonSetting == null)
                {
                    return false;
                }

                if (key > 0 && key <= CrossMLoca.Current.BizButtonSetting.BtnCount)
                {
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// The index is 1-based: index 2 highlights _listItems[1] and uploads its Value. The
        /// 15-second guard inside UploadButtonStateAsync applies on this path too.
        /// </summary>
        public void SelectItemByIndex(int index)
        {
            if (index <= 0 || index > _listItems.Count)
                return;

            this.SelectedListItem = _listItems[index - 1];
            if (SelectedListItem != null)
            {
                this.UploadCommand.Execute(SelectedListItem.Value);
            }
        }

        #endregion

    }
}
