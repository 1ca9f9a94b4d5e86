/*
 * Identifies the system, customer and device. Because of JsonRequired, reading fails when a key is
 * missing and writing fails when a value is null.
 */
using Newtonsoft.Json;

namespace Plugin.MLoca.Models
{
    public class IdentityInfo
    {
        [JsonRequired]
        [JsonProperty("sys")]
        public string SystemType { get; set; }
        [JsonRequired]
        [JsonProperty("ccd")]
        public string CustomerCode { get; set; }
        [JsonRequired]
        [JsonProperty("did")]
        public string DeviceId { get; set; }
    }
}
