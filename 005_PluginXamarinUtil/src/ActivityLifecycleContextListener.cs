/*
 * Tracks the most recent Android activity through application lifecycle callbacks and passes every
 * lifecycle event to Platform.OnActivityStateChanged with the matching ActivityState. The activity
 * is held only by a weak reference, so this listener does not keep it alive. Context is that
 * activity while it is still reachable, and otherwise the application context.
 */
using OSBundle = Android.OS.Bundle;

namespace Plugin.XamarinUtil;

class ActivityLifecycleContextListener : Java.Lang.Object, Android.App.Application.IActivityLifecycleCallbacks
{
	System.WeakReference<Android.App.Activity>? currentActivity = new System.WeakReference<Android.App.Activity>(null!);

	internal Android.Content.Context? Context => Activity ?? Android.App.Application.Context;

	internal Android.App.Activity? Activity
	{
		// Returns null once the referenced activity has been garbage collected.
		get => currentActivity!.TryGetTarget(out var v) ? v! : null;
		set => currentActivity!.SetTarget(value!);
	}

	void Android.App.Application.IActivityLifecycleCallbacks.OnActivityCreated(Android.App.Activity activity, OSBundle? savedInstanceState)
	{
		// Only the created, paused and resumed callbacks replace the tracked activity; the other
		// callbacks just forward the event.
		Activity = activity;
		Platform.OnActivityStateChanged(activity, ActivityState.Created);
	}

	void Android.App.Application.IActivityLifecycleCallbacks.OnActivityDestroyed(Android.App.Activity activity)
	{
		Platform.OnActivityStateChanged(activity, ActivityState.Destroyed);
	}

	void Android.App.Application.IActivityLifecycleCallbacks.OnActivityPaused(Android.App.Activity activity)
	{
		Activity = activity;
		Platform.OnActivityStateChanged(activity, ActivityState.Paused);
	}

	void Android.App.Application.IActivityLifecycleCallbacks.OnActivityResumed(Android.App.Activity activity)
	{
		Activity = activity;
		Platform.OnActivityStateChanged(activity, ActivityState.Resumed);
	}

	void Android.App.Application.IActivityLifecycleCallbacks.OnActivitySaveInstanceState(Android.App.Activity activity, OSBundle? outState)
	{
		Platform.OnActivityStateChanged(activity, ActivityState.SaveInstanceState);
	}

	void Android.App.Application.IActivityLifecycleCallbacks.OnActivityStarted(Android.App.Activity activity)
	{
		Platform.OnActivityStateChanged(activity, ActivityState.Started);
	}

	void Android.App.Application.IActivityLifecycleCallbacks.OnActivityStopped(Android.App.Activity activity)
	{
		Platform.OnActivityStateChanged(activity, ActivityState.Stopped);
	}

}
