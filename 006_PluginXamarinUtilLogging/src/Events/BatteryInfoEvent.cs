/*
 * Detailed battery reading that callers fill in and pass to LogBatteryInfo; EventLogger sets none
 * of these fields, so units and sources are whatever the caller supplies. Each property maps to a
 * snake_case JSON key.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	public class BatteryInfoEvent
	{
		[JsonProperty("update_time")]
		public string UpdateTime { get; set; }

		[JsonProperty("level")]
		public int Level { get; set; }

		[JsonProperty("health")]
		public string Health { get; set; }

		[JsonProperty("icon")]
		public int Icon { get; set; }

		[JsonProperty("plugged")]
		public string Plugged { get; set; }

		[JsonProperty("present")]
		public string Present { get; set; }

		[JsonProperty("scale")]
		public int Scale { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("technology")]
		public string Technology { get; set; }

		/// <summary>
		/// Spelled Tempareture in code but serialized under the key temperature.
		/// </summary>
		[JsonProperty("temperature")]
		public float Tempareture { get; set; }

		[JsonProperty("voltage")]
		public float Voltage { get; set; }

		[JsonProperty("remaining_capacity_ratio")]
		public int RemainingCapacityRatio { get; set; }

		[JsonProperty("battery_capacity_micro_ah")]
		public int BatteryCapacityMicroAh { get; set; }

		[JsonProperty("discharging_time_seconds")]
		public int DischargingTimeSeconds { get; set; }

		[JsonProperty("current_now")]
		public int CurrentNow { get; set; }

		[JsonProperty("energy_counter")]
		public long EnergyCounter { get; set; }

	}
}
