// Stand-in for Android.App.Admin and Android.App.Job of the Android host: the device policy
// manager keeps what a device owner sets (the app is device owner and admin when the host says so),
// and the job scheduler runs each job scheduled: its service is created and starts the job on the main
// looper once its minimum latency has passed, or at each interval of a periodic one.
using Android.Content;

namespace Android.App.Admin
{
	public class DeviceAdminReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			if (intent.Action == "android.app.action.DEVICE_ADMIN_ENABLED") OnEnabled(context, intent);
			else if (intent.Action == "android.app.action.DEVICE_ADMIN_DISABLED") OnDisabled(context, intent);
		}

		public virtual void OnEnabled(Context context, Intent intent) { }
		public virtual void OnDisabled(Context context, Intent intent) { }
	}

	public class DevicePolicyManager : Java.Lang.Object
	{
		public const string ActionAddDeviceAdmin = "android.app.action.ADD_DEVICE_ADMIN";
		public const string ExtraDeviceAdmin = "android.app.extra.DEVICE_ADMIN";
		public const string ExtraAddExplanation = "android.app.extra.ADD_EXPLANATION";

		/// <summary>The package that is device owner (set by the host, as adb dpm set-device-owner does), or null.</summary>
		public string DeviceOwnerPackage { get; set; }
		/// <summary>The admin components active (by class name).</summary>
		public readonly HashSet<string> ActiveAdmins = new HashSet<string>();
		public readonly HashSet<string> HiddenPackages = new HashSet<string>();
		public bool OverrideApnEnabled { get; set; }
		public IList<Android.Telephony.Data.ApnSetting> OverrideApns { get; } = new List<Android.Telephony.Data.ApnSetting>();

		void RequireOwner()
		{
			if (DeviceOwnerPackage == null || DeviceOwnerPackage != Application.Context.PackageName)
				throw new Java.Lang.SecurityException("Admin is not the device owner");
		}

		public bool IsDeviceOwnerApp(string packageName) => packageName != null && packageName == DeviceOwnerPackage;
		public bool IsAdminActive(ComponentName admin) { lock (ActiveAdmins) return ActiveAdmins.Contains(admin.ClassName) || IsDeviceOwnerApp(admin.PackageName); }
		public void ClearDeviceOwnerApp(string packageName) { if (IsDeviceOwnerApp(packageName)) DeviceOwnerPackage = null; else throw new Java.Lang.SecurityException("Not the device owner"); }
		public bool IsApplicationHidden(ComponentName admin, string packageName) { RequireOwner(); lock (HiddenPackages) return HiddenPackages.Contains(packageName); }

		public bool SetApplicationHidden(ComponentName admin, string packageName, bool hidden)
		{
			RequireOwner();
			lock (HiddenPackages) return hidden ? HiddenPackages.Add(packageName) : HiddenPackages.Remove(packageName);
		}

		public void SetLockTaskPackages(ComponentName admin, string[] packages) => RequireOwner();
		public bool SetStatusBarDisabled(ComponentName admin, bool disabled) { RequireOwner(); return true; }
		public bool SetKeyguardDisabled(ComponentName admin, bool disabled) { RequireOwner(); return true; }
		public void AddPersistentPreferredActivity(ComponentName admin, IntentFilter filter, ComponentName activity) => RequireOwner();
		public void ClearPackagePersistentPreferredActivities(ComponentName admin, string packageName) => RequireOwner();
		public bool IsOverrideApnEnabled(ComponentName admin) { RequireOwner(); return OverrideApnEnabled; }
		public IList<Android.Telephony.Data.ApnSetting> GetOverrideApns(ComponentName admin) { RequireOwner(); return OverrideApns; }

		/// <summary>A device owner's reboot: the power manager tells the host.</summary>
		public void Reboot(ComponentName admin)
		{
			RequireOwner();
			((Android.OS.PowerManager)Application.Context.GetSystemService(Context.PowerService)).Reboot(null);
		}
	}
}

namespace Android.App.Job
{
	public class JobParameters : Java.Lang.Object
	{
		public JobParameters(int jobId) { }
	}

	public abstract class JobService : Service
	{
		public abstract bool OnStartJob(JobParameters @params);
		public abstract bool OnStopJob(JobParameters @params);
		public override Android.OS.IBinder OnBind(Intent intent) => null;
		public void JobFinished(JobParameters @params, bool wantsReschedule) { }
	}

	public class JobInfo : Java.Lang.Object
	{
		public int Id { get; private set; }
		public ComponentName Service { get; private set; }
		public long IntervalMillis { get; private set; }
		public long MinLatencyMillis { get; private set; }
		public bool IsPeriodic => IntervalMillis > 0;

		public class Builder : Java.Lang.Object
		{
			readonly JobInfo info = new JobInfo();
			public Builder(int jobId, ComponentName jobService) { info.Id = jobId; info.Service = jobService; }
			public Builder SetPeriodic(long intervalMillis) { info.IntervalMillis = intervalMillis; return this; }
			public Builder SetMinimumLatency(long minLatencyMillis) { info.MinLatencyMillis = minLatencyMillis; return this; }
			public JobInfo Build() => info;
		}
	}

	/// <summary>The scheduled jobs by id (a later one replaces an earlier of the same id), each run when due.</summary>
	public class JobScheduler : Java.Lang.Object
	{
		public const int ResultSuccess = 1;
		public readonly Dictionary<int, JobInfo> Pending = new Dictionary<int, JobInfo>();

		public int Schedule(JobInfo job)
		{
			lock (Pending) Pending[job.Id] = job;
			RunAfter(job, job.IsPeriodic ? job.IntervalMillis : job.MinLatencyMillis);
			return ResultSuccess;
		}

		/// <summary>Runs the job when the delay has passed, if it is still the one scheduled under its id; a one-shot job is then
		/// done, a periodic one runs again after its interval.</summary>
		void RunAfter(JobInfo job, long delayMillis)
		{
			System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ =>
			{
				lock (Pending)
				{
					if (!Pending.TryGetValue(job.Id, out var current) || current != job)
						return;
					if (!job.IsPeriodic)
						Pending.Remove(job.Id);
				}
				Android.OS.Looper.PostToMain(() =>
				{
					var service = (JobService)Activator.CreateInstance(job.Service.ManagedType);
					service.OnCreate();
					service.OnStartJob(new JobParameters(job.Id));
				});
				if (job.IsPeriodic)
					RunAfter(job, job.IntervalMillis);
			});
		}
	}
}
