/*
 * Loads the page's XAML controls, then binds them to a new view model.
 */
using Galrinor.Shared;

namespace Galrinor.Screens;

public partial class MlocaSettingPage : ContentPageBase
{
	public MlocaSettingPage()
	{
		InitializeComponent();
		BindingContext = new MlocaSettingPageViewModel();
    }
}
