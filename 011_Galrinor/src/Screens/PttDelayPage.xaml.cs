/*
 * The page's view model copies both PTT delays from Settings into editable properties. Edits stay
 * local until ApplyCommand writes both values back together. The properties raise no change
 * events, so bound views show only the values that were copied at creation.
 */
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Screens;

public partial class PttDelayPage : ContentPageBase
{
    public PttDelayPage()
    {
        InitializeComponent();
        this.BindingContext = new PttDelayPageViewModel();
    }
}

/// <summary>
/// The PTT key's press and release delays (msec, developer menu); Apply stores them.
/// </summary>
public class PttDelayPageViewModel : ViewModelBase
{
    public PttDelayPageViewModel()
    {
        pttDelaymsec = Settings.PttDelaymsec;
        pttUpDelaymsec = Settings.PttUpDelaymsec;
        // Both delays are stored on each Apply, including one that was left unchanged.
        ApplyCommand = new Command(() =>
        {
            Settings.PttDelaymsec = pttDelaymsec;
            Settings.PttUpDelaymsec = pttUpDelaymsec;
        });
    }

    public int pttDelaymsec { get; set; }

    public int pttUpDelaymsec { get; set; }

    public ICommand ApplyCommand { get; }
}
