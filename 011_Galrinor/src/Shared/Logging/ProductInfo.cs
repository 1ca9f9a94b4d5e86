/*
 * Data for the app start log. The JsonProperty attributes set the snake_case names Newtonsoft.Json
 * uses for it, so Mloca.MobileId becomes mloca.mobile_id.
 */
using Newtonsoft.Json;

namespace Galrinor.Shared.Logging
{
    public class ProductInfo
    {
        [JsonProperty("mloca")]
        public MLocaInfo Mloca { get; set; }
        [JsonProperty("galrinor")]
        public GalrinorInfo Galrinor { get; set; }
        [JsonProperty("chat")]
        public ChatInfo Chat { get; set; }

        public class MLocaInfo
        {
            /// <summary>
            /// EventLogHelper leaves this null when no mobile id is stored.
            /// </summary>
            [JsonProperty("mobile_id")]
            public long? MobileId { get; set; }
        }

        public class GalrinorInfo
        {
            [JsonProperty("user_agent_cd")]
            public uint? UserAgentCd { get; set; }
        }

        public class ChatInfo
        {
            [JsonProperty("user_id")]
            public string UserId { get; set; }
        }
    }
}
