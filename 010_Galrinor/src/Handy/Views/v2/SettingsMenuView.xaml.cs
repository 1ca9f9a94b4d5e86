/*
 * Holds a menu's list of keyed items, one highlighted selection and a command that raises Executed
 * for the item matching a key. Moving the selection with MoveFirst, MoveNext and MovePrev stops at
 * either end of the list, and each change of selection shifts the highlight colour from the old
 * item to the new one. ListItems must be assigned before any move. ResetListItem clears the
 * backing fields and raises a notification named after itself, not after ListItems or
 * SelectedListItem.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Galrinor.Shared;

using Newtonsoft.Json.Linq;

using Plugin.XamarinUtil.Logging;


namespace Galrinor.Handy.Views.v2
{
	public class MainViewMenuModel : ViewModelBase
	{
		public event EventHandler<ExecuteEventArgs> Executed;

		public class ExecuteEventArgs : EventArgs
		{
			public ExecuteEventArgs(ListItem listItem)
			{
				Item = listItem;
			}
			public ListItem Item { get; private set; }
		}

		public MainViewMenuModel()
		{
			ExecuteCommand = new Command<string>(key =>
			{
				try
				{
					// If several items share a key, the first one wins. An unknown key raises
					// nothing. A null ListItems makes FirstOrDefault throw, and the catch below
					// logs that error.
					var listItem = ListItems.FirstOrDefault(p => p.Key == key);
					if (listItem != null)
					{
						Executed?.Invoke(this, new ExecuteEventArgs(listItem));
					}
				}
				catch (Exception ex)
				{
					EventLogger.LogError("iMESH", "MainViewMenuModel Executedイベント内でエラーが発生しました。", ex, false);
				}
			},
			canExecute: key => true);

		}

		public class ListItem : ViewModelBase
		{
			bool _isChecked = false;
			string _title = string.Empty;
			Color _backgroundColor = Colors.Transparent;
			LayoutOptions _titleHorizontalOptions = LayoutOptions.Fill;
			/// <summary>
			/// Read from the application resources when each item is built, so a missing FontSize_M
			/// entry or a value that is not a double throws here.
			/// </summary>
			double _titleFontSize = (double)Application.Current.Resources["FontSize_M"];

			public ListItem(string key, string title, bool isCheckable = false)
			{
				Title = title;
				Key = key;
				IsCheckable = isCheckable;
			}
			public string Key { get; set; }

			public string Title
			{
				get { return _title; }
				set
				{
					if (_title != value)
					{
						_title = value;
						OnPropertyChanged();
					}
				}
			}

			public bool IsCheckable { get; set; }

			public bool IsChecked
			{
				get { return _isChecked; }
				set
				{
					if (_isChecked != value)
					{
						_isChecked = value;
						OnPropertyChanged();
					}
				}
			}


			public Color BackgroundColor
			{
				get { return _backgroundColor; }
				set
				{
					_backgroundColor = value;
					OnPropertyChanged();
				}
			}

			public LayoutOptions TitleHorizontalOptions
			{
				get { return _titleHorizontalOptions; }
				set
				{
					_titleHorizontalOptions = value;
					OnPropertyChanged();
				}
			}

			public double TitleFontSize
			{
				get { return _titleFontSize; }
				set
				{
					_titleFontSize = value;
					OnPropertyChanged();
				}
			}
		}

		public ICommand ExecuteCommand { get; private set; }
		ListItem _selectedListItem = null;
		public ListItem SelectedListItem
		{
			get { return _selectedListItem; }
			set
			{
				// Setting the same item again returns here, before the highlight is touched. Any
				// other value highlights the new item, then clears the old one.
				if (_selectedListItem == value) { return; }
				if (value != null)
				{
					value.BackgroundColor = (Color)StyleUtil.GetValue("Galrinor_BackgroundColor_HeighLight");
				}
				if (_selectedListItem != null)
				{
					_selectedListItem.BackgroundColor = Colors.Transparent;
				}
				_selectedListItem = value;
				OnPropertyChanged();
			}
		}

		ObservableCollection<ListItem> _listItems = null;

		public ObservableCollection<ListItem> ListItems
		{
			get { return _listItems; }
			internal set
			{
				_listItems = value;
				OnPropertyChanged();
			}
		}

		public void ResetListItem()
		{
			_selectedListItem = null;
			_listItems = null;
			OnPropertyChanged(nameof(ResetListItem));
		}

		internal void MoveFirst()
		{
			SelectedListItem = ListItems.FirstOrDefault();
		}

		internal void MoveNext()
		{
			// With nothing selected, IndexOf gives -1, so this selects index 0. With 3 items and
			// index 2 selected, n becomes 3, is clamped to 2, and the selection stays. For an
			// empty list, n is clamped to -1 and the guard skips it.
			var n = ListItems.IndexOf(SelectedListItem);
			n += 1;
			if (n > ListItems.Count - 1)
			{
				n = ListItems.Count - 1;
			}
			if (n >= 0 && ListItems.Count > n)
			{
				SelectedListItem = ListItems[n];
			}
		}

		internal void MovePrev()
		{
			// From index 0 or from no selection (-1), n is clamped to 0, which selects the first
			// item. An empty list fails the Count check.
			var n = ListItems.IndexOf(SelectedListItem);
			n -= 1;
			if (n < 0)
			{
				n = 0;
			}
			if (ListItems.Count > n)
			{
				SelectedListItem = ListItems[n];
			}
		}
	}

}
