/*
 * Backs the emergency settings screen. Its properties mirror three persisted values in Settings:
 * they are read at construction, and each change is written straight back before the change
 * notification is raised. The ringing timer is chosen from a fixed list of four
 * RingingTimerViewModel options, matched to the stored number through the enum's integer value.
 * MenuAction maps menu keys to toggling either flag or focusing the picker, which must first be
 * assigned to PkrRingingTimer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Microsoft.Maui.Controls;
using Command = Microsoft.Maui.Controls.Command;

namespace Galrinor.Screens
{
    public class EmergencySettingPageViewModel : ViewModelBase
    {
        private RingingTimerViewModel _selectedRingingTimer;
        private bool _emergencyIconEnable;
        private bool _emergencySoundEnable;

        public EmergencySettingPageViewModel()
        {
            // Assigning through the properties rather than the fields also writes the loaded value
            // back to Settings and raises change notifications.
            EmergencyIconEnable = global::Galrinor.Shared.Data.Local.Settings.EmergencyIconEnable;
            EmergencySoundEnable = global::Galrinor.Shared.Data.Local.Settings.EmergencySoundEnable;

            // The order in which options are added here is the list order exposed to the view.
            SelectedRingingTimers = new List<RingingTimerViewModel>();

            SelectedRingingTimers.Add(new RingingTimerViewModel()
            {
                Minute = RingingTimerViewModel.Minutes.Minute5,
                Name = string.Format("{0} {1}", 5, AppResources.EmergencySetting_TimerMinuteUnit)
            });

            SelectedRingingTimers.Add(new RingingTimerViewModel()
            {
                Minute = RingingTimerViewModel.Minutes.Minute30,
                Name = string.Format("{0} {1}", 30, AppResources.EmergencySetting_TimerMinuteUnit)
            });

            SelectedRingingTimers.Add(new RingingTimerViewModel()
            {
                Minute = RingingTimerViewModel.Minutes.Minute60,
                Name = string.Format("{0} {1}", 60, AppResources.EmergencySetting_TimerMinuteUnit)
            });

            // The unlimited option's label has no number, only the localized unlimited text.
            SelectedRingingTimers.Add(new RingingTimerViewModel()
            {
                Minute = RingingTimerViewModel.Minutes.Umlimited,
                Name = string.Format("{0}", AppResources.EmergencySetting_TimerMinuteUnlimited)
            });

            // Matches the stored integer against each enum value, e.g. a stored 30 selects the
            // Minute30 entry; a stored value other than 5, 30, 60 or 999 leaves the selection
            // null. The field is set directly, so the setter's write-back is skipped here.
            _selectedRingingTimer = SelectedRingingTimers.FirstOrDefault(p => (int)p.Minute == global::Galrinor.Shared.Data.Local.Settings.EmergencyRingingTimer);
            OnPropertyChanged("SelectedRingingTimer");

            MenuCommand = new Command(MenuAction);
        }

        public string NavigationBarTitle
        {
            get { return AppResources.EmergencySettingPage_Title; }
        }

        public List<RingingTimerViewModel> SelectedRingingTimers { get; private set; }

        public RingingTimerViewModel SelectedRingingTimer
        {
            get
            {
                return _selectedRingingTimer;
            }
            set
            {
                // A null arriving after a choice exists is ignored, so clearing the selection
                // cannot overwrite the stored timer.
                if (_selectedRingingTimer != null && value == null) return;

                // Null is accepted only while nothing is selected, and then the stored timer falls
                // back to 5.
                if (value == null)
                {
                    _selectedRingingTimer = value;
                    global::Galrinor.Shared.Data.Local.Settings.EmergencyRingingTimer = 5;
                }
                else
                {
                    _selectedRingingTimer = value;
                    // The enum value is the number stored: Minute60 saves 60, Umlimited saves 999.
                    global::Galrinor.Shared.Data.Local.Settings.EmergencyRingingTimer = (int)value.Minute;
                }

                OnPropertyChanged("SelectedRingingTimer");
            }
        }

        /// <summary>
        /// Must be assigned before MenuAction receives key 3, which focuses it.
        /// </summary>
        public Picker PkrRingingTimer { get; set; }

        public bool EmergencyIconEnable
        {
            get { return _emergencyIconEnable; }
            set
            {
                _emergencyIconEnable = value;
                global::Galrinor.Shared.Data.Local.Settings.EmergencyIconEnable = value;
                OnPropertyChanged("EmergencyIconEnable");
            }
        }

        public bool EmergencySoundEnable
        {
            get { return _emergencySoundEnable; }
            set
            {
                _emergencySoundEnable = value;
                global::Galrinor.Shared.Data.Local.Settings.EmergencySoundEnable = value;
                OnPropertyChanged("EmergencySoundEnable");
            }
        }

        public ICommand MenuCommand { get; set; }

        /// <summary>
        /// Keys are compared by their string form, so the string "1" and the integer 1 both match;
        /// any other key does nothing.
        /// </summary>
        public void MenuAction(object key)
        {
            switch (key.ToString())
            {
                case "1":
                    {
                        EmergencyIconEnable = !EmergencyIconEnable;
                    }
                    break;
                case "2":
                    {
                        EmergencySoundEnable = !EmergencySoundEnable;
                    }
                    break;
                case "3":
                    {
                        PkrRingingTimer.Focus();
                    }
                    break;
            }
        }
    }

    public class RingingTimerViewModel : ViewModelBase
    {
        /// <summary>
        /// Each member's value is also the integer kept in Settings.EmergencyRingingTimer and used
        /// to find the selected option.
        /// </summary>
        public enum Minutes
        {
            Minute5 = 5,
            Minute30 = 30,
            Minute60 = 60,

            Umlimited = 999

        }

        public RingingTimerViewModel.Minutes Minute { get; set; }

        public string Name { get; set; }
    }
}
