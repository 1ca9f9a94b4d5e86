/*
 * The page binds to a view model that copies Settings.KittingFmtVersion into an editable property.
 * ApplyCommand writes the value back, so nothing is stored before Apply. The property raises no
 * change event.
 */
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Screens;

public partial class KittingOptionPage : ContentPageBase
{
    public KittingOptionPage()
    {
        InitializeComponent();
        this.BindingContext = new KittingOptionPageViewModel();
    }
}

/// <summary>
/// The kitting format version (developer menu); Apply stores it.
/// </summary>
public class KittingOptionPageViewModel : ViewModelBase
{
    public KittingOptionPageViewModel()
    {
        kittingFmtVersion = Settings.KittingFmtVersion;
        ApplyCommand = new Command(() => Settings.KittingFmtVersion = kittingFmtVersion);
    }

    public int kittingFmtVersion { get; set; }

    public ICommand ApplyCommand { get; }
}
