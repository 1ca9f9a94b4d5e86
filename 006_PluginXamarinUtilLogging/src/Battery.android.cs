/*
 * Two Android broadcast receivers that each call the callback given at construction whenever a
 * broadcast reaches them; registration decides which broadcasts arrive. Exported = false keeps
 * broadcasts from other apps out.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Plugin.XamarinUtil.Logging {
	[BroadcastReceiver(Enabled = true, Exported = false, Label = "Essentials Battery Broadcast Receiver"),]
	class BatteryBroadcastReceiver : BroadcastReceiver
	{
		Action onChanged;

		/// <summary>
		/// The parameterless constructor leaves onChanged null, so OnReceive then ignores every
		/// broadcast.
		/// </summary>
		public BatteryBroadcastReceiver()
		{
		}

		public BatteryBroadcastReceiver(Action onChanged) =>
			this.onChanged = onChanged;

		public override void OnReceive(Context context, Intent intent) =>
			onChanged?.Invoke();
	}

	[BroadcastReceiver(Enabled = true, Exported = false, Label = "Essentials Energy Saver Broadcast Receiver"),]
	class EnergySaverBroadcastReceiver : BroadcastReceiver
	{
		Action onChanged;

		public EnergySaverBroadcastReceiver()
		{
		}

		public EnergySaverBroadcastReceiver(Action onChanged) =>
			this.onChanged = onChanged;

		public override void OnReceive(Context context, Intent intent) =>
			onChanged?.Invoke();
	}
}
