// Stand-in for the audio routing of Android.Media on the Android host: a handset with its built-in
// earpiece and speaker and nothing plugged in. AudioManager keeps the mode, ringer mode, routing
// flags and stream volumes a caller sets; no sound is played.
namespace Android.Media
{
	public enum Mode { Normal = 0, InCommunication = 3 }

	public enum RingerMode { Silent = 0, Vibrate = 1, Normal = 2 }

	public enum Stream { VoiceCall = 0, Ring = 2, Music = 3 }

	public enum AudioContentType { Music = 2 }

	public enum AudioUsageKind { Media = 1, Notification = 5 }

	public enum AudioSource { Mic = 1, VoiceRecognition = 6, VoiceCommunication = 7 }

	public enum ChannelOut { Mono = 4, Stereo = 12 }

	public enum Adjust { Lower = -1, Raise = 1 }

	public enum ScoState { Disconnected = 0 }

	[Flags]
	public enum VolumeNotificationFlags { ShowUi = 1, PlaySound = 4 }

	public enum Encoding { Pcm16bit = 2, Pcm8bit = 3, PcmFloat = 4 }

	[Flags]
	public enum GetDevicesTargets { Inputs = 1, Outputs = 2 }

	public enum AudioDeviceType
	{
		BuiltinEarpiece = 1, BuiltinSpeaker = 2, WiredHeadset = 3, WiredHeadphones = 4, BluetoothSco = 7, BluetoothA2dp = 8,
		BuiltinMic = 15, UsbHeadset = 22, RemoteSubmix = 25,
	}

	public class AudioDeviceInfo : Java.Lang.Object
	{
		public AudioDeviceInfo(AudioDeviceType type, bool isSink)
		{
			Type = type;
			IsSink = isSink;
		}

		public AudioDeviceType Type { get; }
		public bool IsSink { get; }
	}

	public class AudioManager : Java.Lang.Object
	{
		int lastSessionId;

		public Mode Mode { get; set; }
		public RingerMode RingerMode { get; set; } = RingerMode.Normal;
		public bool SpeakerphoneOn { get; set; }
		public bool BluetoothScoOn { get; set; }
		public bool WiredHeadsetOn { get; set; }
		public bool BluetoothA2dpOn { get; set; }

		/// <summary>The devices present: the built-in ones, plus any the host adds (a headset plugged in).</summary>
		public List<AudioDeviceInfo> Devices { get; } = new List<AudioDeviceInfo>
		{
			new AudioDeviceInfo(AudioDeviceType.BuiltinEarpiece, true),
			new AudioDeviceInfo(AudioDeviceType.BuiltinSpeaker, true),
			new AudioDeviceInfo(AudioDeviceType.BuiltinMic, false),
		};

		public AudioDeviceInfo[] GetDevices(GetDevicesTargets flags)
		{
			lock (Devices)
				return Devices.Where(d => d.IsSink ? flags.HasFlag(GetDevicesTargets.Outputs) : flags.HasFlag(GetDevicesTargets.Inputs)).ToArray();
		}

		public bool SetCommunicationDevice(AudioDeviceInfo device)
		{
			return device != null;
		}

		public void ClearCommunicationDevice() { }

		public void StartBluetoothSco() => BluetoothScoOn = true;

		public void StopBluetoothSco() => BluetoothScoOn = false;

		public int GenerateAudioSessionId() => Interlocked.Increment(ref lastSessionId);

		public int GetStreamMaxVolume(Stream stream) => stream == Stream.VoiceCall ? 5 : 15;

		/// <summary>Volume index by stream as the user left it; a stream not set is at two thirds.</summary>
		public Dictionary<Stream, int> StreamVolumes { get; } = new Dictionary<Stream, int>();

		public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
		{
			lock (StreamVolumes) StreamVolumes[streamType] = Math.Clamp(index, 0, GetStreamMaxVolume(streamType));
		}

		public void AdjustStreamVolume(Stream streamType, Adjust direction, VolumeNotificationFlags flags)
		{
			if (direction == Adjust.Raise || direction == Adjust.Lower)
				SetStreamVolume(streamType, GetStreamVolume(streamType) + (int)direction, flags);
		}

		/// <summary>The component that hears the media buttons, as the app registered it.</summary>
		public Android.Content.ComponentName MediaButtonReceiver { get; private set; }
		public void RegisterMediaButtonEventReceiver(Android.Content.ComponentName eventReceiver) => MediaButtonReceiver = eventReceiver;
		public void UnregisterMediaButtonEventReceiver(Android.Content.ComponentName eventReceiver) { if (MediaButtonReceiver?.ClassName == eventReceiver?.ClassName) MediaButtonReceiver = null; }

		public int GetStreamVolume(Stream stream)
		{
			lock (StreamVolumes)
				return StreamVolumes.TryGetValue(stream, out var v) ? v : GetStreamMaxVolume(stream) * 2 / 3;
		}
	}

	/// <summary>Loaded effect sounds; playing one only hands out a stream id (no audio output here).</summary>
	public class SoundPool : Java.Lang.Object
	{
		int lastStreamId;

		public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate) =>
			soundID > 0 ? Interlocked.Increment(ref lastStreamId) : 0;
	}
}
