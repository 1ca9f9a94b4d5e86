/*
 * Battery snapshot from LogBattery; state, power source and energy saver status are enum names
 * stored as strings.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class BatteryEvent
	{
		[JsonProperty("charge_level")]
		public double ChargeLevel { get; set; }

		[JsonProperty("state")]
		public string State { get; set; }

		[JsonProperty("power_source")]
		public string PowerSource { get; set; }

		[JsonProperty("energy_saver_status")]
		public string EnergySaverStatus { get; set; }
	}
}
