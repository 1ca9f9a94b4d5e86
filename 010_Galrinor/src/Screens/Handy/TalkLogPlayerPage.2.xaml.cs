namespace Galrinor.Screens.Handy
{
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Plugin.Galrinor;
using Plugin.XamarinUtil;
using Galrinor.Service;
using Plugin.Galrinor.Models;

/// <summary>
/// ハンディ用通話履歴画面クラスです。
/// </summary>
public partial class TalkLogPlayerPage : ContentPageBase, IFocusController
{
    /// <summary>
    /// The menu buttons' command: their parameter goes to OnButtonPressed off the UI thread.
    /// </summary>
    public BgCommand OnButtonPressedCommand { get; } = new BgCommand();

    public TalkLogPlayerPage(HistoryPageViewModel.TalkLogItem log, Peer peer) : this()
    {
        BindingContext = new TalkLogPlayerPageViewModel(log, peer) { MenuCommand = OnButtonPressedCommand };
    }

    public TalkLogPlayerPageViewModel ViewModel => BindingContext as TalkLogPlayerPageViewModel;

    private void OnButtonPressed(object parameter)
    {
        ViewModel?.OnMenu(parameter);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ViewModel?.Dispose();
    }

    public View[] GetFocasables()
    {
        return new View[] { btnCall, btnPlay, btnPause };
    }
}
}
