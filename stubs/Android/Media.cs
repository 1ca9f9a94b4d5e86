// Stand-in for the playback and recording side of Android.Media and for Android.Media.Audiofx on
// the Android host (the audio service and its enums are in MediaAudio.cs), and Android.OS.Process,
// which the audio loops call: only the members the project calls. The handset's microphone is the
// WAV file named by ANDROID_MIC_WAV (16-bit PCM, first channel, heard in real time and over again;
// silence without one). Its speaker is the WAV file named by ANDROID_SPEAKER_WAV: every AudioTrack
// appends what it is given to play (nothing is kept without one). No audio effect is available.
using System.Diagnostics;

namespace Android.Media
{
	public enum ChannelIn { Mono }

	public enum AudioTrackMode { Stream }

	public enum AudioTrackState { Uninitialized, Initialized }

	public enum State { Uninitialized, Initialized }

	public enum RecordState { Stopped, Recording }

	public enum PlayState { Stopped, Paused, Playing }

	public static class AudioDeviceInfoProductName
	{
		/// <summary>The product name the audio controller logs: a device of the handset bears its model's.</summary>
		extension(AudioDeviceInfo device)
		{
			public string ProductName => Android.OS.Build.Model;
		}
	}

	/// <summary>A track or recorder built without a session gets a new one from the audio service.</summary>
	static class AudioSessions
	{
		public static int New() =>
			((AudioManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AudioService)).GenerateAudioSessionId();
	}

	public class AudioAttributes : Java.Lang.Object
	{
		public AudioContentType ContentType { get; private set; }
		public AudioUsageKind Usage { get; private set; }
		public Stream LegacyStreamType { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly AudioAttributes attributes = new AudioAttributes();
			public Builder SetContentType(AudioContentType contentType) { attributes.ContentType = contentType; return this; }
			public Builder SetUsage(AudioUsageKind usage) { attributes.Usage = usage; return this; }
			public Builder SetLegacyStreamType(Stream streamType) { attributes.LegacyStreamType = streamType; return this; }
			public AudioAttributes Build() => attributes;
		}
	}

	public class AudioFormat : Java.Lang.Object
	{
		public Encoding Encoding { get; private set; } = Encoding.Pcm16bit;
		public int SampleRate { get; private set; } = 8000;
		public ChannelOut ChannelMask { get; private set; } = ChannelOut.Mono;

		internal static int BytesPerSample(Encoding encoding) => encoding switch
		{
			Encoding.Pcm8bit => 1,
			Encoding.PcmFloat => 4,
			_ => 2,
		};

		public class Builder : Java.Lang.Object
		{
			readonly AudioFormat format = new AudioFormat();
			public Builder SetEncoding(Encoding encoding) { format.Encoding = encoding; return this; }
			public Builder SetSampleRate(int sampleRate) { format.SampleRate = sampleRate; return this; }
			public Builder SetChannelMask(ChannelOut channelMask) { format.ChannelMask = channelMask; return this; }
			public AudioFormat Build() => format;
		}
	}

	public class AudioTimestamp : Java.Lang.Object
	{
		public long FramePosition { get; set; }
	}

	/// <summary>The microphone: the WAV file of ANDROID_MIC_WAV, looping on the host's clock.</summary>
	static class Microphone
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static string loadedPath;
		static short[] loaded = Array.Empty<short>();

		/// <summary>The sample the microphone hears now, counted from the host's start.</summary>
		public static long Now(int sampleRate) => clock.ElapsedTicks * sampleRate / Stopwatch.Frequency;

		public static void WaitUntil(long sample, int sampleRate)
		{
			long ahead = (sample - Now(sampleRate)) * 1000 / sampleRate;
			if (ahead > 0)
				Thread.Sleep((int)ahead);
		}

		public static short[] Samples()
		{
			var path = System.Environment.GetEnvironmentVariable("ANDROID_MIC_WAV");
			lock (clock)
			{
				if (path != loadedPath)
				{
					loadedPath = path;
					loaded = string.IsNullOrEmpty(path) || !File.Exists(path) ? Array.Empty<short>() : ReadWav(File.ReadAllBytes(path));
				}
				return loaded;
			}
		}

		/// <summary>The first channel of a 16-bit PCM WAV file; another format is heard as silence.</summary>
		static short[] ReadWav(byte[] bytes)
		{
			int channels = 1, bits = 0, pos = 12;
			while (pos + 8 <= bytes.Length)
			{
				var id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
				int size = BitConverter.ToInt32(bytes, pos + 4);
				if (id == "fmt ")
				{
					channels = BitConverter.ToInt16(bytes, pos + 10);
					bits = BitConverter.ToInt16(bytes, pos + 22);
				}
				else if (id == "data")
				{
					if (bits != 16)
						break;
					size = Math.Min(size, bytes.Length - pos - 8);
					var samples = new short[size / 2 / channels];
					for (int i = 0; i < samples.Length; i++)
						samples[i] = BitConverter.ToInt16(bytes, pos + 8 + i * 2 * channels);
					return samples;
				}
				pos += 8 + size + (size & 1);
			}
			return Array.Empty<short>();
		}
	}

	/// <summary>The speaker: the WAV file of ANDROID_SPEAKER_WAV, grown by every write.</summary>
	static class Speaker
	{
		static readonly object sync = new object();

		/// <summary>The first write makes the file and its header from the writer's format; later ones append.</summary>
		public static void Append(byte[] data, int offset, int count, int sampleRate, int channels, int bytesPerSample)
		{
			var path = System.Environment.GetEnvironmentVariable("ANDROID_SPEAKER_WAV");
			if (string.IsNullOrEmpty(path) || count <= 0)
				return;
			lock (sync)
			{
				using var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				if (file.Length < 44)
				{
					var header = new byte[44];
					System.Text.Encoding.ASCII.GetBytes("RIFF").CopyTo(header, 0);
					System.Text.Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(header, 8);
					BitConverter.GetBytes(16).CopyTo(header, 16);
					BitConverter.GetBytes((short)(bytesPerSample == 4 ? 3 : 1)).CopyTo(header, 20);
					BitConverter.GetBytes((short)channels).CopyTo(header, 22);
					BitConverter.GetBytes(sampleRate).CopyTo(header, 24);
					BitConverter.GetBytes(sampleRate * channels * bytesPerSample).CopyTo(header, 28);
					BitConverter.GetBytes((short)(channels * bytesPerSample)).CopyTo(header, 32);
					BitConverter.GetBytes((short)(bytesPerSample * 8)).CopyTo(header, 34);
					System.Text.Encoding.ASCII.GetBytes("data").CopyTo(header, 36);
					file.SetLength(0);
					file.Write(header);
				}
				file.Seek(0, SeekOrigin.End);
				file.Write(data, offset, count);
				long length = file.Length;
				file.Seek(4, SeekOrigin.Begin);
				file.Write(BitConverter.GetBytes((int)(length - 8)));
				file.Seek(40, SeekOrigin.Begin);
				file.Write(BitConverter.GetBytes((int)(length - 44)));
			}
		}
	}

	public class AudioRecord : Java.Lang.Object
	{
		const int ErrorInvalidOperation = -3;
		long position;

		AudioDeviceInfo preferredDevice;

		public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
		{
			SampleRate = sampleRateInHz;
			AudioSessionId = AudioSessions.New();
			State = State.Initialized;
		}

		/// <summary>40 ms of audio.</summary>
		public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) =>
			sampleRateInHz / 25 * AudioFormat.BytesPerSample(audioFormat);

		public int SampleRate { get; }
		public int AudioSessionId { get; }
		public State State { get; private set; }
		public RecordState RecordingState { get; private set; } = RecordState.Stopped;

		public bool SetPreferredDevice(AudioDeviceInfo device) { preferredDevice = device; return true; }

		/// <summary>From now on the microphone is heard from where it is at this moment.</summary>
		public void StartRecording()
		{
			if (State != State.Initialized)
				return;
			position = Microphone.Now(SampleRate);
			RecordingState = RecordState.Recording;
		}

		public void Stop() => RecordingState = RecordState.Stopped;

		public void Release()
		{
			Stop();
			State = State.Uninitialized;
		}

		/// <summary>Blocks until the samples asked for have been heard, as a microphone does.</summary>
		public int Read(short[] audioData, int offsetInShorts, int sizeInShorts)
		{
			if (RecordingState != RecordState.Recording)
				return ErrorInvalidOperation;
			Microphone.WaitUntil(position + sizeInShorts, SampleRate);
			var mic = Microphone.Samples();
			for (int i = 0; i < sizeInShorts; i++)
				audioData[offsetInShorts + i] = mic.Length == 0 ? (short)0 : mic[(position + i) % mic.Length];
			position += sizeInShorts;
			return sizeInShorts;
		}
	}

	/// <summary>
	/// A stream to the speaker. What is written goes to the speaker file at once; the play head
	/// moves on in real time while playing, up to what has been written.
	/// </summary>
	public class AudioTrack : Java.Lang.Object
	{
		const int ErrorInvalidOperation = -3;
		readonly object sync = new object();
		readonly int frameSize;
		long written;
		long headBase;
		long playingSince = -1;
		float volume = 1f;
		AudioDeviceInfo preferredDevice;

		AudioTrack(AudioAttributes attributes, AudioFormat format, int sessionId)
		{
			StreamType = attributes?.LegacyStreamType ?? Stream.Music;
			AudioFormat = format?.Encoding ?? Encoding.Pcm16bit;
			SampleRate = format?.SampleRate ?? 8000;
			ChannelConfiguration = format?.ChannelMask ?? ChannelOut.Mono;
			AudioSessionId = sessionId != 0 ? sessionId : AudioSessions.New();
			frameSize = Android.Media.AudioFormat.BytesPerSample(AudioFormat) * ChannelCount;
			State = SampleRate > 0 ? AudioTrackState.Initialized : AudioTrackState.Uninitialized;
		}

		/// <summary>40 ms of audio.</summary>
		public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat) =>
			sampleRateInHz / 25 * Android.Media.AudioFormat.BytesPerSample(audioFormat);

		public AudioTrackState State { get; private set; }
		public PlayState PlayState { get; private set; } = PlayState.Stopped;
		public Stream StreamType { get; }
		public Encoding AudioFormat { get; }
		public int SampleRate { get; }
		public ChannelOut ChannelConfiguration { get; }
		public int ChannelCount => ChannelConfiguration == ChannelOut.Stereo ? 2 : 1;
		public int AudioSessionId { get; }

		public int PlaybackHeadPosition { get { lock (sync) return (int)Head(); } }

		long Head()
		{
			long head = headBase;
			if (playingSince >= 0)
				head += (Stopwatch.GetTimestamp() - playingSince) * SampleRate / Stopwatch.Frequency;
			return Math.Min(head, written);
		}

		public int SetVolume(float gain)
		{
			volume = Math.Clamp(gain, 0f, 1f);
			return 0;
		}

		public bool SetPreferredDevice(AudioDeviceInfo device) { preferredDevice = device; return true; }
		public AudioDeviceInfo PreferredDevice => preferredDevice;

		public bool GetTimestamp(AudioTimestamp timestamp)
		{
			lock (sync)
				timestamp.FramePosition = Head();
			return true;
		}

		public int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
		{
			var bytes = new byte[sizeInShorts * 2];
			Buffer.BlockCopy(audioData, offsetInShorts * 2, bytes, 0, bytes.Length);
			int result = Write(bytes, 0, bytes.Length);
			return result < 0 ? result : result / 2;
		}

		public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
		{
			if (State != AudioTrackState.Initialized)
				return ErrorInvalidOperation;
			lock (sync)
			{
				// After an underrun the head waits at the end of what was written: it starts again now.
				long head = Head();
				if (head == written)
				{
					headBase = head;
					if (playingSince >= 0)
						playingSince = Stopwatch.GetTimestamp();
				}
				written += sizeInBytes / frameSize;
			}
			Speaker.Append(audioData, offsetInBytes, sizeInBytes, SampleRate, ChannelCount, Android.Media.AudioFormat.BytesPerSample(AudioFormat));
			return sizeInBytes;
		}

		public void Play()
		{
			lock (sync)
			{
				if (State != AudioTrackState.Initialized || PlayState == PlayState.Playing)
					return;
				playingSince = Stopwatch.GetTimestamp();
				PlayState = PlayState.Playing;
			}
		}

		public void Pause() => Halt(PlayState.Paused);

		public void Stop() => Halt(PlayState.Stopped);

		void Halt(PlayState state)
		{
			lock (sync)
			{
				if (State != AudioTrackState.Initialized)
					return;
				headBase = Head();
				playingSince = -1;
				PlayState = state;
			}
		}

		/// <summary>Drops what has not been played and sets the head back to 0; only while not playing.</summary>
		public void Flush()
		{
			lock (sync)
			{
				if (PlayState == PlayState.Playing)
					return;
				written = 0;
				headBase = 0;
			}
		}

		public void Release()
		{
			Stop();
			State = AudioTrackState.Uninitialized;
		}

		public class Builder : Java.Lang.Object
		{
			AudioAttributes attributes;
			AudioFormat format;
			int sessionId;
			AudioTrackMode transferMode = AudioTrackMode.Stream;
			int bufferSizeInBytes;

			public Builder SetAudioAttributes(AudioAttributes audioAttributes) { attributes = audioAttributes; return this; }
			public Builder SetAudioFormat(AudioFormat audioFormat) { format = audioFormat; return this; }
			public Builder SetTransferMode(AudioTrackMode mode) { transferMode = mode; return this; }
			public Builder SetBufferSizeInBytes(int size) { bufferSizeInBytes = size; return this; }
			public Builder SetSessionId(int audioSessionId) { sessionId = audioSessionId; return this; }
			public AudioTrack Build() => new AudioTrack(attributes, format, sessionId);
		}
	}

}

namespace Android.Media.Audiofx
{
	public class AudioEffect : Java.Lang.Object
	{
		/// <summary>The stand-in host has no effect engine: no effect is listed.</summary>
		public static readonly Guid EffectTypeLoudnessEnhancer = new Guid("4c0d9a9a-0f8e-4b6c-9d4e-6c6f75646e65");

		public class Descriptor : Java.Lang.Object
		{
			public Guid Type { get; set; }
		}

		public static Descriptor[] QueryEffects() => Array.Empty<Descriptor>();

		public bool Enabled { get; private set; }

		public int SetEnabled(bool enabled)
		{
			Enabled = enabled;
			return 0;
		}

		public void Release() => Enabled = false;
	}

	public class NoiseSuppressor : AudioEffect
	{
		public static bool IsAvailable => false;
		public static NoiseSuppressor Create(int audioSession) => new NoiseSuppressor();
	}

	public class AcousticEchoCanceler : AudioEffect
	{
		public static bool IsAvailable => false;
		public static AcousticEchoCanceler Create(int audioSession) => new AcousticEchoCanceler();
	}

	public class AutomaticGainControl : AudioEffect
	{
		public static bool IsAvailable => false;
		public static AutomaticGainControl Create(int audioSession) => new AutomaticGainControl();
	}

	public class LoudnessEnhancer : AudioEffect
	{
	}

	/// <summary>Five bands, each keeping the level it was set to.</summary>
	public class Equalizer : AudioEffect
	{
		readonly short[] levels = new short[5];

		public Equalizer(int priority, int audioSession) { }

		public short NumberOfBands => (short)levels.Length;

		public void SetBandLevel(short band, short level) => levels[band] = level;
	}
}

namespace Android.OS
{
	public enum ThreadPriority { Audio }

	public static class Process
	{
		/// <summary>Thread priorities are the host scheduler's: the stand-in leaves them as they are.</summary>
		public static void SetThreadPriority(ThreadPriority priority) { }
	}
}
