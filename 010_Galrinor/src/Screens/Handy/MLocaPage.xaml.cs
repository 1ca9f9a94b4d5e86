/*
 * Creates a view model, binds it to the page and its state model to mloca, and shows an alert when
 * mloca reports an error.
 */
using Plugin.Connectivity;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

namespace Galrinor.Screens.Handy;

public partial class MLocaPage : ContentPageBase
{
	public MLocaPage()
	{
        InitializeComponent();

        var vm = new MLocaPageViewModel();
		BindingContext = vm;

        mloca.BindingContext = vm.MLocaBizStateModel;
        // Every error shows the same fixed alert, whatever the sender and event arguments.
        mloca.ViewModel.Error += (sender, e) => {
            DisplayAlert(
                "モバロケ",
                Galrinor.Shared.Resx.AppResources.MLocaPage_StateUpdate_Error,
                "確認");
        };
	}
}
