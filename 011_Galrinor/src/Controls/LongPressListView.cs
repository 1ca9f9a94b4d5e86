/*
 * List view with a long-press command and a scroll position, an item index plus offset, that
 * callers set or read through two events answered by a subscriber.
 */
using System;
using System.Windows.Input;

using Microsoft.Maui.Controls;


namespace Galrinor.Controls
{
	public delegate SetScrollEventArgs GetScrollEventHandler(object sender, EventArgs eventArgs);

	public class LongPressListView : ListViewBase
	{
		 public event GetScrollEventHandler ScrollYGetting;

		 public event EventHandler ScrollYSetting;

		public static readonly BindableProperty LongPressCommandProperty =
			BindableProperty.Create(
				"LongPressCommand",
				typeof(ICommand),
				typeof(LongPressListView));
				
		public ICommand LongPressCommand
		{
			get { return (ICommand)GetValue(LongPressCommandProperty); }
			set { SetValue(LongPressCommandProperty, value); }
		}

		public void OnLongPress()
		{
			if (LongPressCommand != null)
			{
				LongPressCommand.Execute(null);
			}
		}

		public void SetScrollY(int index, int offset)
		{
			// Does nothing when no handler is attached.
			ScrollYSetting?.Invoke(this, new SetScrollEventArgs(index, offset));
		}

		public void GetScrollY(out int index, out int offset)
		{
			// A multicast invoke yields the last handler's return value; with no ScrollYGetting
			// handler eventArgs is null, so one must be attached before calling.
			SetScrollEventArgs eventArgs = ScrollYGetting?.Invoke(this, new EventArgs());

			index = eventArgs.Index;
			offset = eventArgs.Offset;
		}
	}
}
