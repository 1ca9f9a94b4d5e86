/*
 * Call settings page that binds a fresh view model and offers its three buttons as focus targets,
 * putting focus on the first button each time the page appears.
 */
using System.Diagnostics.CodeAnalysis;

using Galrinor.Controls;
using Galrinor.Screens;
using Galrinor.Shared;

namespace Galrinor.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CallSettingsPage : ContentPageBase, IFocusController
	{
		public CallSettingsPage()
		{
			InitializeComponent();
			BindingContext = new CallSettingsPageViewModel();
		}

		/// <summary>
		/// Builds a new array on every call, holding the same three buttons in the same order as
		/// GetChildFocasables.
		/// </summary>
		public View[] GetFocasables()
		{
			var list = new List<View>();
			list.Add(btnEndCallModeSetting);
			list.Add(btnReturnOnTime);
			list.Add(btnLongPressToTalk);

			return list.ToArray();
		}

		private View[] GetChildFocasables()
		{
			var list = new List<View>();
			list.Add(btnEndCallModeSetting);
			list.Add(btnReturnOnTime);
			list.Add(btnLongPressToTalk);

			return list.ToArray();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			View[] focasables = GetChildFocasables();
			// The list always has three entries, so top is btnEndCallModeSetting.
			View top = focasables.FirstOrDefault();

			if (top != null)
			{
				top.Focus();
			}
		}
	}
}
