/*
 * Holds one chat-page toggle: the value is read from Settings at construction, and every later
 * change is written back to Settings and announced to bindings. The menu command toggles it when
 * given key "1".
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Screens
{
	public class ChatSettingPageViewModel : ViewModelBase
	{
		private bool _videoDurationEnabled;

		public ChatSettingPageViewModel()
		{
            // Goes through the property setter, so the loaded value is also written straight back
            // to Settings and raises a change notification.
            VideoDurationEnabled = Settings.VideoDurationEnabled;

            MenuCommand = new Command(MenuAction);
        }

		public string NavigationBarTitle
		{
			get => Galrinor.Shared.Resx.AppResources.ChatSettingPage_Title;
		}

		public bool VideoDurationEnabled {
			get => _videoDurationEnabled;
			// There is no equality check, so any assignment, even of the current value, persists
			// and notifies.
			set {
				_videoDurationEnabled = value;
                Settings.VideoDurationEnabled = value;
				OnPropertyChanged(nameof(VideoDurationEnabled));
			}
		}

		public ICommand MenuCommand { get; set; }

		public void MenuAction(object key)
		{
			switch (key.ToString())
			{
				// Only key "1" does anything. Any other key's string form falls through with no
				// effect.
				case "1":
                    VideoDurationEnabled = !VideoDurationEnabled;
					break;
			}
		}
	}
}
