/*
 * Location state of one mobile. The OxA2 and OxA3 bodies serialize it to JSON under the short keys
 * in its attributes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.MLoca.Models.MGate.Util;

namespace Plugin.MLoca.Models.MGate
{
    public class MobileBasicState
    {
        /// <summary>
        /// MobileId is an unsigned 64-bit number, written as a plain JSON number.
        /// </summary>
        [JsonProperty("mid")]
        public UInt64 MobileId { get; set; }
        [JsonProperty("lat")]
        public double Latitude { get; set; }
        [JsonProperty("lng")]
        public double Longitude { get; set; }
        [JsonProperty("alt")]
        public double? Altitude { get; set; }
        /// <summary>
        /// Speed and Direction are 16-bit unsigned integers, so they hold 0 to 65535 with no
        /// fractions.
        /// </summary>
        [JsonProperty("spd")]
        public UInt16 Speed { get; set; }
        [JsonProperty("dir")]
        public UInt16 Direction { get; set; }
        /// <summary>
        /// GpsTime is a preformatted string. No format is enforced here.
        /// </summary>
        [JsonProperty("tm")]
        public string GpsTime { get; set; }
        [JsonProperty("accu")]
        public double? Accuracy { get; set; }
        [JsonProperty("addr")]
        public Address Address { get; set; }
        [JsonProperty("evt")]
        public List<EventDate> Events { get; set; }
        [JsonProperty("bat")]
        public int? BatteryLevel { get; set; }
    }
}
