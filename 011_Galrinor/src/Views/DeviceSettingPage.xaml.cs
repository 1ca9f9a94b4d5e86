/*
 * Keeps the page's list scrolled to the view model's selected menu by listening for its property
 * changes.
 */
using System.ComponentModel;
using Microsoft.Maui.Controls;

namespace Galrinor.Views
{
    public partial class DeviceSettingPage : ContentPage
    {
        public DeviceSettingPage()
        {
            this.InitializeComponent();
            // Assigning the view model here raises OnBindingContextChanged, which subscribes to
            // its PropertyChanged.
            this.BindingContext = new DeviceSettingPageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            // Base handling and subscription run only for a non-null context, and the cast assumes
            // a DeviceSettingPageViewModel.
            if (this.BindingContext != null)
            {
                base.OnBindingContextChanged();

                ((DeviceSettingPageViewModel)this.BindingContext).PropertyChanged += Vm_PropertyChanged;
            }
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DeviceSettingPageViewModel vm = (DeviceSettingPageViewModel)this.BindingContext;
            if (e.PropertyName == nameof(vm.SelectedMenu))
            {
                if (vm.SelectedMenu != null)
                {
                    // Centers the selected item without animation; a null selection leaves the
                    // scroll position as it is.
                    this.listView.ScrollTo(vm.SelectedMenu, ScrollToPosition.Center, false);
                }
            }
        }
    }
}
