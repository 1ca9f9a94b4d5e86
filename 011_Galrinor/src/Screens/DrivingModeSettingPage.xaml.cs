/*
 * Builds a settings page bound to a newly created view model, and exposes one button as its
 * focusable view.
 */
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Screens;

public partial class DrivingModeSettingPage : ContentPageBase, IFocusController
{
    public DrivingModeSettingPage()
    {
        InitializeComponent();
        BindingContext = new DrivingModeSettingPageViewModel();
    }

    /// <summary>
    /// Yields null if BindingContext is later replaced with an object of another type.
    /// </summary>
    public DrivingModeSettingPageViewModel ViewModel => BindingContext as DrivingModeSettingPageViewModel;

    public View[] GetFocasables()
    {
        return [btnVisibleInTalking];
    }
}
