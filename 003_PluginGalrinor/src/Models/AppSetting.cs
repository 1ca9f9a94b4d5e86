/*
 * Holds one application setting record that maps to JSON through the Newtonsoft property names,
 * with its setting body kept as a parsed SettingInfo. The constructor parses a JSON string and
 * copies the fields of the parsed object onto this instance. The SettingJson property converts
 * between the body's JSON text and the private _setting field, so ToSettingInfo returns whatever
 * SettingJson last parsed. ToJson writes the record back out, with the body nested as a JSON
 * string under settingJson.
 */
using Newtonsoft.Json;

namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// アプリケーション設定
    /// </summary>
    public class AppSetting
    {
        /// <summary>
        /// JSONから設定情報の生成
        /// </summary>
        public AppSetting(string json)
        {
            // Any exception from parsing is swallowed, so bad input yields an instance with
            // default values (Id 0, null strings, no parsed setting) rather than a failure.
            try
            {
                var model = JsonConvert.DeserializeObject<AppSetting>(json);
                if (model != null)
                {
                    // Copying SettingJson goes through the getter of the parsed object and the
                    // setter of this one, so the body is serialized and parsed again into this
                    // instance's own _setting.
                    this.Id = model.Id;
                    this.RevNo = model.RevNo;
                    this.CustomerCd = model.CustomerCd;
                    this.No = model.No;
                    this.Name = model.Name;
                    this.SettingJson = model.SettingJson;
                    this.IsDefault = model.IsDefault;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 設定ID
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// リビジョン番号
        /// </summary>
        [JsonProperty("revno")]
        public int RevNo { get; set; }

        /// <summary>
        /// お客様コード
        /// </summary>
        [JsonProperty("customerCd")]
        public string CustomerCd { get; set; }

        /// <summary>
        /// 表示順
        /// </summary>
        [JsonProperty("no")]
        public int No { get; set; }

        /// <summary>
        /// 設定名
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 設定内容(JSON)
        /// </summary>
        [JsonProperty("settingJson")]
        public string SettingJson
        {
            get
            {
                return JsonConvert.SerializeObject(this._setting);
            }
            set
            {
                this._setting = JsonConvert.DeserializeObject<SettingInfo>(value);
            }
        }

        /// <summary>
        /// 初期値フラグ
        /// </summary>
        [JsonProperty("isDefault")]
        public string IsDefault { get; set; }

        private SettingInfo _setting;

        /// <summary>
        /// JSONに変換
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// SettingInfoに変換
        /// </summary>
        public SettingInfo ToSettingInfo()
        {
            return _setting;
        }
    }
}
