using System.Collections.ObjectModel;
using System.Windows.Input;
using Plugin.XamarinUtil.Logging;
using Galrinor.Handy.Views.v2;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Galrinor.Shared.Telephony;

namespace Galrinor.Views.Handy;

/// <summary>
/// The licence screen (LicenseView): the account's id and password, or an auth code made on
/// another device, with the user agent code, agent type and region, consume a licence through
/// the app's LicenseManager. Each input is checked before anything is sent; a refusal is shown
/// as a toast and nothing is stored. On success LicenseManager.LicenseActivated carries the app on.
/// A tap on the auth code's label opens the screen's menu: the licence screen's app update check
/// (Settings.LicensePageUpdateDisabled, cleared by an activation), its row naming its state and
/// switching it, a check starting as it is switched on; and, with more than one active SIM, the
/// menu of the SIM for data. Back closes a menu.
/// </summary>
public class LicenseViewModel : ViewModelBase, IKeyEventHandler
{
    private const string _MenuCommandKeyUpdateCheck = "UpdateCheck";
    private const string _MenuCommandKeyDualSim = "DualSim";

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
        MenuViewModel.Executed += OnMenuSelected;
        DualSimMenuViewModel = new MainViewMenuModel();
        DualSimMenuViewModel.Executed += OnDualSimMenuSelected;

        SwitchAuthTypeCommand = new Command(() =>
        {
            _authTypeIsStandard = !_authTypeIsStandard;
            OnPropertyChanged(nameof(AuthTypeIsStandard));
            OnPropertyChanged(nameof(AuthTypeIsAuthCode));
            OnPropertyChanged(nameof(SwitchAuthCodeLabel));
        });
        TapCommand = new Command(ShowMenu);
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

    private void ShowMenu()
    {
        var subscriptions = DependencyService.Get<IApplicationService>().GetAllActiveSubscriptionInfoList();
        MenuViewModel.ListItems = new ObservableCollection<MainViewMenuModel.ListItem>
        {
            new MainViewMenuModel.ListItem(_MenuCommandKeyUpdateCheck, UpdateCheckTitle),
        };
        if (subscriptions != null && subscriptions.Count > 1)
        {
            MenuViewModel.ListItems.Add(new MainViewMenuModel.ListItem(_MenuCommandKeyDualSim, AppResources.TopMenu_DualSimSwitchMenu));
            // The key is the index into the subscription list, as in the main view's menu.
            DualSimMenuViewModel.ListItems = new ObservableCollection<MainViewMenuModel.ListItem>(
                subscriptions.Select((s, i) => new MainViewMenuModel.ListItem(i.ToString(), (s.IsDefaultData ? "  ✓ " : "  ") + s.DisplayName)));
        }
        MenuViewModel.MoveFirst();
        SetMenusVisible(true, false);
    }

    private static string UpdateCheckTitle => Settings.LicensePageUpdateDisabled ? AppResources.LicensePage_Submenu_UpdateCheckDisabled : AppResources.LicensePage_Submenu_UpdateCheckSoon;

    private void SetMenusVisible(bool menu, bool dualSimMenu)
    {
        IsMenuVisible = menu;
        IsDualSimMenuVisible = dualSimMenu;
        OnPropertyChanged(nameof(IsMenuVisible));
        OnPropertyChanged(nameof(IsDualSimMenuVisible));
        OnPropertyChanged(nameof(IsPopupVisible));
    }

    private void OnMenuSelected(object sender, MainViewMenuModel.ExecuteEventArgs e)
    {
        switch (e.Item.Key)
        {
            case _MenuCommandKeyUpdateCheck:
                Settings.LicensePageUpdateDisabled = !Settings.LicensePageUpdateDisabled;
                e.Item.Title = UpdateCheckTitle;
                if (!Settings.LicensePageUpdateDisabled)
                {
                    DependencyService.Get<IApplicationService>().ExecuteAppAutoUpdate();
                }
                break;
            case _MenuCommandKeyDualSim:
                DualSimMenuViewModel.MoveFirst();
                SetMenusVisible(false, true);
                break;
        }
    }

    private void OnDualSimMenuSelected(object sender, MainViewMenuModel.ExecuteEventArgs e)
    {
        SetMenusVisible(false, false);
        var subscription = DependencyService.Get<IApplicationService>().GetAllActiveSubscriptionInfoList().ElementAtOrDefault(int.Parse(e.Item.Key));
        if (subscription != null && !subscription.IsDefaultData)
        {
            subscription.SetDefaultData();
        }
    }

    /// <summary>
    /// While a menu shows, it takes the keys: up and down move, the centre key runs the row, back
    /// closes it. Otherwise the keys move the focus through the inputs.
    /// </summary>
    public bool OnKeyEvent(string keyEvent)
    {
        var menu = IsDualSimMenuVisible ? DualSimMenuViewModel : IsMenuVisible ? MenuViewModel : null;
        switch (menu == null ? null : keyEvent)
        {
            case "UpKeyDown":
                menu.MovePrev();
                return true;
            case "DownKeyDown":
                menu.MoveNext();
                return true;
            case "CenterKeyDown":
                menu.ExecuteCommand.Execute(menu.SelectedListItem?.Key);
                return true;
            case "Back":
                SetMenusVisible(false, false);
                return true;
        }
        return false;
    }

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
