/*
 * Position fix sent as JSON in event and tracking uploads. Latitude and longitude are required,
 * and the other readings are optional.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.MLoca.Models
{
    public class Position
    {
        /// <summary>
        /// JsonRequired makes reading fail without lat or lng. As non-nullable doubles they are
        /// always written, as 0 if never set.
        /// </summary>
        [JsonRequired]
        [JsonProperty("lat")]
        public double Latitude { get; set; }
        [JsonRequired]
        [JsonProperty("lng")]
        public double Longitude { get; set; }
        [JsonProperty("spd")]
        public double? Speed { get; set; }
        [JsonProperty("alt")]
        public double? Altitude { get; set; }
        [JsonProperty("hd")]
        public double? Heading { get; set; }
        [JsonProperty("acc")]
        public double? Accuracy { get; set; }
        /// <summary>
        /// Extras is an open string map, written as a JSON object or null.
        /// </summary>
        [JsonProperty("ext")]
        public Dictionary<string, string> Extras { get; set; }
    }
}
