/*
 * Backs a list screen for choosing the end-call mode, with one row per CallSettingMode value,
 * loaded from and written back to Settings. Rows raise SelectEvent through their command, and key
 * events move the focus; both paths either select a row directly or, for the Fixed mode, open a
 * modal page to edit the fixed type and number. When that page returns, OnFixedSettingPageResult
 * rereads Settings and RefreshFixedItem updates the selection and the Fixed row's label. Regist
 * commits the choice and returns false while a required fixed number is still "0".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Galrinor;
using Plugin.XamarinUtil.Logging;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Views
{
    public class EndCallModeSettingContentViewModel : ViewModelBase, IDisposable, IKeyEventHandler
    {
        /// <summary>
        /// Backing field for Items, filled by MakeDisplayList before Items is first assigned in the
        /// constructor.
        /// </summary>
        public List<DisplayInfo> _displayList = null;
        DisplayInfo _selectedItem = null;
        DisplayInfo _focusedItem = null;
        /// <summary>
        /// Sentinel for "no fixed number": Regist rejects it when the fixed type requires a number
        /// and stores it when the type does not.
        /// </summary>
        string _invalidNum = "0";
        CallSettingMode _callMode = CallSettingMode.Off;
        CallFixedSettingType _fixedType = CallFixedSettingType.DeviceName;
        string _fixedNum = "0";

        public EndCallModeSettingContentViewModel()
        {
            // These fields must be loaded before MakeDisplayList, which compares each mode with
            // _callMode and builds the Fixed row's label from _fixedType and _fixedNum.
            _callMode = (CallSettingMode)Settings.EndCallMode;
            _fixedType = (CallFixedSettingType)Settings.EndCallFixedType;
            _fixedNum = Settings.EndCallFixedNum;
            MakeDisplayList();

            this.Items = _displayList;
            OnPropertyChanged("Items");
        }

        public DisplayInfo SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Assigning the item that is already selected does nothing, so no settings are
                // rewritten.
                if (_selectedItem != value)
                {
                    if (value != null)
                    {
                        value.Selected = true;
                        // A non-Fixed choice is persisted at once and the fixed number is reset to
                        // "0"; choosing Fixed writes nothing here and is left to Regist and to the
                        // values read back in OnFixedSettingPageResult.
                        if (value.Mode != CallSettingMode.Fixed)
                        {
                            Settings.EndCallMode = (int)value.Mode;
                            Settings.EndCallFixedNum = "0";
                        }
                    }
                    if (_selectedItem != null)
                    {
                        _selectedItem.Selected = false;
                    }
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public DisplayInfo FocusedItem
        {
            get => _focusedItem;
            set
            {
                if (_focusedItem != value)
                {
                    if (value != null)
                    {
                        // Focus is shown only by swapping the row background between these two
                        // application resources, which must hold Color values for the casts.
                        value.BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_HeighLight"];
                    }
                    if (_focusedItem != null)
                    {
                        _focusedItem.BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_Default"];
                    }
                    _focusedItem = value;
                    OnPropertyChanged("FocusedItem");
                }
            }
        }

        private void MakeDisplayList()
        {
            _displayList = new List<DisplayInfo>();
            foreach (CallSettingMode mode in Enum.GetValues(typeof(CallSettingMode)))
            {
                // A row starts selected only if its mode equals the stored mode, so at most one
                // row is marked.
                DisplayInfo item = new DisplayInfo() { Name = EndCallUtility.GetCallModeName(mode), Mode = mode, Selected = _callMode == mode };
                item.DisplayName = item.Name;
                if (item.Mode == CallSettingMode.Fixed && _callMode == CallSettingMode.Fixed) //項目名に付記する
                {
                    if (EndCallUtility.GetRequiredFixedNum(_fixedType))
                    {
                        // For example, with fixed type name "X" and number 12 the label becomes
                        // Name followed by "（X：12）"; types that need no number get only "（X）".
                        item.DisplayName = item.Name + string.Format("（{0}：{1}）", EndCallUtility.GetCallTypeName(_fixedType), _fixedNum);
                    }
                    else
                    {
                        item.DisplayName = item.Name + string.Format("（{0}）", EndCallUtility.GetCallTypeName(_fixedType));
                    }
                }
                item.SelectEvent += Item_SelectEvent;
                _displayList.Add(item);
                // During construction this runs the SelectedItem setter, so a stored non-Fixed
                // mode is written back unchanged and EndCallFixedNum is reset to "0".
                if (item.Selected)
                {
                    SelectedItem = item;
                    FocusedItem = item;
                }
            }
        }

        private void RefreshFixedItem() //項目名書き直し
        {
            foreach (DisplayInfo item in this.Items)
            {
                // Focus is moved before selection, so the matching row is both highlighted and
                // selected.
                if(_callMode == item.Mode)
                {
                    FocusedItem = item;
                    SelectedItem = item;
                }

                if (item.Mode == CallSettingMode.Fixed)
                {
                    if (_callMode == CallSettingMode.Fixed)
                    {
                        if (EndCallUtility.GetRequiredFixedNum(_fixedType))
                        {
                            item.DisplayName = item.Name + string.Format("（{0}：{1}）", EndCallUtility.GetCallTypeName(_fixedType), _fixedNum);
                        }
                        else
                        {
                            item.DisplayName = item.Name + string.Format("（{0}）", EndCallUtility.GetCallTypeName(_fixedType));
                        }
                    }
                    else // 上書きされてしまっていた場合は元に戻す
                    {
                        // When the mode is no longer Fixed, a label still carrying the fixed
                        // suffix is restored to the plain name.
                        if (item.Name != item.DisplayName)
                        {
                            item.DisplayName = item.Name;
                        }
                    }
                    // The Fixed row is the only one relabelled, and the loop ends once it has been
                    // handled.
                    break;
                }
            }
        }

        private void Item_SelectEvent(object sender, EventArgs e)
        {
            // Focus moves first because SelectMode reads FocusedItem to decide whether to open the
            // fixed page.
            FocusedItem = (DisplayInfo)sender;
            if (FocusedItem.Mode == CallSettingMode.Fixed)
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
            if (FocusedItem.Mode == CallSettingMode.Fixed)
            {
                // The page is built and pushed on the UI dispatcher; it receives the mode of the
                // currently selected row plus the current fixed type and number, and calls
                // OnFixedSettingPageResult when it reports back.
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    var view = new EndCallFixedSettingContentView(this.SelectedItem.Mode, _fixedType, _fixedNum);
                    var page = new EndCallModeSettingPage(AppResources.EndCallSettingPage_TitleFixed, view, OnFixedSettingPageResult);
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(page, true);
                    }
                    catch (Exception ex)
                    {
                        // A failed push is logged and swallowed, leaving the list and settings
                        // unchanged.
                        EventLogger.LogError("iMESH", $"EndCallModeSettingContentViewModel.Item_SelectEvent SafePushModalAsync Failed.", ex, false);
                    }
                });
            }
        }

        public void Dispose()
        {
        }

        public class DisplayInfo : ViewModelBase
        {
            private string _displayName;
            private bool _selected = false;
            private Color _backgroundColor = Colors.Transparent;

            public event EventHandler SelectEvent;

            public DisplayInfo()
            {
                // The command is always executable, ignores its parameter and raises SelectEvent
                // with this row as sender, which the view model uses to find the tapped row.
                CheckCommand = new Command<object>((vm) => { SelectEvent?.Invoke(this, EventArgs.Empty); }, (vm) => { return true; });
            }

            public System.Windows.Input.ICommand CheckCommand { get; private set; }

            public CallSettingMode Mode { get; set; }

            public string Name { get; set; }

            public string DisplayName
            {
                get => _displayName;
                set
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }

            public bool Selected
            {
                get => _selected;
                set
                {
                    _selected = value;
                    OnPropertyChanged("Selected");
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
        }

        public List<DisplayInfo> Items
        {
            get => _displayList;
            set
            {
                _displayList = value;
                OnPropertyChanged("Items");
            }
        }

        public async Task<bool> Regist()
        {
            try
            {
                // In the Fixed branch only the fixed type and number are written; EndCallMode is
                // not written here.
                if (SelectedItem.Mode == CallSettingMode.Fixed)
                {
                    if (EndCallUtility.GetRequiredFixedNum(_fixedType))
                    {
                        // For example, a type that requires a number with _fixedNum still "0"
                        // makes Regist return false and store nothing.
                        if (_fixedNum == _invalidNum)
                        {
                            return false;
                        }
                        Settings.EndCallFixedType = (int)_fixedType;
                        Settings.EndCallFixedNum = _fixedNum;
                    }
                    else
                    {
                        Settings.EndCallFixedType = (int)_fixedType;
                        Settings.EndCallFixedNum = _invalidNum;
                    }
                }
                else
                {
                    Settings.EndCallMode = (int)SelectedItem.Mode;
                }
                return true;
            }
            catch
            {
                // Any exception while writing settings shows a toast, using the phone layout flag,
                // and reports failure instead of throwing.
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_DisplayNameSetting_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                return false;
            }
        }

        private async Task OnFixedSettingPageResult()
        {
            _callMode = (CallSettingMode)Settings.EndCallMode;
            _fixedType = (CallFixedSettingType)Settings.EndCallFixedType;
            _fixedNum = Settings.EndCallFixedNum;
            RefreshFixedItem();
        }

        public bool OnKeyEvent(string keyEvent)
        {
            // An index of -1 stands for "no focus", so Down or Right with nothing focused moves to
            // index 0.
            var p_idx = -1;
            switch (keyEvent)
            {
                case "DownKeyDown":
                case "RightKeyDown":
                    if (this.FocusedItem != null)
                    {
                        p_idx = this.Items.IndexOf(this.FocusedItem);
                    }
                    // With 3 rows and focus on index 2 the next index is 3, which is not below
                    // Count, so focus stays put; the key is still reported as handled.
                    if(this.Items.Count > p_idx + 1)
                    {
                        this.FocusedItem = this.Items[p_idx + 1];
                    }
                    return true;
                case "UpKeyDown":
                case "LeftKeyDown":
                    if (this.FocusedItem == null)
                    {
                        return false;
                    }
                    p_idx = this.Items.IndexOf(this.FocusedItem);
                    // With focus on index 0 the previous index is -1, so focus stays on the first
                    // row.
                    if (this.Items.Count > p_idx - 1 && p_idx - 1 >= 0)
                    {
                        this.FocusedItem = this.Items[p_idx - 1];
                    }
                    return true;
                case "CenterKeyDown":
                    if (this.FocusedItem != null)
                    {
                        if (this.FocusedItem.Mode == CallSettingMode.Fixed)
                        {
                            SelectMode();
                        }
                        else
                        {
                            this.SelectedItem = this.FocusedItem;
                        }
                    }
                    // Center returns false even after selecting or opening the fixed page, so the
                    // caller sees it as unhandled.
                    return false;
                default:
                    break;
            }
            return false;
        }
    }
}
