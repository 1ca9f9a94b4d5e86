/*
 * Payload of the TRACE c_method_end event from LogEndMedhot.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class MethodEndEvent
	{
		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
