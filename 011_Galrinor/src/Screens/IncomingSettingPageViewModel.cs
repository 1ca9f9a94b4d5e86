/*
 * A view model for the incoming-call settings screen that mirrors three boolean preferences from
 * Settings as bindable properties. Each setter writes the new value back to Settings and raises a
 * change notification. The vibration setter also passes the value to the user agent's vibration
 * effect. MenuCommand sends menu keys "1" to "3" to MenuAction, which flips the matching property
 * through these same setters, so each toggle is stored as soon as it happens.
 */
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using static Galrinor.Shared.Global;
using Microsoft.Maui.Controls;
using Galrinor.Shared.Resx;

namespace Galrinor.Screens
{
    public class IncomingSettingPageViewModel : ViewModelBase
    {
        #region Constructors


        public IncomingSettingPageViewModel()
        {
            // Because these go through the setters rather than the fields, building the view model
            // also writes the loaded values back to Settings and sets the stored vibration flag on
            // the vibration effect.
            NotBringToFrontAppAtIncoming = Settings.NotBringToFrontAppAtIncoming;
            IncomingVibrationEnabled = Settings.IncommingVibrationEnable;
            NotScreenOnAtIncoming = Settings.NotScreenOnAtIncoming;

            MenuCommand = new Command(MenuAction);
        }
        #endregion

        #region Binding Properties
        public string NavigationBarTitle
        {
            get { return AppResources.IncomingSettingPage_Title; }
        }


        private bool _notBringToFrontAppAtIncoming;
        public bool NotBringToFrontAppAtIncoming
        {
            get { return _notBringToFrontAppAtIncoming; }
            set
            {
                _notBringToFrontAppAtIncoming = value;
                Settings.NotBringToFrontAppAtIncoming = value;
                OnPropertyChanged();
            }
        }

        private bool _incomingVibrationEnabled;
        public bool IncomingVibrationEnabled
        {
            get { return _incomingVibrationEnabled; }
            set
            {
                // Besides persisting the flag, this sets it on the user agent's vibration effect
                // object.
                var v = UserAgent.AudioEffect.Vibration;
                v.EnableIncommingCallVibration = value;
                _incomingVibrationEnabled = value;
                Settings.IncommingVibrationEnable = value;
                OnPropertyChanged();
            }


        }

        private bool _notScreenOnAtIncoming;
        public bool NotScreenOnAtIncoming
        {
            get { return _notScreenOnAtIncoming; }
            set
            {
                _notScreenOnAtIncoming = value;
                Settings.NotScreenOnAtIncoming = value;
                OnPropertyChanged();
            }
        }

        public ICommand MenuCommand { get; set; }
        #endregion

        #region Methods

        public void MenuAction(object key)
        {
            // Any key other than "1", "2" or "3" does nothing, and a null key throws on ToString.
            switch (key.ToString())
            {
                case "1":
                    NotBringToFrontAppAtIncoming = !NotBringToFrontAppAtIncoming;
                    break;
                case "2":
                    IncomingVibrationEnabled = !IncomingVibrationEnabled;
                    break;
                case "3":
                    NotScreenOnAtIncoming = !NotScreenOnAtIncoming;
                    break;
            }
        }
        #endregion
    }
}
