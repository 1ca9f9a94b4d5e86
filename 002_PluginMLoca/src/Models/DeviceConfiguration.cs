/*
 * Device settings read from JSON: a button layout and a list of enabled option numbers.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Plugin.MLoca.Models
{
    public class DeviceConfiguration
    {
        /// <summary>
        /// True only when the option list is present and contains 27. A null list gives false.
        /// </summary>
        public bool UseBusLoca()
        {
            return OptionFuncs != null && OptionFuncs.Contains(27);
        }

        [JsonProperty("bizButtonSetting")]
        public BizButtonSetting BizButtonSetting { get; set; }

        [JsonProperty("optionFuncs")]//配置项
        public int[] OptionFuncs { get; set; }
    }
}
