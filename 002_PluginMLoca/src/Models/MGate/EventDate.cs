/*
 * Pair of bytes, an event id and its value, written as id and val in the evt list of
 * MobileBasicState.
 */
using Newtonsoft.Json;

namespace Plugin.MLoca.Models.MGate
{
    public class EventDate
    {
        /// <summary>事件ID</summary>
        [JsonProperty("id")]
        public byte Id { get; set; }
        /// <summary>值</summary>
        [JsonProperty("val")]
        public byte Value { get; set; }
        /// <summary>
        /// Parameterless constructor lets Newtonsoft.Json create instances before setting
        /// properties.
        /// </summary>
        public EventDate()
        {
        }
        public EventDate(byte id, byte val)
        {
            Id = id;
            Value = val;
        }
    }

}
