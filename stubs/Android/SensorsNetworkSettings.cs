// Stand-in for Android.Hardware, Android.Net, Android.Provider.Settings, more of Android.Telephony
// and Android.Media (media player, ringtones) of the Android host: only the members the app head
// calls. The proximity sensor is listed and reports no reading; the network is the one connection of
// ConnectivityManager; system settings are a table of values; a media player plays a WAV file's
// samples into the speaker (ANDROID_SPEAKER_WAV) in real time and then raises Completion.
using Android.Content;

namespace Android.Hardware
{
	public enum SensorType { All = -1, Proximity = 8 }

	public enum SensorDelay { Normal = 3 }

	public enum SensorStatus { }

	public class Sensor : Java.Lang.Object
	{
		public Sensor(SensorType type, string name, float maximumRange) { Type = type; Name = name; MaximumRange = maximumRange; }
		public SensorType Type { get; }
		public string Name { get; }
		public string Vendor => "stub";
		public string StringType => "android.sensor." + Type.ToString().ToLowerInvariant();
		public float MaximumRange { get; }
	}

	public class SensorEvent : Java.Lang.Object
	{
		public Sensor Sensor { get; }
		public IList<float> Values { get; }
	}

	public interface ISensorEventListener
	{
		void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
		void OnSensorChanged(SensorEvent e);
	}

	/// <summary>The handset's sensors: a proximity sensor (5 cm range); a host reports a reading with Report.</summary>
	public class SensorManager : Java.Lang.Object
	{
		readonly List<(ISensorEventListener listener, Sensor sensor)> listeners = new List<(ISensorEventListener, Sensor)>();

		public List<Sensor> Sensors { get; } = new List<Sensor> { new Sensor(SensorType.Proximity, "Proximity Sensor", 5f) };

		public IList<Sensor> GetSensorList(SensorType type) { lock (Sensors) return Sensors.Where(s => type == SensorType.All || s.Type == type).ToList(); }

		public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
		{
			if (sensor == null)
				return false;
			lock (listeners) listeners.Add((listener, sensor));
			return true;
		}

		public void UnregisterListener(ISensorEventListener listener) { lock (listeners) listeners.RemoveAll(l => l.listener == listener); }
	}
}

namespace Android.Net
{
	/// <summary>A URI, as android.net.Uri: the string it was parsed from.</summary>
	public class Uri : Java.Lang.Object
	{
		readonly System.Uri uri;
		readonly string text;

		Uri(string text) { this.text = text; System.Uri.TryCreate(text, UriKind.Absolute, out uri); }

		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

		public string Path => uri != null ? System.Uri.UnescapeDataString(uri.AbsolutePath) : text;
		public override string ToString() => text;
	}

	public class Network : Java.Lang.Object
	{
		public Network(int netId) { NetId = netId; }
		public int NetId { get; }
		public override string ToString() => NetId.ToString();
	}

	public partial class NetworkInfo
	{
		public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : Type == ConnectivityType.Mobile ? "MOBILE" : Type.ToString().ToUpperInvariant();
		public string SubtypeName { get; set; } = "";
		public string Reason { get; set; }
	}

	public partial class ConnectivityManager
	{
		readonly List<NetworkCallback> callbacks = new List<NetworkCallback>();

		/// <summary>The one network (id 100) while ActiveNetworkInfo says connected.</summary>
		public Network ActiveNetwork => ActiveNetworkInfo?.IsConnected == true ? new Network(100) : null;

		public NetworkInfo GetNetworkInfo(Network network) => network == null ? null : ActiveNetworkInfo;

		/// <summary>The callback is told at once of the network, if connected, and later through NetworkChanged.</summary>
		public void RegisterDefaultNetworkCallback(NetworkCallback networkCallback)
		{
			lock (callbacks) callbacks.Add(networkCallback);
			if (ActiveNetwork is Network n)
				networkCallback.OnAvailable(n);
		}

		public void UnregisterNetworkCallback(NetworkCallback networkCallback)
		{
			lock (callbacks) callbacks.Remove(networkCallback);
		}

		public class NetworkCallback : Java.Lang.Object
		{
			public virtual void OnAvailable(Network network) { }
			public virtual void OnLost(Network network) { }
		}
	}
}

namespace Android.Provider
{
	/// <summary>System settings: a table of values per scope, as the settings provider keeps them.</summary>
	public static partial class Settings
	{
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
		public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
		public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
		public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";

		public class NameValueTable : Java.Lang.Object
		{
			internal static int GetInt(Dictionary<string, int> table, string name, int def) { lock (table) return table.TryGetValue(name, out var v) ? v : def; }
			internal static bool PutInt(Dictionary<string, int> table, string name, int value) { lock (table) table[name] = value; return true; }
		}

		public class System : NameValueTable
		{
			public const string ScreenOffTimeout = "screen_off_timeout";
			public static readonly Dictionary<string, int> Values = new Dictionary<string, int> { [ScreenOffTimeout] = 60000 };
			/// <summary>Whether the app may write system settings (WRITE_SETTINGS granted); the host may revoke it.</summary>
			public static bool WriteAllowed { get; set; } = true;
			public static bool CanWrite(Context context) => WriteAllowed;
			public static int GetInt(ContentResolver cr, string name, int def) => GetInt(Values, name, def);
			public static bool PutInt(ContentResolver cr, string name, int value)
			{
				if (!WriteAllowed)
					throw new Java.Lang.SecurityException("WRITE_SETTINGS not granted");
				return PutInt(Values, name, value);
			}
		}

		public class Secure : NameValueTable
		{
			public static readonly Dictionary<string, int> Values = new Dictionary<string, int>();
			public static int GetInt(ContentResolver cr, string name, int def) => GetInt(Values, name, def);
			public static bool PutInt(ContentResolver cr, string name, int value) => PutInt(Values, name, value);
		}

		public class Global : NameValueTable
		{
			public static readonly Dictionary<string, int> Values = new Dictionary<string, int>();
			public static int GetInt(ContentResolver cr, string name, int def) => GetInt(Values, name, def);
			public static bool PutInt(ContentResolver cr, string name, int value) => PutInt(Values, name, value);
		}
	}

	public static class MediaStore
	{
	}
}

namespace Android.Telephony
{
	public enum DataConnectionStatus { }

	public partial class PhoneStateListener
	{
		public virtual void OnDataConnectionStateChanged(DataConnectionStatus state, NetworkType networkType) { }
	}
}

namespace Android.Telephony.Data
{
	public class ApnSetting : Java.Lang.Object
	{
		public string EntryName { get; set; }
		public string ApnName { get; set; }
		public string User { get; set; }
	}
}

namespace Android.Media
{
	public enum RingtoneType { Ringtone = 1, Notification = 2 }

	/// <summary>The default sounds: files under Resources/sounds beside the program, by type (notification.wav ...).</summary>
	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
			Android.Net.Uri.FromFile(new Java.IO.File(global::System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "sounds", type.ToString().ToLowerInvariant() + ".wav")));
	}

	/// <summary>
	/// Plays a file: a WAV file's samples go to the speaker as AudioTrack's do, in real time (another
	/// file has no length), then Completion; Start after completion plays it again from the start.
	/// </summary>
	public class MediaPlayer : Java.Lang.Object
	{
		string path;
		int duration;
		int startPosition;
		long startedAt;
		System.Threading.CancellationTokenSource run;
		// The WAV file's format and where its samples lie.
		int sampleRate, channels, bytesPerSample;
		long dataOffset, dataLength;

		public bool IsPlaying { get; private set; }
		public bool Looping { get; set; }

		/// <summary>Length in ms, once prepared.</summary>
		public int Duration => duration;

		public int CurrentPosition => IsPlaying ? Math.Min(duration, startPosition + (int)(global::System.Environment.TickCount64 - startedAt)) : startPosition;

		public event EventHandler Completion;
		public event EventHandler Prepared;

		public static MediaPlayer Create(Context context, Android.Net.Uri uri)
		{
			var p = new MediaPlayer();
			p.SetDataSource(context, uri);
			p.Prepare();
			return p;
		}

		public void SetDataSource(Context context, Android.Net.Uri uri) => SetDataSource(uri.Path);
		public void SetDataSource(string path) => this.path = path;
		public void SetAudioStreamType(Stream streamtype) { }
		public void SetVolume(float leftVolume, float rightVolume) { }

		public void Prepare()
		{
			if (path == null || !global::System.IO.File.Exists(path))
				throw new Java.IO.IOException("Prepare failed.: " + path);
			duration = ReadWav(path);
			startPosition = 0;
			Prepared?.Invoke(this, EventArgs.Empty);
		}

		public void Start()
		{
			if (IsPlaying)
				return;
			if (startPosition >= duration)
				startPosition = 0;
			IsPlaying = true;
			startedAt = global::System.Environment.TickCount64;
			var token = (run = new System.Threading.CancellationTokenSource()).Token;
			long played = ByteAt(startPosition);
			System.Threading.Tasks.Task.Run(async () =>
			{
				// What has been played by now goes to the speaker, every 20 ms.
				while (!token.IsCancellationRequested)
				{
					var at = CurrentPosition;
					played = Play(played, at >= duration ? dataOffset + dataLength : ByteAt(at));
					if (at >= duration)
						break;
					await System.Threading.Tasks.Task.Delay(20);
				}
				if (token.IsCancellationRequested)
					return;
				IsPlaying = false;
				startPosition = Looping ? 0 : duration;
				if (Looping) Start();
				else Completion?.Invoke(this, EventArgs.Empty);
			});
		}

		/// <summary>The offset in the file of the sample at that time (ms).</summary>
		long ByteAt(int ms)
		{
			int frame = channels * bytesPerSample;
			return dataOffset + Math.Min(dataLength / Math.Max(1, frame), (long)ms * sampleRate / 1000) * frame;
		}

		/// <summary>The file's bytes from one offset to the other, to the speaker; the new offset.</summary>
		long Play(long from, long to)
		{
			if (to <= from)
				return from;
			var bytes = new byte[to - from];
			using (var file = global::System.IO.File.OpenRead(path))
			{
				file.Seek(from, SeekOrigin.Begin);
				file.ReadExactly(bytes);
			}
			Speaker.Append(bytes, 0, bytes.Length, sampleRate, channels, bytesPerSample);
			return to;
		}

		public void Pause()
		{
			if (!IsPlaying)
				return;
			startPosition = CurrentPosition;
			IsPlaying = false;
			run?.Cancel();
		}

		public void SeekTo(int msec)
		{
			var playing = IsPlaying;
			Pause();
			startPosition = Math.Clamp(msec, 0, duration);
			if (playing)
				Start();
		}

		public void Stop() { Pause(); startPosition = 0; }
		public void Reset() { Stop(); path = null; duration = 0; }
		public void Release() => Reset();

		/// <summary>Reads the WAV file's format and where its samples lie; its length in ms (0 for another file).</summary>
		int ReadWav(string path)
		{
			dataLength = 0;
			try
			{
				using var r = new BinaryReader(global::System.IO.File.OpenRead(path));
				if (new string(r.ReadChars(4)) != "RIFF")
					return 0;
				r.ReadInt32();
				r.ReadChars(4);
				int byteRate = 0;
				while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
				{
					var id = new string(r.ReadChars(4));
					var size = r.ReadInt32();
					if (id == "fmt ")
					{
						var fmt = r.ReadBytes(size);
						channels = BitConverter.ToInt16(fmt, 2);
						sampleRate = BitConverter.ToInt32(fmt, 4);
						byteRate = BitConverter.ToInt32(fmt, 8);
						bytesPerSample = BitConverter.ToInt16(fmt, 14) / 8;
					}
					else if (id == "data")
					{
						dataOffset = r.BaseStream.Position;
						dataLength = Math.Min(size, r.BaseStream.Length - dataOffset);
						return byteRate > 0 ? (int)(dataLength * 1000L / byteRate) : 0;
					}
					else
						r.BaseStream.Seek(size, SeekOrigin.Current);
				}
			}
			catch (EndOfStreamException) { }
			return 0;
		}
	}
}
