// Stand-in for MauiApplication, MauiAppCompatActivity and Platform.Init / Platform.CurrentActivity of
// the MAUI Android layer (missing from MAUI's net10.0 build). MauiApplication.OnCreate builds the
// MauiApp (CreateMauiApp) and its IApplication, as MAUI does; the current activity is the one last
// created or resumed (Platform.Init starts the tracking, as on Android).
using Android.App;
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
	public abstract class MauiApplication : Android.App.Application, IPlatformApplication
	{
		protected MauiApplication() { }

		protected abstract MauiApp CreateMauiApp();

		public IServiceProvider Services { get; protected set; }

		public IApplication Application { get; protected set; }

		public override void OnCreate()
		{
			IPlatformApplication.Current = this;
			AndroidDeviceInfo.SetCurrent();
			var mauiApp = CreateMauiApp();
			Services = mauiApp.Services;
			Application = Services.GetRequiredService<IApplication>();
			Microsoft.Maui.ApplicationModel.Platform.Init(this);
			base.OnCreate();
		}
	}

	/// <summary>
	/// The activity that shows the app: as MAUI's does, it creates the app's window on its first
	/// creation and raises the window's Created after the activity's OnCreate and OnStart, in
	/// OnPostCreate (Created starts the app), then moves the window through its lifecycle as MAUI's
	/// Android lifecycle events do: OnResume Activated, OnPause Deactivated, OnStop Stopped (the app's
	/// OnSleep), OnRestart Resumed (the app's OnResume), and Destroying once the activity finishes
	/// (the window leaves the app). A back key that nobody handled goes to the window
	/// (BackButtonClicked: the top modal page, else the page, pops); when it does not take it, the
	/// activity's own OnBackPressed finishes it.
	/// </summary>
	public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		IWindow window;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			global::PlatformAndroid.SetCurrent(this);
			var application = IPlatformApplication.Current?.Application;
			if (application != null && !application.Windows.Any())
				window = application.CreateWindow(null);
		}

		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);
			window?.Created();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
			window?.Resumed();
		}

		protected override void OnResume()
		{
			base.OnResume();
			global::PlatformAndroid.SetCurrent(this);
			window?.Activated();
		}

		protected override void OnPause()
		{
			base.OnPause();
			window?.Deactivated();
		}

		protected override void OnStop()
		{
			base.OnStop();
			window?.Stopped();
			if (IsFinishing)
				Destroying();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Destroying();
		}

		void Destroying()
		{
			window?.Destroying();
			window = null;
		}

		public override void OnBackPressed()
		{
			if (window?.BackButtonClicked() != true)
				base.OnBackPressed();
		}
	}
}

/// <summary>Platform.Init / Platform.CurrentActivity, as static extensions of MAUI's Platform class. The
/// class sits in the global namespace so that the extensions are found wherever Platform is named,
/// as the members of the real class are.</summary>
public static class PlatformAndroid
{
	static readonly WeakReference<Activity> current = new WeakReference<Activity>(null);
	static readonly Tracker tracker = new Tracker();
	static bool tracking;

	internal static void SetCurrent(Activity activity) { lock (current) current.SetTarget(activity); }

	static void Track(Android.App.Application application)
	{
		lock (current)
		{
			if (tracking || application == null)
				return;
			tracking = true;
		}
		application.RegisterActivityLifecycleCallbacks(tracker);
	}

	extension(Microsoft.Maui.ApplicationModel.Platform)
	{
		/// <summary>The activity last created or resumed and not destroyed since; null before any.</summary>
		public static Activity CurrentActivity
		{
			get
			{
				lock (current)
					return current.TryGetTarget(out var a) && !a.IsDestroyed ? a : null;
			}
		}

		public static void Init(Android.App.Application application) => Track(application);

		public static void Init(Activity activity, Bundle bundle)
		{
			SetCurrent(activity);
			Track(Android.App.Application.Context as Android.App.Application);
		}
	}

	sealed class Tracker : Java.Lang.Object, Android.App.Application.IActivityLifecycleCallbacks
	{
		public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => SetCurrent(activity);
		public void OnActivityResumed(Activity activity) => SetCurrent(activity);
		public void OnActivityDestroyed(Activity activity) { }
		public void OnActivityPaused(Activity activity) { }
		public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }
		public void OnActivityStarted(Activity activity) { }
		public void OnActivityStopped(Activity activity) { }
	}
}
