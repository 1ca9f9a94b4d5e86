using Android.App;
using Android.Content;

namespace Plugin.XamarinUtil;

/// <summary>
/// Tracks the application context and the foreground activity through the lifecycle listener.
/// </summary>
public static class Platform
{
	static ActivityLifecycleContextListener _lifecycleListener;

	public static Context AppContext => Application.Context;

	public static Activity CurrentActivity => _lifecycleListener?.Activity;

	internal static void Init()
	{
		if (_lifecycleListener != null)
			return;
		_lifecycleListener = new ActivityLifecycleContextListener();
		(AppContext as Application)?.RegisterActivityLifecycleCallbacks(_lifecycleListener);
	}

	/// <summary>
	/// The listener already keeps the activity; the transition is only logged.
	/// </summary>
	internal static void OnActivityStateChanged(Activity activity, ActivityState state)
	{
		Android.Util.Log.WriteLine(Android.Util.LogPriority.Verbose, "XamarinUtil", $"{activity?.GetType().Name} {state}");
	}

	/// <summary>
	/// Handed on by the activity. The plugin itself never asks for a permission, so no request of
	/// its own waits for this answer.
	/// </summary>
	public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
	{
	}
}
