/*
 * Holds a list of display items built from an array of names, where an entry may carry a group
 * label before a newline. It tracks a selected item (shown through each item's Selected flag)
 * separately from a focused item (shown through BackgroundColor taken from application resources).
 * Tapping an item raises its SelectEvent, which moves both focus and selection to it. Key events
 * move only the focus until the center key commits it. GetSelectResult reads the Selected flags
 * back in input order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Galrinor.Views
{
    public class MainGroupSettingContentViewModel : Galrinor.Shared.ViewModelBase , IDisposable, Galrinor.Shared.IKeyEventHandler
    {
        /// <summary>
        /// Backing list for Items, in the same order as the constructor's name array, so
        /// GetSelectResult positions line up with the input.
        /// </summary>
        public List<DisplayInfo> _displayList;
        DisplayInfo _selectedItem;
        DisplayInfo _focusedItem;

        public MainGroupSettingContentViewModel(string[] nameList, int selectedIndex)
        {
            // Building the list also sets SelectedItem and FocusedItem, so the resource keys used
            // by FocusedItem must already exist when this runs.
            MakeDisplayList( nameList, selectedIndex );
            this.Items = this._displayList;
            OnPropertyChanged("Items");
        }


        #region Properties
        public DisplayInfo SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // The new item is marked before the old one is cleared; a null value only clears
                // the previous item.
                if (_selectedItem != value)
                {
                    if (value != null)
                        value.Selected = true;
                    if (_selectedItem != null)
                        _selectedItem.Selected = false;

                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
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
                    // Both resource keys must be present in the application resources, or the
                    // lookup fails.
                    if (value != null)
                        value.BackgroundColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["SelectedColor_HeighLight"];
                    if (_focusedItem != null)
                        _focusedItem.BackgroundColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_Default"];

                    _focusedItem = value;
                    OnPropertyChanged("FocusedItem");
                }
            }
        }


        private void MakeDisplayList(string[] nameList, int selectedIndex)
        {
            int index = 0;
            this._displayList = new List<DisplayInfo>();
            foreach (string name in nameList)
            {
                string tmpName = name;
                bool exitsSub = true;
                string subInfo = string.Empty;
                // For example, "A" + NewLine + "Tom" gives Name "Tom" and a SubInfo formatted with
                // "A"; parts after the second are ignored.
                string[] findStr = name.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                if (findStr.Length > 1)
                {
                    tmpName = findStr[1];                   
                    subInfo = string.Format(Galrinor.Shared.Resx.AppResources.Phone_MainViewList_Group_Label, findStr[0]);
                }
                else
                {
                    // Without a newline, the whole string is the name, SubInfo stays empty and
                    // ExistSub is false.
                    tmpName = findStr[0];
                    exitsSub = false;
                }
                // Only the entry whose position equals selectedIndex starts selected; an
                // out-of-range index such as -1 leaves nothing selected or focused.
                DisplayInfo displayInfo = new DisplayInfo { Name = tmpName, SubInfo = subInfo, ExistSub = exitsSub, Selected = (index == selectedIndex ? true : false) };
                displayInfo.SelectEvent += new EventHandler( Item_SelectEvent );
                this._displayList.Add( displayInfo );
                if (displayInfo.Selected == true)
                {
                    // _selectedItem is still null here, so the setter stores the item and raises
                    // the change.
                    this.SelectedItem = displayInfo;
                    this.FocusedItem = displayInfo;
                }
                index++;
            }
        }
        
        private void Item_SelectEvent(object sender, EventArgs e)
        {
            // Focus is moved before selection, so the tapped item ends up both highlighted and
            // checked.
            this.FocusedItem = (DisplayInfo)sender;
            this.SelectedItem = (DisplayInfo)sender;
        }
        
        public void Dispose()
        {
        }

        internal bool[] GetSelectResult()
        {
            // The array has one slot per item, true where the item's Selected flag is set.
            bool[] result = new bool[this._displayList.Count];
            int index = 0;
            foreach (DisplayInfo info in this._displayList)
            {
                result[index] = info.Selected;
                index++;
            }
            return result;
        }

        public List<DisplayInfo> Items
        {
            get
            {
                return this._displayList;
            }
            set
            {
                this._displayList = value;
                this.OnPropertyChanged("Items");
            }
        }


        /// <summary>
        /// Returns true for Down every time and for Up only when focus moved; every other key
        /// returns false.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            // 最後にアクティブだったアイテムのインデックスを格納しておく
            int? lastFocusedItemIndex = -1;

            switch (keyEvent)
            {
                case "LeftKeyDown":
                    //アクティブセルの選択を解除する
                    if (this.FocusedItem != null)
                        this.FocusedItem = null;
                    break;

                case "RightKeyDown":
                    break;

                case "DownKeyDown":
                    if (this.FocusedItem != null)
                    {
                        lastFocusedItemIndex = this.Items.IndexOf(this.FocusedItem);
                    }

                    // 最後のアイテムでないときのみ次のアイテムをアクティブに
                    if (this.Items.Count > lastFocusedItemIndex + 1)
                        this.FocusedItem = this.Items[(int)lastFocusedItemIndex + 1];

                    return true;

                case "UpKeyDown":
                    if (this.FocusedItem != null)
                        lastFocusedItemIndex = this.Items.IndexOf(this.FocusedItem);

                    //先頭以外で 上キー押下の場合は 選択アイテムを上に移動する
                    bool shouldMovedUp = this.Items.Count > lastFocusedItemIndex - 1 && lastFocusedItemIndex - 1 >= 0;

                    if (shouldMovedUp)
                    {
                        this.FocusedItem = this.Items[(int)lastFocusedItemIndex - 1];
                        return true;
                    }

                    this.FocusedItem = null;
                    break;

                case "CenterKeyDown":
                    // Commits the focused item as the selection; focus itself is unchanged.
                    if (this.FocusedItem != null)
                        this.SelectedItem = this.FocusedItem;
                    break;
            }

            return false;
        }
        #endregion


        #region InnerClasses
        public class DisplayInfo : Galrinor.Shared.ViewModelBase
        {

            /// <summary>
            /// Transparent only until the item is first focused; after losing focus it takes
            /// BackgroundColor_Default instead.
            /// </summary>
            Microsoft.Maui.Graphics.Color _backgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            bool _selected;
            public DisplayInfo()
            {
                // CanExecute always returns true; executing raises SelectEvent with this item as
                // sender, which the parent handles in Item_SelectEvent.
                this.CheckCommand = new Command((vm) =>
                {
                    if (this.SelectEvent != null)
                        this.SelectEvent(this, EventArgs.Empty);
                }, (vm) =>
                {
                    return true;
                });
            }

            public ICommand CheckCommand { get; private set; }
            public string Name { get; set; }
            public string SubInfo { get; set; }
            public bool ExistSub { get; set; }
            public bool Selected
            {
                get
                {
                    return this._selected;
                }
                set
                {
                    // The change is raised on every set, even when the value is unchanged.
                    this._selected = value;
                    this.OnPropertyChanged("Selected");
                }
            }
            public Microsoft.Maui.Graphics.Color BackgroundColor
            {
                get
                {
                    return this._backgroundColor;
                }
                set
                {
                    this._backgroundColor = value;
                    this.OnPropertyChanged("BackgroundColor");
                }
            }

            public event EventHandler SelectEvent;
        }
        #endregion
    }
}
