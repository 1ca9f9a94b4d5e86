/*
 * Holds settings for played sounds: gains for the normal and speakerphone-on cases, audio
 * attributes defaulting to music, a warmup flag and a call-start switch; the gain arrays and
 * SoundFiles start null.
 */
using Android.Media;
using Stream = Android.Media.Stream;

namespace Plugin.Galrinor.Audio
{
	public class SoundSetting
	{
		public int GainmB { get; set; }
		public int SpeakerPhoneOnGainmB { get; set; }
		public AudioContentType ContentType { get; set; } = AudioContentType.Music;
		public AudioUsageKind Usage { get; set; } = AudioUsageKind.Media;
		public Stream Stream { get; set; } = Stream.Music;
		public bool WarmupEnabled { get; set; } = true;
		public bool EnableCallStartSound { get; set; } = false;
		public int[] GainmBs { get; set; } = null;
		public int[] SpeakerPhoneOnGainmBs { get; set; } = null;
		public SoundFile[] SoundFiles { get; set; } = null;
	}
}
