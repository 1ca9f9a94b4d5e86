/*
 * Network snapshot built by CreateNetworkEvent: comma-joined connection profiles, plus access
 * level and network type as names, plus signal strength.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class NetworkEvent
	{
		[JsonProperty("connection_profile")]
		public string ConnectionProfile { get; set; }

		[JsonProperty("network_access")]
		public string NetworkAccess { get; set; }

		[JsonProperty("network_type")]
		public string NetworkType { get; set; }

		[JsonProperty("signal_strength")]
		public NetworkSignalStrength SignalStrength { get; set; }

		/// <summary>
		/// Level and dBm of the matched cell; the whole object is null when no cell matched.
		/// </summary>
		public class NetworkSignalStrength
		{

			[JsonProperty("level")]
			public int Level { get; set; }

			[JsonProperty("dbm")]
			public int Dbm { get; set; }

		}
	}
}
