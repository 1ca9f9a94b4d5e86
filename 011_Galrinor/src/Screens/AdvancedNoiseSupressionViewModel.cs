/*
 * Wraps enum values as list items for the audio settings pickers, each exposing a display Name.
 * Both enums use int.MinValue for NotSet, keeping it apart from the real values 0, 1, 6 and 7.
 */
using Galrinor.Shared;


namespace Galrinor.Screens
{
    public class AdvancedNoiseSupressionViewModel :ViewModelBase
    {
        public enum NoiseSupressions
        {
            NotSet = int.MinValue,
            False = 0,
            True = 1,
        }

        public NoiseSupressions NoiseSupression { get; set; }

        public string Name
        {
            // Shows the raw enum name, so the entries read NotSet, False and True.
            get { return this.NoiseSupression.ToString(); }
        }
    }

    public class AdvancedAudioSourceViewModel : ViewModelBase
    {
        public enum AudioSources
        {
            NotSet = int.MinValue,
            VoiceRecognition = 6,
            VoiceCommunication = 7,
        }

        public AudioSources AudioSource { get; set; }

        public string Name
        {
            get {
                // The three named values map to localized resource strings.
                switch(this.AudioSource)
                {
                    case AudioSources.NotSet:
                        return Galrinor.Shared.Resx.AppResources.AudioSources_NotSet;
                    case AudioSources.VoiceCommunication:
                        return Galrinor.Shared.Resx.AppResources.AudioSources_VoiceCommunication;
                    case AudioSources.VoiceRecognition:
                        return Galrinor.Shared.Resx.AppResources.AudioSources_VoiceRecognition;
                    // Values cast from integers with no named member, such as 5, fall back to
                    // their numeric text.
                    default:
                        return this.AudioSource.ToString();
                }
            }
        }
    }
}
