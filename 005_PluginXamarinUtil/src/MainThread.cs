/*
 * True only on the thread that owns Android's main looper.
 */
using Android.OS;

namespace Plugin.XamarinUtil;

public static class MainThread
{
	public static bool IsMainThread => Looper.MainLooper != null && Looper.MyLooper() == Looper.MainLooper;
}
