/*
 * Settings page code-behind that passes its ringing-timer picker to the view model and returns
 * focus to the timer button when the picker loses focus or gets an up or down key.
 */
using Galrinor.Shared;
namespace Galrinor.Screens;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EmergencySettingPage : ContentPageBase, IFocusController, IKeyEventHandler
{
	public EmergencySettingPage()
	{
		InitializeComponent();

		BindingContext = new EmergencySettingPageViewModel();
        // Must follow the BindingContext assignment, since ViewModel casts it and would be null
        // earlier.
        ViewModel.PkrRingingTimer = pkrRingingTimer;
		pkrRingingTimer.Unfocused += PkrRingingTimer_Unfocused;
    }

	new public EmergencySettingPageViewModel ViewModel { get { return BindingContext as EmergencySettingPageViewModel; } }

	public View[] GetFocasables()
	{
		return new View[]
		{
			btnEmergencyIconEnable,
			btnEmergencySoundEnable,
			btnRingingTimer
		};
	}

	private void PkrRingingTimer_Unfocused(object sender, FocusEventArgs e)
	{
		btnRingingTimer.Focus();
	}

	/// <summary>
	/// Returns true only for up or down while the picker is focused; any other case returns false.
	/// </summary>
	public bool OnKeyEvent(string keyEvent)
	{
		switch (keyEvent)
		{
			case "UpKeyDown":
				if (pkrRingingTimer.IsFocused)
				{
					btnRingingTimer.Focus();
					return true;
				}
				break;
			case "DownKeyDown":
				if (pkrRingingTimer.IsFocused)
				{
					btnRingingTimer.Focus();
					return true;
				}
				break;
		}
		return false;
	}
}
