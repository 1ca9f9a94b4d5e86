/*
 * Identifies device, product and organisation; EventLogger attaches it to each log, serialized
 * under snake_case JSON keys.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging
{
	public class EventLogSource
	{
		[JsonProperty("device_id")]
		public string DeviceId { get; set; }

		[JsonProperty("product_name")]
		public string ProductName { get; set; }

		[JsonProperty("org_id")]
		public string OrgId { get; set; }
	}
}
