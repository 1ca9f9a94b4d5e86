/*
 * SimInfo is built per slot by PlatformGetSimInfo for the app-start event; SubscriptionSimInfo
 * comes from the active subscription list and adds slot index and phone number.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	public class SimInfo
	{
		[JsonProperty("iccid")]
		public string Iccid { get; set; }

		[JsonProperty("operator_name")]
		public string OperatorName { get; set; }

		[JsonProperty("country")]
		public string Country { get; set; }
	}

	public class SubscriptionSimInfo
	{
		[JsonProperty("slot_index")]
		public int SlotIndex { get; set; }

		[JsonProperty("iccid")]
		public string Iccid { get; set; }

		[JsonProperty("operator_name")]
		public string OperatorName { get; set; }

		[JsonProperty("country")]
		public string Country { get; set; }

		[JsonProperty("phone_number")]
		public string PhoneNumber { get; set; }
	}

}
