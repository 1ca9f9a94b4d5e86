/*
 * Lets the user pick exactly one data group to receive from, by keys or by tap. The constructor
 * wraps each DataGroupSet in a DisplayInfo and starts with the first group flagged Selected, both
 * chosen and focused. SelectedItem keeps at most one item's Selected flag true. FocusedItem moves
 * the highlight colour between items. OnKeyEvent moves the focus through Items and copies it to
 * the selection on the centre key. A tap goes through the item's CheckCommand. The argument
 * configName is not kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Galrinor.Shared;

namespace Galrinor.Views
{
    /// <summary>
    /// One data group the device can receive from: its name and whether it is the chosen one.
    /// </summary>
    public class DataGroupSet
    {
        public string Name { get; set; }

        public bool Selected { get; set; }
    }

    /// <summary>
    /// Picks the one data group to receive from for a setting; the keys move the
    /// focus, the centre key or a tap picks.
    /// </summary>
    public class ReceiveDataGroupContentViewModel : ViewModelBase, IKeyEventHandler
    {
        private DisplayInfo _selectedItem;
        private DisplayInfo _focusedItem;

        public ReceiveDataGroupContentViewModel(string configName, IEnumerable<DataGroupSet> dataNames)
        {
            // dataNames is enumerated again by Zip below, so it must give the same items in the
            // same order on both passes.
            Items = dataNames.Select(p => new DisplayInfo(this, p.Name)).ToList();
            // The group chosen before (e.g. picked automatically at login) is shown chosen.
            var selected = Items.Zip(dataNames, (item, data) => data.Selected ? item : null).FirstOrDefault(p => p != null);
            // Example: for A (false), B (true), C (true), B is chosen and focused and C's flag is
            // ignored; with no flag set, nothing is chosen or focused.
            SelectedItem = selected;
            FocusedItem = selected;
        }

        public List<DisplayInfo> Items { get; }

        public DisplayInfo SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Setting the current item again does nothing and raises no event. Otherwise the
                // old item is cleared before the new one is set, so no two items are ever both
                // Selected.
                if (_selectedItem != value)
                {
                    if (_selectedItem != null)
                    {
                        _selectedItem.Selected = false;
                    }
                    if (value != null)
                    {
                        value.Selected = true;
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
                    if (value != null)
                    {
                        // The colours come from the application resources by key, and an absent
                        // key makes the indexer throw. The new item is lit before the old one is
                        // reset, so the same item is never both lit and reset.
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

        public bool OnKeyEvent(string keyEvent)
        {
            // -1 when nothing is focused, so the first Down or Right focuses Items[0].
            int index = FocusedItem != null ? Items.IndexOf(FocusedItem) : -1;
            switch (keyEvent)
            {
                case KeyEvents.DownKeyDown:
                case KeyEvents.RightKeyDown:
                    // Example with 3 items: focus on index 2, then Down gives 3 < 3, which is
                    // false, so the focus stays; true is still returned.
                    if (index + 1 < Items.Count)
                    {
                        FocusedItem = Items[index + 1];
                    }
                    return true;
                case KeyEvents.UpKeyDown:
                case KeyEvents.LeftKeyDown:
                    // With no focus, Up and Left return false. At index 0 the focus stays and true
                    // is returned.
                    if (FocusedItem == null)
                    {
                        return false;
                    }
                    if (index > 0)
                    {
                        FocusedItem = Items[index - 1];
                    }
                    return true;
                // Choosing copies the focus to the selection and still returns false.
                case KeyEvents.CenterKeyDown:
                    if (FocusedItem != null)
                    {
                        SelectedItem = FocusedItem;
                    }
                    return false;
            }
            return false;
        }

        public class DisplayInfo : ViewModelBase
        {
            private bool _selected;
            private Color _backgroundColor = Colors.Transparent;

            public DisplayInfo(ReceiveDataGroupContentViewModel owner, string name)
            {
                Name = name;
                // Focus is set before selection, so a tap moves both the highlight and the check
                // to this item.
                CheckCommand = new Command(() =>
                {
                    owner.FocusedItem = this;
                    owner.SelectedItem = this;
                });
            }

            public ICommand CheckCommand { get; }

            public string Name { get; }

            public bool Selected
            {
                get { return _selected; }
                set
                {
                    // No equality check: each set raises the event, even with the same value.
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
    }
}
