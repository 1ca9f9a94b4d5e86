/*
 * Payload for the level-based log methods and LogError, holding one message.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class MessageEvent
	{
		[JsonProperty("message")]
		public string Message { get; set; }
	}
}
