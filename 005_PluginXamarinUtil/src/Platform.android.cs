/*
 * Lists the lifecycle stages reported for an activity, one for each application lifecycle
 * callback.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.Core.Content;

namespace Plugin.XamarinUtil;

public enum ActivityState
{
	Created = 0,
	Resumed,
	Paused,
	Destroyed,
	SaveInstanceState,
	Started,
	Stopped,
}
