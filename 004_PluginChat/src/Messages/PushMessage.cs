using Newtonsoft.Json.Linq;

namespace Plugin.Chat.Messages
{
    /// <summary>
    /// One push on the WebSocket: Type names the event (ChannelCreated, PostCreated, PostCanceled,
    /// PostRead, AdminPostCreated, Command) and Data holds it with the keys of the type of that
    /// name in Responses.cs.
    /// </summary>
    internal class PushMessage
    {
        public string Type { get; set; }

        public JToken Data { get; set; }
    }
}
