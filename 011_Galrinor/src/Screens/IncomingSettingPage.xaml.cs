/*
 * Settings page code-behind that creates its own view model and, as a focus controller, reports
 * which buttons can take focus, a set that depends on the current layout.
 */
using Microsoft.Maui.Controls;
using Galrinor.Shared;

namespace Galrinor.Screens;

public partial class IncomingSettingPage : ContentPageBase, IFocusController
{
    public IncomingSettingPage()
    {
        InitializeComponent();
        BindingContext = new IncomingSettingPageViewModel();
    }

    /// <summary>
    /// Yields null if BindingContext is later set to another type.
    /// </summary>
    public IncomingSettingPageViewModel ViewModel => BindingContext as IncomingSettingPageViewModel;

    public View[] GetFocasables()
    {
        // Only the Handy layout includes the incoming-vibration button; every other layout returns
        // just the other two buttons.
        if (ViewSettings.Layout == GalrinorViewLayouts.Handy)
        {
            return new View[] { btnNotBringToFrontAppAtIncoming, btnIncomingVibration, btnNotScreenOnAtIncoming };
        }
        else
        {
            return new View[] { btnNotBringToFrontAppAtIncoming, btnNotScreenOnAtIncoming };
        }
    }
}
