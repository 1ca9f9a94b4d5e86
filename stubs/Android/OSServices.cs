// Stand-in for more of Android.OS of the Android host (handlers, wake locks, timers, vibrator,
// storage folders, battery enums): only the members the app head calls. A handler posts to its
// looper's queue (Looper.Loop runs it); wake locks count their holds; the vibrator plays nothing;
// public storage folders lie under the app data root (ANDROID_APP_DATA).
namespace Android.OS
{
	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;

		public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
		public Handler(Looper looper) { this.looper = looper; }

		/// <summary>Queues the action on the looper; with no looper (none prepared), it runs on a pool thread.</summary>
		public bool Post(Action action)
		{
			if (looper == null || !looper.Enqueue(action))
				System.Threading.Tasks.Task.Run(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => Post(action));
			return true;
		}
	}

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 0x1, ScreenBright = 0xa, ProximityScreenOff = 0x20,
		AcquireCausesWakeup = 0x10000000, OnAfterRelease = 0x20000000,
	}

	public partial class PowerManager
	{
		/// <summary>Asked by a device owner; the host is told through Rebooted (the reason), nothing restarts here.</summary>
		public void Reboot(string reason) => Rebooted?.Invoke(this, reason);
		public event EventHandler<string> Rebooted;

		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(levelAndFlags, tag);

		/// <summary>A wake lock: counts its holds (reference counted as on Android); a timed acquire releases itself.</summary>
		public sealed class WakeLock : Java.Lang.Object
		{
			int holds;
			bool referenceCounted = true;

			internal WakeLock(WakeLockFlags flags, string tag) { Flags = flags; Tag = tag; }

			public WakeLockFlags Flags { get; }
			public string Tag { get; }
			public bool IsHeld { get { lock (this) return holds > 0; } }

			public void Acquire() { lock (this) holds = referenceCounted ? holds + 1 : 1; }

			public void Acquire(long timeout)
			{
				Acquire();
				System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(timeout)).ContinueWith(_ => { lock (this) if (holds > 0) Release(); });
			}

			public void Release()
			{
				lock (this)
				{
					if (holds == 0)
						throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
					holds = referenceCounted ? holds - 1 : 0;
				}
			}
		}
	}

	/// <summary>Counts down on a timer thread, calling OnTick each interval and OnFinish at the end, as android.os.CountDownTimer.</summary>
	public abstract class CountDownTimer : Java.Lang.Object
	{
		readonly long millisInFuture;
		readonly long countDownInterval;
		System.Threading.CancellationTokenSource cts;

		protected CountDownTimer(long millisInFuture, long countDownInterval)
		{
			this.millisInFuture = millisInFuture;
			this.countDownInterval = countDownInterval;
		}

		public abstract void OnTick(long millisUntilFinished);
		public abstract void OnFinish();

		public CountDownTimer Start()
		{
			Cancel();
			var token = (cts = new System.Threading.CancellationTokenSource()).Token;
			var end = DateTime.UtcNow.AddMilliseconds(millisInFuture);
			System.Threading.Tasks.Task.Run(async () =>
			{
				while (!token.IsCancellationRequested)
				{
					var left = (long)(end - DateTime.UtcNow).TotalMilliseconds;
					if (left <= 0)
					{
						Looper.PostToMain(() => { if (!token.IsCancellationRequested) OnFinish(); });
						return;
					}
					Looper.PostToMain(() => { if (!token.IsCancellationRequested) OnTick(left); });
					await System.Threading.Tasks.Task.Delay((int)Math.Min(left, countDownInterval));
				}
			});
			return this;
		}

		public void Cancel() => cts?.Cancel();
	}

	/// <summary>The vibrator: nothing moves; the last pattern asked for is kept.</summary>
	public class Vibrator : Java.Lang.Object
	{
		public void Vibrate(long[] pattern, int repeat) { }
		public void Cancel() { }
	}

	/// <summary>Shared storage: folders under the app data root's "storage" folder.</summary>
	public static class Environment
	{
		public static readonly string DirectoryMovies = "Movies";
		public static readonly string DirectoryPictures = "Pictures";

		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Dir(type);

		static Java.IO.File Dir(string type)
		{
			var path = System.IO.Path.Combine(Android.Content.Context.DataRoot, "storage", type ?? "");
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}
	}

	public enum BatteryHealth { Unknown = 1, Good = 2, Overheat = 3, Dead = 4, OverVoltage = 5, UnspecifiedFailure = 6, Cold = 7 }

	public enum BatteryProperty { ChargeCounter = 1, CurrentNow = 2, CurrentAverage = 3, Capacity = 4, EnergyCounter = 5 }

	public partial class BatteryManager
	{
		/// <summary>The battery's gauge readings, as the host sets them (by BatteryProperty); full and idle unless told.</summary>
		public readonly Dictionary<BatteryProperty, long> Properties = new Dictionary<BatteryProperty, long>
		{
			[BatteryProperty.Capacity] = 100, [BatteryProperty.ChargeCounter] = 3000000, [BatteryProperty.CurrentNow] = 0,
			[BatteryProperty.CurrentAverage] = 0, [BatteryProperty.EnergyCounter] = 0,
		};

		public int GetIntProperty(int id) => (int)GetLongProperty(id);
		public long GetLongProperty(int id) { lock (Properties) return Properties.TryGetValue((BatteryProperty)id, out var v) ? v : long.MinValue; }

		public const string ExtraHealth = "health";
		public const string ExtraIconSmall = "icon-small";
		public const string ExtraTechnology = "technology";
		public const string ExtraTemperature = "temperature";
		public const string ExtraVoltage = "voltage";
	}

	public static class SystemClock
	{
		public static long ElapsedRealtime() => System.Environment.TickCount64;
	}
}

namespace Android.Runtime
{
	/// <summary>Marks an int parameter that the binding generated as an enum; no effect here.</summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}
