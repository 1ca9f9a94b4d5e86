/*
 * Position plus a required time string and GPS status byte and an optional battery level. Uploaded
 * in tracking requests.
 */
using Newtonsoft.Json;

namespace Plugin.MLoca.Models
{
    public class PositionAt : Position
    {
        [JsonRequired]
        [JsonProperty("tm")]
        public string Time { get; set; }
        [JsonRequired]
        [JsonProperty("gps")]
        public byte GpsStatus { get; set; }
        [JsonProperty("bat")]
        public int? BatteryLevel { get; set; }
    }
}
