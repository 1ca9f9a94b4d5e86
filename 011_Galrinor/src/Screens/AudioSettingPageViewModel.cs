/*
 * Presents the device's audio gain settings as small UI integers and maps each one to the shared
 * user agent's audio effects and to persisted settings. The constructor reads the current effect
 * gains and the device defaults and derives each starting value as an offset in steps of 100 gain
 * units, so 0 means the device default. Each volume setter reverses that mapping: it updates the
 * live effect gain at once and stores only the offset in Settings. The view model also keeps the
 * always-built-in-speaker flag and the audio source for IP in step with Settings. It routes menu
 * keys to toggling that flag or focusing the source picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Plugin.Galrinor;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Resx;

namespace Galrinor.Screens
{
    public class AudioSettingPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Volume fields hold offsets from the device default in steps of 100 gain units; integer
        /// division truncates, so a difference of 350 becomes 3.
        /// </summary>
        private int _playVolume;
        private int _recordVolume;
        private int _recordVolumeOnHeadset;
        /// <summary>
        /// Unlike the others, this is shifted by SoundMaxVolumeForUI, so 30 means the device
        /// default; it is only derived when the device is handy and otherwise stays 0.
        /// </summary>
        private int _soundVolumeForUI;
        private int _recordVolumeForIP;
        private int _recordVolumeOnHeadsetForIP;

        private AdvancedAudioSourceViewModel _selectedAudioSourceForIP;

        private bool _builtinSpeakerEnable;

        public List<AdvancedAudioSourceViewModel> AudioSourcesForIP { get; private set; }

        public AdvancedAudioSourceViewModel SelectedAudioSourceForIP
        {
            get => _selectedAudioSourceForIP;
            set
            {
                // Once a source is selected, a null value cannot clear it; null is stored only
                // when nothing was selected yet.
                if (_selectedAudioSourceForIP != null && value == null)
                {
                    //Requesting null value when setting has single value. Ignore
                    return;
                }
                if (value == null)
                {
                    _selectedAudioSourceForIP = null;
                    // int.MinValue is persisted as the no-source marker, so the constructor's
                    // lookup finds no matching entry for it.
                    Settings.AudioSourceForIP = int.MinValue;
                }
                else
                {
                    _selectedAudioSourceForIP = value;
                    Settings.AudioSourceForIP = (int)value.AudioSource;
                }
                // The change message is sent on every accepted assignment, even when the same
                // source is set again.
                MessagingCenter.Send("AdvancedAudioSetting", "AudioSourceForIPChanged");
                OnPropertyChanged();
            }
        }

        public Picker PkrAudioSourceForIP { get; set; }

        public bool BuiltinSpeakerEnable
        {
            get => _builtinSpeakerEnable;
            set
            {
                _builtinSpeakerEnable = value;
                // The live play effect changes immediately as well as the stored flag, so the
                // speaker choice applies without a restart.
                var effect = Global.UserAgent.AudioEffect.Play;
                effect.AlwaysBuiltinSpeakerEnabled = _builtinSpeakerEnable;
                Settings.AlwaysBuiltinSpeaker = _builtinSpeakerEnable;
                OnPropertyChanged();
            }
        }

        public ICommand MenuCommand { get; set; }

        public void MenuAction(object key)
        {
            // Keys are compared as strings, so both the number 1 and "1" match; unknown keys do
            // nothing.
            switch (key.ToString())
            {
                case "1":
                    BuiltinSpeakerEnable = !BuiltinSpeakerEnable;
                    break;
                case "2":
                    // PkrAudioSourceForIP must be assigned by the page before this key arrives.
                    PkrAudioSourceForIP.Focus();
                    break;
            }
        }

        public AudioSettingPageViewModel()
        {
            // Going through the property pushes the stored flag onto the live effect and raises a
            // change notification.
            BuiltinSpeakerEnable = Settings.AlwaysBuiltinSpeaker;
            IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
            var playEffect = Global.UserAgent.AudioEffect.Play;
            // Example: current gain 1200 and default 900 give (1200 - 900) / 100 = 3.
            _playVolume = (playEffect.GainmB - deviceInfo.DefaultPlayEffect.GainmB) / 100;
            var recordEffect = Global.UserAgent.AudioEffect.Record;
            _recordVolume = (recordEffect.GainmB - deviceInfo.DefaultRecordEffect.GainmB) / 100;
            _recordVolumeOnHeadset = (recordEffect.HeadsetPluggedInGainmB - deviceInfo.DefaultRecordEffect.HeadsetPluggedInGainmB) / 100;
            _recordVolumeForIP = (recordEffect.GainmBForIP - deviceInfo.DefaultRecordEffect.GainmBForIP) / 100;
            _recordVolumeOnHeadsetForIP = (recordEffect.HeadsetPluggedInGainmBForIP - deviceInfo.DefaultRecordEffect.HeadsetPluggedInGainmBForIP) / 100;
            if (deviceInfo.IsHandy)
            {
                var soundEffect = Global.UserAgent.AudioEffect.Sound;
                // Example: a sound gain 600 below the default gives 30 + (-600 / 100) = 24.
                _soundVolumeForUI = SoundMaxVolumeForUI + (soundEffect.GainmB - deviceInfo.DefaultSoundEffect.GainmB) / 100;
            }
            AudioSourcesForIP = new List<AdvancedAudioSourceViewModel>();
            // Builds one entry for each value of the AudioSources enum for the picker.
            foreach (AdvancedAudioSourceViewModel.AudioSources audioSource in Enum.GetValues(typeof(AdvancedAudioSourceViewModel.AudioSources)))
            {
                AudioSourcesForIP.Add(new AdvancedAudioSourceViewModel()
                {
                    AudioSource = audioSource
                });
            }

            // Assigns the field directly, so startup neither persists a value nor sends the change
            // message; the result is null when no enum value matches the stored one.
            _selectedAudioSourceForIP = AudioSourcesForIP.FirstOrDefault(p => (int)p.AudioSource == Settings.AudioSourceForIP);
            OnPropertyChanged(nameof(SelectedAudioSourceForIP));

            MenuCommand = new Command(MenuAction);
        }

        /// <summary>
        /// Top of the UI sound scale and the point that maps to the device's default sound gain.
        /// </summary>
        public int SoundMaxVolumeForUI { get => 30; }

        public string NavigationBarTitle { get => AppResources.AudioSettingPage_Title; }

        public int PlayVolume
        {
            get { return _playVolume; }
            set
            {
                // Skipping equal values avoids redundant effect writes, settings saves and
                // notifications.
                if (_playVolume == value) { return; }
                _playVolume = value;
                IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
                var effect = Global.UserAgent.AudioEffect.Play;
                // Example: value 3 with a default of -200 sets the effect gain to 100, while
                // Settings stores only the offset 300.
                effect.GainmB = value * 100 + deviceInfo.DefaultPlayEffect.GainmB;
                Settings.PlayGainmb = value * 100;
                OnPropertyChanged();
            }
        }

        public int RecordVolume
        {
            get { return _recordVolume; }
            set
            {
                if (_recordVolume == value) { return; }
                _recordVolume = value;
                IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
                var effect = Global.UserAgent.AudioEffect.Record;
                effect.GainmB = value * 100 + deviceInfo.DefaultRecordEffect.GainmB;
                Settings.RecordGainmb = value * 100;
                OnPropertyChanged();
            }
        }

        public int RecordVolumeOnHeadset
        {
            get { return _recordVolumeOnHeadset; }
            set
            {
                if (_recordVolumeOnHeadset == value) { return; }
                _recordVolumeOnHeadset = value;
                IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
                var effect = Global.UserAgent.AudioEffect.Record;
                // The headset gain is offset against the headset default, not the plain record
                // default.
                effect.HeadsetPluggedInGainmB = value * 100 + deviceInfo.DefaultRecordEffect.HeadsetPluggedInGainmB;
                Settings.HeadsetPluggedInGainmB = value * 100;
                OnPropertyChanged();
            }
        }

        public int RecordVolumeForIP
        {
            get { return _recordVolumeForIP; }
            set
            {
                if (_recordVolumeForIP == value) { return; }
                _recordVolumeForIP = value;
                IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
                var effect = Global.UserAgent.AudioEffect.Record;
                // Same mapping as RecordVolume, applied to the separate gain used for IP.
                effect.GainmBForIP = value * 100 + deviceInfo.DefaultRecordEffect.GainmBForIP;
                Settings.RecordGainmbForIP = value * 100;
                OnPropertyChanged();
            }
        }

        public int RecordVolumeOnHeadsetForIP
        {
            get { return _recordVolumeOnHeadsetForIP; }
            set
            {
                if (_recordVolumeOnHeadsetForIP == value) { return; }
                _recordVolumeOnHeadsetForIP = value;
                IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
                var effect = Global.UserAgent.AudioEffect.Record;
                // Combines the headset and IP variants, each measured against its own default.
                effect.HeadsetPluggedInGainmBForIP = value * 100 + deviceInfo.DefaultRecordEffect.HeadsetPluggedInGainmBForIP;
                Settings.HeadsetPluggedInGainmBForIP = value * 100;
                OnPropertyChanged();
            }
        }

        public int SoundVolume
        {
            get { return _soundVolumeForUI; }
            set
            {
                if (_soundVolumeForUI == value) { return; }
                _soundVolumeForUI = value;
                IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
                var effect = Global.UserAgent.AudioEffect.Sound;
                // Example: value 24 gives (24 - 30) * 100 = -600, which is below the default; the
                // maximum of 30 gives 0.
                int settingValue = (value - SoundMaxVolumeForUI) * 100;
                effect.GainmB = settingValue + deviceInfo.DefaultSoundEffect.GainmB;
                // The same offset is applied to the speakerphone gain against that gain's own
                // default, so both gains move together.
                effect.SpeakerPhoneOnGainmB = settingValue + deviceInfo.DefaultSoundEffect.SpeakerPhoneOnGainmB;
                Settings.SoundGainmb = settingValue;
                OnPropertyChanged();
            }
        }
    }
}
