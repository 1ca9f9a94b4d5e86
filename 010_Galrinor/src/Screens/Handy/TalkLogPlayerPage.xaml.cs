/*
 * Constructs the page from its XAML markup, then registers OnButtonPressed as the handler for
 * OnButtonPressedCommand through BgThread.
 */
using Microsoft.Maui.Controls;
using Galrinor.Service;
using Galrinor.Shared;

namespace Galrinor.Screens.Handy;

/// <summary>
/// 対話再生
/// </summary>
public partial class TalkLogPlayerPage : ContentPageBase, IFocusController
{
    public TalkLogPlayerPage()
    {
        InitializeComponent();
        BgThread.RegisterCommand(OnButtonPressedCommand, OnButtonPressed);
    }
}
