/*
 * Builds a MAUI chat page from its XAML, binds a new view model, and reports its content view as
 * the focusable element for focus handling.
 */
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;

namespace Galrinor.Screens.Handy;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ChatMainPage : ContentPageBase, IFocusController
{
	private List<View> _focusables = new List<View>();
    public ChatMainPage()
	{
		InitializeComponent();
		// This must follow InitializeComponent, which assigns the named content view; before that
		// call the field is still null.
		_focusables.Add(content);
		ChatMainPageViewModel context = new ChatMainPageViewModel();
		this.BindingContext = context;
	}

	public View[] GetFocasables()
	{
		return _focusables.ToArray();
	}
}
