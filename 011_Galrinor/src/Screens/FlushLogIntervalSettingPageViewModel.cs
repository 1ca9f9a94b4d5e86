using System.Windows.Input;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Screens
{
    /// <summary>
    /// How often the event log is flushed (minutes, developer menu); Apply stores it.
    /// </summary>
    public class FlushLogIntervalSettingPageViewModel : ViewModelBase
    {
        public FlushLogIntervalSettingPageViewModel()
        {
            flushLogInterval = Settings.FlushLogIntervalMinutes;
            ApplyCommand = new Command(() => Settings.FlushLogIntervalMinutes = flushLogInterval);
        }

        public int flushLogInterval { get; set; }

        public ICommand ApplyCommand { get; }
    }
}
