using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Screens;

public partial class DeviceOwnerPage : ContentPageBase
{
    public DeviceOwnerPage()
    {
        InitializeComponent();
        this.BindingContext = new DeviceOwnerPageViewModel();
    }
}

/// <summary>
/// The app's device owner and exclusive mode (developer menu): a package's switch to device
/// owner is asked for, and the app's own device owner cleared, through the application service.
/// </summary>
public class DeviceOwnerPageViewModel : ViewModelBase
{
    public DeviceOwnerPageViewModel()
    {
        PackageName = Plugin.XamarinUtil.AppInfo.PackageName;
        RequestCommand = new Command(() => DependencyService.Get<IApplicationService>(DependencyFetchTarget.GlobalInstance).RequestDeviceOwnerPackage(PackageName, AdminReceiver));
        ClearCommand = new Command(() =>
        {
            DependencyService.Get<IApplicationService>(DependencyFetchTarget.GlobalInstance).ClearDeviceOwner();
            Settings.DeviceOwner = false;
            OnPropertyChanged(nameof(DeviceOwner));
            OnPropertyChanged(nameof(ExclusiveMode));
        });
    }

    public bool DeviceOwner => Settings.DeviceOwner;

    public bool ExclusiveMode => Settings.ExclusiveMode;

    public string PackageName { get; set; }

    public string AdminReceiver { get; set; }

    public ICommand RequestCommand { get; }

    public ICommand ClearCommand { get; }
}
