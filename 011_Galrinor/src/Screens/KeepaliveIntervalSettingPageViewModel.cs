using System.Windows.Input;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Screens
{
    /// <summary>
    /// The session server's keepalive interval (minutes, developer menu); Apply stores it for
    /// the next setup of the user agent.
    /// </summary>
    public class KeepaliveIntervalSettingPageViewModel : ViewModelBase
    {
        public KeepaliveIntervalSettingPageViewModel()
        {
            keepaliveInterval = Settings.SessionServerKeepaliveInterval;
            ApplyCommand = new Command(() => Settings.SessionServerKeepaliveInterval = keepaliveInterval);
        }

        public int keepaliveInterval { get; set; }

        public ICommand ApplyCommand { get; }
    }
}
