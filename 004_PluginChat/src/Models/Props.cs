/*
 * JSON shape of a post's props object, mapping each property to a hyphenated lowercase key such as
 * content-type; every value is kept as a raw string.
 */
namespace Plugin.Chat.Models
{
    [Newtonsoft.Json.JsonObject]
    public class Props
    {
        internal Props()
        {
            
        }
        [Newtonsoft.Json.JsonProperty("gps")]
        public string Gps { get; set; }

        [Newtonsoft.Json.JsonProperty("content-type")]
        public string ContentType { get; set; }

        [Newtonsoft.Json.JsonProperty("exif-gps")]
        public string ExifGps { get; set; }

        [Newtonsoft.Json.JsonProperty("exif-datetime")]
        public string ExifDT { get; set; }

        [Newtonsoft.Json.JsonProperty("plot-id")]
        public string FilePlotSettingId { get; set; }

    }
}
