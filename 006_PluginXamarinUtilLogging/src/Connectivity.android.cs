using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;

namespace Plugin.XamarinUtil.Logging
{
	[BroadcastReceiver(Enabled = true, Exported = false, Label = "Essentials Connectivity Broadcast Receiver")]
	class ConnectivityBroadcastReceiver : BroadcastReceiver
	{
		Action onChanged;

		/// <summary>
		/// Used when Android creates the receiver itself; with no callback set, broadcasts are
		/// ignored.
		/// </summary>
		public ConnectivityBroadcastReceiver()
		{
		}

		public ConnectivityBroadcastReceiver(Action onChanged) =>
			this.onChanged = onChanged;

		public override async void OnReceive(Context context, Intent intent)
		{
			// Ignores every broadcast that is not a connectivity change.
			if (intent.Action != ConnectivityManager.ConnectivityAction)
				return;

			// Making a request too soon may result in stale data, this is a Google recommendation,
			// see remarks in documentation for CM.ActiveNetwork (https://developer.android.com/reference/android/net/ConnectivityManager.html#getActiveNetwork())
			await Task.Delay(1500);
			onChanged?.Invoke();
		}
	}
}
