/*
 * Payload of the c_app_exit event, carrying the caller's exit message.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class AppExitEvent
	{
		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
