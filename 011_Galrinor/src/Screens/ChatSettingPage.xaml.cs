/*
 * A MAUI page that gives itself a new view model as binding context when built, and lists one
 * button as its focusable views.
 */
using Microsoft.Maui.Controls;
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Screens;

public partial class ChatSettingPage : ContentPageBase, IFocusController
{
    public ChatSettingPage()
    {
        InitializeComponent();

        this.BindingContext = new ChatSettingPageViewModel();
    }

    /// <summary>
    /// Yields null if the binding context is later set to another type, because it uses as rather
    /// than a cast.
    /// </summary>
    public ChatSettingPageViewModel ViewModel => this.BindingContext as ChatSettingPageViewModel;

    public View[] GetFocasables()
    {
        return new View[]{
            this.btnEmergencyIconEnable,
        };
    }
}
