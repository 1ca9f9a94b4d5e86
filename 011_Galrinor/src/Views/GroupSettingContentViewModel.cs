/*
 * Builds a checklist of entries from parallel name and selection arrays and returns the final
 * check states as a bool array in the same order. Names containing a newline are split: the second
 * part becomes the shown name and the first is formatted into a group label. A single highlighted
 * row is tracked through SelectedItem, whose setter swaps background colours taken from
 * application resources. Up and down keys move that highlight, the center key toggles its check,
 * and menu key "1" flips every check at once.
 */
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Galrinor.Shared.Resx;

namespace Galrinor.Views
{
	public class GroupSettingContentViewModel : Galrinor.Shared.ViewModelBase, IDisposable, Galrinor.Shared.IKeyEventHandler
    {
        public List<DisplayInfo> _displayList;
        private bool _allCheckSelected;
        private DisplayInfo _selectedItem = null;
        public GroupSettingContentViewModel(string[] nameList, bool[] selectList)
        {
            // The list is built before Items is assigned, so Items raises its change notification
            // with entries already in place.
            MakeDisplayList(nameList, selectList);
            Items = _displayList;
            OnPropertyChanged("Items");
            MenuCommand = new Command(MenuAction);
        }

     

        public bool AllCheckSelected
        {
            get
            {
                return _allCheckSelected;
            }
            set
            {
                _allCheckSelected = value;
                OnPropertyChanged("AllCheckSelected");
                // Every entry's check is overwritten with the new value, discarding any individual
                // toggles, and then the row highlight is cleared.
                foreach (var info in _displayList)
                {
                    info.Selected = value;
                }
                SelectedItem = null;
            }
        }

        public ICommand MenuCommand { get; set; }

        private void MakeDisplayList(string[] nameList, bool[] selectList)
        {
            // selectList must hold at least as many values as nameList, since it is read by the
            // same index as each name.
            int index = 0;
            _displayList = new List<DisplayInfo>();
            foreach (var s in nameList)
            {
                string name = s;
                bool existSub = true;
                string subInfo = string.Empty;
                // Only the first two parts are used; for "X" + NewLine + "Y" the row shows "Y" and
                // the group label is formatted with "X". A name without the platform newline
                // string keeps its full text and has no sub label.
                string[] names = s.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                if (names.Length > 1)
                {
                    // グループ配下の識別子はサブ名表示
                    name = names[1];
                    subInfo = string.Format(AppResources.Phone_MainViewList_Group_Label, names[0]);
                }
                else
                {
                    existSub = false;
                }
                _displayList.Add(new DisplayInfo() { Name = name, SubInfo = subInfo, ExistSub = existSub, Selected = selectList[index] });
                index++;
            }
        }

        #region IDisposable

        public void Dispose()
        {
		}

		#endregion

		internal bool[] GetSelectResult()
        {
            // Entries keep the order of nameList, so each slot in the result lines up with the
            // input array given to the constructor.
            bool[] selectedList = new bool[_displayList.Count];
            var index = 0;
            foreach (var info in _displayList)
            {
                selectedList[index] = info.Selected;
                index++;
            }
            return selectedList;
        }

        public class DisplayInfo : Galrinor.Shared.ViewModelBase
        {
            public string Name { get; set; }
            public string SubInfo { get; set; }
            public bool ExistSub { get; set; }

            /// <summary>
            /// Starts transparent until the row is highlighted through SelectedItem.
            /// </summary>
            private Color _backgroundColor = Colors.Transparent;

            private bool _selected;
            public bool Selected
            {
                get
                {
                    return _selected;
                }
                set
                {
                    _selected = value;
                    OnPropertyChanged("Selected");
                }
            }

            /// <summary>
            /// 背景色
            /// </summary>
            public Color BackgroundColor
            {
                get
                {
                    return _backgroundColor;
                }
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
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
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
		/// リストで選択されたとき
		/// </summary>

		public DisplayInfo SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Assigning the already highlighted entry does nothing. Otherwise the new row gets
                // the highlight colour and the old row is reset to the default colour, so at most
                // one row is highlighted at a time.
                if (_selectedItem != value)
                {
                    if (value != null)
                    {
                        // The resource must exist and hold a Color, or the cast fails.
                        value.BackgroundColor = (Color)Application.Current.Resources["SelectedColor_HeighLight"];
                    }
                    if (_selectedItem != null)
                    {
                        _selectedItem.BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_Default"];
                    }
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public void MenuAction(object key)
        {
            // key must be non-null because ToString is called on it directly.
            string keyText = key.ToString();
            switch (keyText)
            {
                case ("1"): //選択・解除
                    // This flips the stored flag rather than reading the entries. If only some
                    // rows were checked one by one, the flag is still false, so the first press
                    // checks all of them.
                    AllCheckSelected = !AllCheckSelected;
                    break;
                default:
                    break;
            }
        }

        public bool OnKeyEvent(String keyEvent)
        {
            int index = -1;
            switch (keyEvent)
            {
                // With nothing highlighted index stays -1, so the first row is highlighted. On the
                // last row nothing changes, but the key is still reported as handled.
                case "DownKeyDown":
                    if (SelectedItem != null)
                    {
                        index = Items.IndexOf(SelectedItem);
                    }
                    if (Items.Count > index + 1)
                    {
                        SelectedItem = Items[index + 1];
                    }
                    return true;

                case "UpKeyDown":
                    if (SelectedItem != null)
                    {
                        index = Items.IndexOf(SelectedItem);
                        // From the first row (index 0) the highlight is cleared rather than
                        // wrapping. With nothing highlighted the key is left unhandled.
                        if (Items.Count > index - 1 && index - 1 >= 0)
                        {
                            SelectedItem = Items[index - 1];
                        }
                        else
                        {
                            SelectedItem = null;
                        }
                        return true;
                    }
                    break;
                case "CenterKeyDown":
                    if (SelectedItem != null)
                    {
                        // Only the highlighted row's check is toggled. AllCheckSelected is not
                        // updated.
                        SelectedItem.Selected = !SelectedItem.Selected;
                        return true;
                    }
                    break;
                default:
                    break;
            }
            // Returning false tells the caller the key was not consumed here.
            return false;
        }

    }

}
