using Newtonsoft.Json;
using System;

namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// アプリ設定割り当て情報
    /// </summary>
    public class AppSettingAssigned
    {
        /// <summary>
        /// 現在の設定情報
        /// </summary>
        [JsonProperty("assignedCurrent")]
        public AssignedInfo AssignedCurrent { get; set; }

        /// <summary>
        /// 次の設定情報
        /// </summary>
        [JsonProperty("assignedNext")]
        public AssignedInfo AssignedNext { get; set; }
    }

    /// <summary>
    /// 割り当てられた設定情報
    /// </summary>
    public class AssignedInfo
    {
        /// <summary>
        /// お客様コード
        /// </summary>
        [JsonProperty("customerCd")]
        public string CustomerCd { get; set; }

        /// <summary>
        /// ユーザーエージェントCD
        /// </summary>
        [JsonProperty("userAgentCd")]
        public string UserAgentCd { get; set; }

        /// <summary>
        /// 適用日時
        /// </summary>
        [JsonProperty("startDatetime")]
        public DateTime StartDatetime { get; set; }

        /// <summary>
        /// 割り当てた設定ID
        /// </summary>
        [JsonProperty("assignedSettingId")]
        public long AssignedSettingId { get; set; }

        /// <summary>
        /// 割り当てた設定リビジョン番号
        /// </summary>
        [JsonProperty("settingRevNo")]
        public int SettingRevNo { get; set; }
    }
}
