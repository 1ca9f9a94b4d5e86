/*
 * Lists plot settings from CrossMLoca and keeps one highlighted selection. The first load waits
 * for MLoca startup: it runs at once if startup has already finished, otherwise when the startup
 * event fires. That load runs on a background task while the view model is marked busy.
 * RefreshCommand reloads the list and clears IsLoading when it is done. Every selection change
 * goes through SetCurrentListItem, which moves the highlight color. Only the CurrentListItem
 * setter also announces SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using Galrinor.Shared;
using Plugin.MLoca;
using Plugin.MLoca.Models;

namespace Galrinor.Handy.Views.SharedParts
{
    public class ChatPlotSettingModel : ViewModelBase
    {

        private ListItem _currentListItem;
        private List<ListItem> _listItems;

        public ICommand TapCommand { get; protected set; }

        public event EventHandler<EventArgs> ItemTapped;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public ICommand RefreshCommand { get; set; }

        protected bool _isLoading = false;
        private string _listItemTextColorStyle = "Font_Color_White";

        public ChatPlotSettingModel()
        {
            // The refresh can run only while IsLoading is false, and it reloads with pullRefresh
            // set to true.
            RefreshCommand = new Command(
                execute: (object nothing) =>
                {
                    RefreshListItems(true);
                },
                canExecute: (object nothing) => IsLoading == false);
            // The old highlight is cleared and the field is nulled before the setter runs, so the
            // setter's equality check cannot short-circuit. Tapping the already selected item
            // therefore highlights it again and raises both notifications. A null tap just clears
            // the selection without any notification.
            TapCommand = new Command<ListItem>(execute: (tappedItem) =>
            {
                if (_currentListItem != null)
                {
                    _currentListItem.BackgroundColor = Colors.Transparent;
                }
                _currentListItem = null;
                CurrentListItem = tappedItem;
            }, canExecute: (key) =>
            {
                // Taps are ignored during the first busy load and while a refresh is in progress.
                if (IsBusy) { return false; }
                return IsLoading == false;
            });

            // The event is subscribed only when startup has not finished yet, so the first load
            // does not run twice.
            if (Global.MLocaStartupIsCompleted)
            {
                InitializeListItems();
            }
            else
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
            // StartBusy and EndBusy run on the UI thread, and the refresh itself runs on a worker
            // task. The finally block ends busy even if the refresh throws.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                StartBusy();
                try
                {
                    await Task.Run(() =>
                    {
                        RefreshListItems();
                    });
                }
                finally
                {
                    EndBusy();
                }
            });
        }

        public List<ListItem> ListItems
        {
            get => _listItems;
            private set
            {
                _listItems = value;
                OnPropertyChanged(nameof(ListItems));
            }
        }

        /// <summary>
        /// Value holds the setting id and DisplayName holds its label. BackgroundColor raises a
        /// notification so bound views repaint the highlight.
        /// </summary>
        public class ListItem : ViewModelBase
        {
            public int Value { get; set; }

            public string DisplayName { get; set; }

            public Color BackgroundColor
            {
                get => _backgroundColor; set
                {
                    _backgroundColor = value;
                    OnPropertyChanged(nameof(BackgroundColor));
                }
            }
            private Color _backgroundColor = Colors.Transparent;
        }

        public ListItem CurrentListItem
        {
            get => _currentListItem;
            set
            {
                if (this._currentListItem == value)
                {
                    return;
                }

                // The early return above means the two values always differ here, so
                // SetCurrentListItem takes its changing branch and SelectedItem is always
                // announced.
                if (SetCurrentListItem(value))
                {
                    OnPropertyChanged(nameof(ChatPlotSettingModel.SelectedItem));
                }
            }
        }


        /// <summary>
        /// Returns false only when both the current and the new item are null. The same non-null
        /// item returns true with no changes. Otherwise it highlights the new item, resets the old
        /// one to transparent, stores the new one and raises CurrentListItem, but not SelectedItem.
        /// </summary>
        private bool SetCurrentListItem(ListItem value)
        {
            if (_currentListItem == value)
            {
                if (value == null)
                    return false;

                return true;
            }
            else
            {
                if (value != null)
                {
                    value.BackgroundColor = (Color)StyleUtil.GetValue("Galrinor_BackgroundColor_HeighLight");
                }

                if (_currentListItem != null)
                {
                    _currentListItem.BackgroundColor = Colors.Transparent;
                }

                _currentListItem = value;
                OnPropertyChanged(nameof(CurrentListItem));
                return true;
            }
        }

        public ListItem SelectedItem
        {
            get
            {
                // Reads as null when the app is unlicensed or the list has not loaded yet, even if
                // CurrentListItem is set.
                if (CrossMLoca.Current.IsLicensed == false || ListItems == null)
                    return null;

                return CurrentListItem;
            }
        }

        public Color ListItemTextColor
        {
            get { return (Color)StyleUtil.GetValue(ListItemTextColorStyle); }
        }

        internal string ListItemTextColorStyle
        {
            get => _listItemTextColorStyle;
            set
            {
                if (_listItemTextColorStyle != value)
                {
                    // Null falls back to the default style key, so the color lookup always gets a
                    // key.
                    if (value == null)
                    {
                        _listItemTextColorStyle = "Font_Color_White";
                    }
                    else
                    {
                        _listItemTextColorStyle = value;
                    }
                    OnPropertyChanged(nameof(ListItemTextColorStyle));
                }
            }
        }

        internal void MoveFirst()
        {
            SetCurrentListItem(this.ListItems.FirstOrDefault());
        }

        internal void MoveNext()
        {
            // FindIndex returns -1 when nothing is selected, which the increment turns into 0, so
            // the first item is chosen. With 3 items and index 2 selected, 3 is clamped back to 2
            // and the selection stays. An empty list gives -1, which the guard skips.
            var nextFind = ListItems.FindIndex(o => o == CurrentListItem);

            nextFind++;
            if (nextFind > ListItems.Count - 1)
            {
                nextFind = ListItems.Count - 1;
            }

            if (nextFind >= 0 && ListItems.Count > nextFind)
            {
                SetCurrentListItem(ListItems[nextFind]);
            }
        }

        internal void MovePrev()
        {
            // An unselected list gives -1, then -2, which is clamped to 0, so the first item is
            // chosen. An empty list also reaches 0, and the Count check skips it.
            var nextFind = ListItems.FindIndex(o => o == CurrentListItem);
            nextFind--;
            if (nextFind < 0)
            {
                nextFind = 0;
            }

            if (ListItems.Count > nextFind)
            {
                SetCurrentListItem(ListItems[nextFind]);
            }
        }

        public void RefreshListItems(bool pullRefresh = false)
        {
            List<ListItem> newItems = new List<ListItem>();

            // When unlicensed, the empty list is assigned on the calling thread without
            // dispatching.
            if (!CrossMLoca.Current.IsLicensed)
            {
                ListItems = newItems;
                return;
            }

            // The argument is the negation of pullRefresh, so a pull refresh passes false and the
            // startup load passes true.
            var mlocaItems = CrossMLoca.Current.GetMLocaFilePlotSettings(!pullRefresh);
            if (mlocaItems != null)
            {
                for (int i = 0; i < mlocaItems.Count; i++)
                {
                    newItems.Add(new ListItem
                    {
                        DisplayName = mlocaItems[i].Label,
                        Value = mlocaItems[i].SettingId
                    });
                }
            }

            // The list and the selection are applied on the UI thread. An empty result selects
            // null, which clears the old highlight. The finally block resets IsLoading for a pull
            // refresh even if this block throws.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                try
                {
                    ListItems = newItems;
                    if (newItems.Count > 0)
                    {
                        SetCurrentListItem(newItems.FirstOrDefault());
                    }
                    else
                    {
                        SetCurrentListItem(null);
                    }
                }
                finally
                {
                    if (pullRefresh)
                    {
                        IsLoading = false;
                    }
                }
            });
        }
    }
}
