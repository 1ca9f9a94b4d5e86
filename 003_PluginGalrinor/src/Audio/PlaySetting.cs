/*
 * Holds playback settings: audio attributes defaulting to music content, media usage and the music
 * stream, a warmup flag, volume tables and equalizer settings for speaker, headset and earpiece,
 * three EQ bands, noise reduction and several switches.
 */
using Android.Media;
using Stream = Android.Media.Stream;

namespace Plugin.Galrinor.Audio
{
	public class PlaySetting
	{
		public int GainmB { get; set; }
		public AudioContentType ContentType { get; set; } = AudioContentType.Music;
		public AudioUsageKind Usage { get; set; } = AudioUsageKind.Media;
		public Stream Stream { get; set; } = Stream.Music;
		public bool WarmupEnabled { get; set; } = true;
		/// <summary>
		/// Starts null, like the equalizer, EQ and noise-reduction properties below, because
		/// nothing here creates them.
		/// </summary>
		public VolumeTable SpeakerVolume { get; set; }
		public VolumeTable HeadsetVolume { get; set; }
		public VolumeTable EarpieceVolume { get; set; }
		public PlatformEqualizerSetting PlatformSpeakerEqualizer { get; set; }
		public PlatformEqualizerSetting PlatformHeadsetEqualizer { get; set; }
		public PlatformEqualizerSetting PlatformEarpieceEqualizer { get; set; }
		public EqSetting LowShelf { get; set; }
		public EqSetting HighShelf { get; set; }
		public EqSetting PeakingEq { get; set; }
		public NoiseReductionSetting NoiseReduction { get; set; }
		public bool AlwaysBuiltinSpeakerEnabled { get; set; }
		public bool McGainControl { get; set; }
		public bool McPlayEqualizer { get; set; } = true;
		public bool McPlayEqualizerFilter { get; set; } = true;
		public bool McGainControlSimple { get; set; } = true;
	}
}
