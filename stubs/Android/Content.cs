// Stand-in for more of Android.Content of the Android host (intents, broadcasts, component names,
// dialog interfaces, package manager): only the members the app head calls. A broadcast goes to the host,
// which delivers it to the receivers registered for its action too; with no host, it reaches those on the
// thread that sends it. Starting an activity or a service hands the intent to the host
// (stubs/AndroidHost), which a host sets through Context.Host.
using Android.OS;

namespace Android.Content
{
	/// <summary>What the host does with an intent that starts an activity or a service.</summary>
	public interface IContextHost
	{
		void StartActivity(Context from, Intent intent);
		void StartService(Context from, Intent intent);
		void StopService(Context from, Intent intent);
		void Finish(Android.App.Activity activity);
		void SendBroadcast(Context from, Intent intent);
	}

	public partial class Context
	{
		public const string ActivityService = "activity";
		public const string AlarmService = "alarm";
		public const string BatteryService = "batterymanager";
		public const string DevicePolicyService = "device_policy";
		public const string InputMethodService = "input_method";
		public const string JobSchedulerService = "jobscheduler";
		public const string NotificationService = "notification";
		public const string SensorService = "sensor";
		public const string VibratorService = "vibrator";

		/// <summary>The host that runs activities and services; with none, a started intent is only recorded.</summary>
		public static IContextHost Host { get; set; }

		static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

		public virtual Context ApplicationContext => Android.App.Application.Context;

		public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

		public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

		public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

		public virtual Android.OS.Looper MainLooper => Android.OS.Looper.MainLooper;

		/// <summary>The Java class of this context (its managed type).</summary>
		public Java.Lang.Class Class => Java.Lang.Class.FromType(GetType());

		public virtual void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (receivers) receivers.RemoveAll(r => r.receiver == receiver);
		}

		/// <summary>The broadcast goes to the host; with none, to the registered receivers.</summary>
		public virtual void SendBroadcast(Intent intent)
		{
			if (Host != null)
				Host.SendBroadcast(this, intent);
			else
				DeliverToRegistered(this, intent);
		}

		/// <summary>The sticky broadcasts the system sends to receivers registered at run time only (FLAG_RECEIVER_REGISTERED_ONLY).</summary>
		public static readonly string[] RegisteredOnly = { Intent.ActionBatteryChanged, Intent.ActionHeadsetPlug };

		/// <summary>Delivers the intent to each registered receiver whose filter matches its action; a sticky one is kept as the last of its action.</summary>
		public static void DeliverToRegistered(Context context, Intent intent)
		{
			if (RegisteredOnly.Contains(intent.Action))
				lock (sticky) sticky[intent.Action] = intent;
			(BroadcastReceiver receiver, IntentFilter filter)[] list;
			// Matching is by action alone; Android also matches the filter's categories, data and
			// type.
			lock (receivers) list = receivers.Where(r => r.filter.HasAction(intent.Action)).ToArray();
			foreach (var (receiver, _) in list)
				receiver.OnReceive(context, intent);
		}

		public virtual void StartActivity(Intent intent)
		{
			// With no host the intent is dropped silently, whereas Android throws
			// ActivityNotFoundException when nothing can handle the intent.
			Host?.StartActivity(this, intent);
		}

		public virtual ComponentName StartService(Intent service)
		{
			Host?.StartService(this, service);
			// Always returns the intent's own Component, even with no host; Android returns the
			// component of the service actually started, or null when there is none.
			return service.Component;
		}

		/// <summary>
		/// This behaves just like StartService; Android also requires the started service to call
		/// startForeground soon after.
		/// </summary>
		public virtual ComponentName StartForegroundService(Intent service) => StartService(service);

		public virtual bool StopService(Intent service)
		{
			Host?.StopService(this, service);
			// Always true; Android returns true only when a running service was stopped.
			return true;
		}

		public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) =>
			AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, permission);
	}

	public partial class Intent
	{
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
		public const string ActionShutdown = "android.intent.action.ACTION_SHUTDOWN";
		public const string ActionHeadsetPlug = "android.intent.action.HEADSET_PLUG";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public const string ActionPowerUsageSummary = "android.intent.action.POWER_USAGE_SUMMARY";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryHome = "android.intent.category.HOME";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
		public Intent(Context packageContext, Java.Lang.Class cls) { Component = new ComponentName(packageContext, cls); }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Intent o)
		{
			Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component;
			extras.PutAll(o.extras);
			Categories.AddRange(o.Categories);
		}

		public ComponentName Component { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public List<string> Categories { get; } = new List<string>();

		/// <summary>The extras; null when none are set, as on Android.</summary>
		public Bundle Extras => extras.IsEmpty ? null : extras;

		public bool HasExtra(string name) => extras.ContainsKey(name);
		public Intent PutExtra(string name, Java.Lang.Object value) { extras.Put(name, value); return this; }
		public Intent PutExtras(Bundle bundle) { extras.PutAll(bundle); return this; }
		public Intent PutStringArrayListExtra(string name, IList<string> value) { extras.Put(name, value); return this; }
		public Java.Lang.Object GetParcelableExtra(string name) => extras.Get(name) as Java.Lang.Object;
		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent AddCategory(string category) { Categories.Add(category); return this; }
		public Intent SetClassName(string packageName, string className) { Component = new ComponentName(packageName, className); return this; }
		/// <summary>
		/// The package is not stored and the intent comes back unchanged; on Android the intent is
		/// limited to that package.
		/// </summary>
		public Intent SetPackage(string packageName) => this;

		public static Intent CreateChooser(Intent target, string title) =>
			new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
	}

	public partial class IntentFilter
	{
		readonly List<string> actions = new List<string>();

		public List<string> Categories { get; } = new List<string>();

		public void AddCategory(string category) => Categories.Add(category);
		public bool HasAction(string action) => action != null && (action == Action || actions.Contains(action));
	}

	public partial class BroadcastReceiver
	{
		public Java.Lang.Class Class => Java.Lang.Class.FromType(GetType());
	}

	/// <summary>Attribute of the manifest's &lt;intent-filter&gt;; read by the Android build only.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public int Priority { get; set; }
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public ComponentName(Context pkg, Type cls) : this(pkg.PackageName, cls.FullName) { ManagedType = cls; }
		public ComponentName(Context pkg, Java.Lang.Class cls) : this(pkg.PackageName, cls.Name) { ManagedType = cls.Type; }
		public string PackageName { get; }
		public string ClassName { get; }
		/// <summary>The managed class, when the component was named by its type.</summary>
		public Type ManagedType { get; }
	}

	/// <summary>Where a result intent goes: the pending intent it came from, with the result's extras added.</summary>
	public class IntentSender : Java.Lang.Object
	{
		readonly Action<Intent> send;
		public IntentSender(Action<Intent> send) { this.send = send; }
		public void Send(Intent fillIn) => send(fillIn);
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public class ContentResolver : Java.Lang.Object
	{
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1,
		GrantWriteUriPermission = 0x2,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x4000000,
		ReorderToFront = 0x20000,
		ClearTask = 0x8000,
	}

	public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnKeyListener
	{
		bool OnKey(IDialogInterface dialog, Android.Views.Keycode keyCode, Android.Views.KeyEvent e);
	}

	public interface IDialogInterfaceOnDismissListener
	{
		void OnDismiss(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}
}

namespace Android.OS
{
	/// <summary>A map of values by key, as android.os.Bundle.</summary>
	public partial class Bundle
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle() { }

		public bool IsEmpty { get { lock (values) return values.Count == 0; } }
		public bool ContainsKey(string key) { lock (values) return values.ContainsKey(key); }
		public object Get(string key) { lock (values) return values.TryGetValue(key, out var v) ? v : null; }
		public void Clear() { lock (values) values.Clear(); }
		internal void Put(string key, object value) { lock (values) values[key] = value; }
		public void PutAll(Bundle b)
		{
			if (b == null)
				return;
			lock (b.values) lock (values)
				foreach (var kv in b.values)
					values[kv.Key] = kv.Value;
		}

		public void PutInt(string key, int value) => Put(key, value);
		public void PutString(string key, string value) => Put(key, value);
		public void PutBoolean(string key, bool value) => Put(key, value);
		public int GetInt(string key) => GetInt(key, 0);
		public int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
		public string GetString(string key) => Get(key) as string;
		public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool b ? b : defaultValue;
	}

	public class PersistableBundle : Bundle
	{
	}

	public interface IBinder
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode { SingleTop = 1, SingleInstance = 3 }

	public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

	public enum ComponentEnabledState { Enabled = 1, Disabled = 2 }

	[Flags]
	public enum ComponentEnableOption { DontKillApp = 1 }

	[Flags]
	public enum PackageInfoFlags { Activities = 1 }

	public enum PackageInstallStatus { PendingUserAction = -1, Success = 0, Failure = 1, FailureBlocked = 2, FailureAborted = 3, FailureInvalid = 4, FailureConflict = 5, FailureStorage = 6, FailureIncompatible = 7 }

	public enum PackageInstallMode { FullInstall = 1 }

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public long LongVersionCode { get; set; }
	}

	/// <summary>The installed packages: the app itself and those the host installs (by name).</summary>
	public class PackageManager : Java.Lang.Object
	{
		public Java.Lang.Class Class => Java.Lang.Class.FromType(GetType());

		/// <summary>Installed packages by name; the app itself is always installed.</summary>
		public static readonly Dictionary<string, PackageInfo> Installed = new Dictionary<string, PackageInfo>();

		/// <summary>The enabled state set for each component (by class name).</summary>
		public readonly Dictionary<string, ComponentEnabledState> ComponentStates = new Dictionary<string, ComponentEnabledState>();

		public PackageInstaller PackageInstaller { get; } = new PackageInstaller();

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags);

		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			lock (Installed)
				if (Installed.TryGetValue(packageName, out var info))
					return info;
			if (packageName == Android.App.Application.Context.PackageName)
				return new PackageInfo { PackageName = packageName, VersionName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0", LongVersionCode = 1 };
			throw new NameNotFoundException(packageName);
		}

		/// <summary>An APK's manifest, read as the text XML it is built from (no binary XML here); null when it holds none.</summary>
		public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags)
		{
			try
			{
				using var zip = System.IO.Compression.ZipFile.OpenRead(archiveFilePath);
				using var stream = zip.GetEntry("AndroidManifest.xml")?.Open();
				var manifest = stream == null ? null : System.Xml.Linq.XElement.Load(stream);
				System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
				if (manifest == null || !long.TryParse((string)manifest.Attribute(android + "versionCode"), out var code))
					return null;
				return new PackageInfo { PackageName = (string)manifest.Attribute("package"), VersionName = (string)manifest.Attribute(android + "versionName"), LongVersionCode = code };
			}
			catch (Exception e) when (e is IOException || e is InvalidDataException || e is System.Xml.XmlException)
			{
				return null;
			}
		}

		public Intent GetLaunchIntentForPackage(string packageName)
		{
			lock (Installed)
				if (!Installed.ContainsKey(packageName))
					return null;
			// The intent names no component; Android's launch intent names the launcher activity
			// and adds the NewTask flag.
			return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName);
		}

		public void SetComponentEnabledSetting(ComponentName componentName, ComponentEnabledState newState, ComponentEnableOption flags)
		{
			// The options are ignored; without DontKillApp, Android may kill the app when the
			// state changes.
			lock (ComponentStates) ComponentStates[componentName.ClassName] = newState;
		}

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}
	}

	/// <summary>Installs packages; here a session only records what it was given and reports failure (no installer).</summary>
	public class PackageInstaller : Java.Lang.Object
	{
		public const string ExtraStatus = "android.content.pm.extra.STATUS";
		public const string ExtraStatusMessage = "android.content.pm.extra.STATUS_MESSAGE";
		public const string ExtraPackageName = "android.content.pm.extra.PACKAGE_NAME";

		readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();

		public int CreateSession(SessionParams sessionParams)
		{
			lock (sessions) { int id = sessions.Count + 1; sessions[id] = new Session(); return id; }
		}

		public Session OpenSession(int sessionId) { lock (sessions) return sessions[sessionId]; }

		public class SessionParams : Java.Lang.Object
		{
			public SessionParams(PackageInstallMode mode) { Mode = mode; }
			public PackageInstallMode Mode { get; }
		}

		/// <summary>Keeps the bytes written; a commit reports failure through the sender, as there is no installer.</summary>
		public class Session : Java.Lang.Object
		{
			public readonly Dictionary<string, System.IO.MemoryStream> Written = new Dictionary<string, System.IO.MemoryStream>();
			public System.IO.Stream OpenWrite(string name, long offsetBytes, long lengthBytes) => Written[name] = new System.IO.MemoryStream();
			public void Fsync(System.IO.Stream stream) { }
			public void Commit(IntentSender statusReceiver)
				=> statusReceiver?.Send(new Intent().PutExtra(ExtraStatus, (int)PackageInstallStatus.Failure).PutExtra(ExtraStatusMessage, "no package installer"));
		}

		/// <summary>Removes the package from the installed ones; the status goes back through the sender.</summary>
		public void Uninstall(string packageName, IntentSender statusReceiver)
		{
			bool removed;
			lock (PackageManager.Installed) removed = PackageManager.Installed.Remove(packageName);
			// Removal is immediate and needs no confirmation; Android may first report
			// PendingUserAction.
			statusReceiver?.Send(new Intent().PutExtra(ExtraStatus, (int)(removed ? PackageInstallStatus.Success : PackageInstallStatus.Failure)).PutExtra(ExtraPackageName, packageName));
		}
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		/// <summary>A raw resource: the file Resources/raw/&lt;name&gt;.* beside the program, by the id's name.</summary>
		public Stream OpenRawResource(int id) => System.IO.File.OpenRead(RawPath(id));

		public AssetFileDescriptor OpenRawResourceFd(int id) => new AssetFileDescriptor(RawPath(id));

		static string RawPath(int id)
		{
			var name = _Microsoft.Android.Resource.Designer.ResourceConstant.Raw.NameOf(id)
				?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			var dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "raw");
			var file = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").FirstOrDefault() : null;
			return file ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + name + ")");
		}

		public class NotFoundException : Java.Lang.Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		public AssetFileDescriptor(string path) { Path = path; Length = new FileInfo(path).Length; }
		public string Path { get; }
		public long Length { get; }
		public void Close() { }
	}

	public class ColorStateList : Java.Lang.Object
	{
		/// <summary>
		/// The colour is discarded, so the list holds no state; Android keeps it as the colour for
		/// every state.
		/// </summary>
		public ColorStateList(Android.Graphics.Color color) { }
		public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
	}
}
