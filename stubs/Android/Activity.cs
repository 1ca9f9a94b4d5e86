// Stand-in for Android.App of the Android host (activities, services, dialogs, notifications,
// alarms, jobs, device policy): only the members the app head calls. Lifecycle methods are plain
// virtuals that the host (stubs/AndroidHost) calls; nothing is drawn. Dialogs keep their texts and
// buttons and call their listeners when a host clicks or dismisses them, and take the keys a host gives
// them; dialog fragments are removed when their dialog is dismissed, and stop with their activity;
// alarms fire at their time; the device policy manager keeps what it is told.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public enum Result { }

	public partial class Activity
	{
		/// <summary>The activities the host has created and not yet destroyed, newest last.</summary>
		public static readonly List<Activity> Running = new List<Activity>();

		public Intent Intent { get; set; }
		public virtual Window Window { get; } = new Window();
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed { get; private set; }
		public virtual ScreenOrientation RequestedOrientation { get; set; }
		public virtual FragmentManager FragmentManager => fragmentManager ??= new FragmentManager { Activity = this };
		FragmentManager fragmentManager;
		public virtual LayoutInflater LayoutInflater => new LayoutInflater(this);
		public virtual View CurrentFocus { get; set; }
		public override Context ApplicationContext => Application.Context;

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
			lock (Running) if (!Running.Contains(this)) Running.Add(this);
			(Application.Context as Application)?.DispatchActivityLifecycle(this, "Created", savedInstanceState);
		}

		public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
		protected virtual void OnStart() => (Application.Context as Application)?.DispatchActivityLifecycle(this, "Started");
		protected virtual void OnRestart() { }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnResume() => (Application.Context as Application)?.DispatchActivityLifecycle(this, "Resumed");
		protected virtual void OnPause() => (Application.Context as Application)?.DispatchActivityLifecycle(this, "Paused");
		protected virtual void OnStop() => (Application.Context as Application)?.DispatchActivityLifecycle(this, "Stopped");

		protected virtual void OnDestroy()
		{
			IsDestroyed = true;
			lock (Running) Running.Remove(this);
			(Application.Context as Application)?.DispatchActivityLifecycle(this, "Destroyed");
		}

		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
		public virtual void OnBackPressed() => Finish();
		/// <summary>The back key is tracked from its down, and its up calls OnBackPressed, as Android's Activity does.</summary>
		public virtual bool OnKeyDown([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back)
				return false;
			e.StartTracking();
			return true;
		}

		public virtual bool OnKeyUp([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back || !e.IsTracking || e.IsCanceled)
				return false;
			OnBackPressed();
			return true;
		}

		Keycode? tracked;

		/// <summary>Key events reach OnKeyDown / OnKeyUp, as Activity.dispatchKeyEvent does without a focused view; an up
		/// is tracking when OnKeyDown handled its first down and started tracking it (KeyEvent.DispatcherState).</summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (e.Action == KeyEventActions.Down)
			{
				var handled = OnKeyDown(e.KeyCode, e);
				if (e.RepeatCount == 0)
					tracked = handled && e.Flags.HasFlag(KeyEventFlags.StartTracking) ? e.KeyCode : null;
				return handled;
			}
			if (e.Action != KeyEventActions.Up)
				return false;
			if (tracked == e.KeyCode)
				e.Flags |= KeyEventFlags.Tracking;
			tracked = null;
			return OnKeyUp(e.KeyCode, e);
		}

		public virtual bool DispatchTouchEvent(MotionEvent ev) => false;

		/// <summary>What the host calls to run the activity's lifecycle and deliver intents and results.</summary>
		public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
		public void PerformStart() => OnStart();
		public void PerformPostCreate(Bundle savedInstanceState) => OnPostCreate(savedInstanceState);
		public void PerformRestart() => OnRestart();
		public void PerformResume() => OnResume();
		public void PerformPause() => OnPause();
		/// <summary>Its fragments stop with it (FragmentController.dispatchStop) and are destroyed with it.</summary>
		public void PerformStop()
		{
			FragmentManager.DispatchStop();
			OnStop();
		}

		public void PerformDestroy()
		{
			FragmentManager.DispatchDestroy();
			OnDestroy();
		}

		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

		public virtual void Finish()
		{
			IsFinishing = true;
			Host?.Finish(this);
		}

		public virtual void FinishAndRemoveTask() => Finish();

		/// <summary>The intent goes to the host as any start.</summary>
		public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

		/// <summary>No dialog is shown: the answer is each permission's state as the host left it, delivered on the main looper.</summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var results = permissions.Select(p => AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, p)).ToArray();
			Looper.PostToMain(() => OnRequestPermissionsResult(requestCode, permissions, results));
		}
	}

	public partial class Application
	{
		public virtual void OnCreate() { }
	}

	/// <summary>Manifest attribute of an activity; read by the Android build only.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
		public bool DirectBootAware { get; set; }
		public bool NoHistory { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	/// <summary>Manifest attribute of a service; read by the Android build only.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Exported { get; set; }
		public string Permission { get; set; }
	}

	/// <summary>Manifest attribute of the application; read by the Android build only.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
	}

	/// <summary>Manifest &lt;meta-data&gt;; read by the Android build only.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) { Name = name; }
		public string Name { get; }
		public string Resource { get; set; }
	}

	[Flags]
	public enum ForegroundService { TypeLocation = 8 }

	public enum StartCommandResult { Sticky = 1 }

	[Flags]
	public enum StartCommandFlags { }

	public enum StopForegroundFlags { Detach = 2 }

	/// <summary>A service: the host creates it on StartService and calls OnCreate, then OnStartCommand per start.</summary>
	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }

		public void StartForeground(int id, Notification notification) { }
		public void StartForeground(int id, Notification notification, ForegroundService foregroundServiceType) => StartForeground(id, notification);
		public void StopForeground(bool removeNotification) { }
		public void StopForeground(StopForegroundFlags flags) { }

		public void StopSelf() => Host?.StopService(this, new Intent(this, GetType()));
	}

	public class ContextWrapper : Context
	{
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		IDialogInterfaceOnCancelListener cancelListener;
		IDialogInterfaceOnDismissListener dismissListener;

		public Dialog(Context context) { Context = context; }

		/// <summary>The dialogs showing now, newest last (a host reads their texts).</summary>
		public static readonly List<Dialog> Showing = new List<Dialog>();

		public Context Context { get; }
		public Window Window { get; } = new Window();
		public bool IsShowing { get; private set; }
		public bool Cancelable { get; private set; } = true;
		internal IDialogInterfaceOnKeyListener KeyListener { get; set; }

		public virtual void Show()
		{
			IsShowing = true;
			lock (Showing) if (!Showing.Contains(this)) Showing.Add(this);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			lock (Showing) Showing.Remove(this);
			dismissListener?.OnDismiss(this);
			Dismissed?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Cancel()
		{
			cancelListener?.OnCancel(this);
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		public void SetCancelable(bool flag) => Cancelable = flag;
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
		public void SetOnKeyListener(IDialogInterfaceOnKeyListener listener) => KeyListener = listener;
		public void SetTitle(string title) => Title = title;
		public string Title { get; set; }

		public event EventHandler Dismissed;
		public event EventHandler CancelEvent;

		/// <summary>What a host calls for a key pressed while the dialog has the focus: the key listener first, then
		/// its views, then the dialog's own handling (Back's up cancels it when cancelable).</summary>
		public bool DispatchKeyEvent(KeyEvent e)
		{
			if (KeyListener != null && KeyListener.OnKey(this, e.KeyCode, e))
				return true;
			if (DispatchToViews(e) || e.KeyCode != Keycode.Back)
				return true;
			if (e.Action == KeyEventActions.Up && Cancelable)
				Cancel();
			return true;
		}

		protected virtual bool DispatchToViews(KeyEvent e) => false;
	}

	/// <summary>An alert dialog: title, message, custom view and up to three buttons that call their handlers and dismiss.</summary>
	public class AlertDialog : Dialog
	{
		readonly Dictionary<int, Android.Widget.Button> buttons = new Dictionary<int, Android.Widget.Button>();

		protected AlertDialog(Context context) : base(context) { }

		public string Message { get; private set; }
		public View View { get; private set; }
		public View CustomTitle { get; private set; }

		public void SetMessage(string message) => Message = message;
		public void SetView(View view) => View = view;
		public void SetCustomTitle(View view) => CustomTitle = view;
		public void SetIcon(int iconId) { }

		/// <summary>The buttons as laid out, left to right: the focused one clicks on the centre (or enter) key's up,
		/// left and right move the focus along them.</summary>
		protected override bool DispatchToViews(KeyEvent e)
		{
			var row = new[] { DialogButtonType.Neutral, DialogButtonType.Negative, DialogButtonType.Positive }
				.Select(t => GetButton((int)t)).Where(b => b != null).ToList();
			var focused = row.FindIndex(b => b.IsFocused);
			if ((e.KeyCode == Keycode.DpadCenter || e.KeyCode == Keycode.Enter) && focused >= 0)
			{
				if (e.Action == KeyEventActions.Up)
					row[focused].PerformClick();
				return true;
			}
			if ((e.KeyCode != Keycode.DpadLeft && e.KeyCode != Keycode.DpadRight) || row.Count == 0)
				return false;
			var next = Math.Clamp(focused + (e.KeyCode == Keycode.DpadRight ? 1 : -1), 0, row.Count - 1);
			if (e.Action == KeyEventActions.Down && next != focused)
			{
				if (focused >= 0)
					row[focused].ClearFocus();
				row[next].RequestFocus();
			}
			return true;
		}

		/// <summary>The button of that type (DialogButtonType), or null when the dialog has none.</summary>
		public Android.Widget.Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			var button = new Android.Widget.Button(Context) { Text = text };
			button.Click += (s, e) =>
			{
				handler?.Invoke(this, new DialogClickEventArgs(whichButton));
				Dismiss();
			};
			buttons[whichButton] = button;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();

			public Builder(Context context) { this.context = context; }
			public Builder(Context context, int themeResId) { this.context = context; }

			Builder Step(Action<AlertDialog> step) { steps.Add(step); return this; }

			public Builder SetTitle(string title) => Step(d => d.SetTitle(title));
			public Builder SetMessage(string message) => Step(d => d.SetMessage(message));
			public Builder SetIcon(int iconId) => Step(d => d.SetIcon(iconId));
			public Builder SetView(View view) => Step(d => d.SetView(view));
			public Builder SetCustomTitle(View view) => Step(d => d.SetCustomTitle(view));
			public Builder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Positive, text, handler));
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Negative, text, handler));
			public Builder SetOnKeyListener(IDialogInterfaceOnKeyListener listener) => Step(d => d.SetOnKeyListener(listener));
			public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => Step(d => d.SetOnDismissListener(listener));

			public AlertDialog Create()
			{
				var dialog = new AlertDialog(context);
				foreach (var step in steps)
					step(dialog);
				return dialog;
			}

			public AlertDialog Show()
			{
				var dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}

	public class Fragment : Java.Lang.Object
	{
		public Bundle Arguments { get; set; }
		public Activity Activity { get; internal set; }
		public virtual void OnStart() { }
		public virtual void OnStop() { }
		public virtual void OnDestroy() { }

		internal FragmentManager Manager { get; set; }
		internal bool Started { get; set; }

		internal void Stop()
		{
			if (!Started)
				return;
			Started = false;
			OnStop();
		}

		internal virtual void DestroyView() { }
	}

	/// <summary>A fragment showing its dialog: Show creates it through OnCreateDialog and shows it.</summary>
	public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
	{
		public Dialog Dialog { get; private set; }
		public bool Cancelable { get; set; } = true;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

		public void Show(FragmentManager manager, string tag)
		{
			Activity = manager.Activity ?? Activity.Running.LastOrDefault();
			manager.Add(this);
			Dialog = OnCreateDialog(null);
			if (Dialog != null)
			{
				Dialog.SetCancelable(Cancelable);
				Dialog.SetOnDismissListener(this);
				Dialog.Show();
			}
			Started = true;
			OnStart();
		}

		/// <summary>The dialog dismissed removes the fragment (stopped, then destroyed), as DialogFragment.dismissInternal does.</summary>
		public virtual void OnDismiss(IDialogInterface dialog) => Manager?.Remove(this);

		internal override void DestroyView() => Dialog?.Dismiss();
		public virtual void OnCancel(IDialogInterface dialog) { }
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly List<Fragment> fragments = new List<Fragment>();
		internal Activity Activity { get; set; }
		internal void Add(Fragment f) { f.Manager = this; lock (fragments) fragments.Add(f); }

		/// <summary>A fragment removed: stopped if it was started, its view destroyed (a dialog dismissed), then destroyed.</summary>
		internal void Remove(Fragment f)
		{
			lock (fragments)
				if (!fragments.Remove(f))
					return;
			f.Stop();
			f.DestroyView();
			f.OnDestroy();
		}

		Fragment[] Added() { lock (fragments) return fragments.ToArray(); }

		internal void DispatchStop() { foreach (var f in Added()) f.Stop(); }

		internal void DispatchDestroy() { foreach (var f in Added()) Remove(f); }
	}

	[Flags]
	public enum PendingIntentFlags { CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }

	/// <summary>An intent to start later on the app's behalf; Send starts it.</summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		readonly Context context;
		readonly bool service;

		PendingIntent(Context context, Intent intent, bool service) { this.context = context; Intent = intent; this.service = service; }

		public Intent Intent { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
			new PendingIntent(context, intent, false);

		bool broadcast;

		public void Send()
		{
			if (broadcast) context.SendBroadcast(Intent);
			else if (service) context.StartService(Intent);
			else context.StartActivity(new Intent(Intent).AddFlags(ActivityFlags.NewTask));
		}

		public IntentSender IntentSender => new IntentSender(fillIn => { Intent.PutExtras(fillIn.Extras); Send(); });
	}

	public enum AlarmType { RtcWakeup = 0, Rtc = 1 }

	/// <summary>Alarms: each set alarm is kept (time in ms since the epoch or boot, as its type says) until it fires at
	/// its time, which sends its operation; setting one of the same operation replaces it.</summary>
	public class AlarmManager : Java.Lang.Object
	{
		public readonly List<(AlarmType type, long triggerAtMillis, PendingIntent operation)> Alarms = new List<(AlarmType, long, PendingIntent)>();

		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			var alarm = (type, triggerAtMillis, operation);
			lock (Alarms)
			{
				Alarms.RemoveAll(a => a.operation == operation);
				Alarms.Add(alarm);
			}
			var now = type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : SystemClock.ElapsedRealtime();
			System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, triggerAtMillis - now))).ContinueWith(_ =>
			{
				lock (Alarms)
					if (!Alarms.Remove(alarm))
						return;
				operation.Send();
			});
		}
		public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
		public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
	}

	public enum NotificationImportance { Low = 2, Default = 3, High = 4 }

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
		public string Id { get; }
		public void SetVibrationPattern(long[] pattern) { }
		public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { }
	}

	public class Notification : Java.Lang.Object
	{
	}

	/// <summary>The channels created, as the status bar would hold them.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		public readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

		public void CreateNotificationChannel(NotificationChannel channel) { lock (Channels) Channels[channel.Id] = channel; }
		public NotificationChannel GetNotificationChannel(string channelId) { lock (Channels) return Channels.TryGetValue(channelId, out var c) ? c : null; }
		public void Notify(int id, Notification notification) { }
		public void Cancel(int id) { }
	}

	/// <summary>The running tasks: one per running activity, newest first.</summary>
	public class ActivityManager : Java.Lang.Object
	{
		public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
		{
			lock (Activity.Running)
				return Activity.Running.AsEnumerable().Reverse().Take(maxNum)
					.Select(a => new RunningTaskInfo { BaseActivity = new ComponentName(a, a.GetType()) }).ToList();
		}

		public class RunningTaskInfo : Java.Lang.Object
		{
			public ComponentName BaseActivity { get; set; }
		}
	}
}
