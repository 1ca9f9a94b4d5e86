/*
 * ListView base that asks for full-width separators through the iOS platform configuration and
 * gives the list an empty footer when running on iOS.
 */
using Microsoft.Maui.Controls;

using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace Galrinor.Controls
{
	public class ListViewBase : Microsoft.Maui.Controls.ListView
	{
		public ListViewBase()
			: base()
		{
			this.On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>().SetSeparatorStyle(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.SeparatorStyle.FullWidth);

			if (Device.RuntimePlatform == Device.iOS) /// http://developer.xamarin.com/guides/cross-platform/xamarin-forms/working-with-renderers/listview/
			{
				// An empty string still counts as footer content, unlike a null Footer.
				Footer = "";
			}
		}
	}
}
