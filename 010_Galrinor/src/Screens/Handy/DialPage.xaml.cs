/*
 * Hosts the dial screen and tells its view model whether the page is on screen. In portrait layout
 * the back button first clears a typed peer number instead of leaving the page.
 */
using Plugin.MLoca;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Extensions;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Screens.Handy
{
    public partial class DialPage : ContentPageBase
    {
        public DialPage()
        {
            InitializeComponent();
            DialPageViewModel viewModel = new DialPageViewModel();
            this.BindingContext = viewModel;
        }

        public DialPageViewModel ViewModel
        {
            get
            {
                return (DialPageViewModel)this.BindingContext;
            }
            set
            {
                this.BindingContext = value;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (ViewSettings.Layout == GalrinorViewLayouts.Portrait)
            {
                if (ViewModel != null)
                {
                    // With a number entered, the back press is always consumed, even if the clear
                    // command is missing or cannot run. For example, after typing digits, one back
                    // press runs clear and stays on the page.
                    if (!String.IsNullOrEmpty(ViewModel.DialViewModel.DialInputViewModel.PeerNo))
                    {
                        if (ViewModel.DialViewModel.ClearCommand != null)
                        {
                            if (ViewModel.DialViewModel.ClearCommand.CanExecute(null))
                            {
                                ViewModel.DialViewModel.ClearCommand.Execute(null);
                            }
                        }
                        return true;
                    }
                }
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// IsActive is set after the base appearing logic and cleared before the base disappearing
        /// logic.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((DialPageViewModel)this.BindingContext).IsActive = true;
        }

        protected override void OnDisappearing()
        {
            (this.BindingContext as DialPageViewModel).IsActive = false;
            base.OnDisappearing();
        }

    }
}
