using System.Linq;
using Newtonsoft.Json;
using Plugin.Chat.Models;
using Plugin.Chat.Net;
using Plugin.Chat.IO;
using Plugin.Connectivity;
using System.Net.NetworkInformation;
using Plugin.Chat.Internals;
using Plugin.Chat.Repositories;
using System.Net.WebSockets;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using MimeMapping;
using Plugin.XamarinUtil.Logging;
using Plugin.XamarinUtil;

namespace Plugin.Chat
{
    /// <summary>
    /// Body for a time-range search of one channel's posts. From and To are sent as the JSON keys
    /// "from" and "to".
    /// </summary>
    internal class PostSearchByTimeRequest
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("from")]
        public long From { get; set; }

        [JsonProperty("to")]
        public long To { get; set; }
    }

    /// <summary>
    /// Same shape as the post search body. Only the type differs, so each request keeps its own
    /// class.
    /// </summary>
    internal class PostReadCountSearchByTimeRequest
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("from")]
        public long From { get; set; }

        [JsonProperty("to")]
        public long To { get; set; }
    }

    /// <summary>
    /// Time-range body for canceled posts, with the same keys as the other two.
    /// </summary>
    internal class PostSearchCanceledByTimeRequest
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("from")]
        public long From { get; set; }

        [JsonProperty("to")]
        public long To { get; set; }
    }
}
