/*
 * Enums for battery power source, charge state and energy saver status, each with Unknown as 0 for
 * the default value.
 */
using Android.Media.Browse;

namespace Plugin.XamarinUtil.Logging
{
	public enum BatteryPowerSource
	{
		Unknown = 0,
		Battery = 1,
		AC = 2,
		Usb = 3,
		Wireless = 4
	}

	public enum BatteryState
	{
        Unknown = 0,
        Charging = 1,
        Discharging = 2,
        Full = 3,
        NotCharging = 4,
        NotPresent = 5
	}

	public enum EnergySaverStatus
	{
        Unknown = 0,
        On = 1,
        Off = 2
	}
}
