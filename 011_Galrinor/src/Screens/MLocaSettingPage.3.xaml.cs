/*
 * Backs a settings screen for the MLoca GPS locator, with an on/off switch and a picker of
 * interval timers. Each property writes its value to Data.Local.Settings as soon as it is set and
 * then pauses or restarts the CrossMLoca GPS listener to match. A menu command routes keys onto
 * these same properties.
 */
using Microsoft.Maui.Controls;
using Plugin.MLoca;
using System.Linq;
using Galrinor.Shared;
using Data = Galrinor.Shared.Data;
using Resx = Galrinor.Shared.Resx;

namespace Galrinor.Screens
{
    public class MLocaSettingPageViewModel : ViewModelBase
    {
        private IntervalTimerViewModel _selectedIntervalTimer;
        private bool _gpsLocatorEnable;

        public MLocaSettingPageViewModel()
        {
            // This goes through the setter, so construction writes the stored flag back to
            // settings and pauses or restarts GPS to match it.
            GpsLocatorEnable = Data.Local.Settings.GpsLocatorEnabled;

            SelectedIntervalTimers = new System.Collections.Generic.List<IntervalTimerViewModel>();
            // No Minutes member has the value 0, but the cast still holds 0, which is the value
            // the Off entry stores and matches.
            SelectedIntervalTimers.Add(new IntervalTimerViewModel() { Minute = 0, Name = Resx.AppResources.MLocaSetting_IntervalTimerOff });
            // The stored value is the enum's number, not the minute count in the label: the
            // 1-minute entry stores 60 and the 3-minute entry stores 180.
            SelectedIntervalTimers.Add(new IntervalTimerViewModel() { Minute = IntervalTimerViewModel.Minutes.Minutes1, Name = string.Format(Resx.AppResources.MLocaSetting_IntervalTimer, 1) });
            SelectedIntervalTimers.Add(new IntervalTimerViewModel() { Minute = IntervalTimerViewModel.Minutes.Minutes3, Name = string.Format(Resx.AppResources.MLocaSetting_IntervalTimer, 3) });
            SelectedIntervalTimers.Add(new IntervalTimerViewModel() { Minute = IntervalTimerViewModel.Minutes.Minutes10, Name = string.Format(Resx.AppResources.MLocaSetting_IntervalTimer, 10) });

            // Assigns the field and bypasses the setter, so no setting is written and GPS is not
            // restarted. A stored value that is not in the list, such as 300 from Minutes5, leaves
            // the selection null.
            _selectedIntervalTimer = SelectedIntervalTimers.FirstOrDefault(p => (int)p.Minute == Data.Local.Settings.IntervalModeTimer);
            OnPropertyChanged("SelectedIntervalTimer");

            MenuCommand = new Command(MenuAction);
        }

        public string NavigationBarTitle => Resx.AppResources.MLocaSettingPage_Title;

        public bool GpsLocatorEnable
        {
            get => _gpsLocatorEnable;
            set
            {
                _gpsLocatorEnable = value;
                Data.Local.Settings.GpsLocatorEnabled = value;
                if (!_gpsLocatorEnable && CrossMLoca.Current != null && CrossMLoca.Current.IsGpsListening())
                {
                    CrossMLoca.Current.PauseGps();
                }
                if (_gpsLocatorEnable && CrossMLoca.Current != null && !CrossMLoca.Current.IsGpsListening())
                {
                    CrossMLoca.Current.RestartGps();
                }
                OnPropertyChanged("GpsLocatorEnable");
            }
        }

        public System.Collections.Generic.List<IntervalTimerViewModel> SelectedIntervalTimers { get; private set; }

        public IntervalTimerViewModel SelectedIntervalTimer
        {
            get => _selectedIntervalTimer;
            set
            {
                // A null that arrives while something is selected is ignored and the setting stays
                // unchanged. Null is accepted only when nothing was selected, and then 0 (the Off
                // value) is stored.
                if (_selectedIntervalTimer != null && value == null)
                {
                    return;
                }
                if (value == null)
                {
                    _selectedIntervalTimer = null;
                    Data.Local.Settings.IntervalModeTimer = 0;
                }
                else
                {
                    _selectedIntervalTimer = value;
                    Data.Local.Settings.IntervalModeTimer = (int)value.Minute;
                }
                // Pausing and restarting happens after every selection change, but only while the
                // listener is running and enabled. A stopped or disabled locator is left alone.
                if (CrossMLoca.Current != null && CrossMLoca.Current.IsGpsListening() && _gpsLocatorEnable)
                {
                    CrossMLoca.Current.PauseGps();
                    CrossMLoca.Current.RestartGps();
                }
                OnPropertyChanged("SelectedIntervalTimer");
            }
        }

        public Picker PkrIntervalTimer { get; set; }

        public System.Windows.Input.ICommand MenuCommand { get; set; }

        /// <summary>
        /// Key "1" toggles the locator through its setter. Key "2" needs PkrIntervalTimer to have
        /// been assigned, or Focus throws. Other keys do nothing.
        /// </summary>
        public void MenuAction(object key)
        {
            switch (key.ToString())
            {
                case "1":
                    GpsLocatorEnable = !GpsLocatorEnable;
                    break;
                case "2":
                    PkrIntervalTimer.Focus();
                    break;
            }
        }
    }

    public class IntervalTimerViewModel : ViewModelBase
    {
        public enum Minutes
        {
            Minutes1 = 60,
            Minutes3 = 180,
            Minutes5 = 300,
            Minutes10 = 600,
            Minutes30 = 1800,
            Minutes60 = 3600
        }

        public Minutes Minute { get; set; }

        public string Name { get; set; }
    }
}
