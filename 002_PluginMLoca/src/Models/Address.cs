/*
 * Holds the parts of a postal address as strings, serialized by Newtonsoft.Json under the short
 * keys given in each JsonProperty attribute. It is sent as the addr field of tracking uploads and
 * of MobileBasicState.
 */
using Newtonsoft.Json;

namespace Plugin.MLoca.Models
{
    public class Address
    {
        /// <summary>
        /// Every property here may stay null, and nothing checks it. A null is written as JSON null
        /// unless serializer settings say otherwise.
        /// </summary>
        [JsonProperty("pc")]
        public string PostalCode { get; set; }
        /// <summary>行政区域</summary>
        [JsonProperty("aa")]
        public string AdminArea { get; set; }
        /// <summary>国家代码</summary>
        [JsonProperty("cc")]
        public string CountryCode { get; set; }
        /// <summary>国家名</summary>
        [JsonProperty("cn")]
        public string CountryName { get; set; }
        /// <summary>特征名</summary>
        [JsonProperty("fn")]
        public string FeatureName { get; set; }
        /// <summary>城市区域部分</summary>
        [JsonProperty("loc")]
        public string Locality { get; set; }
        /// <summary>副行政区域</summary>
        [JsonProperty("saa")]
        public string SubAdminArea { get; set; }
        /// <summary>城市级别的一部分</summary>
        [JsonProperty("sloc")]
        public string SubLocality { get; set; }
        /// <summary>
        /// Serialized under the key stf, like the others read by its attribute.
        /// </summary>
        [JsonProperty("stf")]
        public string SubThoroughfare { get; set; }
        /// <summary>街道，名胜，邻居等等</summary>
        [JsonProperty("tf")]
        public string Thoroughfare { get; set; }
    }
}
