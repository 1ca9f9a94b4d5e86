/*
 * Builds the launcher UI, binds a new LauncherPageViewModel, reloads its admin settings whenever
 * the page appears, and keeps the list scrolled to the view model's selected menu by listening to
 * its property changes.
 */
using System.ComponentModel;
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Screens
{
    /// <summary>
    /// ランチャーページ
    /// </summary>
    public partial class LauncherPage : ContentPageBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LauncherPage()
        {
            try
            {

                InitializeComponent();

                BindingContext = new LauncherPageViewModel();
            }
            catch(Exception ex)
            {
                var message = ex.Message;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var vm = (LauncherPageViewModel)BindingContext;
            // Runs on every appearance, not just the first, so admin settings are read again each
            // time the page is shown.
            vm.RefreshAdminSettings();
        }

        protected override void OnBindingContextChanged()
        {
			if (BindingContext != null)
			{
				base.OnBindingContextChanged();   // base実施

				var vm = (LauncherPageViewModel)BindingContext;
				// Subscribing here links selection changes to scrolling for whichever view model
				// is assigned.
				vm.PropertyChanged += Vm_PropertyChanged;
			}
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = (LauncherPageViewModel)BindingContext;

            if(e.PropertyName == nameof(vm.SelectedMenu))
            {
                // When the selection is cleared, the list stays where it is.
                if(vm.SelectedMenu != null)
                {
                    listView.ScrollTo(vm.SelectedMenu, ScrollToPosition.Center, false);
                }
            }
        }
    }
}
