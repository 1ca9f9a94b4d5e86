using System.Windows.Input;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Screens
{
    /// <summary>
    /// The location upload's GPS span (s), minimum time and minimum distance (developer menu);
    /// Apply stores them for the next start of the location service.
    /// </summary>
    public class MlocaSettingPageViewModel : ViewModelBase
    {
        public MlocaSettingPageViewModel()
        {
            GpsSpan = Settings.MlocaGpsSpan;
            GpsMinTime = Settings.MlocaGpsMinTime;
            GpsMinDistance = Settings.MlocaGpsMinDistance;
            ApplyCommand = new Command(() =>
            {
                Settings.MlocaGpsSpan = GpsSpan;
                Settings.MlocaGpsMinTime = GpsMinTime;
                Settings.MlocaGpsMinDistance = GpsMinDistance;
            });
        }

        public int GpsSpan { get; set; }

        public int GpsMinTime { get; set; }

        public int GpsMinDistance { get; set; }

        public ICommand ApplyCommand { get; }
    }
}
