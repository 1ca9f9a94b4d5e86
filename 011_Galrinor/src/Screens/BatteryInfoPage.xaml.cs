using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Screens;

public partial class BatteryInfoPage : ContentPageBase
{
    public BatteryInfoPage()
    {
        InitializeComponent();
        this.BindingContext = new BatteryInfoPageViewModel();
    }
}

/// <summary>
/// Whether the battery information is collected and shown (developer menu), and the latest one,
/// renewed with each "BatteryInfoUpdated".
/// </summary>
public class BatteryInfoPageViewModel : ViewModelBase
{
    public BatteryInfoPageViewModel()
    {
        ToggleCommand = new Command(() =>
        {
            Settings.BatteryInfoVisible = !Settings.BatteryInfoVisible;
            OnPropertyChanged(nameof(BatteryInfoVisible));
        });
        MessagingCenter.Subscribe<string>(this, "BatteryInfoUpdated", (message) => OnPropertyChanged(nameof(LatestBatteryInfo)));
    }

    public bool BatteryInfoVisible => Settings.BatteryInfoVisible;

    public string LatestBatteryInfo => Settings.LatestBatteryInfo;

    public ICommand ToggleCommand { get; }
}
