/*
 * Builds a list of call-rejection timer choices from the local settings and tracks two separate
 * markers over it: the selected value and the keyboard-focused row. MakeDisplayList turns each
 * stored timer value into a DisplayInfo row. It subscribes to each row's SelectEvent, so a tap on
 * a row sets both focus and selection. OnKeyEvent moves the focus with the Up and Down keys and
 * copies it into the selection with the Center key. GetSelectResult reads back the value of the
 * selected row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.Data;
using Galrinor.Shared.Resx;

namespace Galrinor.Views
{
    public class CallRejectionTimerSettingContentViewModel : Galrinor.Shared.ViewModelBase, IDisposable, IKeyEventHandler, IOkCancelDialogResource
    {
        public List<DisplayInfo> _displayList;
        private DisplayInfo _selectedItem;
        private DisplayInfo _focusedItem;

        /// <summary>
        /// One row of the list; Value is the timer value from settings and Name is its display
        /// text.
        /// </summary>
        public class DisplayInfo : ViewModelBase
        {
            public event EventHandler SelectEvent;
            private bool _selected;
            private Color _backgroundColor = Colors.Transparent;
            public DisplayInfo()
            {
                // The command can always execute; it only raises SelectEvent, and the owning view
                // model handles that event.
                CheckCommand = new Command(
                    (vm) =>
                    {
                        SelectEvent?.Invoke(this, EventArgs.Empty);
                    },
                    (vm) =>
                    {
                        return true;
                    });
            }
            public ICommand CheckCommand { get; private set; }

            public string Name
            {
                get;
                set;
            }

            public int Value
            {
                get;
                set;
            }

            public bool Selected
            {
                get
                {
                    return _selected;
                }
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
        }

        /// <summary>
        /// オプション表示内容ビューの拡張リソースです。  
        /// </summary>
        public Dictionary<string,Object> OkCancelDialogResource { get; set; }

        /// <summary>
        ///  初期化　インタフェースメソッド。
        ///  オブジェクトを操作します。
        /// </summary>
        public void OkCancelDialog_InitialChange()
        {
            // Uses the dictionary indexer, so OkCancelDialogResource must be assigned and must
            // contain the "btnCancel" key before this runs; the found button is relabelled with
            // the back text.
            var okBtnBase = OkCancelDialogResource["btnCancel"] as Galrinor.Controls.ButtonBase;
            if (okBtnBase != null)
            {
                okBtnBase.Text = Galrinor.Shared.Resx.AppResources.CallRejectionTimerSettingPage_Back;
            }
        }

        public CallRejectionTimerSettingContentViewModel()
        {
            // MakeDisplayList replaces _displayList, and Items then exposes that same list and
            // raises its change notification.
            MakeDisplayList();
            Items = _displayList;
            OnPropertyChanged(nameof(Items));
        }

        public DisplayInfo SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Sets the new row's flag before clearing the old one; routing every change
                // through this setter keeps at most one row marked Selected, and assigning null
                // clears the selection.
                if (_selectedItem != value)
                {
                    if (value != null)
                    {
                        value.Selected = true;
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

        public DisplayInfo FocusedItem
        {
            get
            {
                return _focusedItem;
            }
            set
            {
                // Focus is shown only through row background colours taken from the application
                // resources: the highlight colour for the new row and the default colour for the
                // previous one.
                if (_focusedItem != value)
                {
                    if (value != null)
                    {
                        value.BackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["SelectedColor_HeighLight"];
                    }
                    if (_focusedItem != null)
                    {
                        _focusedItem.BackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_Default"];
                    }
                    _focusedItem = value;
                    OnPropertyChanged(nameof(FocusedItem));
                }
            }
        }

        private void MakeDisplayList()
        {
            _displayList = new List<DisplayInfo>();
            // If the settings hold no timer list, the method returns early and leaves the list
            // empty.
            var timer = Galrinor.Shared.Data.Local.Settings.CallRejection.Timer;
            if (timer == null) return;
            foreach (var x in timer)
            {
                string name;
                // A value of 0 gets the continuous-block label; any other value is shown as the
                // number followed by the minutes suffix, for example 30 becomes "30" plus that
                // suffix.
                if (x == 0)
                {
                    name = Galrinor.Shared.Resx.AppResources.CallRejectionTimerSettingPage_BlockContinuous;
                }
                else
                {
                    name = x.ToString() + Galrinor.Shared.Resx.AppResources.CallRejectionTimerSettingPage_Minutes;
                }
                var info = new DisplayInfo()
                {
                    Name = name,
                    Value = x,
                    Selected = 
                        (x == Galrinor.Shared.Data.Local.Settings.CallRejectionTimerSelected),
                };
                info.SelectEvent += Item_SelectEvent;
                _displayList.Add(info);
                // The matching row becomes both selected and focused. If several rows match, each
                // later one replaces the earlier in SelectedItem, which clears the earlier row's
                // flag, so the last match stays selected.
                if (info.Selected)
                {
                    SelectedItem = info;
                    FocusedItem = info;
                }
            }
        }

        private void Item_SelectEvent(object sender, EventArgs e)
        {
            // Focus is moved before selection, so the tapped row is highlighted and selected.
            FocusedItem = ((DisplayInfo)sender);
            SelectedItem = ((DisplayInfo)sender);
        }

        #region IDisposable Support

        public void Dispose()
        {
        }
        #endregion

        internal int GetSelectResult()
        {
            // Returns the Value of the first row whose Selected flag is set, and expects such a
            // row to exist.
            return _displayList.FirstOrDefault(x => x.Selected).Value;
        }

        public List<DisplayInfo> Items
        {
            get
            {
                return _displayList;
            }
            set
            {
                _displayList = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        #region " IKeyEventHandler "

        /// <summary>
        /// Returns true only for Down and for an Up that actually moves the focus; every other case
        /// returns false.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            int currnetIndex = -1;
            switch (keyEvent)
            {
                case "LeftKeyDown":
                case "RightKeyDown":
                    {
                        if (FocusedItem != null)
                        {
                            // Left and Right only drop the focus highlight; the selection is kept.
                            FocusedItem = null;
                        }
                        break;
                    }
                case "DownKeyDown":
                    {
                        if (FocusedItem != null)
                        {
                            currnetIndex = Items.IndexOf(FocusedItem);
                        }
                        // With no focus, the index stays -1, so Down focuses the first row; on the
                        // last row the check fails and the focus stays put.
                        if (Items.Count > currnetIndex + 1)
                        {
                            FocusedItem = Items[currnetIndex + 1];
                        }
                        return true;
                    }
                case "UpKeyDown":
                    {
                        if (FocusedItem != null)
                        {
                            currnetIndex = Items.IndexOf(FocusedItem);
                            // For example, with focus on row 0, the target index is -1, so the
                            // focus is cleared and the method falls through to return false.
                            if (Items.Count > (currnetIndex - 1) && (currnetIndex - 1) >= 0)
                            {
                                FocusedItem = Items[currnetIndex - 1];
                                return true;
                            }
                            else
                            {
                                FocusedItem = null;
                            }
                        }
                        break;
                    }
                case "CenterKeyDown":
                    {
                        if (FocusedItem != null)
                        {
                            // The Center key commits the focused row as the selection, and does
                            // nothing when no row has focus.
                            SelectedItem = FocusedItem;
                        }
                        break;
                    }
                default:
                    break;
            }
            return false;
        }

        #endregion
    }
}
