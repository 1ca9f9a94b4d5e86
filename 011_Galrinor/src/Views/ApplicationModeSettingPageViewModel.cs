/*
 * View model for the application-mode page, where a menu key toggles a pending exclusive-mode flag
 * and Regist applies it. Regist calls the application service only when the flag differs from the
 * stored setting. If the service accepts the change, the setting is saved, a closing toast is
 * shown, and a reboot follows two seconds later. The event log is flushed in every case.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Views;

public class ApplicationModeSettingPageViewModel : ViewModelBase
{
    private bool _isExclusiveMode;

    public ApplicationModeSettingPageViewModel()
    {
        this.MenuCommand = new Command(this.MenuAction);
        // Pushes the saved mode to the service each time the view model is built, and the returned
        // success value is discarded.
        DependencyService.Get<IApplicationService>(DependencyFetchTarget.GlobalInstance).SetExclusiveMode(Settings.ExclusiveMode);
        this.IsExclusiveMode = Settings.ExclusiveMode;
    }

    public string NavigationBarTitle
    {
        get
        {
            return Shared.Resx.AppResources.ApplicationModeSettingPage_Title;
        }
    }

    public ICommand MenuCommand { get; set; }

    public bool IsExclusiveMode
    {
        get
        {
            return _isExclusiveMode;
        }
        set
        {
            _isExclusiveMode = value;
            OnPropertyChanged(nameof(IsExclusiveMode));
        }
    }

    public void MenuAction(object key)
    {
        switch (key.ToString())
        {
            // Only key "0" is handled; it flips the pending flag without touching Settings, so
            // nothing is stored until Regist runs.
            case "0":
                this.IsExclusiveMode = !this.IsExclusiveMode;
                break;
        }
    }

    public async Task<bool> Regist()
    {
        var isExit = false;
        var closingMessage = string.Empty;
        await Task.Run(() =>
        {
            // If the flag is unchanged, there is no service call, toast or reboot, and Regist
            // still returns true.
            if (!Settings.ExclusiveMode.Equals(_isExclusiveMode))
            {
                var success = DependencyService.Get<IApplicationService>(DependencyFetchTarget.GlobalInstance).SetExclusiveMode(_isExclusiveMode);

                // On refusal, Settings keeps its old value and isExit stays false, so the reboot
                // below is skipped.
                if (!success)
                {
                    DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(Shared.Resx.AppResources.Msg_Not_Deviceowner, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    return;
                }
                Settings.ExclusiveMode = this._isExclusiveMode;
                isExit = true;
                if (!this._isExclusiveMode)
                {
                    closingMessage = Shared.Resx.AppResources.Msg_App_Closing_ReleaseHome;
                }
                else
                {
                    closingMessage = Shared.Resx.AppResources.Msg_App_Closing_RegisterHome;
                }

            }
        });
        await Task.Run(() =>
        {
            try
            {
                Plugin.XamarinUtil.Logging.EventLogger.Flush();
            }
            catch
            { }
        });

        // isExit and closingMessage are written inside the first Task.Run and read only after it
        // has been awaited.
        if (isExit)
        {
            DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(closingMessage, ViewSettings.Layout == GalrinorViewLayouts.Phone);

            await Task.Run(async () =>
            {
                // Reboot is called two seconds after the toast is shown.
                await Task.Delay(2000);
                DependencyService.Get<IApplicationService>(DependencyFetchTarget.GlobalInstance).Reboot();
            });
        }
        return true;
    }
}
