/*
 * Backs a settings screen that lists one entry per MLocaUserSettingMode value and lets the user
 * pick one by tapping or with directional keys. The constructor reads the stored mode and fixed
 * user id from Settings. It then gathers chat users whose Id starts with "MLOCA-", builds the
 * DisplayInfo list, and selects and focuses the entry that matches the stored mode. Choosing a
 * non-Fixed entry writes that mode to Settings at once through the SelectedItem setter. Choosing
 * Fixed instead opens a modal page with the user list, and that page's callback re-reads Settings
 * and refreshes the entries. FocusedItem tracks the highlighted entry separately from
 * SelectedItem, and OnKeyEvent moves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Plugin.Connectivity;
using Settings = Galrinor.Shared.Data.Local.Settings;
using Galrinor.Shared.Views;
using Microsoft.Maui;
using Plugin.Chat.Models;
using Galrinor.Screens;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Views
{
    public class MLocaUserModeSettingContentViewModel : ViewModelBase, IDisposable, IKeyEventHandler
    {
        #region Event

        #endregion

        #region Property

        /// <summary>
        /// Filled by MakeDisplayList and exposed through Items; both names refer to the same list.
        /// </summary>
        public List<DisplayInfo> _displayList;

        private DisplayInfo _selectedItem;
        private DisplayInfo _focusedItem;

        private IEnumerable<User> _mlocaUsers = null;
        /// <summary>
        /// Copy of the stored mode; the default is replaced in the constructor and again after the
        /// fixed-user page returns.
        /// </summary>
        private ChatUtils.MLocaUserSettingMode _mode = ChatUtils.MLocaUserSettingMode.SendTo;
        /// <summary>
        /// Id of the fixed user as last read from Settings; null when none is stored.
        /// </summary>
        private string _fixedUserId = null;

        #endregion

        #region Static
        #endregion

        // コンストラクタ
        public MLocaUserModeSettingContentViewModel()
        {
            // 現在の設定値を取得し、リスト内の選択項目を確定する
            _mode = (ChatUtils.MLocaUserSettingMode)Settings.MLocaUserMode;
            _fixedUserId = Settings.MLocaUserFixedUserId;

            // Users must be loaded before MakeDisplayList, which looks up the fixed user's display
            // name among them.
            GetMLocaUserUsers();
            MakeDisplayList();

            // MakeDisplayList fills the field directly without notifying, so the list is assigned
            // through Items to raise the change for bindings.
            Items = _displayList;
            OnPropertyChanged(nameof(Items));
        }

        #region NormalProperty

        // 選択項目
        public DisplayInfo SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Reference comparison, so assigning the current item again does nothing and
                // rewrites no setting.
                if (_selectedItem != value)
                {
                    if (value != null)
                    {
                        // The new entry is marked before the old one is cleared.
                        value.Selected = true;

                        // Non-Fixed modes are persisted right here and the fixed user id is
                        // cleared; Fixed is not written by this setter. Because this setter also
                        // runs while the list is built, opening the screen with a non-Fixed stored
                        // mode rewrites that mode and clears any stored fixed id.
                        if (value.Mode != ChatUtils.MLocaUserSettingMode.Fixed)
                        {
                            Settings.MLocaUserMode = (int)value.Mode;
                            Settings.MLocaUserFixedUserId = null;
                        }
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

        // フォーカス項目
        public DisplayInfo FocusedItem
        {
            get { return _focusedItem; }
            set
            {
                if (_focusedItem != value)
                {
                    if (value != null)
                    {
                        // Highlight colors are looked up by key in the application resources and
                        // cast to Color on every focus change.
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

        #endregion

        #region Method

        private void GetMLocaUserUsers()
        {
            var chatUsers = ContactListUtility.GetChatUsers(false, false);

            // Where is deferred, so the filter runs again on each enumeration of _mlocaUsers. Null
            // users and null Ids are skipped before the prefix test, and a null chat user list
            // leaves _mlocaUsers null.
            _mlocaUsers = chatUsers?.Where(p => p != null && p.Id != null && p.Id.StartsWith("MLOCA-"));
        }

        // 表示リストを作成
        private void MakeDisplayList()
        {
            _displayList = new List<DisplayInfo>();
            // One entry per enum value, in the order Enum.GetValues returns them, which is also
            // the order the arrow keys follow.
            foreach (ChatUtils.MLocaUserSettingMode value in Enum.GetValues(typeof(ChatUtils.MLocaUserSettingMode)))
            {
                var item = new DisplayInfo
                {
                    Name = ChatUtils.GetMLocaUserModeName(value),
                    Mode = value,
                    Selected = (_mode == value)
                };
                item.DisplayName = item.Name;

                // Only the Fixed entry, and only when Fixed is the stored mode, gets the user's
                // name appended in full-width parentheses; if the stored id matches no loaded
                // user, the plain name stays.
                if (item.Mode == ChatUtils.MLocaUserSettingMode.Fixed && _mode == ChatUtils.MLocaUserSettingMode.Fixed)
                {
                    var mlocaUser = _mlocaUsers?.Where(u => u.Id == _fixedUserId).FirstOrDefault();
                    if (mlocaUser != null)
                    {
                        item.DisplayName = item.Name + string.Format("（{0}）", mlocaUser.DisplayName);
                    }
                }
                // Tapping an entry raises SelectEvent through its CheckCommand.
                item.SelectEvent += Item_SelectEvent;

                _displayList.Add(item);
                // The matching entry becomes both selected and focused, so it starts highlighted.
                if (item.Selected)
                {
                    SelectedItem = item;
                    FocusedItem = item;
                }
            }
        }

        // 特定相手選択結果反映
        private void RefreshFixedItem()
        {
            // Re-syncs the existing entries with the mode re-read from Settings instead of
            // rebuilding the list. The loop stops at the Fixed entry after updating its label, so
            // entries after it are not visited.
            foreach (var item in Items)
            {
                if (_mode == item.Mode)
                {
                    FocusedItem = item;
                    SelectedItem = item;
                }
                if (item.Mode == ChatUtils.MLocaUserSettingMode.Fixed)
                {
                    if (_mode == ChatUtils.MLocaUserSettingMode.Fixed)
                    {
                        var mlocaUser = _mlocaUsers?.Where(u => u.Id == _fixedUserId).FirstOrDefault();
                        if (mlocaUser != null)
                        {
                            item.DisplayName = item.Name + string.Format("（{0}）", mlocaUser.DisplayName);
                        }
                    }
                    else
                    {
                        // Back to the plain name when the stored mode is not Fixed.
                        if (item.Name != item.DisplayName)
                        {
                            item.DisplayName = item.Name;
                        }
                    }
                    break;
                }
            }
        }
        #endregion

        #region EventHandler

        // 項目選択イベント
        private void Item_SelectEvent(object sender, EventArgs e)
        {
            // A tap always moves focus first. Fixed defers selection to the fixed-user page, while
            // any other mode is selected, and so persisted, immediately.
            FocusedItem = (DisplayInfo)sender;

            if (FocusedItem.Mode == ChatUtils.MLocaUserSettingMode.Fixed)
            {
                SelectMode();
            }
            else
            {
                SelectedItem = FocusedItem;
            }
        }

        private void SelectMode()
        {
            if (FocusedItem.Mode == ChatUtils.MLocaUserSettingMode.Fixed)
            {
                // Runs through the UI dispatcher; the page receives the filtered users and the
                // current fixed id, and OnFixedSettingPageResult is passed as its callback.
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    // 特定相手設定画面起動
                    var view = new MLocaUserFixedUserSettingContentView(_mlocaUsers, _fixedUserId);
                    var page = new MLocaUserModeSettingPage(
                        AppResources.MLocaUserFixedUserSettingPage_TitleFixed,
                        view,
                        OnFixedSettingPageResult);
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(page, true);
                    }
                    catch (Exception ex)
                    {
                        // A failed push is only logged; focus has already moved, but selection and
                        // settings stay unchanged.
                        EventLogger.LogError("iMESH", "MLocaUserModeSettingContentViewModel.Item_SelectEvent SafePushModalAsync Failed.", ex, false);
                    }
                });
            }
        }

        #region Overriders

        #region IDisposable
        public void Dispose()
        {
        }
        #endregion

        #endregion

        #endregion

        #region Property
        #region NormalProperty

        ///<summary>
        /// Gets or sets the items of the mode list.
        ///</summary>
        public List<DisplayInfo> Items
        {
            get { return _displayList; }
            set
            {
                // Raises a change notification even when the same list is assigned again.
                _displayList = value;
                OnPropertyChanged("Items");
            }
        }
        #endregion
        #endregion

        #region IRegister
        public async Task<bool> Regist()
        {
            try
            {
                // Fixed writes only the user id, and other modes write only the mode. A null
                // SelectedItem throws here and ends in the catch, like any failure while writing
                // Settings.
                if (SelectedItem.Mode == ChatUtils.MLocaUserSettingMode.Fixed)
                {
                    Settings.MLocaUserFixedUserId = _fixedUserId;
                }
                else
                {
                    Settings.MLocaUserMode = (int)SelectedItem.Mode;
                }

                return true;
            }
            catch
            {
#pragma warning disable CS0618 // https://github.com/xamarin/Xamarin.Forms/issues/11798
                // Any failure shows a toast, styled by whether the layout is Phone, and returns
                // false.
                DependencyService.Get<IEntryAlertService>().ShowToast($"{AppResources.Msg_DisplayNameSetting_Error}", ViewSettings.Layout == GalrinorViewLayouts.Phone);
#pragma warning restore CS0618
              
                return false;
            }
        }
        #endregion

        #region Event

        #endregion

        #region NonStaticMethod

        // 特定相手選択結果反映
        private async Task OnFixedSettingPageResult()
        {
            // Mode and id are re-read from Settings rather than taken from the page, then applied
            // to the existing entries.
            _mode = (ChatUtils.MLocaUserSettingMode)Settings.MLocaUserMode;
            _fixedUserId = Settings.MLocaUserFixedUserId;
            RefreshFixedItem();
        }

        #endregion

        public bool OnKeyEvent(string keyEvent)
        {
            // -1 stands for no focus, so moving down with nothing focused lands on the first
            // entry.
            int index = -1;

            switch (keyEvent)
            {
                // 下　へ移動
                case "DownKeyDown":
                // 右　へ移動
                case "RightKeyDown":
                    {
                        if (FocusedItem != null)
                        {
                            index = Items.IndexOf(FocusedItem);
                        }
                        // Example with three entries: focus at index 1 moves to 2, while at index
                        // 2 the test 3 > 3 fails and focus stays. These keys return true even when
                        // focus does not move.
                        if (Items.Count > index + 1)
                        {
                            FocusedItem = Items[index + 1];
                        }
                        return true;
                    }
                // 上　へ移動
                case "UpKeyDown":
                // 左　へ移動
                case "LeftKeyDown":
                    {
                        // With nothing focused, Up and Left change nothing and return false.
                        if (FocusedItem == null)
                        {
                            return false;
                        }
                        index = Items.IndexOf(FocusedItem);
                        // At index 0, index - 1 is -1 and focus stays on the first entry.
                        if (Items.Count > index - 1 && index - 1 >= 0)
                        {
                            FocusedItem = Items[index - 1];
                        }
                        return true;
                    }
                // 中央 モード選択
                case "CenterKeyDown":
                    {
                        // Same branching as a tap, but this key returns false whether or not
                        // anything was chosen.
                        if (FocusedItem != null)
                        {
                            if (FocusedItem.Mode == ChatUtils.MLocaUserSettingMode.Fixed)
                            {
                                SelectMode();
                            }
                            else
                            {
                                SelectedItem = FocusedItem;
                            }
                        }
                        return false;
                    }
            }
            // Unrecognized key names change nothing and return false.
            return false;
        }

        #region Sub Classes

        // 表示データクラス
        public class DisplayInfo : ViewModelBase
        {
            #region Event

            /// <summary>
            /// Raised by CheckCommand with the entry as sender; the view model subscribes
            /// Item_SelectEvent to it.
            /// </summary>
            public event EventHandler SelectEvent;

            #endregion

            #region Property

            private string _displayName;
            private bool _selected;
            /// <summary>
            /// Transparent until the view model's focus logic assigns a resource color.
            /// </summary>
            private Color _backgroundColor = Colors.Transparent;

            #endregion

            // コンストラクタ
            public DisplayInfo()
            {
                // The command can always execute and ignores its parameter.
                CheckCommand = new Command
                (
                    vm =>
                    {
                        SelectEvent?.Invoke(this, EventArgs.Empty);
                    },
                    vn =>
                    {
                        return true;
                    }
                );
            }

            /// <summary>
            /// Gets or sets a command to process when check.
            /// </summary>
            public System.Windows.Input.ICommand CheckCommand { get; private set; }

            #region ROProperty

            /// <summary>
            /// Set once when the list is built; unlike the properties below, Mode and Name raise no
            /// change notifications.
            /// </summary>
            public ChatUtils.MLocaUserSettingMode Mode { get; set; }

            public string Name { get; set; }

            public string DisplayName
            {
                get { return _displayName; }
                set
                {
                    // Notifies on every assignment, whether or not the value changed.
                    _displayName = value;
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
            public bool Selected
            {
                get { return _selected; }
                set
                {
                    _selected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }

            public Color BackgroundColor
            {
                get { return _backgroundColor; }
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged(nameof(BackgroundColor));
                }
            }

            #endregion
        }

        #endregion
    }
}
