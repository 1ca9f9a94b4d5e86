using Android.Media;

namespace Plugin.Galrinor.Audio
{
	/// <summary>
	/// An effect sound of the app package and the PCM format it is played in. An ignored file is
	/// not played at all.
	/// </summary>
	public class SoundFile
	{
		public string Filename { get; set; }
		public ChannelOut Channel { get; set; }
		public Encoding Encoding { get; set; }
		public int SampleRate { get; set; }
		public bool Ignore { get; set; }
	}
}
