/*
 * Payload of the TRACE c_method_start event from LogStartMedhot.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class MethodStartEvent
	{
		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
