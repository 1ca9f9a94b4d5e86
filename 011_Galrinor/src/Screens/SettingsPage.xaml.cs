/*
 * Shows a settings screen that opens over the full screen on iOS and creates its own view model.
 * Each time the page appears, it refreshes the admin settings and logs any failure. When the view
 * model's selected menu changes, the list scrolls to that item.
 */
using System;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace Galrinor.Screens
{
    public partial class SettingsPage : ContentPageBase
    {
		public SettingsPage() : base()
		{
			InitializeComponent();

			// The OverFullScreen style presents the modal without removing the iOS page
			// underneath.
			Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.SetModalPresentationStyle(On<iOS>(), UIModalPresentationStyle.OverFullScreen );

			// Assigning BindingContext raises OnBindingContextChanged, which subscribes
			// Vm_PropertyChanged to this view model.
			BindingContext = new SettingsPageViewModel();

            var vm = (SettingsPageViewModel)BindingContext;
        }

        protected override void OnAppearing()
		{
			base.OnAppearing();
            var vm = (SettingsPageViewModel)BindingContext;
            try
            {
                // A failed refresh is caught and logged, so the page still appears.
                vm.RefreshAdminSettings();
            }
            catch (Exception oEx)
            {
                EventLogger.LogError("cyveVik", "RefreshAdminSettingsエラー。", oEx);
            }
        }

        protected override async void OnDisappearing()
		{

			base.OnDisappearing();
		}


		protected override void OnBindingContextChanged()
		{

			if (this.BindingContext != null)
			{
				base.OnBindingContextChanged();
				((SettingsPageViewModel)BindingContext).PropertyChanged += Vm_PropertyChanged;
			}
		}

		private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			SettingsPageViewModel ViewModel = (SettingsPageViewModel)BindingContext;

			// Only SelectedMenu changes cause scrolling, and a null selection is skipped; false
			// turns off scroll animation.
			if (e.PropertyName == nameof(ViewModel.SelectedMenu))
			{
				if (ViewModel.SelectedMenu != null)
				{
					this.listView.ScrollTo(ViewModel.SelectedMenu, ScrollToPosition.Center, false);
				}
			}
		}

    }
}
