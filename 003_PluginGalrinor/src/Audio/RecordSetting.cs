/*
 * Holds recording settings: gains and audio sources split by whether a headset is plugged in and
 * by a ForIP variant, with every source defaulting to VoiceCommunication and every gain to 0, plus
 * switches for the built-in mic, gain control, noise suppression, echo cancellation and automatic
 * gain control.
 */
using Android.Media;

namespace Plugin.Galrinor.Audio
{
	public class RecordSetting
	{
		public int GainmB { get; set; }
		public int HeadsetPluggedInGainmB { get; set; }
		public int GainmBForIP { get; set; }
		public int HeadsetPluggedInGainmBForIP { get; set; } = 0;
		public AudioSource AudioSource { get; set; } = AudioSource.VoiceCommunication;
		public AudioSource AudioSourceInHeadset { get; set; } = AudioSource.VoiceCommunication;
		public AudioSource AudioSourceForIP { get; set; } = AudioSource.VoiceCommunication;
		public AudioSource AudioSourceInHeadsetForIP { get; set; } = AudioSource.VoiceCommunication;
		public bool AlwaysBuiltinMicEnabled { get; set; }
		public bool McGainControl { get; set; }
		public bool McGainControlSimple { get; set; } = true;
		public bool NoiseSupression { get; set; }
		public bool AcousticEchoCanceler { get; set; }
		public bool AutomaticGainControl { get; set; }
	}
}
