// Stand-in for Android.App and Android.Content of the Android host: only the members the project
// calls. The host (stubs/AndroidHost, or a test) creates the Application; state is plain .NET.
using Android.OS;
using Java.Util.Concurrent;

namespace Android.Content
{
	public partial class Context : Java.Lang.Object
	{
		public const string TelephonyService = "phone";
		public const string TelephonySubscriptionService = "telephony_subscription_service";
		public const string LocationService = "location";
		public const string ConnectivityService = "connectivity";
		public const string PowerService = "power";
		public const string AudioService = "audio";

		/// <summary>Sticky broadcasts: the last intent of each action, as the system keeps it.</summary>
		static readonly Dictionary<string, Intent> sticky = new Dictionary<string, Intent>
		{
			[Intent.ActionBatteryChanged] = new Intent(Intent.ActionBatteryChanged)
				.PutExtra(Android.OS.BatteryManager.ExtraLevel, 100).PutExtra(Android.OS.BatteryManager.ExtraScale, 100)
				.PutExtra(Android.OS.BatteryManager.ExtraStatus, (int)Android.OS.BatteryStatus.Full)
				.PutExtra(Android.OS.BatteryManager.ExtraPlugged, (int)Android.OS.BatteryPlugged.Ac),
		};

		/// <summary>One set of system services per host, as on a handset.</summary>
		static readonly Dictionary<string, object> services = new Dictionary<string, object>
		{
			[TelephonyService] = new Android.Telephony.TelephonyManager(),
			[TelephonySubscriptionService] = new Android.Telephony.SubscriptionManager(),
			[LocationService] = new Android.Locations.LocationManager(),
			[ConnectivityService] = new Android.Net.ConnectivityManager(),
			[PowerService] = new Android.OS.PowerManager(),
			[AudioService] = new Android.Media.AudioManager(),
			[ActivityService] = new Android.App.ActivityManager(),
			[AlarmService] = new Android.App.AlarmManager(),
			[NotificationService] = new Android.App.NotificationManager(),
			[DevicePolicyService] = new Android.App.Admin.DevicePolicyManager(),
			[JobSchedulerService] = new Android.App.Job.JobScheduler(),
			[SensorService] = new Android.Hardware.SensorManager(),
			[VibratorService] = new Android.OS.Vibrator(),
			[InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
			[BatteryService] = new Android.OS.BatteryManager(),
		};

		/// <summary>Root of the app's private storage: ANDROID_APP_DATA, else ~/.galrinor.</summary>
		internal static string DataRoot =>
			System.Environment.GetEnvironmentVariable("ANDROID_APP_DATA") is string d && d.Length > 0
				? d : System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".galrinor");

		public virtual object GetSystemService(string name) => services.TryGetValue(name, out var s) ? s : null;

		/// <summary>The receiver (if any) hears later broadcasts that match the filter; the sticky intent of
		/// the filter's action, if the system keeps one, is returned and sent to the receiver as if just broadcast.</summary>
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			Intent current;
			lock (sticky) sticky.TryGetValue(filter.Action, out current);
			if (receiver != null)
			{
				lock (receivers) receivers.Add((receiver, filter));
				if (current != null)
					Looper.PostToMain(() => receiver.OnReceive(this, current));
			}
			return current;
		}

		/// <summary>
		/// The entry assembly's name, or "galrinor" when there is none, serves as the package name;
		/// on Android the package name comes from the app's manifest instead.
		/// </summary>
		public virtual string PackageName => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "galrinor";

		public virtual Java.IO.File FilesDir => Dir("files");

		/// <summary>
		/// Always creates and returns a directory under the data root; Android can give null here
		/// when shared storage is not available.
		/// </summary>
		public virtual Java.IO.File GetExternalFilesDir(string type) => Dir(type == null ? "external" : System.IO.Path.Combine("external", type));

		/// <summary>
		/// Runs each command at once on the calling thread, unlike Android, whose main executor
		/// posts the command to the main thread.
		/// </summary>
		public virtual IExecutor MainExecutor { get; } = new InlineExecutor();

		public virtual Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

		static Java.IO.File Dir(string sub)
		{
			var path = System.IO.Path.Combine(DataRoot, sub);
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		class InlineExecutor : IExecutor
		{
			public void Execute(Action command) => command();
		}
	}

	public partial class Intent : Java.Lang.Object
	{
		public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";

		readonly Bundle extras = new Bundle();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public string Action { get; set; }

		public Intent PutExtra(string name, int value) { extras.PutInt(name, value); return this; }
		public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
		public Intent PutExtra(string name, bool value) { extras.PutBoolean(name, value); return this; }
		public int GetIntExtra(string name, int defaultValue) => extras.GetInt(name, defaultValue);
		public string GetStringExtra(string name) => extras.GetString(name);
		public bool GetBooleanExtra(string name, bool defaultValue) => extras.GetBoolean(name, defaultValue);
	}

	public partial class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action) { Action = action; }
		public string Action { get; }
	}

	public abstract partial class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	/// <summary>Manifest attribute of a receiver; enabled unless it says otherwise, as android:enabled.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; } = true;
		public bool Exported { get; set; }
		public string Label { get; set; }
		public string Name { get; set; }
		public string Permission { get; set; }
	}
}

namespace Android.Content.Res
{
	/// <summary>The app package's assets: files in the Assets folder beside the program.</summary>
	public class AssetManager : Java.Lang.Object
	{
		public Stream Open(string fileName) =>
			System.IO.File.OpenRead(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
	}
}

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}
}

namespace Android.App
{
	using Android.Content;

	public partial class Activity : Context
	{
	}

	public partial class Application : Context
	{
		static Context context;

		public Application() { context ??= this; }

		/// <summary>The application context; a plain Application until the host creates its own.</summary>
		public static Context Context => context ??= new Application();

		readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Add(callback); }

		/// <summary>What the host calls as it moves an activity through its lifecycle.</summary>
		public void DispatchActivityLifecycle(Activity activity, string step, Bundle bundle = null)
		{
			IActivityLifecycleCallbacks[] list;
			lock (callbacks) list = callbacks.ToArray();
			foreach (var c in list)
			{
				switch (step)
				{
					case "Created": c.OnActivityCreated(activity, bundle); break;
					case "Started": c.OnActivityStarted(activity); break;
					case "Resumed": c.OnActivityResumed(activity); break;
					case "Paused": c.OnActivityPaused(activity); break;
					case "Stopped": c.OnActivityStopped(activity); break;
					case "SaveInstanceState": c.OnActivitySaveInstanceState(activity, bundle); break;
					case "Destroyed": c.OnActivityDestroyed(activity); break;
				}
			}
		}

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}
}
