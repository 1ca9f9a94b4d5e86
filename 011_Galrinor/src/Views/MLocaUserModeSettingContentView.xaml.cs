/*
 * Lets the user pick one chat user from a list, keeping a keyboard focus highlight separate from
 * the actual selection. The view model builds one DisplayInfo per user, and each item's
 * CheckCommand raises SelectEvent, which moves both focus and selection to that item. Selecting an
 * item writes mode 3 and that user's id into local settings, while focusing an item swaps
 * background colours taken from application resources. The view, bound to a
 * MLocaUserModeSettingContentViewModel, runs the CheckCommand of a tapped item, passes key strings
 * to its binding context and scrolls the list when the context reports a FocusedItem change.
 */
using System;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Xaml;
using System.Xml.Serialization;
using Galrinor.Shared;
using System.Windows.Input;

namespace Galrinor.Views
{
    /// <summary>
    /// 虚态のユーザリスト　固定ユーザ設定画面ビューモデルクラス
    /// </summary>
    public class MLocaUserFixedUserSettingContentViewModel : ViewModelBase, IDisposable, IKeyEventHandler
    {
        public List<DisplayInfo> _displayList = null;
        private DisplayInfo _selectedItem = null;
        private DisplayInfo _focusedItem = null;

        /// <summary>
        /// Id of the user to preselect; MakeDisplayList compares it with each user's Id.
        /// </summary>
        private string _fixedUserId = null;

        private IEnumerable<Plugin.Chat.Models.User> _mlocaUsers = null;

        /// <summary>
        /// The list is built before Items is assigned, so a matching user is already selected and
        /// focused, and settings are already written, by the time bindings read Items.
        /// </summary>
        public MLocaUserFixedUserSettingContentViewModel(IEnumerable<Plugin.Chat.Models.User> mlocaUsers, string fixedUserId)
        {
            _fixedUserId = fixedUserId;
            _mlocaUsers = mlocaUsers;
            MakeDisplayList();
            Items = _displayList;
            OnPropertyChanged(nameof(Items));
        }

        public DisplayInfo SelectedItem
        {
            get => _selectedItem;
            // Marks the new item before unmarking the old one, so only the current item keeps
            // Selected true; assigning the same item again does nothing, and assigning null clears
            // the old mark without touching settings.
            set
            {
                if (_selectedItem != value)
                {
                    if (value != null)
                    {
                        value.Selected = true;
                        // Settings change on every non-null selection, including the preselection
                        // made while the list is built.
                        Shared.Data.Local.Settings.MLocaUserMode = 3;
                        Shared.Data.Local.Settings.MLocaUserFixedUserId = value.UserId;
                    }
                    if (_selectedItem != null)
                    {
                        _selectedItem.Selected = false;
                    }
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        /// <summary>
        /// フォーカスのプロパティ
        /// </summary>
        public DisplayInfo FocusedItem
        {
            get => _focusedItem;
            // Both resource keys must exist in the application resources, because each change of
            // focus reads one of them.
            set
            {
                if (_focusedItem != value)
                {
                    if (value != null)
                    {
                        value.BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_HeighLight"];
                    }
                    if (_focusedItem != null)
                    {
                        _focusedItem.BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_Default"];
                    }
                    _focusedItem = value;
                    OnPropertyChanged(nameof(FocusedItem));
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the users given to the constructor; with no users it stays empty
        /// and nothing is selected or focused.
        /// </summary>
        private void MakeDisplayList()
        {
            _displayList = new List<DisplayInfo>();

            if (_mlocaUsers == null) return;

            foreach (var u in _mlocaUsers)
            {
                var i = new DisplayInfo()
                {
                    Name = u.DisplayName,
                    UserId = u.Id,
                    Selected = _fixedUserId == u.Id
                };
                i.SelectEvent += Item_SelectEvent;
                _displayList.Add(i);

                // If two users share the fixed id, the later one ends up selected, because the
                // SelectedItem setter clears the earlier item's mark.
                if (i.Selected)
                {
                    SelectedItem = i;
                    FocusedItem = i;
                }
            }
        }

        /// <summary>
        /// 項目選択イベントハンドラ
        /// </summary>
        void Item_SelectEvent(object sender, EventArgs e)
        {
            // Focus is set before selection, so a tapped item is both highlighted and chosen, as
            // with the center key.
            FocusedItem = (DisplayInfo)sender;
            SelectedItem = (DisplayInfo)sender;
        }

        #region IDispose

        public void Dispose()
        {
        }
        #endregion

        #region プロパティ

        public List<DisplayInfo> Items
        {
            get { return _displayList; }
            set
            {
                _displayList = value;
                OnPropertyChanged(nameof(Items));
            }
        }
        #endregion

        #region IKeyEventHandler

        /// <summary>
        /// キー押下イベントハンドラ
        /// </summary>
        /// <param name="keyEvent">押下キー</param>
        public bool OnKeyEvent(string keyEvent)
        {
            // Starts at -1 so that Down or Right with no focused item moves focus to index 0.
            int i = -1;
            switch (keyEvent)
            {
                case "UpKeyDown":
                case "LeftKeyDown":
                    if (FocusedItem != null)
                    {
                        i = Items.IndexOf(FocusedItem);
                        // Moves focus back only when an earlier item exists: with focus at index
                        // 0, i - 1 is -1 and focus stays. The key still counts as handled whenever
                        // something is focused.
                        if (Items.Count > i - 1 &&
                            i - 1 >= 0)
                        {
                            FocusedItem = Items[i - 1];
                        }
                        return true;
                    }
                    break;
                case "RightKeyDown":
                case "DownKeyDown":
                    if (FocusedItem != null)
                    {
                        i = Items.IndexOf(FocusedItem);
                    }
                    // Moves forward only while a next item exists: with 3 items and focus at index
                    // 2, 3 > 3 fails and focus stays. This branch returns true even when the list
                    // is empty.
                    if (Items.Count > i + 1)
                    {
                        FocusedItem = Items[i + 1];
                    }
                    return true;
                // Makes the highlighted item the selection; with nothing focused the key is left
                // unhandled.
                case "CenterKeyDown":
                    if (FocusedItem != null)
                    {
                        SelectedItem = FocusedItem;
                        return true;
                    }
                    break;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// ユーザ一覧の各項目を表すデータクラス
        /// </summary>
        public class DisplayInfo : ViewModelBase
        {
            // 選択済みかどうか
            private bool _selected = false;

            private Color _backgroundColor = Colors.Transparent;

            /// <summary>
            /// 選択イベント
            /// </summary>
            public event EventHandler SelectEvent;

            public DisplayInfo()
            {
                // The command hands the item to subscribers as the sender; its can-execute check
                // always returns true, so a tap always raises SelectEvent.
                CheckCommand = new Command((vm) =>
                {
                    if (SelectEvent != null)
                    {
                        SelectEvent(this, EventArgs.Empty);
                    }
                },
                (vm) =>
                {
                    return true;
                });
            }

            /// <summary>
            /// チェックボタンの処理のコマンド
            /// </summary>
            public ICommand CheckCommand { get; private set; }

            /// <summary>
            /// ユーザ名
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// ユーザID
            /// </summary>
            public string UserId { get; set; }

            /// <summary>
            /// 選択済みかどうか
            /// </summary>
            public bool Selected
            {
                get { return _selected; }
                set
                {
                    _selected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }

            /// <summary>
            /// バックグラウンドの色を変更するためのバインド対象プロパティ
            /// </summary>
            public Color BackgroundColor
            {
                get { return _backgroundColor; }
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged(nameof(BackgroundColor));
                }
            }
        }

    }

    /// <summary>
    /// MLocaユーザ選択モード　設定画面ビュークラス
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MLocaUserModeSettingContentView : ContentViewBase, IKeyEventHandler
    {
        public MLocaUserModeSettingContentView()
        {
            InitializeComponent();
            // A new view model is created here, and OnBindingContextChanged subscribes to its
            // PropertyChanged events.
            BindingContext = new MLocaUserModeSettingContentViewModel();
            listView.ItemTapped += ListView_ItemTapped;
        }

        /// <summary>
        /// 選択されている行のインデックスを返します。
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                var vm = BindingContext as MLocaUserModeSettingContentViewModel;
                // Only a positive index is returned as-is, so a selection in the first row and no
                // selection at all (IndexOf gives -1) both yield 0.
                if (vm != null && vm.Items.IndexOf(vm.SelectedItem) > 0)
                {
                    return vm.Items.IndexOf(vm.SelectedItem);
                }
                return 0;
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as MLocaUserModeSettingContentViewModel.DisplayInfo;
            // Routes a tap through the item's command, so taps reach the same select-event path as
            // other callers of CheckCommand.
            if (item.CheckCommand.CanExecute(item))
            {
                item.CheckCommand.Execute(item);
            }
        }

        /// <summary>
        /// ビューモデル取得プロパティ
        /// </summary>
        public MLocaUserModeSettingContentViewModel ViewModel
        {
            get
            {
                return BindingContext as MLocaUserModeSettingContentViewModel;
            }
        }

        /// <summary>
        /// BindingContext が変更になった場合に、プロパティ変更イベントを購読する。
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Every time the binding context is replaced, a handler is added to the new context.
            base.OnBindingContextChanged();
            (BindingContext as MLocaUserModeSettingContentViewModel).PropertyChanged += Vm_PropertyChanged;
        }

        // フォーカスだけの現在場所に項目を合わせます。
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the row under keyboard focus visible; scrolling uses no animation and only
            // scrolls when the row is off-screen.
            if (e.PropertyName == "FocusedItem")
            {
                var vm = BindingContext as MLocaUserModeSettingContentViewModel;
                if (vm.FocusedItem != null)
                {
                    listView.ScrollTo(vm.FocusedItem, ScrollToPosition.MakeVisible, false);
                }
            }
        }

        #region IKeyEventHandler

        /// <summary>
        /// キー押下イベントハンドラ
        /// </summary>
        /// <param name="keyEvent">押下キー</param>
        public bool OnKeyEvent(string keyEvent)
        {
            // Returns true only when the binding context handles the key, so false lets the caller
            // process the key in another way.
            bool result = false;
            // ViewModelまで渡す
            if (BindingContext != null &&
                BindingContext is IKeyEventHandler)
            {
                result = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                if (result)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
