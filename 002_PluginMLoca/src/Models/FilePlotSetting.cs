/*
 * Setting row stored by sqlite-net and exchanged as JSON under the keys in its attributes.
 */
using Newtonsoft.Json;
using SQLite;

namespace Plugin.MLoca.Models
{
    public class FilePlotSetting
    {
        public FilePlotSetting()
        {

        }

        /// <summary>
        /// Id is the SQLite primary key, so two rows in the table cannot share an Id.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("customerCd")]
        public string CustomerCd { get; set; }
        [JsonProperty("settingId")]
        public int SettingId { get; set; }
        [JsonProperty("label")]
        public string Label { get; set; }
        [JsonProperty("icon")]
        public int Icon { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        /// <summary>
        /// Both times are kept as the strings received. No parsing or format check is done here.
        /// </summary>
        [JsonProperty("creationTime")]
        public string CreationTime { get; set; }
        [JsonProperty("modifiedTime")]
        public string ModifiedTime { get; set; }
    }
}
