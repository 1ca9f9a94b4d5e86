using Android.OS;
using Android.Runtime;
using Android.Text;
using Newtonsoft.Json;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;

namespace Galrinor.Android.Handy
{
    /* AppMonitorSetting 
     * アプリ監視設定情報
     * {
          "PackageName":  "com.android.dumpstate2",
          "DisplayName":  "カメラ",
          "ShowCountDown":  true,
          "MonitoringTimer":  60000,
          "CountDownTimer":  10000,
          "IsSuspended":  false
        }
     */
    public class AppMonitorSetting
    {
        /// <summary>
        /// Packageパラメータの名称(設定値は org.jsonの実装に準拠する）
        /// </summary>
        [JsonProperty("PackageName")]
        public string PackageName { get; set; }

        /// <summary>
        /// 表示名称パラメータの名称(設定値は org.jsonの実装に準拠する）
        /// </summary>
        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// カウントダウンの表示設定パラメータの名称(設定値は org.jsonの実装に準拠する）
        /// (true:表示 false:非表示)
        /// </summary>
        [JsonProperty("ShowCountDown")]
        public bool ShowCountDown { get; set; }

        /// <summary>
        /// 監視設定のパラメータの名称(設定値は org.jsonの実装に準拠する）
        /// (単位:ミリ秒)(閾値は１分～１０分)
        /// </summary>
        [JsonProperty("MonitoringTimer")]
        public int MonitoringTimer { get; set; }

        /// <summary>
        /// カウントダウンタイマーパラメータの名称(設定値は org.jsonの実装に準拠する）
        /// (単位:ミリ秒)(閾値は５秒～１分)
        /// </summary>
        [JsonProperty("CountDownTimer")]
        public int CountDownTimer { get; set; }

        /// <summary>
        /// 状態パラメータの名称(設定値は org.jsonの実装に準拠する）
        /// </summary>
        [JsonProperty("IsSuspended")]
        public bool IsSuspended { get; set; }
    }
}
