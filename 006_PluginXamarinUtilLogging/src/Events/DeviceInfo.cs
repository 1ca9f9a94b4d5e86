/*
 * Device details for the app-start event; LogStartApp fills Id from Source.DeviceId, Imei from
 * PlatformGetImei and the rest from platform device info.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class DeviceInfo
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("model")]
		public string Model { get; set; }

		/// <summary>
		/// Comes from LogStartApp's firmwareVersionString argument, so it is null when none is
		/// given.
		/// </summary>
		[JsonProperty("firmware_version_string")]
		public string FirmwareVersionString { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }


        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("version_string")]
        public string VersionString { get; set; }

        [JsonProperty("idiom")]
        public string Idiom { get; set; }

		[JsonProperty("imei")]
		public string Imei { get; set; }
	}
}
