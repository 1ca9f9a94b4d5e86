/*
 * Phone navigation bar that lets callers show or hide its back area and favorite button, and pops
 * the current page when back is tapped. A modal page is popped first if any are open; otherwise
 * the regular navigation stack is popped.
 */
#nullable disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Plugin.XamarinUtil.Logging;
using System;
using System.Runtime.CompilerServices;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NavigationBarForPhone : ContentViewBase
{
    public NavigationBarForPhone()
    {
        this.InitializeComponent();
        this.btnBack.Clicked += new EventHandler(this.BtnBack_Clicked);
    }

    /// <summary>
    /// Toggles the whole grid around the back button, so its layout space goes with it.
    /// </summary>
    public bool BackIsVisible
    {
        get => ((VisualElement)this.gridBack).IsVisible;
        set => ((VisualElement)this.gridBack).IsVisible = value;
    }

    public bool FavoriteIsVisible
    {
        get => ((VisualElement)this.btnFavorite).IsVisible;
        set => ((VisualElement)this.btnFavorite).IsVisible = value;
    }

    private async void BtnBack_Clicked(object sender, EventArgs e)
    {
        // When a Command is bound, the handler steps aside so the tap isn't handled twice.
        if (this.btnBack.Command != null)
            return;
        if (this.Navigation.ModalStack.Count > 0)
        {
            try
            {
                await this.Navigation.SafePopModalAsync();
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown, because nothing can catch an exception
                // escaping this async void handler.
                EventLogger.LogError("iMESH", "画面の戻る処理中に予期しないエラーが発生しました。1", ex, false);
            }
        }
        else
        {
            try
            {
                await this.Navigation.SafePopAsync();
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "画面の戻る処理中に予期しないエラーが発生しました。2", ex, false);
            }
        }
    }
}
