/*
 * Builds a compiled-XAML page whose controls bind to a new KeepaliveIntervalSettingPageViewModel.
 */
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeepaliveIntervalSettingPage : ContentPageBase
    {
        public KeepaliveIntervalSettingPage()
        {
            InitializeComponent();
            // Each page instance creates its own view model, so settings state is not shared
            // between pages.
            this.BindingContext = new KeepaliveIntervalSettingPageViewModel();
        }
    }
}
