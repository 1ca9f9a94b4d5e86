/*
 * Builds a list of user agents or groups from which the fixed end-call number is chosen, and keeps
 * the chosen row highlighted and saved. The constructor takes the fixed type and the current
 * number, then fills the list through MakeDisplayList, which marks the matching row as selected
 * and focused. Each row raises SelectEvent from its CheckCommand, and Item_SelectEvent turns that
 * into focus plus selection. Key events from the host move focus through Items, and the center key
 * confirms it. Each new selection writes the mode, type and number into the local settings at
 * once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Plugin.Galrinor;
using Plugin.Galrinor.Models;

using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Views
{
    public class EndCallFixedNumSettingContentViewModel : ViewModelBase, IDisposable, Galrinor.Shared.IKeyEventHandler
    {
        #region Fields

        /// <summary>
        /// Holds the rows shown to the user. Items reads and replaces this same field, so both
        /// always refer to one list.
        /// </summary>
        public List<DisplayInfo> _displayList;
        private DisplayInfo _selectedItem;
        private DisplayInfo _focusedItem;
        /// <summary>
        /// The type and number come from the constructor. The number is compared as text against
        /// each row's Num to decide which row starts selected.
        /// </summary>
        private CallFixedSettingType _fixedType = CallFixedSettingType.None;
        private string _fixedNum = "0";

        #endregion

        #region Constructor

        public EndCallFixedNumSettingContentViewModel(CallFixedSettingType fixedType, string fixedNum)
        {
            _fixedType = fixedType;
            _fixedNum = fixedNum;

            // Must run before Items is raised, because it creates the list and also sets the
            // starting selection and focus while filling it.
            MakeDisplayList();

            Items = _displayList;
            OnPropertyChanged(nameof(Items));
        }
        #endregion

        #region Propaty

        public DisplayInfo SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Assigning the row that is already selected is ignored, so no settings are
                // rewritten and no change is raised.
                if (_selectedItem != value)
                {
                    // A new non-null selection is saved at once: the end-call mode becomes Fixed,
                    // and the type and the row's Num are stored, so there is no separate save
                    // step.
                    if (value != null)
                    {
                        value.Selected = true;
                        Galrinor.Shared.Data.Local.Settings.EndCallMode = (int)CallSettingMode.Fixed;
                        Galrinor.Shared.Data.Local.Settings.EndCallFixedType = (int)_fixedType;
                        Galrinor.Shared.Data.Local.Settings.EndCallFixedNum = value.Num;
                    }

                    // The old row is cleared after the new one is marked, which keeps at most one
                    // row with Selected set to true.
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
            get { return _focusedItem; }
            set
            {
                if (_focusedItem != value)
                {
                    // Focus shows only through row colors: the new row takes the highlight
                    // resource and the old row goes back to the default resource.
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

        #endregion

        #region Private Method

        private void MakeDisplayList()
        {
            _displayList = new List<DisplayInfo>();

            // Rows are built only for UserAgent and Group. Any other type leaves the list empty,
            // so nothing can be focused or selected.
            if (_fixedType == CallFixedSettingType.UserAgent)
            {
                var uaList = ContactListUtility.GetUserAgents(false);
                // A null result leaves the list empty rather than failing.
                if (uaList == null)
                {
                    return;
                }

                foreach (var ua in uaList)
                {
                    // Cd is turned into text both for Num and for the match, so a stored number of
                    // "5" selects the agent whose Cd is 5.
                    var item = new DisplayInfo
                    {
                        Name = ua.DisplayName,
                        Num = ua.Cd.ToString(),
                        Selected = _fixedNum == ua.Cd.ToString(),
                    };

                    item.SelectEvent += new EventHandler(Item_SelectEvent);
                    _displayList.Add(item);

                    // This goes through the SelectedItem setter, so the matched row's values are
                    // written to the settings while the list is built.
                    if (item.Selected)
                    {
                        SelectedItem = item;
                        FocusedItem = item;
                    }
                }
            }
            else if (_fixedType == CallFixedSettingType.Group)
            {
                var groupList = ContactListUtility.GetGroups(false);
                if (groupList == null)
                {
                    return;
                }

                foreach (var group in groupList)
                {
                    // A group with Cd "12" and Name "Sales" reads "[12]Sales", while Num keeps
                    // only the Cd.
                    var name = $"[{group.Cd}]{group.Name}";
                    var item = new DisplayInfo
                    {
                        Name = name,
                        Num = group.Cd,
                        Selected = _fixedNum == group.Cd,
                    };

                    item.SelectEvent += new EventHandler(Item_SelectEvent);
                    _displayList.Add(item);

                    if (item.Selected)
                    {
                        SelectedItem = item;
                        FocusedItem = item;
                    }
                }
            }
            else if (_fixedType == CallFixedSettingType.Wire)
            {
                // 出線番号は未対応
            }
        }

        /// <summary>
        /// A click on a row's check button ends up here. Focus moves first so the highlight follows
        /// the picked row, and then the selection is saved.
        /// </summary>
        private void Item_SelectEvent(object sender, EventArgs e)
        {
            FocusedItem = (DisplayInfo)sender;
            SelectedItem = (DisplayInfo)sender;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion

        #region ThisPropaty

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
        /// Returns true when the key was handled. Unknown keys, an up or left key with nothing
        /// focused, and a center key with nothing focused all return false.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            var index = -1;

            switch (keyEvent)
            {
                case "UpKeyDown":
                case "LeftKeyDown":
                    if (FocusedItem == null)
                    {
                        break;
                    }
                    index = Items.IndexOf(FocusedItem);
                    // Moving up stops at the first row: from index 0 the check fails and focus
                    // stays put, but the key still counts as handled.
                    if (Items.Count > index - 1 && index - 1 >= 0)
                    {
                        FocusedItem = Items[index - 1];
                    }
                    return true;

                case "DownKeyDown":
                case "RightKeyDown":
                    // With nothing focused, the index stays -1, so the first down or right key
                    // focuses row 0. At the last row the check fails and focus stays where it is.
                    if (FocusedItem != null)
                    {
                        index = Items.IndexOf(FocusedItem);
                    }
                    if (Items.Count > index + 1)
                    {
                        FocusedItem = Items[index + 1];
                    }
                    return true;

                // Confirms the focused row through the SelectedItem setter, which saves it to the
                // settings.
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

        #region SubClass

        /// <summary>
        /// One row in the list. It never changes its own Selected state; it only reports the click
        /// through SelectEvent, and the outer view model decides the selection.
        /// </summary>
        public class DisplayInfo : ViewModelBase
        {
            #region Fields

            private bool _selected;
            public event EventHandler SelectEvent;

            #endregion

            #region Property
            public System.Windows.Input.ICommand CheckCommand { get; private set; }

            public DisplayInfo()
            {
                // The command can always run. Its parameter is ignored, and the row itself is
                // passed as the sender.
                CheckCommand = new Command(
                    execute: (vm) =>
                    {
                        // チェックボタンが選択されたときのイベント
                        SelectEvent?.Invoke(this, EventArgs.Empty);
                    },
                    canExecute: (vm) =>
                    {
                        return true;
                    });
            }

            public String Name { get; set; }

            public String Num { get; set; }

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

            /// <summary>
            /// Rows start transparent until they gain or lose focus.
            /// </summary>
            private Color _backgroundColor = Colors.Transparent;

            #endregion Property
        }

        #endregion
    }
}
