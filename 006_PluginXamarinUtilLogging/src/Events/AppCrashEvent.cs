/*
 * Payload of the FATAL c_app_crash event, holding formatted exception text.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class AppCrashEvent
	{
		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
