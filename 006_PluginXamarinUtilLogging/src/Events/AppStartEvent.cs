/*
 * Payload of the app-start event, grouping product, device, app, user and SIM details; the
 * constructor fixes all values, as setters are private.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class AppStartEvent
	{
		public AppStartEvent(object product, DeviceInfo device, AppInfo app, UserInfo user, SimInfo[] sim)
		{
			Product = product;
			Device = device;
			App = app;
			User = user;
			Sim = sim;
		}

		/// <summary>
		/// Typed object, so it serializes as whatever the caller passed to LogStartApp.
		/// </summary>
		[JsonProperty("product")]
		public object Product { get; private set; }

        [JsonProperty("device")]
        public DeviceInfo Device { get; private set; }

        [JsonProperty("app")]
        public AppInfo App { get; private set; }

        [JsonProperty("user")]
        public UserInfo User { get; private set; }

        [JsonProperty("sim")]
        public SimInfo[] Sim { get; private set; }
	}
}
