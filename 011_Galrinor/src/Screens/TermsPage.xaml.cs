/*
 * Shows the terms screen, hiding the back button when opened during app initialization and passing
 * that flag to its view model.
 */
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Controls;
using Galrinor.Shared;
using System.Resources;

namespace Galrinor.Screens;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TermsPage : ContentPageBase
{
    public TermsPage(bool isAppInitialize)
	{
		// Must run first, since it creates navigationbar from the XAML before the next line uses
		// it.
		InitializeComponent();

		navigationbar.BackIsVisible = !isAppInitialize;
        this.BindingContext = new TermsPageViewModel(isAppInitialize);
	}
}
