/*
 * Cached image with a bindable LongPressCommand; whatever detects the press must call OnLongPress
 * to run it.
 */
using System.Windows.Input;

using Microsoft.Maui.Controls;

using FFImageLoading.Maui;

namespace Galrinor.Controls
{
	public class LongPressCachedImage : CachedImage
	{
		public static readonly BindableProperty LongPressCommandProperty =
			BindableProperty.Create(
				"LongPressCommand",
				typeof(ICommand),
				typeof(CachedImage));
				
		public ICommand LongPressCommand
		{
			get { return (ICommand)GetValue(LongPressCommandProperty); }
			set { SetValue(LongPressCommandProperty, value); }
		}

		public void OnLongPress()
		{
			if (LongPressCommand != null)
			{
				// Runs with a null parameter, and a press with no bound command is ignored.
				LongPressCommand.Execute(null);
			}
		}
	}
}
