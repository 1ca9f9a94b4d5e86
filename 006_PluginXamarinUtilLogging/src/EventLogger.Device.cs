/*
 * Reads device, battery and network state for EventLogger, fresh from Android services on each
 * property read. Battery values come from the last sticky battery broadcast, whose integer extras
 * are mapped onto the logger's enums. A missing value gives Unknown or -1. Connectivity looks only
 * at the active network.
 */
using Android.Content;
using Android.Net;
using Android.OS;

namespace Plugin.XamarinUtil.Logging
{
	/// <summary>
	/// The device, battery and network readings that EventLogger logs. They stay private: public
	/// types of these names would clash with the app's own DeviceInfo and AppInfo.
	/// </summary>
	public static partial class EventLogger
	{
		static class DeviceInfo
		{
			/// <summary>
			/// A fixed value; Name below repeats the model and is not a name the user set.
			/// </summary>
			public static string Idiom => "Phone";
			public static string Model => Build.Model;
			public static string Name => Build.Model;
			public static string Platform => "Android";
			public static string VersionString => Build.VERSION.Release;
		}

		static class Battery
		{
			/// <summary>
			/// Registering a null receiver subscribes to nothing; it returns the last sticky
			/// battery broadcast, or null, on each read.
			/// </summary>
			static Intent Sticky => XamarinUtil.Platform.AppContext.RegisterReceiver(null, new IntentFilter(Intent.ActionBatteryChanged));

			/// <summary>
			/// From 0.0 to 1.0; -1 when unknown.
			/// </summary>
			public static double ChargeLevel
			{
				get
				{
					var intent = Sticky;
					var level = intent?.GetIntExtra(BatteryManager.ExtraLevel, -1) ?? -1;
					var scale = intent?.GetIntExtra(BatteryManager.ExtraScale, -1) ?? -1;
					// Level 45 on scale 100 gives 0.45; a missing extra or a zero scale gives -1.
					return level < 0 || scale <= 0 ? -1 : (double)level / scale;
				}
			}

			/// <summary>
			/// A missing extra reads -1, which no case matches, so it becomes Unknown.
			/// </summary>
			public static BatteryState State => (BatteryStatus)(Sticky?.GetIntExtra(BatteryManager.ExtraStatus, -1) ?? -1) switch
			{
				BatteryStatus.Charging => BatteryState.Charging,
				BatteryStatus.Discharging => BatteryState.Discharging,
				BatteryStatus.Full => BatteryState.Full,
				BatteryStatus.NotCharging => BatteryState.NotCharging,
				_ => BatteryState.Unknown,
			};

			/// <summary>
			/// The plugged value None means no external power and is shown as Battery; a missing
			/// extra becomes Unknown.
			/// </summary>
			public static BatteryPowerSource PowerSource => (BatteryPlugged)(Sticky?.GetIntExtra(BatteryManager.ExtraPlugged, -1) ?? -1) switch
			{
				BatteryPlugged.Ac => BatteryPowerSource.AC,
				BatteryPlugged.Usb => BatteryPowerSource.Usb,
				BatteryPlugged.Wireless => BatteryPowerSource.Wireless,
				BatteryPlugged.None => BatteryPowerSource.Battery,
				_ => BatteryPowerSource.Unknown,
			};

			public static EnergySaverStatus EnergySaverStatus =>
				XamarinUtil.Platform.AppContext.GetSystemService(Context.PowerService) is PowerManager pm
					? (pm.IsPowerSaveMode ? EnergySaverStatus.On : EnergySaverStatus.Off)
					: EnergySaverStatus.Unknown;
		}

		static class Connectivity
		{
			static NetworkInfo Active => (XamarinUtil.Platform.AppContext.GetSystemService(Context.ConnectivityService) as ConnectivityManager)?.ActiveNetworkInfo;

			public static IEnumerable<ConnectionProfile> ConnectionProfiles
			{
				get
				{
					// There is at most one active network, so the list has zero or one entry; a
					// network type not listed maps to Unknown.
					var info = Active;
					if (info == null || !info.IsConnected)
						return Array.Empty<ConnectionProfile>();
					return new[]
					{
						info.Type switch
						{
							ConnectivityType.Wifi => ConnectionProfile.WiFi,
							ConnectivityType.Mobile => ConnectionProfile.Cellular,
							ConnectivityType.Ethernet => ConnectionProfile.Ethernet,
							ConnectivityType.Bluetooth => ConnectionProfile.Bluetooth,
							_ => ConnectionProfile.Unknown,
						}
					};
				}
			}

			/// <summary>
			/// Being connected counts as Internet; whether the network actually reaches the
			/// internet is not checked.
			/// </summary>
			public static NetworkAccess NetworkAccess => Active?.IsConnected == true ? NetworkAccess.Internet : NetworkAccess.None;
		}
	}
}
