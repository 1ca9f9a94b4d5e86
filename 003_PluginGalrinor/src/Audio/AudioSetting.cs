/*
 * Holds the audio configuration: audio-manager modes for the normal, headset and Bluetooth SCO
 * cases, a remote-submix predicate, and nested settings for recording, playback, sounds and
 * vibration.
 */
using System;
using Android.Media;

namespace Plugin.Galrinor.Audio
{
	public class AudioSetting
	{
		//InCommunicationことAAudioで再生する場合にModeInCommunication（Api29で使用するMode）をいじることはないと思う。
		public Mode ModeInCommunication { get; set; } = Mode.InCommunication;
		public Mode ModeInCommunicationInHeadset { get; set; } = Mode.InCommunication;
		public Mode ModeInCommunicationInBluetoothSco { get; set; } = Mode.InCommunication;
		public Func<bool> FuncUseRemoteSubmix { get; set; } = () => { return false; };

		/// <summary>
		/// Creates every nested settings object, so a new instance has no null sections.
		/// </summary>
		public AudioSetting()
		{
			Record = new RecordSetting();
			Play = new PlaySetting();
			Sound = new SoundSetting();
			Vibration = new VibrationSetting();
		}
		public RecordSetting Record { get; set; }
		public PlaySetting Play { get; set; }
		public SoundSetting Sound { get; set; }
		public VibrationSetting Vibration { get; set; }
	}
}
