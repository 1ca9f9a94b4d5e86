/*
 * Label with an extra bindable Color property, LinkTextColor, registered without a default value.
 */
using Microsoft.Maui.Graphics;

using Microsoft.Maui.Controls;

namespace Galrinor.Controls
{
	public class LinkableLabel : Label
	{
		public static readonly BindableProperty LinkTextColorProperty =
			BindableProperty.Create(
				nameof(LinkTextColor),
				typeof(Color),
				typeof(LinkableLabel));

		/// <summary>
		/// Reads and writes go through GetValue and SetValue, so bindings and styles can supply the
		/// color.
		/// </summary>
		public Color LinkTextColor
		{
			get { return (Color)GetValue(LinkTextColorProperty); }
			set { SetValue(LinkTextColorProperty, value); }
		}
	}
}
