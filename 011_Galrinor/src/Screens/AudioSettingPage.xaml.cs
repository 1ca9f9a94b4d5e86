using Galrinor.Shared;

namespace Galrinor.Screens
{
    /// <summary>
    /// The volumes, the built-in speaker and the IP call's audio source (AudioSettingPageViewModel).
    /// </summary>
    public partial class AudioSettingPage : ContentPageBase, IFocusController
    {
        public AudioSettingPage()
        {
            this.InitializeComponent();

            this.BindingContext = new AudioSettingPageViewModel();
            // The view model opens the picker from its menu key.
            this.ViewModel.PkrAudioSourceForIP = this.pkrAudioSourceForIP;
            this.pkrAudioSourceForIP.Unfocused += (sender, e) => this.btnAudioSourceForIP.Focus();
        }

        public AudioSettingPageViewModel ViewModel => this.BindingContext as AudioSettingPageViewModel;

        public View[] GetFocasables()
        {
            return new View[] { this.stpPlayVolume, this.stpRecordVolume, this.stpRecordVolumeOnHeadset, this.stpRecordVolumeForIP, this.stpRecordVolumeOnHeadsetForIP, this.stpSoundVolume, this.btnBuiltinSpeaker, this.btnAudioSourceForIP };
        }
    }
}
