/*
 * Code-behind page that sets a new ApplicationModeSettingPageViewModel as its binding context and
 * reports the exclusive-mode button as its only focusable view.
 */
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Views;

public partial class ApplicationModeSettingPage : IFocusController
{
    public ApplicationModeSettingPage()
    {
        InitializeComponent();
        BindingContext = new ApplicationModeSettingPageViewModel();
    }

    public ApplicationModeSettingPageViewModel? ViewModel
    {
        get { return this.BindingContext as ApplicationModeSettingPageViewModel; }
    }

    public View[] GetFocasables()
    {
        return new View[] { btnExclusiveMode };
    }
}
