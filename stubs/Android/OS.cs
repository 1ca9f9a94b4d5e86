// Stand-in for Android.OS, Android.Util and Android.Net of the Android host: only the members the
// project calls. The SDK level is API 30 unless ANDROID_SDK_INT says otherwise.
namespace Android.OS
{
	public partial class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		Kitkat = 19, M = 23, O = 26, Q = 29, R = 30, S = 31,
	}

	public enum BatteryStatus { Unknown = 1, Charging = 2, Discharging = 3, NotCharging = 4, Full = 5 }

	[Flags]
	public enum BatteryPlugged { None = 0, Ac = 1, Usb = 2, Wireless = 4 }

	public partial class BatteryManager : Java.Lang.Object
	{
		public const string ExtraLevel = "level";
		public const string ExtraScale = "scale";
		public const string ExtraStatus = "status";
		public const string ExtraPlugged = "plugged";
		public const string ExtraPresent = "present";
	}

	public partial class PowerManager : Java.Lang.Object
	{
		public bool IsPowerSaveMode { get; set; }
	}

	public static partial class Build
	{
		/// <summary>The handset's model: an IM550 (the app's DeviceInfo looks for "IM-550" in it).</summary>
		public static string Model { get; } = "IM-550";
		public static string Manufacturer { get; } = "unknown";

		public static class VERSION
		{
			public static string Release => (int)SdkInt >= 30 ? "11" : "10";
			public static BuildVersionCodes SdkInt { get; } =
				(BuildVersionCodes)(int.TryParse(System.Environment.GetEnvironmentVariable("ANDROID_SDK_INT"), out var v) ? v : 30);
		}
	}

	/// <summary>Only its shared executor is kept: it runs each command on a pool thread.</summary>
	public static class AsyncTask
	{
		public static Java.Util.Concurrent.IExecutor ThreadPoolExecutor { get; } = new PoolExecutor();

		sealed class PoolExecutor : Java.Util.Concurrent.IExecutor
		{
			public void Execute(Action command) => System.Threading.Tasks.Task.Run(command);
		}
	}

	/// <summary>The message loop of a thread; the host prepares the main one on its UI thread and runs
	/// Loop there, which runs what handlers post to it, in order, until Quit.</summary>
	public sealed class Looper : Java.Lang.Object
	{
		[ThreadStatic] static Looper current;

		readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();

		public static Looper MainLooper { get; private set; }

		public static Looper MyLooper() => current;

		public static void PrepareMainLooper() => current = MainLooper = new Looper();

		/// <summary>Runs the current thread's queue until Quit; an exception thrown by a message ends the loop, as on Android.</summary>
		public static void Loop()
		{
			foreach (var action in current.queue.GetConsumingEnumerable())
				action();
		}

		internal bool Enqueue(Action action)
		{
			if (queue.IsAddingCompleted)
				return false;
			queue.Add(action);
			return true;
		}

		/// <summary>Runs the action on the main looper, or on a pool thread while no main looper runs.</summary>
		internal static void PostToMain(Action action)
		{
			if (MainLooper == null || !MainLooper.Enqueue(action))
				System.Threading.Tasks.Task.Run(action);
		}
	}
}

namespace Android.Util
{
	public enum LogPriority
	{
		Verbose = 2, Debug = 3, Warn = 5, Error = 6,
	}

	/// <summary>logcat: the host's standard error.</summary>
	public static partial class Log
	{
		public static int WriteLine(LogPriority priority, string tag, string msg)
		{
			Console.Error.WriteLine($"{priority.ToString()[0]}/{tag}: {msg}");
			return 0;
		}
	}
}

namespace Android.Net
{
	public enum ConnectivityType { Mobile = 0, Wifi = 1, Bluetooth = 7, Ethernet = 9 }

	public partial class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; set; }
		public ConnectivityType Type { get; set; }
	}

	/// <summary>The host's network: one wired connection unless a host sets another.</summary>
	public partial class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

		public NetworkInfo ActiveNetworkInfo { get; set; } = new NetworkInfo { IsConnected = true, Type = ConnectivityType.Ethernet };
	}
}

namespace Android.Provider
{
	public static partial class Settings
	{
	}
}
