/*
 * Builds the choice lists for the advanced audio page from two enums and writes the user's picks
 * straight back to Settings. The constructor fills each list with one view model per enum value,
 * preselects the entry whose value equals the stored integer setting, and wires MenuCommand. Each
 * selected-item setter stores the new value, broadcasts a change message and raises its property
 * change. MenuAction moves focus to one of the two pickers, which must be assigned before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Microsoft.Maui.Controls;


namespace Galrinor.Screens
{
    public class AdvancedAudioSettingPageViewModel : ViewModelBase
    {
        public AdvancedAudioSettingPageViewModel()
        {
            this.NoiseSupressions = new List<AdvancedNoiseSupressionViewModel>();
            // Enum.GetValues sorts by unsigned magnitude, so int.MinValue (0x80000000) sorts after
            // 0 and 1, and the list order is False, True, NotSet.
            foreach (AdvancedNoiseSupressionViewModel.NoiseSupressions element in Enum.GetValues(typeof(AdvancedNoiseSupressionViewModel.NoiseSupressions)))
            {
                NoiseSupressions.Add(new AdvancedNoiseSupressionViewModel() { NoiseSupression = element });
            }
            // Assigns the field rather than the property, so the startup selection is not written
            // back to Settings or broadcast; if the stored integer matches no enum value, the
            // selection stays null.
            this._selectedNoiseSupression = NoiseSupressions.FirstOrDefault(p => (int)p.NoiseSupression == Settings.NoiseSupression);
            this.OnPropertyChanged("SelectedNoiseSupression");

            this.AudioSourcesForIP = new List<AdvancedAudioSourceViewModel>();
            // By the same unsigned ordering, this list reads VoiceRecognition (6),
            // VoiceCommunication (7), then NotSet.
            foreach (AdvancedAudioSourceViewModel.AudioSources element in Enum.GetValues(typeof(AdvancedAudioSourceViewModel.AudioSources)))
            {
                AudioSourcesForIP.Add(new AdvancedAudioSourceViewModel() { AudioSource = element });
            }
            this._selectedAudioSourceForIP = AudioSourcesForIP.FirstOrDefault(p => (int)p.AudioSource == Settings.AudioSourceForIP);
            this.OnPropertyChanged("SelectedAudioSourceForIP");

            MenuCommand = new Command(MenuAction);
        }

        public string NavigationBarTitle
        {
            get
            {
                return AppResources.AudioSettingPage_Title;
            }
        }

        public List<AdvancedAudioSourceViewModel> AudioSourcesForIP { get; private set; }

        private AdvancedAudioSourceViewModel _selectedAudioSourceForIP;

        public AdvancedAudioSourceViewModel SelectedAudioSourceForIP
        {
            get { return _selectedAudioSourceForIP; }
            set
            {
                _selectedAudioSourceForIP = value;
                // The setting is saved as the enum's integer, for example VoiceCommunication
                // stores 7, which is the form the constructor compares against.
                Settings.AudioSourceForIP = (int)value.AudioSource;
                MessagingCenter.Send("AdvancedAudioSetting", "AudioSourceForIPChanged");
                this.OnPropertyChanged("SelectedAudioSourceForIP");
            }
        }

        public Picker PkrAudioSourceForIP { get; set; }

        public List<AdvancedNoiseSupressionViewModel> NoiseSupressions { get; private set; }

        private AdvancedNoiseSupressionViewModel _selectedNoiseSupression;

        public AdvancedNoiseSupressionViewModel SelectedNoiseSupression
        {
            get { return _selectedNoiseSupression; }
            set
            {
                _selectedNoiseSupression = value;
                Settings.NoiseSupression = (int)value.NoiseSupression;
                MessagingCenter.Send("AdvancedAudioSetting", "NoiseSupressionChanged");
                this.OnPropertyChanged("SelectedNoiseSupression");
            }
        }

        public Picker PkrNoiseSupression { get; set; }

        public ICommand MenuCommand { get; set; }
        public void MenuAction(object key)
        {
            // Key "1" focuses the noise suppression picker and "2" the audio source picker; any
            // other key does nothing.
            switch (key.ToString())
            {
                case "1":
                    this.PkrNoiseSupression.Focus();
                    break;
                case "2":
                    this.PkrAudioSourceForIP.Focus();
                    break;
            }
        }
    }
}
