using System.Collections.ObjectModel;
using System.Windows.Input;
using Plugin.XamarinUtil.Logging;
using Galrinor.Handy.Views.v2;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;

namespace Galrinor.Views.Handy;

/// <summary>
/// The licence screen (LicenseView): the account's id and password, or an auth code made on
/// another device, with the user agent code, agent type and region, consume a licence through
/// the app's LicenseManager. Each input is checked before anything is sent; a refusal is shown
/// as a toast and nothing is stored. On success LicenseManager.LicenseActivated carries the app on.
/// </summary>
public class LicenseViewModel : ViewModelBase
{
    private bool _authTypeIsStandard = true;
    private bool _isProcessing = false;

    public LicenseViewModel()
    {
        UaTypes = new ObservableCollection<UaTypeItem>
        {
            new UaTypeItem(AppResources.LicensePage_AgentType_Mobile, 0),
            new UaTypeItem(AppResources.LicensePage_AgentType_Dispatcher, 1),
        };
        SelectedUaType = UaTypes[0];
        Regions = new ObservableCollection<UsageRegions> { UsageRegions.JP, UsageRegions.US };
        UsageRegion = Settings.UsageRegion;
        MenuViewModel = new MainViewMenuModel();
        DualSimMenuViewModel = new MainViewMenuModel();

        SwitchAuthTypeCommand = new Command(() =>
        {
            _authTypeIsStandard = !_authTypeIsStandard;
            OnPropertyChanged(nameof(AuthTypeIsStandard));
            OnPropertyChanged(nameof(AuthTypeIsAuthCode));
            OnPropertyChanged(nameof(SwitchAuthCodeLabel));
        });
        TapCommand = new Command(() => { });
        ConsumeLicenseCommand = new Command(() => _ = ConsumeLicenseAsync());
        ServerSettingCommand = new Command(async () =>
        {
            await Application.Current.MainPage.Navigation.SafePushModalAsync(new ServerSettingPage(), true);
        });
    }

    public bool AuthTypeIsStandard => _authTypeIsStandard;
    public bool AuthTypeIsAuthCode => !_authTypeIsStandard;
    public string SwitchAuthCodeLabel => _authTypeIsStandard ? AppResources.LicensePage_SwithAuthCode_Label : AppResources.LicensePage_SwithStandard_Label;

    public string AccountId { get; set; }
    public string Password { get; set; }
    public string AuthCode { get; set; }
    public string UserAgentCd { get; set; }

    public ObservableCollection<UaTypeItem> UaTypes { get; }
    public UaTypeItem SelectedUaType { get; set; }
    public ObservableCollection<UsageRegions> Regions { get; }
    public UsageRegions UsageRegion { get; set; }

    public ICommand TapCommand { get; }
    public ICommand SwitchAuthTypeCommand { get; }
    public ICommand ConsumeLicenseCommand { get; }
    public ICommand ServerSettingCommand { get; }

    public bool IsMenuVisible { get; private set; } = false;
    public bool IsDualSimMenuVisible { get; private set; } = false;
    public bool IsPopupVisible => IsMenuVisible || IsDualSimMenuVisible;
    public MainViewMenuModel MenuViewModel { get; }
    public MainViewMenuModel DualSimMenuViewModel { get; }

    /// <summary>
    /// Checks the inputs, then activates; the returned text is the refusal shown (null on success).
    /// </summary>
    public async Task<string> ConsumeLicenseAsync()
    {
        var error = Validate(out var userAgentCd);
        if (error != null)
        {
            DependencyService.Get<IEntryAlertService>().ShowToast(error, false);
            return error;
        }
        if (_isProcessing)
        {
            return null;
        }
        _isProcessing = true;
        var hud = DependencyService.Get<IHUDProvider>();
        try
        {
            hud?.ShowProgress();
            Settings.UsageRegion = UsageRegion;
            var manager = Global.LicenseManager;
            var uaType = SelectedUaType?.Value ?? 0;
            var result = await Task.Run(() => AuthTypeIsStandard
                ? manager.Activate(AccountId, Password, userAgentCd, uaType)
                : manager.ActivateByAuthCode(AuthCode, 0, 0, userAgentCd, uaType));
            if (!string.IsNullOrEmpty(result.ErrorCode))
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(result.ErrorMessage, false);
                return result.ErrorMessage;
            }
            return null;
        }
        catch (Exception ex)
        {
            EventLogger.LogError("iMESH", "LicenseViewModel.ConsumeLicense failed.", ex);
            DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.LicensePage_GetLicense_Error, false);
            return AppResources.LicensePage_GetLicense_Error;
        }
        finally
        {
            hud?.Dismiss();
            _isProcessing = false;
        }
    }

    // The first missing or wrong input, in screen order; null when all are there.
    private string Validate(out ushort userAgentCd)
    {
        userAgentCd = 0;
        if (AuthTypeIsStandard)
        {
            if (string.IsNullOrEmpty(AccountId)) return AppResources.LicensePage_AccountId_Error;
            if (string.IsNullOrEmpty(Password)) return AppResources.LicensePage_Password_Error;
        }
        else if (string.IsNullOrEmpty(AuthCode))
        {
            return AppResources.LicensePage_AuthCode_Error;
        }
        if (!ushort.TryParse(UserAgentCd, out userAgentCd) || userAgentCd == 0)
        {
            return AppResources.LicensePage_NoSetting_Error;
        }
        if (Global.LicenseManager == null || !Global.LicenseManager.IsStarted)
        {
            return AppResources.LicensePage_GetLicense_Error;
        }
        return null;
    }

    public class UaTypeItem
    {
        public UaTypeItem(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public int Value { get; }
    }
}
