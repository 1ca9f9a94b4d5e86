/*
 * Loads the stored auto-update flag into a view model when the page is built. Running the apply
 * command saves that flag to Settings, resets AutoAppUpdate to 0 and passes 0 to the platform
 * application service.
 */
using System.Windows.Input;

using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Controls;

namespace Galrinor.Screens;

public partial class AutoUpdateSettingPage : ContentPageBase
{
	public AutoUpdateSettingPage()
	{
		InitializeComponent();
        BindingContext = new AutoUpdateSettingPageViewModel();
    }
}

public class AutoUpdateSettingPageViewModel : ViewModelBase
{
    public bool AutoUpdateEnable { get; set; } = true;

    public AutoUpdateSettingPageViewModel()
    {
        SetupCommands();
        // The stored value overwrites the property's default of true.
        AutoUpdateEnable = Settings.AutoUpdateEnable;
    }

    public string NavigationBarTitle
    {
        get
        {
            return string.Empty;
        }
    }

    public ICommand ApplyCommand { get; protected set; }

    private void SetupCommands()
    {
        ApplyCommand = new Command<string>(
            (key) =>
            {
                // The command's string argument is ignored.
                Settings.AutoUpdateEnable = AutoUpdateEnable;

                Settings.AutoAppUpdate = 0;

                DependencyService.Get<IApplicationService>().SetAutoAppUpdate(0);
            },
            (key) =>
            {
                // The command can always execute.
                bool bEnabled = true;

                return bEnabled;
            });
    }
}
